using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Halide
{
    /// <summary>
    /// The one place that talks to the database. The constructor prepares a command and runs
    /// nothing; a failure while running is caught and its message kept in LastError.
    /// </summary>
    public class DataReader : IDisposable
    {
        public DataReader(string sql, string connectionString, IDictionary<string, object> parameters = null)
        {
            // A provider registered under SqlClient's invariant name takes precedence, so the
            // library can be pointed at another ADO.NET provider without changes.
            if (!DbProviderFactories.TryGetFactory("Microsoft.Data.SqlClient", out DbProviderFactory factory))
            {
                factory = SqlClientFactory.Instance;
            }

            Connection = factory.CreateConnection();
            Connection.ConnectionString = connectionString;
            Command = Connection.CreateCommand();
            Command.CommandText = sql;

            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    DbParameter dbParameter = Command.CreateParameter();
                    dbParameter.ParameterName = parameter.Key;
                    dbParameter.Value = parameter.Value ?? DBNull.Value;
                    Command.Parameters.Add(dbParameter);
                }
            }
        }

        private DbConnection Connection { get; }

        private DbCommand Command { get; }

        private DbDataReader Reader { get; set; }

        public string LastError { get; private set; }

        /// <summary>
        /// Runs the command as a query and says whether rows came back.
        /// </summary>
        public bool DataReady()
        {
            return DataReadyAsync().GetAwaiter().GetResult();
        }

        public async Task<bool> DataReadyAsync()
        {
            try
            {
                await Connection.OpenAsync().ConfigureAwait(false);
                Reader = await Command.ExecuteReaderAsync().ConfigureAwait(false);
                return Reader.HasRows;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Moves to the next row; false when there is none or DataReady found no rows.
        /// </summary>
        public bool Read()
        {
            return ReadAsync().GetAwaiter().GetResult();
        }

        public async Task<bool> ReadAsync()
        {
            try
            {
                return Reader != null && await Reader.ReadAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads a column of the current row; a database NULL gives default.
        /// </summary>
        public T Value<T>(string column)
        {
            int ordinal = Reader.GetOrdinal(column);
            return Reader.IsDBNull(ordinal) ? default : Reader.GetFieldValue<T>(ordinal);
        }

        /// <summary>
        /// Runs the command as a non-query.
        /// </summary>
        public void Execute()
        {
            ExecuteAsync().GetAwaiter().GetResult();
        }

        public async Task ExecuteAsync()
        {
            try
            {
                await Connection.OpenAsync().ConfigureAwait(false);
                await Command.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
        }

        public void Dispose()
        {
            Reader?.Dispose();
            Command.Dispose();
            Connection.Dispose();
        }
    }
}
