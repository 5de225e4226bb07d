using System;
using System.Data.SqlServerCe;
using System.Collections;

namespace UpgradeDatabaseSQLCE
{
    /// <summary>
    /// Console tool that upgrades every local database file to the current engine format, then
    /// patches the user data database schema and refreshes the licence hardware identifier.
    /// </summary>
    class Program
    {
        static private string s_ApplicationPath = string.Empty;

        static void Main(string[] args)
        {
            #region Upgrade databases

            // Trailing backslash is needed because file names are appended to this path by plain
            // string concatenation.
            s_ApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Cummins\PowerSpec5\";
            // Logging must be initialised before the upgrade loop, which logs through
            // LoggingManager.Logger.
            LoggingManager.InitializeLoggingManager(s_ApplicationPath, "PowerSpecDatabaseUpgrade");

            // get the list of database files in Application data directory
            DirectoryManager.Instance.SearchDirectoryForSQLCeDatabases(s_ApplicationPath);
            m_DatabaseList = DirectoryManager.Instance.SQLCEDatabseList;

            // Each file is upgraded independently, so one corrupt or locked database does not stop
            // the rest.
            for (int i = 0; i < m_DatabaseList.Count; ++i)
            {
                try
                {
                    UpgradeDatabase(m_DatabaseList[i].ToString());
                }
                catch (Exception ex)
                {
                    // Failures are logged at Info level with the full exception text, followed by
                    // a separator line.
                    LoggingManager.Logger.Log(LoggingLevels.Info, ex.ToString());
                    LoggingManager.Logger.Log(LoggingLevels.None, "--------------------------------------------------------------------------------------");
                }
            }

            // Add new version column to tabls spec and gearing
            AlterDatabase.AddVersionColumnToSpecAndGearing(s_ApplicationPath + @"PowerSpec_User_Data.sdf");

			// Add password column to tables tfleet and subfleet
			AlterDatabase.AddPasswordColumnTFleetSubFleet(s_ApplicationPath + @"PowerSpec_User_Data.sdf");

            // Create new tables tcfpreport, TRatingsRequest and TRatingsPlanReport, so that old DB also
            // gets these tables
            AlterDatabase.AddNewlyCreatedTables(s_ApplicationPath + @"PowerSpec_User_Data.sdf");

            // Change the column FNP_DATA to nvarchar(max), so that reverted FNP's can
            // be saved in database
            AlterDatabase.AlterChangeReportFnP_DataColumn(s_ApplicationPath + @"PowerSpec_User_Data.sdf");

            // If license is not yet created, so catch the exception, as don't want to thorw exception
            // in such situation. This will apply to PME option
            Torlalor.InformationProducts.Common.Licensing.LicenseXml licenseXml = default(Torlalor.InformationProducts.Common.Licensing.LicenseXml);
            // The licence may not exist yet, so any failure here is swallowed rather than ending
            // the tool.
            try
            {
                Torlalor.InformationProducts.Common.Licensing.LicenseManager.LicenseInstance.UpdateHardwareId(s_ApplicationPath, ref licenseXml);
            }
            catch (Exception)
            {

            }

            #endregion

        }

        #region Upgrade database
        static void UpgradeDatabase(string databaseFilePath)
        {
            using (SqlCeEngine engine = new SqlCeEngine("Data Source=" + databaseFilePath))
            {
                // Upgrades the file in place to the 4.0 format.
                SqlCeUpgrade.EnsureVersion40(engine, databaseFilePath);
            }
        }
        #endregion

        private static ArrayList m_DatabaseList;
    }
}
