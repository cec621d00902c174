/*
 * Checks the text that chained DsQuery and DsOrderBy calls build, without using any store.
 */
using Halide;

namespace BackEnd.Tests
{
    public class QueryTests
    {
        [Fact]
        public void ChainedQueryBuildsConditionTextAndWithFields()
        {
            DsQuery query = new DsQuery().IntProp("Age").Between(18, 65).And().TextProp("Name").StartsWith("O'B", true)
                .Or().LongProp("Big").IsNull();

            Assert.Equal("objects", query.TableName);
            // The single quote is doubled, StartsWith adds the % wildcard and true adds the
            // case-sensitive collation; And and Or join the clauses as written, without
            // parentheses.
            Assert.Equal("[Age] BETWEEN 18 AND 65 AND [Name] LIKE 'O''B%' COLLATE Latin1_General_CS_AS OR [Big] IS NULL", query.Query);
            // Each property adds one WITH field giving its SQL type and JSON path, in the order
            // the properties were named.
            Assert.Equal(new[] { "[Age] int '$.\"Age\"'", "[Name] nvarchar(max) '$.\"Name\"'", "[Big] bigint '$.\"Big\"'" }, query.CrossApplyWithFields);
        }

        [Fact]
        public void ChainedOrderByBuildsSortTextAndWithFields()
        {
            DsOrderBy orderby = new DsOrderBy().DecimalProp("Price").Descending().DateTimeProp("Born").Ascending();

            // Sort clauses are joined by a comma in the order written.
            Assert.Equal("[Price] DESC, [Born] ASC", orderby.Orderby);
            Assert.Equal(new[] { "[Price] decimal(38, 10) '$.\"Price\"'", "[Born] datetimeoffset '$.\"Born\"'" }, orderby.CrossApplyWithFields);
        }
    }
}
