// Stand-in for SQL Server, for the tests and the example only (SQL Server cannot run on these
// machines). It is a small ADO.NET provider: its connections open an in-memory SQLite database
// named by the connection string's Database (or Initial Catalog), kept alive for the life of the
// process, and its commands rewrite the T-SQL forms the library sends into SQLite's before
// running them. Register() puts it under SqlClient's invariant name, where the library looks first.
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public static void Register() => DbProviderFactories.RegisterFactory("Microsoft.Data.SqlClient", Instance);

        public override DbConnection CreateConnection() => new StandInConnection();
    }

    public class StandInConnection : SqliteConnection
    {
        // One open connection per database keeps its in-memory data alive between commands.
        private static readonly ConcurrentDictionary<string, SqliteConnection> KeepAlive = new ConcurrentDictionary<string, SqliteConnection>();

        public override string ConnectionString
        {
            set
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = value };
                base.ConnectionString = builder.TryGetValue("Database", out object name) || builder.TryGetValue("Initial Catalog", out name)
                    ? $"Data Source={name};Mode=Memory;Cache=Shared" : value;
            }
        }

        public override void Open()
        {
            KeepAlive.GetOrAdd(base.ConnectionString, connectionString =>
            {
                SqliteConnection connection = new SqliteConnection(connectionString);
                connection.Open();
                return connection;
            });
            base.Open();
        }

        public override SqliteCommand CreateCommand() => new StandInCommand { Connection = this };
    }

    public class StandInCommand : SqliteCommand
    {
        public override string CommandText
        {
            get => base.CommandText;
            set => base.CommandText = value == null ? null : Rewrite(value);
        }

        private const string Quoted = @"'(?:[^']|'')*'";

        // A batch puts each statement on its own line with no semicolons.
        private static readonly Regex StatementStart = new Regex(@"\n(?=\s*(?:alter|create|truncate|insert|update|delete|select|drop)\b)", RegexOptions.IgnoreCase);

        private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s+\(?(\d+)\)?\s+(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex CrossApply = new Regex(
            $@"(?<table>\[[^\]]*\])\s+AS\s+(?<alias>\[[^\]]*\])\s+CROSS\s+APPLY\s+OPENJSON\((?<json>[^)]*)\)\s+WITH\s*\((?<fields>(?:{Quoted}|\([^)]*\)|[^'()])*)\)\s+AS\s+\[[^\]]*\]",
            RegexOptions.IgnoreCase);

        private static readonly Regex WithField = new Regex($@"(?<name>\[(?:[^\]]|\]\])*\])\s+(?<type>[^']*?)\s*(?<path>{Quoted})");

        private static readonly Regex CaseSensitiveLike = new Regex($@"(?<not>NOT\s+)?LIKE\s+'(?<pattern>(?:[^']|'')*)'\s+COLLATE\s+Latin1_General_CS_AS", RegexOptions.IgnoreCase);

        public static string Rewrite(string sql)
        {
            return string.Join(";\n", StatementStart.Split(sql).Where(s => s.Trim().Length > 0).Select(RewriteStatement));
        }

        private static string RewriteStatement(string sql)
        {
            sql = sql.Replace("[dbo].", "");
            sql = Regex.Replace(sql, @"nvarchar\(max\)", "nvarchar", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"truncate\s+table", "delete from", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES\s+WHERE\s+TABLE_SCHEMA\s*=\s*'dbo'\s+AND\s+TABLE_NAME", "sqlite_master WHERE type = 'table' AND name", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"SERVERPROPERTY\('ProductVersion'\)", "sqlite_version()", RegexOptions.IgnoreCase);

            // OPENJSON ... WITH becomes a subquery under the same alias that adds one json_extract
            // column per field; text compares without regard to case, as SQL Server's default
            // collation does.
            sql = CrossApply.Replace(sql, m =>
            {
                string columns = string.Join(", ", WithField.Matches(m.Groups["fields"].Value).Select(f =>
                    $"json_extract({m.Groups["json"].Value}, {f.Groups["path"].Value})" +
                    (f.Groups["type"].Value.StartsWith("nvarchar", StringComparison.OrdinalIgnoreCase) ? " COLLATE NOCASE" : "") +
                    $" AS {f.Groups["name"].Value}"));
                string alias = m.Groups["alias"].Value;
                return $"(SELECT {alias}.*, {columns} FROM {m.Groups["table"].Value} AS {alias}) AS {alias}";
            });

            // A case-sensitive LIKE becomes GLOB; a case-sensitive comparison uses BINARY.
            sql = CaseSensitiveLike.Replace(sql, m => m.Groups["not"].Value + "GLOB '" + Regex.Replace(m.Groups["pattern"].Value, @"[%_*?\[]",
                c => c.Value == "%" ? "*" : c.Value == "_" ? "?" : "[" + c.Value + "]") + "'");
            sql = Regex.Replace(sql, @"COLLATE\s+Latin1_General_CS_AS", "COLLATE BINARY", RegexOptions.IgnoreCase);

            Match top = Top.Match(sql);
            return top.Success ? $"SELECT {top.Groups[2].Value} LIMIT {top.Groups[1].Value}" : sql;
        }
    }
}
