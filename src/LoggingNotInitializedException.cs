using System;
namespace UpgradeDatabaseSQLCE
{
    /// <summary>
    /// This exception is thrown on calling the log method of the Logging Manager before it is initialized.
    /// </summary>
    [Serializable]
    public class LoggingNotInitializedException : LoggingException
    {
        /// <summary>
        /// The message comes from the resource key. If the resources are missing, it falls back to
        /// the key text.
        /// </summary>
        public LoggingNotInitializedException()
            : this(LoggingManagerExceptionResource.GetString("LoggingNotInitializedExceptionString"), null)
        {
        }

        public LoggingNotInitializedException(Exception innerException)
            : this(LoggingManagerExceptionResource.GetString("LoggingNotInitializedExceptionString"), innerException)
        {
        }

        public LoggingNotInitializedException(string message)
            : this(message, null)
        {
        }

        public LoggingNotInitializedException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Keeps the hiding Message property equal to the message passed to the base
            // constructor.
            Message = message;
        }
    }
}
