/*
 * Checks what constructing a DataStore does to a database. On a new database it creates the tables
 * and the version row; on the older layout it migrates to version 1.3; when a migration fails, the
 * error reaches the caller. Each test works on its own database name and checks the outcome
 * through raw SQL.
 */
using System;
using System.Collections.Generic;
using Halide;

namespace BackEnd.Tests
{
    public class DataStoreStartTests
    {
        /// <summary>
        /// The older layout has the objects table without object_owner_id and a status table
        /// holding no version row; a newline separates the two statements.
        /// </summary>
        private const string ObjectsWithoutOwner = "create table [dbo].[datastore_objects] ([object_id] uniqueidentifier not null primary key, " +
            "[object_parent_id] uniqueidentifier null, [object_type] nvarchar(max) null, [object_create_date] datetimeoffset not null, " +
            "[object_last_date] datetimeoffset not null, [object_lineage] nvarchar(max) null, [object_is_deleted] bit not null, " +
            "[object_is_private] bit not null, [object_is_readonly] bit not null, [object_sort] int not null, [object_depth] int not null, " +
            "[object_properties] nvarchar(max) null)\ncreate table [dbo].[datastore_status] ([version] float not null)";

        [Fact]
        public void NewDatabaseGetsItsTablesAndVersion13()
        {
            DataStore store = new DataStore(new DataStoreSettings
            {
                SqlConnectionString = TestStore.ConnectionString("start_new"),
                CustomTableDefinitions = new List<DataStoreTableSetting> { new DataStoreTableSetting { TableName = "people" } }
            });

            // A successful start has read the server version.
            Assert.False(string.IsNullOrEmpty(store.SqlServerVersion));
            Assert.Equal(1.3, TestStore.Version("start_new"));
            // These selects fail unless the owner column exists, both in the default table and in
            // the custom people table, which gets the datastore_ prefix.
            TestStore.Execute("start_new", "select [object_owner_id] from [dbo].[datastore_objects]");
            TestStore.Execute("start_new", "select [object_owner_id] from [dbo].[datastore_people]");

            // A second start finds the tables and keeps the one version row.
            TestStore.Create("start_new");
            Assert.Equal(1.3, TestStore.Version("start_new"));
        }

        [Fact]
        public void Version12DatabaseIsMigratedTo13()
        {
            TestStore.Execute("start_old", ObjectsWithoutOwner);

            // Starting on the older tables runs the migration before the store is used.
            TestStore.Create("start_old");

            Assert.Equal(1.3, TestStore.Version("start_old"));
            TestStore.Execute("start_old", "select [object_owner_id] from [dbo].[datastore_objects]");
        }

        [Fact]
        public void FailingMigrationReachesTheCallerWithLastError()
        {
            // The owner column is already there, so the migration's alter table fails.
            TestStore.Execute("start_broken", ObjectsWithoutOwner.Replace("[object_type]", "[object_owner_id] uniqueidentifier null, [object_type]"));

            // Assert.Throws requires exactly Exception here, not a subtype.
            Exception e = Assert.Throws<Exception>(() => TestStore.Create("start_broken"));

            // The message starts with the failing migration method and " => ", followed by the
            // error text, which names the duplicated column.
            Assert.StartsWith("Halide.DsMigration.Migrate_1_2_to_1_3() => ", e.Message);
            Assert.Contains("object_owner_id", e.Message);
        }
    }
}
