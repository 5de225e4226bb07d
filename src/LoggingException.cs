using System;
namespace UpgradeDatabaseSQLCE
{
    #region LoggingException class
    /// <summary>
    /// This exception if thrown whenever a LoggingMgr returns an exception.
    /// </summary>
    [Serializable]
    public class LoggingException : Exception
    {
        /// <summary>
        /// Message hides Exception.Message. Through a LoggingException reference you get this
        /// field, and through an Exception reference the base message. Only the constructor sets
        /// both to the same text.
        /// </summary>
        string m_Message;

        /// <summary>
        /// Gets or sets Message.
        /// </summary>
        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        #region LoggingException Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public LoggingException()
            : this(LoggingManagerExceptionResource.GetString("LoggingExceptionMessageString"), null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LoggingException(Exception innerException)
            : this(LoggingManagerExceptionResource.GetString("LoggingExceptionMessageString"), innerException)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LoggingException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LoggingException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Stored separately so the hiding Message property returns the constructor's text.
            m_Message = message;
        }
        #endregion
    }
    #endregion
}
