/*
 * Holds the data store's connection and lineage configuration and decides per table whether
 * lineage features apply: the built-in objects table uses the global flag, and any other table
 * uses its own entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halide
{
    public class DataStoreSettings
    {
        public string SqlConnectionString { get; set; }

        public bool UseLineageFeatures { get; set; }

        public IEnumerable<DataStoreTableSetting> CustomTableDefinitions { get; set; }

        public bool TableUsesLineageFeatures(string tableName = "objects")
        {
            bool useConfiguration = false;
            // Names match case-insensitively, so "Objects" also selects the global flag; a null
            // tableName throws here.
            if (tableName.ToLower() == "objects")
            {
                useConfiguration = UseLineageFeatures;
            }
            else
            {
                if (CustomTableDefinitions == null || !CustomTableDefinitions.Any())
                {
                    return false;
                }

                // A table with no matching entry keeps the false default.
                DataStoreTableSetting tableSetting = CustomTableDefinitions.FirstOrDefault(c => c.TableName.ToLower() == tableName.ToLower());
                if (tableSetting != null)
                {
                    useConfiguration = tableSetting.UseLineageFeatures;
                }
            }

            return useConfiguration;
        }
    }
}
