/*
 * Checks two AlterDatabase calls against a real SQLite-backed .sdf file in a temporary folder:
 * AddNewlyCreatedTables adds its tables beside existing ones and logs a CREATE that fails, and
 * AlterChangeReportFnP_DataColumn leaves an image column as it is. The constructor gives each test
 * a fresh folder and points LoggingManager at it under the base name "Alter". Dispose deletes the
 * folder, taking the database and log with it.
 */
using System;
using System.IO;
using Xunit;

namespace UpgradeDatabaseSQLCE.Tests
{
    public class AlterDatabaseTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "AlterDatabaseTests");
        readonly string file;

        public AlterDatabaseTests()
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "User_Data.sdf");
            LoggingManager.InitializeLoggingManager(folder, "Alter");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AddNewlyCreatedTablesLeavesExistingOnesAndLogsAFailedCreate()
        {
            // An index takes the name of Trip_Group_Table, so that its CREATE fails.
            Database.Run(file, "PRAGMA user_version = 40; CREATE TABLE Configuration (ParamKey nvarchar(50), Note ntext); CREATE INDEX Trip_Group_Table ON Configuration (Note);");

            // The file is at version 40, so the call can open it without an upgrade.
            AlterDatabase.AddNewlyCreatedTables(file);

            Assert.Equal("ParamKey,Note", Database.Columns(file, "Configuration"));
            Assert.Equal("Template_Id,Template_Name,Template_Trip_Parameters", Database.Columns(file, "Trip_Template_Table"));
            // One table made here plus 18 more that the call leaves in the file.
            Assert.Equal(1L + 18L, Database.Query(file, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'"));
            string log = File.ReadAllText(Path.Combine(folder, "Alter_log.txt"));
            Assert.Contains("Info:  [Trip_Group_Table, CREATE TABLE Trip_Group_Table", log);
            Assert.Contains("already an index named Trip_Group_Table", log);
            // The run's last entry must be the dashed line at level None, with nothing logged
            // after it.
            Assert.EndsWith("None:  --------------------------------------------------------------------------------------", log);
        }

        [Fact]
        public void AlterChangeReportFnP_DataColumnLeavesAnImageColumnAlone()
        {
            // user_version 40 lets SqlCeConnection.Open accept the file, which it refuses at any
            // other version.
            Database.Run(file, "PRAGMA user_version = 40; CREATE TABLE Change_Report_Table (FnP_Data image, FnP_ID int);");
            // With one table in the file, the first row of sqlite_master is its CREATE text, kept
            // to compare after the call.
            object schema = Database.Query(file, "SELECT sql FROM sqlite_master");

            AlterDatabase.AlterChangeReportFnP_DataColumn(file);

            Assert.Equal(schema, Database.Query(file, "SELECT sql FROM sqlite_master"));
        }
    }
}
