/*
 * Checks that lineage features are reported on for the parameterless call, for "OBJECTS" and for
 * the custom table "Tree" looked up as "tree", and off both for a table that isn't listed and for
 * default settings.
 */
using Halide;

namespace BackEnd.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TableUsesLineageFeaturesForObjectsAndCustomTables()
        {
            DataStoreSettings settings = new DataStoreSettings
            {
                UseLineageFeatures = true,
                CustomTableDefinitions = new[] { new DataStoreTableSetting { TableName = "Tree", UseLineageFeatures = true } }
            };

            Assert.True(settings.TableUsesLineageFeatures());
            Assert.True(settings.TableUsesLineageFeatures("OBJECTS"));
            Assert.True(settings.TableUsesLineageFeatures("tree"));
            Assert.False(settings.TableUsesLineageFeatures("flat"));
            Assert.False(new DataStoreSettings().TableUsesLineageFeatures("tree"));
        }
    }
}
