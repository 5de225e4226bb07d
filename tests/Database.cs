/*
 * Reads and writes test files through SQLite directly. Each helper opens its own connection and
 * disposes it before returning, so no handle stays open when the tool or the next step opens the
 * same file. Opening a missing path creates an empty SQLite file, which is how Run makes new .sdf
 * files, unlike SqlCeConnection.OpenFile, which refuses them.
 */
using Mono.Data.Sqlite;

namespace UpgradeDatabaseSQLCE.Tests
{
    /// <summary>
    /// Reads and writes the test's .sdf files straight through SQLite, past the tool's code.
    /// </summary>
    static class Database
    {
        public static void Run(string path, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when there are none. SQLite integers
        /// come back as long, so callers compare with 40L and similar.
        /// </summary>
        public static object Query(string path, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The table's column names, comma-separated in their order.
        /// </summary>
        public static string Columns(string path, string table)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            using (SqliteCommand command = new SqliteCommand("SELECT group_concat(name) FROM pragma_table_info(@table)", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@table", table);
                return (string)command.ExecuteScalar();
            }
        }
    }
}
