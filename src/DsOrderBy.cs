using System.Collections.Generic;

namespace Halide
{
	/// <summary>
	/// A sort order for stored objects, built by chaining typed properties each followed by a
	/// direction. Orderby holds the ORDER BY text and CrossApplyWithFields the OPENJSON WITH fields
	/// that the named properties need.
	/// </summary>
	public class DsOrderBy
	{
		public string Orderby { get; set; } = "";

		/// <summary>
		/// The property most recently named, read by the direction that follows it.
		/// </summary>
		public string LastFieldName { get; set; }

		public List<string> CrossApplyWithFields { get; } = new List<string>();

		public DsOrderByBoolPropDirection BoolProp(string propertyName) => new DsOrderByBoolProp(this).BoolProp(propertyName);

		public DsOrderByDateTimePropDirection DateTimeProp(string propertyName) => new DsOrderByDateTimeProp(this).DateTimeProp(propertyName);

		public DsOrderByDecimalPropDirection DecimalProp(string propertyName) => new DsOrderByDecimalProp(this).DecimalProp(propertyName);

		public DsOrderByDoublePropDirection DoubleProp(string propertyName) => new DsOrderByDoubleProp(this).DoubleProp(propertyName);

		public DsOrderByGuidPropDirection GuidProp(string propertyName) => new DsOrderByGuidProp(this).GuidProp(propertyName);

		public DsOrderByIntPropDirection IntProp(string propertyName) => new DsOrderByIntProp(this).IntProp(propertyName);

		public DsOrderByLongPropDirection LongProp(string propertyName) => new DsOrderByLongProp(this).LongProp(propertyName);

		public DsOrderByTextPropDirection TextProp(string propertyName) => new DsOrderByTextProp(this).TextProp(propertyName);
	}
}
