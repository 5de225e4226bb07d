using System.Data.SqlServerCe;

namespace UpgradeDatabaseSQLCE
{
    /// <summary>
    /// Brings a database file to the SQL Server Compact 4.0 format.
    /// </summary>
    static class SqlCeUpgrade
    {
        /// <summary>
        /// Opens the file and, where the 4.0 engine refuses its format, upgrades it in place. A
        /// file that is already at 4.0 is left as it is; any other failure reaches the caller.
        /// </summary>
        public static void EnsureVersion40(SqlCeEngine engine, string filename)
        {
            try
            {
                using (SqlCeConnection con = new SqlCeConnection("Data Source=" + filename))
                {
                    con.Open();
                }
            }
            catch (SqlCeInvalidDatabaseFormatException)
            {
                engine.Upgrade();
            }
        }
    }
}
