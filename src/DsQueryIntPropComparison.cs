using System.Globalization;

namespace Halide
{
	/// <summary>
	/// Completes an IntProp term begun by DsQueryIntProp. Each method registers the cross apply for
	/// LastFieldName, appends an operator and value to the query text, and returns the same DsQuery
	/// so the chain can continue.
	/// </summary>
	public class DsQueryIntPropComparison
	{
		/// <summary>
		/// The query being used in comparisons.
		/// </summary>
		private DsQuery Query { get; }

		/// <summary>
		/// Handles IntProp comparison queries.
		/// </summary>
		/// <param name="query">The query being used in comparisons.</param>
		public DsQueryIntPropComparison(DsQuery query) => Query = query;

		/// <summary>
		/// Adds an "equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value equal to the specified value.</param>
		public DsQuery EqualTo(int value)
		{
			// The cross apply is built from LastFieldName, so it refers to the property most
			// recently named by IntProp.
			AddCrossApplyWithField();
			// Values are written as invariant-culture digits, so no group separators or
			// culture-specific minus sign reach the SQL text. For example, -1234 is appended as "
			// = -1234".
			Query.Query += $" = {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "less than" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value less than the specified value.</param>
		public DsQuery LessThan(int value)
		{
			AddCrossApplyWithField();
			Query.Query += $" < {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "greater than" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value greater than the specified value.</param>
		public DsQuery GreaterThan(int value)
		{
			AddCrossApplyWithField();
			Query.Query += $" > {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "less than or equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value less than or equal to the specified value.</param>
		public DsQuery LessThanOrEqualTo(int value)
		{
			AddCrossApplyWithField();
			Query.Query += $" <= {ProcessValue(value)}";
			return Query;
		}

		/// <summary>
		/// Adds a "greater than or equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Match a value greater than or equal to the specified value.</param>
		public DsQuery GreaterThanOrEqualTo(int value)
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
		public DsQuery Between(int startValue, int endValue)
		{
			AddCrossApplyWithField();
			// SQL BETWEEN includes both ends, so Between(1, 5) matches 1 and 5. With the start
			// above the end, such as Between(5, 1), no row matches.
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
		public DsQuery NotEqualTo(int value)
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
		public DsQuery NotBetween(int startValue, int endValue)
		{
			// NOT BETWEEN excludes both ends and also fails for NULL values. NotBetween(1, 5)
			// matches 0 and 6 but not 1 or 5.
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
		/// Converts an "int" into a string safe for a SQL query.
		/// </summary>
		private string ProcessValue(int value) => value.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// Updates the query with the cross apply necessary for comparing against an IntProp.
		/// </summary>
		private void AddCrossApplyWithField() =>
			Query.CrossApplyWithFields.Add(
				DataStore.GetCrossApplyWithIntProp(Query.LastFieldName));
	}
}
