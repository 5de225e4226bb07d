/*
 * Bit flags choosing which parts of an exception to describe, combined by bitwise OR.
 */
using System;

namespace UpgradeDatabaseSQLCE
{
    #region ExceptionDescriptionLevels enum
    [Flags]
    public enum ExceptionDescriptionLevels
    {
        None = 0,
        Name = 1,
        Description = 2,
        Source = 4,
        Target = 8,
        /// <summary>
        /// Each value is one bit, so Name | StackTrace is 17.
        /// </summary>
        StackTrace = 16,
        InnerException = 32
    }
    #endregion
}
