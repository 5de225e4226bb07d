using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
namespace UpgradeDatabaseSQLCE
{
    #region LoggingManager class
    /// <summary>
    /// A singleton implementation of the Logging Manager. To use Logging Manager,
    /// first initialize it by calling the static InitializeLoggingManager method.
    /// Call the Log method of the class to record the logging messages.
    /// </summary>
    public class LoggingManager
    {
        /// <summary>
        /// Lock object for creating the singleton instance and for building and writing each entry
        /// </summary>
        private static object locker = typeof(LoggingManager);
        /// <summary>
        /// Holds only the entry being written. WriteLogToFile replaces it after every write, so
        /// nothing carries over between calls.
        /// </summary>
        StringBuilder m_LogContents = new StringBuilder();
        /// <summary>
        /// Each entry begins with this line break, so a new log file starts with an empty line.
        /// </summary>
        const string newLine = "\r\n";

        /// <summary>
        /// This log file name along with path
        /// </summary>
       
        static string logFileName = string.Empty;

        /// <summary>
        /// This back-up log file name along with path
        /// </summary>
        static string backupLogFileName = string.Empty;

        /// <summary>
        /// This is an instance of this singleton class. there can be only
        /// one instance of this per application. 
        /// </summary>
        static LoggingManager loggingManager;

        /// <summary>
        /// The minimum level of the messages that are logged.
        /// </summary>
       
        static LoggingLevels loggingLevel;

        /// <summary>
        /// Treated as a set of flags. BuildExceptionLog tests each flag on its own to decide which
        /// exception lines to write.
        /// </summary>
        static ExceptionDescriptionLevels exceptionDescriptionLevel;


        #region Properties

        public static LoggingLevels LoggingLevels
        {
            get { return loggingLevel; }
            set { loggingLevel = value; }
        }

        public static ExceptionDescriptionLevels ExceptionDescriptionLevel
        {
            get { return exceptionDescriptionLevel; }
            set { exceptionDescriptionLevel = value; }
        }


        #endregion


        /// <summary>
        /// Private so that the only instance is the one created by Logger.
        /// </summary>
        LoggingManager()
        {
        }

        #region LoggingManagerProperty
        public static LoggingManager Logger
        {
           get
            {
                // The lock makes sure that only one instance is created when several threads read
                // Logger for the first time.
                lock (locker)
                {
                    if (loggingManager == null)
                    {
                        loggingManager = new LoggingManager();
                    }
                }
                return loggingManager;
            }
        }

        #endregion
        
       
        /// <summary>
      /// Initialize the LoggingManager by setting the log file name and the backup log file name.
      /// <br></br><br><b>logFileDirectoryPath</b> - string - The directory path of the log file that is to be created</br>
      /// <br><b>applicationName</b> - string - The name of the application for which the log file is being created.The name of the log file is
      ///  <b>ApplicationName</b>_log.txt</br>
      /// </summary>
      
        public static void InitializeLoggingManager(string logFileDirectoryPath, string applicationName) 
        {
            // The directory has to exist before GetLogFile can create the log file inside it.
            if (!Directory.Exists(logFileDirectoryPath))
            {
                Directory.CreateDirectory(logFileDirectoryPath);
            }

            // The paths are joined with a backslash. For example, "Logs" and "Tool" give
            // "Logs\Tool_log.txt" and the backup "Logs\Tool_log.bak".
            logFileName = logFileDirectoryPath + "\\" + applicationName + "_log.txt";
            backupLogFileName = logFileDirectoryPath + "\\" + applicationName + "_log.bak";
        }
      
        /// <summary>
        /// This method logs a message into the log file
        /// <br></br><br><b>level</b> - LoggingLevels - The level of the message that has to be recorded</br>
        /// <br><b>message</b> - string - The message that has to be recorded</br>
        /// <br><b><exception> Cref="LoggingNotInitializedException"</exception></b>
        /// </summary>
       
        public void Log(LoggingLevels level, string message)
        {
            // An empty file name means InitializeLoggingManager has not been called yet.
            if (string.IsNullOrEmpty(logFileName))
            {
                throw new LoggingNotInitializedException();
            }

            // This depends on the numeric order of LoggingLevels. Messages below the configured
            // minimum are dropped without writing anything.
            if (level >= loggingLevel)
            {
                // The timestamp is year-month-day-hour.minute.second, with dots only between the
                // time parts. The entry is built in the shared buffer, so one thread at a time
                // builds and writes.
                lock (locker)
                {
                    m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "   " + level.ToString() + ":  " + message);
                    WriteLogToFile();
                }
            }
        }

        /// <summary>
        /// This method logs a message into the log file along with the message and description of the exception.
        /// <br></br><br><b>level</b> - LoggingLevels - The level of the message that has to be recorded</br>
        /// <br><b>exception</b> - Exception - The exception that has to be recorded</br>
        /// <br><b>message</b> - string - The message that has to be recorded</br>
        /// <br><b><exception> Cref="LoggingNotInitializedException"</exception></b>
        /// </summary>
       
