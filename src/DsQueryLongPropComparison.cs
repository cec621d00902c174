using System.Globalization;

namespace Halide
{
	/// <summary>
	/// Completes a LongProp term begun by DsQueryLongProp. Each method registers the cross apply
	/// for LastFieldName, appends an operator and value to the query text, and returns the same
	/// DsQuery so the chain can continue.
	/// </summary>
	public class DsQueryLongPropComparison
	{
		/// <summary>
		/// The query being used in comparisons.
		/// </summary>
		private DsQuery Query { get; }

		/// <summary>
		/// Handles LongProp comparison queries.
		/// </summary>
		/// <param name="query">The query being used in comparisons.</param>
		public DsQueryLongPropComparison(DsQuery query) => Query = query;

		/// <summary>
		/// Adds an "equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value equal to the specified value.</param>
		public DsQuery EqualTo(long value)
		{
			// Values are written as invariant-culture digits across the full long range. For
			// example, -9000000000 is appended as " = -9000000000", with no separators.
			AddCrossApplyWithField();
			Query.Query += $" = {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "less than" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value less than the specified value.</param>
		public DsQuery LessThan(long value)
		{
			AddCrossApplyWithField();
			Query.Query += $" < {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "greater than" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value greater than the specified value.</param>
		public DsQuery GreaterThan(long value)
		{
			AddCrossApplyWithField();
			Query.Query += $" > {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "less than or equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value less than or equal to the specified value.</param>
		public DsQuery LessThanOrEqualTo(long value)
		{
			AddCrossApplyWithField();
			Query.Query += $" <= {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "greater than or equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value greater than or equal to the specified value.</param>
		public DsQuery GreaterThanOrEqualTo(long value)
		{
			AddCrossApplyWithField();
			Query.Query += $" >= {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "between X and Y" comparison to the query.
		/// </summary>
		/// <param name="startValue">The starting value of the comparison.</param>
		/// <param name="endValue">The ending value of the comparison.</param>
		public DsQuery Between(long startValue, long endValue)
		{
			// SQL BETWEEN includes both ends, so Between(10, 20) matches 10 and 20. With the start
			// above the end, no row matches.
			AddCrossApplyWithField();
			Query.Query += $" BETWEEN {ProcessValue(startValue)} AND {ProcessValue(endValue)}";
			return Query;
		}

		/// <summary>
		/// Adds an "is null" comparison to the query.
		/// </summary>
		public DsQuery IsNull()
		{
			// No value is written here, but the cross apply is still registered so the named
			// column is available to test.
			AddCrossApplyWithField();
			Query.Query += " IS NULL";
			return Query;
		}

		/// <summary>
		/// Adds a "not equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value not equal to the specified value.</param>
		public DsQuery NotEqualTo(long value)
		{
			// In SQL, a NULL value fails both = and !=, so rows whose value is NULL are not
			// matched here.
			AddCrossApplyWithField();
			Query.Query += $" != {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "not between X and Y" comparison to the query.
		/// </summary>
		/// <param name="startValue">The starting value of the comparison.</param>
		/// <param name="endValue">The ending value of the comparison.</param>
		public DsQuery NotBetween(long startValue, long endValue)
		{
			// NOT BETWEEN excludes both ends and also fails for NULL values. NotBetween(10, 20)
			// matches 9 and 21 but not 10 or 20.
			AddCrossApplyWithField();
			Query.Query += $" NOT BETWEEN {ProcessValue(startValue)} AND {ProcessValue(endValue)}";
			return Query;
		}

		/// <summary>
		/// Adds an "is not null" comparison to the query.
		/// </summary>
		public DsQuery IsNotNull()
		{
			AddCrossApplyWithField();
			Query.Query += " IS NOT NULL";
			return Query;
		}

		/// <summary>
		/// Converts a "long" into a string safe for a SQL query.
		/// </summary>
		private string ProcessValue(long value) => value.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// Updates the query with the cross apply necessary for comparing against an LongProp.
		/// </summary>
		private void AddCrossApplyWithField() =>
			Query.CrossApplyWithFields.Add(
				DataStore.GetCrossApplyWithLongProp(Query.LastFieldName));
	}
}
