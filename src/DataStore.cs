using System;
using System.Collections.Generic;
using System.Linq;

namespace Halide
{
    /// <summary>
    /// Keeps DsObjects in SQL Server tables named [dbo].[datastore_{name}], one row per object with
    /// its properties as JSON. Constructing it creates the missing tables and runs the migrations.
    /// </summary>
    public class DataStore
    {
        public DataStore(DataStoreSettings settings)
        {
            Settings = settings;

            using (DataReader dr = new DataReader("SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)) AS [version]", Settings.SqlConnectionString))
            {
                if (dr.DataReady() && dr.Read())
                {
                    SqlServerVersion = dr.Value<string>("version");
                }
                ThrowOnError(dr, nameof(DataStore));
            }

            // A database without the objects table is new: it gets the 1.3 layout and is recorded
            // as 1.3, so the migrations leave it alone.
            bool isNewDatabase = !TableExists("objects");
            IEnumerable<string> customTableNames = Settings.CustomTableDefinitions?.Select(t => t.TableName) ?? Enumerable.Empty<string>();
            foreach (string tableName in new[] { "objects", "status" }.Concat(customTableNames).Where(t => !TableExists(t)))
            {
                Execute(tableName == "status" ? "create table [dbo].[datastore_status] ([version] float not null)" :
                    $"create table {Table(tableName)} ([object_id] uniqueidentifier not null primary key, [object_parent_id] uniqueidentifier null, " +
                    "[object_owner_id] uniqueidentifier null, [object_type] nvarchar(max) null, [object_create_date] datetimeoffset not null, " +
                    "[object_last_date] datetimeoffset not null, [object_lineage] nvarchar(max) null, [object_is_deleted] bit not null, " +
                    "[object_is_private] bit not null, [object_is_readonly] bit not null, [object_sort] int not null, [object_depth] int not null, " +
                    "[object_properties] nvarchar(max) null)");
            }
            if (isNewDatabase)
            {
                Execute("insert into [dbo].[datastore_status] ([version]) values (@version)", new Dictionary<string, object> { ["@version"] = 1.3 });
            }

            new DsMigration(this).RunMigrations();
        }

        public DataStoreSettings Settings { get; set; }

        public string SqlServerVersion { get; set; }


        //OPENJSON WITH fields, one per property kind
        public static string GetCrossApplyWithBoolProp(string propertyName) => GetCrossApplyWithField(propertyName, "bit");

        public static string GetCrossApplyWithDateTimeProp(string propertyName) => GetCrossApplyWithField(propertyName, "datetimeoffset");

        public static string GetCrossApplyWithDecimalProp(string propertyName) => GetCrossApplyWithField(propertyName, "decimal(38, 10)");

        public static string GetCrossApplyWithDoubleProp(string propertyName) => GetCrossApplyWithField(propertyName, "float");

        public static string GetCrossApplyWithGuidProp(string propertyName) => GetCrossApplyWithField(propertyName, "uniqueidentifier");

        public static string GetCrossApplyWithIntProp(string propertyName) => GetCrossApplyWithField(propertyName, "int");

        public static string GetCrossApplyWithLongProp(string propertyName) => GetCrossApplyWithField(propertyName, "bigint");

        public static string GetCrossApplyWithTextProp(string propertyName) => GetCrossApplyWithField(propertyName, "nvarchar(max)");

        /// <summary>
        /// For example, Age as int gives [Age] int '$."Age"'. The field takes the property's name, so
        /// query and sort text can name it unqualified.
        /// </summary>
        private static string GetCrossApplyWithField(string propertyName, string sqlType) =>
            $"[{propertyName?.Replace("]", "]]")}] {sqlType} '$.\"{Strings.SqlSanitize(propertyName)}\"'";


        //Private Methods
        private static string Table(string tableName) => $"[dbo].[datastore_{tableName.Replace("]", "]]")}]";

        private bool TableExists(string tableName)
        {
            using (DataReader dr = new DataReader("SELECT COUNT(*) AS [count] FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @name",
                Settings.SqlConnectionString, new Dictionary<string, object> { ["@name"] = "datastore_" + tableName }))
            {
                bool exists = dr.DataReady() && dr.Read() && dr.Value<int>("count") > 0;
                ThrowOnError(dr, nameof(DataStore));
                return exists;
            }
        }

        private void Execute(string sql, Dictionary<string, object> parameters = null)
        {
            using (DataReader dr = new DataReader(sql, Settings.SqlConnectionString, parameters))
            {
                dr.Execute();
                ThrowOnError(dr, nameof(DataStore));
            }
        }

        /// <summary>
        /// DataReader keeps a failure in LastError; it reaches the caller as an exception in the
        /// same form as DsMigration's.
        /// </summary>
        private static void ThrowOnError(DataReader dr, string method)
        {
            if (dr.LastError.HasValue())
            {
                throw new Exception($"Halide.DataStore.{method}() => " + dr.LastError);
            }
        }
    }
}
