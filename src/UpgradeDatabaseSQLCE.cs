/*
 * Upgrades SQL Server Compact database files in place. It adds missing columns, changes one
 * column's type to image and creates missing tables from a fixed set of CREATE statements; a
 * separate helper collects .sdf file paths under a directory tree. Each check and each change
 * opens its own connection from the file path, so no connection is kept between calls. Columns and
 * tables are looked up in INFORMATION_SCHEMA first, so a step can run again on an already upgraded
 * file without repeating its change. Column-step failures reach the caller, while table-creation
 * failures are logged and skipped.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlServerCe;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UpgradeDatabaseSQLCE
{
    /// <summary>
    /// Every member takes the database file path and builds its connection string as "Data Source="
    /// followed by that path.
    /// </summary>
    public static class AlterDatabase
    {
        /// <summary>
        /// Adds a Version column to each of the two spec tables that lacks one. The tables are
        /// checked and altered one after the other, so if the first ALTER throws, the second table
        /// is left untouched. The catch rethrows the same exception with its stack trace intact.
        /// </summary>
        public static void AddVersionColumnToSpecAndGearing(string filename)
        {
            try
            {
                if (!CheckIfColumnExists(filename, "GearingSpecDatabase", "Version"))
                {
                    AlterGearingSpecTable(filename);
                }
                if (!CheckIfColumnExists(filename, "EngineSpecDatabase", "Version"))
                {
                    AlterEngineSpecTable(filename);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Adds a nullable nvarchar(16) Version column without checking first. On a table that
        /// already has the column the ALTER fails, which is why AddVersionColumnToSpecAndGearing
        /// checks beforehand.
        /// </summary>
        public static void AlterEngineSpecTable(string filename)
        {
            string conStr = "Data Source=" + filename;
            using (SqlCeConnection con = new SqlCeConnection(conStr))
            {
                con.Open();
                using (SqlCeCommand cmd = new SqlCeCommand("alter table [EngineSpecDatabase] add [Version] nvarchar(16)"))
                {
                    cmd.Connection = con;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Same as AlterEngineSpecTable, but for the gearing spec table.
        /// </summary>
        public static void AlterGearingSpecTable(string filename)
        {
            string conStr = "Data Source=" + filename;
            using (SqlCeConnection con = new SqlCeConnection(conStr))
            {
                con.Open();
                using (SqlCeCommand cmd = new SqlCeCommand("alter table [GearingSpecDatabase] add [Version] nvarchar(16)"))
                {
                    cmd.Connection = con;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The result is true only when exactly one matching row is counted. If the table itself is
        /// missing, the result is false, and the ALTER that follows then fails and throws to the
        /// caller.
        /// </summary>
        private static bool CheckIfColumnExists(string filename, string tableName, string columnName)
        {
            string conStr = "Data Source=" + filename;
            // Stays -1 only if the reader returns no row, and since -1 is not 1 that case reads as
            // absent.
            int count = -1;
            using (SqlCeConnection con = new SqlCeConnection(conStr))
            {
                con.Open();
                // COUNT(*) returns exactly one row: 0 when the column is missing and 1 when the
                // table has it.
                using (SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*)  FROM  INFORMATION_SCHEMA.Columns WHERE (table_name = @tableName) AND (column_name = @columnName)"))
                {
                    cmd.Connection = con;
                    // The names travel as parameters rather than being spliced into the SQL text.
                    cmd.Parameters.AddWithValue("@tableName", tableName);
                    cmd.Parameters.AddWithValue("@columnName", columnName);
                    using (SqlCeDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            count = dr.GetInt32(0);
                        }
                    }
                }
            }
            if (count == 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Adds a nullable nvarchar(16) Password column to the fleet and subfleet tables where
        /// missing, with the same order and rethrow behavior as AddVersionColumnToSpecAndGearing.
        /// </summary>
        public static void AddPasswordColumnTFleetSubFleet(string filename)
        {
            try
            {
                if (!CheckIfColumnExists(filename, "Fleet_Table", "Password"))
                {
                    AlterFleetTable(filename);
                }
                if (!CheckIfColumnExists(filename, "SubFleet_Table", "Password"))
                {
                    AlterSubFleetTable(filename);
                }
            }
            catch
            {
                throw;
            }
        }
        public static void AlterFleetTable(string filename)
        {
            string conStr = "Data Source=" + filename;
            using (SqlCeConnection con = new SqlCeConnection(conStr))
            {
                con.Open();
                using (SqlCeCommand cmd = new SqlCeCommand("alter table [Fleet_Table] add [Password] nvarchar(16)"))
                {
                    cmd.Connection = con;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        public static void AlterSubFleetTable(string filename)
        {
            string conStr = "Data Source=" + filename;
            using (SqlCeConnection con = new SqlCeConnection(conStr))
            {
                con.Open();
                using (SqlCeCommand cmd = new SqlCeCommand("alter table [Subfleet_Table] add [Password] nvarchar(16)"))
                {
                    cmd.Connection = con;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Converts FnP_Data in Change_Report_Table to image unless INFORMATION_SCHEMA already
        /// reports that type. The reported DATA_TYPE is upper-cased, so "image" and "IMAGE" both
        /// count as done. If the column or table is absent, no row is read, colType stays empty and
        /// the ALTER is still issued; nothing here catches its error, so it reaches the caller.
        /// </summary>
        public static void AlterChangeReportFnP_DataColumn(string filename)
        {
            string conStr = "Data Source=" + filename;
            string colType = string.Empty;
            using (SqlCeConnection con = new SqlCeConnection(conStr))
            {
                con.Open();
                string sqlString = "SELECT  DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='Change_Report_Table' and COLUMN_NAME = 'FnP_Data'";
               
                using (SqlCeCommand cmd = new SqlCeCommand(sqlString))
                {
                    cmd.Connection = con;
                    using (SqlCeDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // The type is read while the reader is open; the reader is disposed
                            // before the ALTER runs on the same connection.
                            colType = dr.GetString(0);
                        }
                    }
                    if (colType.ToUpper() != "IMAGE")
                    {                       
                        using (SqlCeCommand cmd1 = new SqlCeCommand("ALTER TABLE [Change_Report_Table] ALTER COLUMN [FnP_Data] image"))
                        {
                            cmd1.Connection = con;
                            cmd1.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the table's rows in INFORMATION_SCHEMA.Columns, so a table counts as present when
        /// at least one of its columns is listed. A count of 0 gives false; any other value,
        /// including the initial -1 if no row were read, gives true.
        /// </summary>
        private static bool CheckIfTableExists(string filename, string tableName)
        {
            string conStr = "Data Source=" + filename;
            int count = -1;
            using (SqlCeConnection con = new SqlCeConnection(conStr))
            {
                con.Open();
                using (SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*)  FROM  INFORMATION_SCHEMA.Columns WHERE (table_name = @tableName)"))
                {
                    cmd.Connection = con;
                    cmd.Parameters.AddWithValue("@tableName", tableName);
                    using (SqlCeDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            count = dr.GetInt32(0);
                        }
                    }
                }
            }
            if (count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the CREATE statement for every table in NewTablesListWithCreateQuery that
        /// CheckIfTableExists does not find, each on its own connection. Each table has its own try
        /// block, so a failed check or CREATE is logged and the loop moves to the next table. A
        /// CREATE whose foreign key names a table that does not exist yet fails this way; a later
        /// call tries it again because the table is still missing.
        /// </summary>
        public static void AddNewlyCreatedTables(string fileName)
        {
            foreach (KeyValuePair<string, string> element in NewTablesListWithCreateQuery)
            {
                try
                {
                    if (!CheckIfTableExists(fileName, element.Key))
                    {
                        string conStr = "Data Source=" + fileName;
                        using (SqlCeConnection con = new SqlCeConnection(conStr))
                        {
                            con.Open();
                            using (SqlCeCommand cmd = new SqlCeCommand(element.Value))
                            {
                                cmd.Connection = con;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // LoggingManager must be initialized before this runs; otherwise Log throws
                    // LoggingNotInitializedException from inside the catch, and that exception
                    // leaves the loop. The entry is the pair's ToString, "[key, value]", followed
                    // by the exception text.
                    LoggingManager.Logger.Log(LoggingLevels.Info, element + ex.ToString());
                    // Written at LoggingLevels.None as a separator line; whether it appears
                    // depends on how None compares with the configured LoggingLevels threshold in
                    // Log.
                    LoggingManager.Logger.Log(LoggingLevels.None, "--------------------------------------------------------------------------------------");
                }
            }

        }

        /// <summary>
        /// Backing field for the property below; it holds whichever dictionary the last read built.
        /// </summary>
        private static Dictionary<string, string> newTablesListWithCreateQuery;

        /// <summary>
        /// Builds a new dictionary on every read, keyed by table name with the full CREATE TABLE
        /// statement as the value. AddNewlyCreatedTables therefore gets a fresh copy on each call,
        /// and changes to one returned instance do not carry over. Adding a table means adding one
        /// more Add line; a duplicate key makes Add throw ArgumentException on the next read.
        /// </summary>
        private static Dictionary<string, string> NewTablesListWithCreateQuery
        {
            get
            {
                newTablesListWithCreateQuery = new Dictionary<string, string>();
                newTablesListWithCreateQuery.Add("RoadRelaySpecDatabase", "CREATE TABLE RoadRelaySpecDatabase (Spec_Id int IDENTITY(1,1) not NULL UNIQUE, Spec_Info image, Parameters varbinary(8000), Version nvarchar(16),CONSTRAINT RoadRelaySpecDatabase_pk PRIMARY KEY (Spec_Id));");
                newTablesListWithCreateQuery.Add("RoadRelay_Company_Table", "CREATE TABLE RoadRelay_Company_Table (Company_ID int IDENTITY(1,1) not NULL UNIQUE,Company_Name nvarchar(100) NULL,CONSTRAINT RoadRelay_Company_Table_pk PRIMARY KEY (Company_Id));");
                newTablesListWithCreateQuery.Add("RoadRelay_Fleet_Table", "CREATE TABLE RoadRelay_Fleet_Table (Fleet_ID int IDENTITY(1,1) not NULL UNIQUE,Company_ID int,Fleet_Name nvarchar(100),Password nvarchar(16),CONSTRAINT RoadRelay_Fleet_Table PRIMARY KEY (Fleet_ID), CONSTRAINT fk_fleet_company FOREIGN KEY (Company_ID) REFERENCES RoadRelay_Company_Table(Company_ID));");
                newTablesListWithCreateQuery.Add("RoadRelay_Subfleet_Table", "CREATE TABLE RoadRelay_Subfleet_Table (Subfleet_ID int IDENTITY(1,1) not NULL UNIQUE,Fleet_ID int,Subfleet_Name nvarchar(100),Password nvarchar(16),CONSTRAINT RoadRelay_Subfleet_Table PRIMARY KEY (Subfleet_ID), CONSTRAINT fk_subfleet_fleet FOREIGN KEY (Fleet_ID) REFERENCES RoadRelay_Fleet_Table(Fleet_ID));");
                newTablesListWithCreateQuery.Add("RoadRelay_Vehicle_Table", "CREATE TABLE RoadRelay_Vehicle_Table (Vehicle_ID int IDENTITY(1,1) not NULL UNIQUE,Subfleet_ID int,Vehicle_Name nvarchar(100) NULL,Engine_Serial_Number nvarchar(20) NULL,Engine_Model nvarchar(20) NULL,Calibration_Version nvarchar(20) NULL,CONSTRAINT RoadRelay_Vehicle_Table_pk PRIMARY KEY (Vehicle_Id),CONSTRAINT fk_vehicle_subfleet FOREIGN KEY (Subfleet_ID) REFERENCES RoadRelay_Subfleet_Table(Subfleet_ID));");
                newTablesListWithCreateQuery.Add("RoadRelay_Fault_Table", "CREATE TABLE RoadRelay_Fault_Table (Fault_ID int IDENTITY(1,1) not NULL UNIQUE,Vehicle_ID int,Version_Number nvarchar(16),Fault_Extract_Date datetime,Fault_Data varbinary(8000),CONSTRAINT RoadRelay_Fault_Table_pk PRIMARY KEY (Fault_ID),CONSTRAINT fk_fault_vehicle FOREIGN KEY (Vehicle_ID) REFERENCES RoadRelay_Vehicle_Table(Vehicle_ID));");
                newTablesListWithCreateQuery.Add("RoadRelay_Features_and_Parameters_Table", "CREATE TABLE RoadRelay_Features_and_Parameters_Table (FnP_ID int IDENTITY(1,1) not NULL UNIQUE,Vehicle_ID int,Version_Number nvarchar(16),FnP_Extract_Date datetime,FnP_Data varbinary(8000) NULL,CONSTRAINT RoadRelay_Features_and_Parameters_Table_pk PRIMARY KEY (FnP_ID),CONSTRAINT fk_fnp_vehicle FOREIGN KEY (Vehicle_ID) REFERENCES RoadRelay_Vehicle_Table(Vehicle_ID));");
                newTablesListWithCreateQuery.Add("RoadRelay_Sudden_Decel_Table", "CREATE TABLE RoadRelay_Sudden_Decel_Table (Sudden_Decel_ID int IDENTITY(1,1) not NULL UNIQUE,Vehicle_ID int,Version_Number nvarchar(16),Sudden_Decel_Extract_Date datetime,Sudden_Decel_Data image,CONSTRAINT RoadRelay_Sudden_Decel_Table_pk PRIMARY KEY (Sudden_Decel_ID),CONSTRAINT fk_Sudden_Decel_vehicle FOREIGN KEY (Vehicle_ID) REFERENCES RoadRelay_Vehicle_Table(Vehicle_ID));");
                newTablesListWithCreateQuery.Add("RoadRelay_Trip_Snapshot_Table", "CREATE TABLE RoadRelay_Trip_Snapshot_Table (Trip_ID int IDENTITY(1,1) not NULL UNIQUE,Vehicle_ID int,Version_Number nvarchar(16),Trip_Extract_Date datetime,Trip_Data binary(8000),CONSTRAINT RoadRelay_Trip_Snapshot_Table_pk PRIMARY KEY (Trip_ID),CONSTRAINT fk_trip_snapshot_vehicle FOREIGN KEY (Vehicle_ID) REFERENCES RoadRelay_Vehicle_Table(Vehicle_ID));");
                newTablesListWithCreateQuery.Add("RoadRelay_Trip_Table", "CREATE TABLE RoadRelay_Trip_Table (Trip_ID int IDENTITY(1,1) not NULL UNIQUE,Vehicle_ID int,Version_Number nvarchar(16),Trip_Extract_Date datetime,Trip_Data varbinary(8000),CONSTRAINT RoadRelay_Trip_Table_pk PRIMARY KEY (Trip_ID),CONSTRAINT fk_trip_vehicle FOREIGN KEY (Vehicle_ID) REFERENCES RoadRelay_Vehicle_Table(Vehicle_ID));");
                newTablesListWithCreateQuery.Add("RoadRelay_Change_Report_Table", "CREATE TABLE RoadRelay_Change_Report_Table (FnP_ID int IDENTITY(1,1) not NULL UNIQUE,Vehicle_ID int,Version_Number nvarchar(16),FnP_Extract_Date datetime,FnP_Data varbinary(8000) NULL,CONSTRAINT RoadRelay_Change_Report_Table_pk PRIMARY KEY (FnP_ID),CONSTRAINT fk_Change_Report_vehicle FOREIGN KEY (Vehicle_ID) REFERENCES RoadRelay_Vehicle_Table(Vehicle_ID));");
                newTablesListWithCreateQuery.Add("Trip_Group_Table", "CREATE TABLE Trip_Group_Table (Group_Id int IDENTITY(1,1) not NULL,Group_Name nvarchar(100),Vehicle_Ids nvarchar(1000),CONSTRAINT Trip_group_Table_pk PRIMARY KEY (Group_ID));");
                newTablesListWithCreateQuery.Add("Trip_Template_Table", "CREATE TABLE Trip_Template_Table (Template_Id int IDENTITY(1,1) not NULL,Template_Name nvarchar(100),Template_Trip_Parameters nvarchar(1000),CONSTRAINT Trip_Template_Table_pk PRIMARY KEY (Template_Id));");
                newTablesListWithCreateQuery.Add("Duty_Cycle_Table", "CREATE TABLE Duty_Cycle_Table (Duty_Cycle_ID int IDENTITY(1,1) not NULL UNIQUE,Vehicle_ID int,Version_Number nvarchar(16),Duty_Cycle_Extract_Date datetime,Duty_Cycle_Data image,CONSTRAINT Duty_Cycle_Table_pk PRIMARY KEY (Duty_Cycle_ID),CONSTRAINT fk_Duty_Cycle_vehicle FOREIGN KEY (Vehicle_ID) REFERENCES Vehicle_Table(Vehicle_ID));");
                newTablesListWithCreateQuery.Add("AfterTreatment_Table", "CREATE TABLE AfterTreatment_Table (AfterTreatment_ID int IDENTITY(1,1) not NULL UNIQUE,Vehicle_ID int,Version_Number nvarchar(16),AfterTreatment_Extract_Date datetime,AfterTreatment_Data image,CONSTRAINT AfterTreatment_ID_pk PRIMARY KEY (AfterTreatment_ID),CONSTRAINT fk_AfterTreatment_vehicle FOREIGN KEY (Vehicle_ID) REFERENCES Vehicle_Table(Vehicle_ID));");
                newTablesListWithCreateQuery.Add("EngineSpecDatabase_EastAsia", "CREATE TABLE EngineSpecDatabase_EastAsia (Spec_Id int NOT NULL IDENTITY (1,1) PRIMARY KEY,Profile varbinary(1000) NULL,Parameters varbinary(8000) NULL,Spec_Info image NULL,Version nvarchar(16) NULL);");
                newTablesListWithCreateQuery.Add("EngineSpecDatabase_Mexico", "CREATE TABLE EngineSpecDatabase_Mexico (Spec_Id int NOT NULL IDENTITY (1,1) PRIMARY KEY,Profile varbinary(1000) NULL,Parameters varbinary(8000) NULL,Spec_Info image NULL,Version nvarchar(16) NULL);");
                newTablesListWithCreateQuery.Add("GearingSpecDatabase_China", "CREATE TABLE GearingSpecDatabase_China(Spec_Id int NOT NULL  IDENTITY (1,1) UNIQUE,Profile varbinary(1000) NULL,Gearing_Data varbinary(8000) NULL,Spec_Info varbinary(8000) NULL,Equipment_Data varbinary(8000) NULL,Version nvarchar(16) NULL,CONSTRAINT GearingSpecDatabase_China PRIMARY KEY (Spec_Id));");
                newTablesListWithCreateQuery.Add("GearingSpecDatabase_Brazil", "CREATE TABLE GearingSpecDatabase_Brazil(Spec_Id int NOT NULL  IDENTITY (1,1) UNIQUE,Profile varbinary(1000) NULL,Gearing_Data varbinary(8000) NULL,Spec_Info varbinary(8000) NULL,Equipment_Data varbinary(8000) NULL,Version nvarchar(16) NULL,CONSTRAINT GearingSpecDatabase_Brazil PRIMARY KEY (Spec_Id));");
                // This table has no identity column; ParamKey itself is the primary key.
                newTablesListWithCreateQuery.Add("Configuration", "CREATE TABLE Configuration(ParamKey nvarchar(50) PRIMARY KEY,ParamValue nvarchar(100) NULL);");
                return newTablesListWithCreateQuery;
            }
        }
    }
    /// <summary>
    /// Collects the paths of .sdf files found under a directory and all its subdirectories into one
    /// list, shared through a single instance created on first use.
    /// </summary>
    class DirectoryManager
    {
        /// <summary>
        /// Grows across calls and nothing here clears it, so searching the same tree twice lists
        /// each file twice.
        /// </summary>
        ArrayList SQLCeDatabases;
        static DirectoryManager objDirectoryManager;
        
        private DirectoryManager()
        {
            SQLCeDatabases = new ArrayList();
        }        
        
        /// <summary>
        /// Adds the directory's own .sdf files first, then recurses into each subdirectory, so
        /// results come out depth-first with a parent's files ahead of its children's. A path that
        /// does not exist returns without adding anything. Errors from GetFiles or GetDirectories,
        /// such as access being denied, are not caught.
        /// </summary>
        public void SearchDirectoryForSQLCeDatabases(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
                return;

            string[] files = Directory.GetFiles(directoryPath, "*.sdf");
            if (files.Length > 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    SQLCeDatabases.Add(files[i]);
                }
            }
            string[] dirPath = Directory.GetDirectories(directoryPath);
            foreach (string dir in dirPath)
            {
                SearchDirectoryForSQLCeDatabases(dir);
            }
        }
        public static DirectoryManager Instance
        {
            get
            {
                // Created on the first read; each later read returns the same instance and
                // therefore the same list.
                if (objDirectoryManager == null)
                    objDirectoryManager = new DirectoryManager();
                return objDirectoryManager;
            }
        }
        public ArrayList SQLCEDatabseList
        {
            get
            {
                // Returns the live list itself, so files added by later searches also show up
                // through a reference obtained earlier.
                return SQLCeDatabases;
            }
        }
    }
}
