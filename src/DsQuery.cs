using System.Collections.Generic;

namespace Halide
{
	/// <summary>
	/// A condition on stored objects, built by chaining typed property comparisons joined with
	/// And() and Or(). Query holds the condition text and CrossApplyWithFields the OPENJSON WITH
	/// fields that the named properties need.
	/// </summary>
	public class DsQuery
	{
		/// <summary>
		/// The logical table the query reads from.
		/// </summary>
		public string TableName { get; set; } = "objects";

		/// <summary>
		/// The condition text.
		/// </summary>
		public string Query { get; set; } = "";

		/// <summary>
		/// The property most recently named, read by the comparison that follows it.
		/// </summary>
		public string LastFieldName { get; set; }

		public List<string> CrossApplyWithFields { get; } = new List<string>();

		public DsQueryIntPropComparison IntProp(string propertyName) => new DsQueryIntProp(this).IntProp(propertyName);

		public DsQueryLongPropComparison LongProp(string propertyName) => new DsQueryLongProp(this).LongProp(propertyName);

		public DsQueryTextPropComparison TextProp(string propertyName) => new DsQueryTextProp(this).TextProp(propertyName);

		public DsQuery And()
		{
			Query += " AND ";
			return this;
		}

		public DsQuery Or()
		{
			Query += " OR ";
			return this;
		}
	}
}
