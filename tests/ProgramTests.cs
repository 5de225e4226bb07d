/*
 * Runs the tool's entry point with no arguments against a prepared data folder and checks what it
 * leaves behind. The folder holds three SQLite files at version 0, one of them the user data with
 * an older schema, plus a file that is not a database. After the run the three must be at version
 * 40, the bad file's failure must be logged, and the user data must have its new columns and
 * tables. A second run must leave the user data byte for byte as it was.
 */
using System;
using System.IO;
using Xunit;

// LoggingManager and DirectoryManager keep their state in statics shared by the whole run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpgradeDatabaseSQLCE.Tests
{
    public class ProgramTests
    {
        static void RunTool()
        {
            // Calls Main through the assembly's entry point by reflection, passing an empty
            // argument array.
            typeof(AlterDatabase).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        [Fact]
        public void MainUpgradesEveryFileThenPatchesTheUserData()
        {
            // The path is fixed and machine-wide, so it is wiped first to start from a known
            // state.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cummins", "PowerSpec5");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(Path.Combine(folder, "Archive"));
            string userData = Path.Combine(folder, "PowerSpec_User_Data.sdf");
            string[] good = { userData, Path.Combine(folder, "Specs.sdf"), Path.Combine(folder, "Archive", "Old.sdf") };
            // No user_version is set, so these files start at 0, and Open refuses them until
            // Upgrade sets 40.
            Database.Run(good[1], "CREATE TABLE Spec (Spec_Id int)");
            Database.Run(good[2], "CREATE TABLE Spec (Spec_Id int)");
            // Text, not SQLite. Opening it must fail without stopping the upgrade of the other
            // files.
            File.WriteAllText(Path.Combine(folder, "Broken.sdf"), "This file is no database at all.");
            Database.Run(userData,
                "CREATE TABLE EngineSpecDatabase (Spec_Id int, Spec_Info image);" +
                "CREATE TABLE GearingSpecDatabase (Spec_Id int, Spec_Info image);" +
                "CREATE TABLE Fleet_Table (Fleet_ID int, Fleet_Name nvarchar(100));" +
                "CREATE TABLE Subfleet_Table (Subfleet_ID int, Subfleet_Name nvarchar(100));" +
                "CREATE TABLE Vehicle_Table (Vehicle_ID int PRIMARY KEY, Vehicle_Name nvarchar(100));" +
                "CREATE TABLE Change_Report_Table (FnP_ID int, FnP_Data ntext);" +
                "INSERT INTO Change_Report_Table VALUES (1, 'report');");

            RunTool();

            foreach (string file in good)
            {
                Assert.Equal(40L, Database.Query(file, "PRAGMA user_version"));
            }
            string log = File.ReadAllText(Path.Combine(folder, "PowerSpecDatabaseUpgrade_log.txt"));
            int failure = log.IndexOf("file is not a database");
            // The log is passed as the failure message so it shows when the assert fails.
            Assert.True(failure > 0, log);
            // A dashed entry at level None must follow the failure text.
            Assert.Contains("None:  -------", log.Substring(failure));
            Assert.EndsWith(",Version", Database.Columns(userData, "EngineSpecDatabase"));
            Assert.EndsWith(",Version", Database.Columns(userData, "GearingSpecDatabase"));
            Assert.EndsWith(",Password", Database.Columns(userData, "Fleet_Table"));
            Assert.EndsWith(",Password", Database.Columns(userData, "Subfleet_Table"));
            // 6 tables made here plus 20 the tool adds.
            Assert.Equal(6L + 20L, Database.Query(userData, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'"));
            Assert.Equal("Trip_ID,Vehicle_ID,Version_Number,Trip_Extract_Date,Trip_Data", Database.Columns(userData, "RoadRelay_Trip_Table"));
            // FnP_Data goes from ntext to image. SqlCeCommand carries this out by adding, filling,
            // dropping and renaming a column.
            Assert.Equal("image", Database.Query(userData, "SELECT type FROM pragma_table_info('Change_Report_Table') WHERE name = 'FnP_Data'"));
            // CAST reads the value back as text whatever its storage class, showing the row
            // survived the type change.
            Assert.Equal("report", Database.Query(userData, "SELECT CAST(FnP_Data AS text) FROM Change_Report_Table"));

            // EnsureVersion40 leaves a 4.0 file alone, and the tool's other steps must also find
            // their work done, so the bytes match.
            byte[] upgraded = File.ReadAllBytes(userData);
            RunTool();
            Assert.Equal(upgraded, File.ReadAllBytes(userData));
        }
    }
}
