// Stand-in for System.Data.SqlServerCe (SQL Server Compact 4.0), whose engine is native Windows
// code and can't run here. It holds only the members that the tool calls and hands the real work
// to SQLite through Mono.Data.Sqlite: each .sdf file is an SQLite file, and its format version
// lives in PRAGMA user_version, 40 meaning 4.0. The SQL runs as it is written, but for what SQLite
// can't run, which SqlCeCommand translates: INFORMATION_SCHEMA.COLUMNS, IDENTITY(seed,increment)
// and ALTER TABLE ... ALTER COLUMN. A constraint's name must be new to the file, as the engine
// keeps constraint names unique. Left out: identity seeds and increments (the clause is dropped),
// the check of a FOREIGN KEY's target at CREATE TABLE, and the rest of the engine.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Thrown by Open on a file whose format version isn't 4.0, as the 4.0 engine refuses it.
    /// </summary>
    public class SqlCeInvalidDatabaseFormatException : Exception
    {
        public SqlCeInvalidDatabaseFormatException(string message)
            : base(message)
        {
        }
    }

    public class SqlCeConnection : IDisposable
    {
        readonly string path;

        internal SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            path = PathOf(connectionString);
        }

        /// <summary>
        /// Opens the file, which must exist, and refuses it unless its version is 4.0.
        /// </summary>
        public void Open()
        {
            Inner = OpenFile(path);
            using (SqliteCommand command = new SqliteCommand("PRAGMA user_version", Inner))
            {
                long version = (long)command.ExecuteScalar();
                if (version != 40)
                {
                    throw new SqlCeInvalidDatabaseFormatException("The database file " + path + " is of version " + version + ", not 4.0.");
                }
            }
        }

        public void Dispose()
        {
            if (Inner != null)
            {
                Inner.Dispose();
            }
        }

        /// <summary>
        /// The file of "Data Source=path", through GetFullPath so that a Windows-style path
        /// becomes a local one.
        /// </summary>
        internal static string PathOf(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            return Path.GetFullPath((string)builder["Data Source"]);
        }

        /// <summary>
        /// Never creates a file, as SQL Server Compact doesn't.
        /// </summary>
        internal static SqliteConnection OpenFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The database file cannot be found.", path);
            }
            SqliteConnection connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            return connection;
        }
    }

    public class SqlCeEngine : IDisposable
    {
        readonly string path;

        public SqlCeEngine(string connectionString)
        {
            path = SqlCeConnection.PathOf(connectionString);
        }

        /// <summary>
        /// Brings the file to the 4.0 format in place; its data stays as it is.
        /// </summary>
        public void Upgrade()
        {
            using (SqliteConnection connection = SqlCeConnection.OpenFile(path))
            using (SqliteCommand command = new SqliteCommand("PRAGMA user_version = 40", connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Holds nothing open: Upgrade closes the file when it is done.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SqlCeCommand : IDisposable
    {
        /// <summary>
        /// SQL Server Compact's catalog view, read from SQLite's; names compare case-insensitively.
        /// </summary>
        const string ColumnsView = "(SELECT t.name COLLATE NOCASE AS TABLE_NAME, c.name COLLATE NOCASE AS COLUMN_NAME, c.type AS DATA_TYPE FROM sqlite_master t, pragma_table_info(t.name) c WHERE t.type = 'table')";

        static readonly Regex Columns = new Regex(@"INFORMATION_SCHEMA\.COLUMNS", RegexOptions.IgnoreCase);
        static readonly Regex Identity = new Regex(@"IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex AlterColumn = new Regex(@"^\s*ALTER\s+TABLE\s+(\S+)\s+ALTER\s+COLUMN\s+\[?(\w+)\]?\s+([^;]+?)[\s;]*$", RegexOptions.IgnoreCase);
        static readonly Regex Constraint = new Regex(@"CONSTRAINT\s+\[?(\w+)", RegexOptions.IgnoreCase);

        readonly string commandText;
        readonly SqliteCommand inner = new SqliteCommand();

        public SqlCeCommand(string commandText)
        {
            this.commandText = commandText;
            Parameters = new SqlCeParameterCollection(inner.Parameters);
        }

        public SqlCeConnection Connection { get; set; }

        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            RefuseTakenConstraintNames();
            return Prepare().ExecuteNonQuery();
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(Prepare().ExecuteReader());
        }

        public void Dispose()
        {
            inner.Dispose();
        }

        SqliteCommand Prepare()
        {
            inner.Connection = Connection.Inner;
            inner.CommandText = Translate(commandText);
            return inner;
        }

        /// <summary>
        /// SQLite lets the constraints of two tables share a name, which the engine refuses.
        /// </summary>
        void RefuseTakenConstraintNames()
        {
            MatchCollection names = Constraint.Matches(commandText);
            if (names.Count == 0)
            {
                return;
            }
            using (SqliteCommand schema = new SqliteCommand("SELECT group_concat(sql, ' ') FROM sqlite_master WHERE type = 'table'", Connection.Inner))
            {
                MatchCollection takenNames = Constraint.Matches(schema.ExecuteScalar() as string ?? string.Empty);
                foreach (Match name in names)
                {
                    foreach (Match taken in takenNames)
                    {
                        if (string.Equals(name.Groups[1].Value, taken.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new DuplicateNameException("The constraint " + name.Groups[1].Value + " already exists.");
                        }
                    }
                }
            }
        }

        static string Translate(string sql)
        {
            Match alter = AlterColumn.Match(sql);
            if (alter.Success)
            {
                // SQLite has no ALTER COLUMN: a column of the new type is added, filled from the
                // old one, which is dropped, and given its name.
                return string.Format("BEGIN; ALTER TABLE {0} ADD COLUMN [{1}_new] {2}; UPDATE {0} SET [{1}_new] = [{1}]; ALTER TABLE {0} DROP COLUMN [{1}]; ALTER TABLE {0} RENAME COLUMN [{1}_new] TO [{1}]; COMMIT;",
                    alter.Groups[1].Value, alter.Groups[2].Value, alter.Groups[3].Value);
            }
            // SQLite takes no IDENTITY clause after NOT NULL.
            return Identity.Replace(Columns.Replace(sql, ColumnsView), string.Empty);
        }
    }

    public class SqlCeParameterCollection
    {
        readonly SqliteParameterCollection inner;

        internal SqlCeParameterCollection(SqliteParameterCollection inner)
        {
            this.inner = inner;
        }

        public void AddWithValue(string parameterName, object value)
        {
            inner.AddWithValue(parameterName, value);
        }
    }

    public class SqlCeDataReader : IDisposable
    {
        readonly SqliteDataReader inner;

        internal SqlCeDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool Read()
        {
            return inner.Read();
        }

        public string GetString(int ordinal)
        {
            return inner.GetString(ordinal);
        }

        public int GetInt32(int ordinal)
        {
            return inner.GetInt32(ordinal);
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }
}
