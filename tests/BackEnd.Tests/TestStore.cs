/*
 * Helpers that point DataStore and DataReader at a database chosen by name, through a connection
 * string that holds only a Database key. The static constructor registers the provider factory
 * before any helper builds a connection. Execute runs raw SQL, and Version reads the stored
 * version number.
 */
using Halide;
using SqlServerStandIn;

namespace BackEnd.Tests
{
    /// <summary>
    /// Points the library at the SQL Server stand-in, one in-memory database per name.
    /// </summary>
    internal static class TestStore
    {
        static TestStore() => SqlServerStandInFactory.Register();

        public static string ConnectionString(string database) => $"Database={database}";

        public static DataStore Create(string database, bool useLineageFeatures = false) =>
            new DataStore(new DataStoreSettings { SqlConnectionString = ConnectionString(database), UseLineageFeatures = useLineageFeatures });

        public static void Execute(string database, string sql)
        {
            using (DataReader dr = new DataReader(sql, ConnectionString(database)))
            {
                dr.Execute();
                // Asserting on LastError makes a failed statement fail the calling test.
                Assert.Null(dr.LastError);
            }
        }

        public static double Version(string database)
        {
            using (DataReader dr = new DataReader("SELECT TOP 1 * FROM [dbo].[datastore_status]", ConnectionString(database)))
            {
                // Checking DataReady first makes the test fail if the status table has no row,
                // before Read and the version lookup run.
                Assert.True(dr.DataReady());
                dr.Read();
                return dr.Value<double>("version");
            }
        }
    }
}
