namespace Halide
{
	/// <summary>
	/// Completes a TextProp term begun by DsQueryTextProp. Each method registers the cross apply,
	/// appends an operator and a quoted literal, and returns the same DsQuery. An optional
	/// collation makes the match case sensitive.
	/// </summary>
	public class DsQueryTextPropComparison
	{
		/// <summary>
		/// The query being used in comparisons.
		/// </summary>
		private DsQuery Query { get; }

		/// <summary>
		/// Handles TextProp comparison queries.
		/// </summary>
		/// <param name="query">The query being used in comparisons.</param>
		public DsQueryTextPropComparison(DsQuery query) => Query = query;

		/// <summary>
		/// Adds a "start with" comparison to the query.
		/// </summary>
		/// <param name="value">Match text starting with the specified value.</param>
		/// <param name="caseSensitive">Whether the match should be case sensitive.</param>
		public DsQuery StartsWith(string value, bool caseSensitive = false)
		{
			// The % goes after the value, so StartsWith("ab") appends LIKE 'ab%' and matches "abc"
			// but not "cab".
			AddCrossApplyWithField();
			// An explicit COLLATE on the literal outranks the column's own collation, making the
			// match case and accent sensitive. Without the flag, the column's collation decides
			// whether "AB" matches "ab".
			Query.Query += $" LIKE '{Strings.SqlSanitize(value)}%'" + (caseSensitive ? " COLLATE Latin1_General_CS_AS" : "");
			return Query;
		}

		/// <summary>
		/// Adds a "end with" comparison to the query.
		/// </summary>
		/// <param name="value">Match text ending with the specified value.</param>
		/// <param name="caseSensitive">Whether the match should be case sensitive.</param>
		public DsQuery EndsWith(string value, bool caseSensitive = false)
		{
			AddCrossApplyWithField();
			// The % goes before the value, so EndsWith("ab") appends LIKE '%ab' and matches "cab"
			// but not "abc".
			Query.Query += $" LIKE '%{Strings.SqlSanitize(value)}'" + (caseSensitive ? " COLLATE Latin1_General_CS_AS" : "");
			return Query;
		}

		/// <summary>
		/// Adds an "equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Match an exact value.</param>
		/// <param name="caseSensitive">Whether the match should be case sensitive.</param>
		public DsQuery EqualTo(string value, bool caseSensitive = false)
		{
			// No % is added, so the whole stored text must equal the value. With caseSensitive
			// set, "Ab" no longer equals "ab".
			AddCrossApplyWithField();
			Query.Query += $" = '{Strings.SqlSanitize(value)}'" + (caseSensitive ? " COLLATE Latin1_General_CS_AS" : "");
			return Query;
		}

		/// <summary>
		/// Adds a "contains" comparison to the query.
		/// </summary>
		/// <param name="value">Value to be matched.</param>
		/// <param name="caseSensitive">Whether the match should be case sensitive.</param>
		public DsQuery Contains(string value, bool caseSensitive = false)
		{
			// The % goes on both sides, so Contains("ab") appends LIKE '%ab%' and matches "cabd".
			AddCrossApplyWithField();
			Query.Query += $" LIKE '%{Strings.SqlSanitize(value)}%'" + (caseSensitive ? " COLLATE Latin1_General_CS_AS" : "");
			return Query;
		}

		/// <summary>
		/// Adds an "is null" comparison to the query.
		/// </summary>
		public DsQuery IsNull()
		{
			// No literal is written here, but the cross apply is still registered so the named
			// column is available to test.
			AddCrossApplyWithField();
			Query.Query += " IS NULL";
			return Query;
		}

		/// <summary>
		/// Adds a "not start with" comparison to the query.
		/// </summary>
		/// <param name="value">Value to not match beginning text.</param>
		/// <param name="caseSensitive">Whether the match should be case sensitive.</param>
		public DsQuery NotStartsWith(string value, bool caseSensitive = false)
		{
			// NOT LIKE also fails for NULL values, so rows with NULL text are not matched by this
			// or the other negated text comparisons.
			AddCrossApplyWithField();
			Query.Query += $" NOT LIKE '{Strings.SqlSanitize(value)}%'" + (caseSensitive ? " COLLATE Latin1_General_CS_AS" : "");
			return Query;
		}

		/// <summary>
		/// Adds a "not end with" comparison to the query.
		/// </summary>
		/// <param name="value">Value to not match ending text.</param>
		/// <param name="caseSensitive">Whether the match should be case sensitive.</param>
		public DsQuery NotEndsWith(string value, bool caseSensitive = false)
		{
			AddCrossApplyWithField();
			Query.Query += $" NOT LIKE '%{Strings.SqlSanitize(value)}'" + (caseSensitive ? " COLLATE Latin1_General_CS_AS" : "");
			return Query;
		}

		/// <summary>
		/// Adds a "not equal to" comparison to the query.
		/// </summary>
		/// <param name="value">Value to not exactly match.</param>
		/// <param name="caseSensitive">Whether the match should be case sensitive.</param>
		public DsQuery NotEqualTo(string value, bool caseSensitive = false)
		{
			// In SQL, a NULL value fails both = and !=, so rows whose text is NULL are not matched
			// here.
			AddCrossApplyWithField();
			Query.Query += $" != '{Strings.SqlSanitize(value)}'" + (caseSensitive ? " COLLATE Latin1_General_CS_AS" : "");
			return Query;
		}

		/// <summary>
		/// Adds a "not contains" comparison to the query.
		/// </summary>
		/// <param name="value">Value to not match within text.</param>
		/// <param name="caseSensitive">Whether the match should be case sensitive.</param>
		public DsQuery NotContains(string value, bool caseSensitive = false)
		{
			AddCrossApplyWithField();
			Query.Query += $" NOT LIKE '%{Strings.SqlSanitize(value)}%'" + (caseSensitive ? " COLLATE Latin1_General_CS_AS" : "");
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
		/// Converts a text value into a string safe for a SQL query.
		/// </summary>
		public string ProcessValue(string value) => $"'{Strings.SqlSanitize(value)}'";

		/// <summary>
		/// Updates the query with the cross apply necessary for comparing against a TextProp.
		/// </summary>
		private void AddCrossApplyWithField() =>
			Query.CrossApplyWithFields.Add(
				DataStore.GetCrossApplyWithTextProp(Query.LastFieldName));
	}
}
