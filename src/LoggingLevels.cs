/*
 * Logging levels as bit flags, so they combine by bitwise OR: Info | Error is 9.
 */
namespace UpgradeDatabaseSQLCE
{
    [System.Flags]
    public enum LoggingLevels
    {
        None = 0,
        Info = 1,
        Debug = 2,
        Warning = 4,
        Error = 8,
        Fatal = 16,
    }
}
