using System;

namespace Halide
{
	/// <summary>
	/// Entry step of the fluent chain for 64-bit whole-number properties. It writes the bracketed
	/// column name into the query text and returns a comparison object that adds the operator and
	/// value.
	/// </summary>
	public class DsQueryLongProp
	{
		/// <summary>
		/// The query being used in comparisons.
		/// </summary>
		private DsQuery Query { get; }

		/// <summary>
		/// Handles LongProp queries.
		/// </summary>
		/// <param name="query">The query being used in comparisons.</param>
		public DsQueryLongProp(DsQuery query) => Query = query;

		/// <summary>
		/// Adds a LongProp to a query, which must then be followed by a comparison.
		/// </summary>
		/// <param name="propertyName">
		/// The name of the property being queried, if the property does not exist it will be added 
		/// to the query, but will not return any results.
		/// </param>
		public DsQueryLongPropComparison LongProp(string propertyName)
		{
			// This must be set before the comparison runs, because the comparison reads
			// LastFieldName to build its cross apply. A second LongProp call made before the
			// comparison would replace it.
			Query.LastFieldName = propertyName;
			// Closing brackets are doubled so the name stays one quoted identifier. For example,
			// a]b is written as [a]]b].
			Query.Query += $"[{propertyName?.Replace("]", "]]")}]";
			return new DsQueryLongPropComparison(Query);
		}
	}
}