        public void Log(LoggingLevels level, Exception exception, string message)
        {            
            if (string.IsNullOrEmpty(logFileName))
            {
                throw new LoggingNotInitializedException();
            }
            if (level >= loggingLevel)
            {
                lock (locker)
                {
                    m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "   " + level.ToString() + ":" + message);
                    BuildExceptionLog(exception);
                    WriteLogToFile();
                }
            }                     
        }

        public void Log(LoggingLevels level, Exception exception)
        {
            if (string.IsNullOrEmpty(logFileName))
            {
                throw new LoggingNotInitializedException();
            }
            if (level >= loggingLevel)
            {
                lock (locker)
                {
                    m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "   " + level.ToString());
                    BuildExceptionLog(exception);
                    WriteLogToFile();
                }
            }
        }

        /// <summary>
        /// Writes one line for each flag that is set, then always a separator line. The result is
        /// always true.
        /// </summary>
        bool BuildExceptionLog(Exception exceptiontolog)
        {
            // Name writes the exception's type name; the other details have lines of their own.
            if ((exceptionDescriptionLevel & ExceptionDescriptionLevels.Name) == ExceptionDescriptionLevels.Name)
                m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "         Name           : " + exceptiontolog.GetType().FullName);

            if (((exceptionDescriptionLevel & ExceptionDescriptionLevels.Description) == ExceptionDescriptionLevels.Description) && !string.IsNullOrEmpty(exceptiontolog.Message))
                m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "         Description    : " + exceptiontolog.Message.Trim());

            if ((exceptionDescriptionLevel & ExceptionDescriptionLevels.Source) == ExceptionDescriptionLevels.Source)
                m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "         Source         : " + exceptiontolog.Source);

            if ((exceptionDescriptionLevel & ExceptionDescriptionLevels.Target) == ExceptionDescriptionLevels.Target)
                m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "         Target         : " + exceptiontolog.TargetSite);

            if (((exceptionDescriptionLevel & ExceptionDescriptionLevels.StackTrace) == ExceptionDescriptionLevels.StackTrace) && (exceptiontolog.StackTrace != null))
                m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "   Stack Trace    : " + exceptiontolog.StackTrace.Trim());

            // GetInnerExceptionText starts from the inner exception and follows its chain; with no
            // inner exception the line is left empty.
            if ((exceptionDescriptionLevel & ExceptionDescriptionLevels.InnerException) == ExceptionDescriptionLevels.InnerException)
                m_LogContents.Append(newLine + DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.CurrentCulture) + "   Inner Excption : " + GetInnerExceptionText(exceptiontolog.InnerException));
           
            m_LogContents.Append(newLine + "-------------------------------------------------------------------");

            return true;
        }

        /// <summary>
        /// This method appends the log contents to the log file. When the log file
        /// exceeds 512 KBytes it is backed up and a new one is started.
        /// </summary>

        public void WriteLogToFile()
        {
            // Only IOException is swallowed, and a failed entry is lost rather than retried. Other
            // exceptions reach the caller, but the buffer is still cleared.
            StreamWriter logFile = null;

            try
            {
                logFile = GetLogFile();
                logFile.Write(m_LogContents);
            }
            catch (IOException) { } // IO errors while logging are ignored.

            finally
            {
                if (logFile != null)
                {
                    logFile.Close();
                }

                m_LogContents = new StringBuilder();
            }
        }

        /// <summary>
        /// Get the current Logfile or Create a new logFile if the file 
        /// size exceeds 512 KBytes or if we do not have a log file.It also creates a
        /// backup of the old log file in the backupLogFileName.The maximum size of the log file is 512 KBytes.
        /// </summary>

        static StreamWriter GetLogFile()
        {
            int Logsize;
            StreamWriter logFile = null;
            // 512 * 1024 = 524288 bytes.
            Logsize = 512 * 1024;

            if (File.Exists(logFileName))
            {
                FileInfo myFile = new FileInfo(logFileName);

                // The size is checked before writing. A file can therefore grow past the limit by
                // the entry that is written next.
                if(myFile.Length > Logsize)
                {
                    // Overwriting means only one backup is kept. Each rollover replaces the
                    // previous .bak file.
                    File.Copy(logFileName, backupLogFileName, true);                    
                    File.Delete(logFileName);
                }
                else 
                {
                    logFile = File.AppendText(logFileName);
                }
            }
            // This covers both a file that never existed and one that was just deleted by the
            // rollover above.
            if (!File.Exists(logFileName))
            {
                logFile = File.CreateText(logFileName);
            }
            
            return logFile;
        }

        /// <summary>
        /// To obtain the information regarding inner exception details
        /// </summary>
        /// <param name="ex">Exception Object</param>
        /// <returns></returns>
        string GetInnerExceptionText(Exception ex)
        {
            // Each level of the chain adds its own text after an "Inner Exception " prefix, until
            // InnerException is null.
            if (ex == null)
                return "";

            if (ex.InnerException == null)
                return ex.ToString();

            return ex.ToString() + newLine + "Inner Exception " + GetInnerExceptionText(ex.InnerException);
        }
    }
    #endregion
}
