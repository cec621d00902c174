/*
 * Reads the stored schema version once at construction and upgrades the schema from it;
 * RunMigrations upgrades only 1.2 to 1.3, adding an owner column and index and then rewriting the
 * status row.
 */
using System;
using System.Globalization;

namespace Halide
{
    public class DsMigration
    {
        public DsMigration(DataStore dataStore)
        {
            DataStore = dataStore;

            // Used when the status table has no row.
            CurrentVersion = 1.2;

            using (DataReader dr = new DataReader("SELECT TOP 1 * FROM [dbo].[datastore_status]", DataStore.Settings.SqlConnectionString))
            {
                if (dr.DataReady())
                {
                    dr.Read();
                    CurrentVersion = dr.Value<double>("version");
                }
            }
        }

        private DataStore DataStore { get; }

        private double CurrentVersion { get; }

        public void RunMigrations()
        {
            // Runs only when the stored version is within 0.00001 of 1.2, which tolerates
            // floating-point drift in the value read.
            if (Math.Abs(1.3 - CurrentVersion) > 0 && Math.Abs(CurrentVersion - 1.2) < 0.00001)
            {
                Migrate_1_2_to_1_3();
            }
        }

        public void Migrate_1_2_to_1_3()
        {
            // Invariant culture keeps the literal as 1.3, not a locale form such as 1,3 that would
            // break the SQL.
            using (DataReader dr = new DataReader($@"
alter table [dbo].[datastore_objects]
add [object_owner_id] uniqueidentifier null

create index [ix_owner_id] on [dbo].[datastore_objects] ([object_owner_id])

truncate table [dbo].[datastore_status]

insert into [dbo].[datastore_status] ([version]) values ({1.3.ToString(CultureInfo.InvariantCulture)})
", DataStore.Settings.SqlConnectionString))
            {
                dr.Execute();

                if (dr.LastError.HasValue())
                {
                    throw new Exception("Halide.DsMigration.Migrate_1_2_to_1_3() => " + dr.LastError);
                }
            }
        }
    }
}
