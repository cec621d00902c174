/*
 * A per-table lineage switch that DataStoreSettings finds by a case-insensitive TableName match.
 */
namespace Halide
{
    public class DataStoreTableSetting
    {
        public string TableName { get; set; }

        public bool UseLineageFeatures { get; set; }

        public DataStoreTableSetting()
        {
        }
    }
}
