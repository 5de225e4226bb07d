/*
 * Checks LoggingManager's log file: filtering by minimum level, whole lines when two threads write
 * at once, the resource text of the exception raised before initialization, the move to a .bak
 * file past 512 KB, and one line per exception flag. The constructor initializes logging into a
 * temporary folder under the base name "Tool", so entries go to Tool_log.txt there. Dispose puts
 * both level settings back to None and deletes the folder. The settings are statics, so each test
 * starts from what the previous one's Dispose left.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace UpgradeDatabaseSQLCE.Tests
{
    public class LoggingManagerTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "LoggingManagerTests");

        public LoggingManagerTests()
        {
            LoggingManager.InitializeLoggingManager(folder, "Tool");
        }

        public void Dispose()
        {
            // Tests that set no level, such as the thread and rollover tests, log Info and find
            // the level at None.
            LoggingManager.LoggingLevels = LoggingLevels.None;
            LoggingManager.ExceptionDescriptionLevel = ExceptionDescriptionLevels.None;
            Directory.Delete(folder, true);
        }

        string ReadLog()
        {
            return File.ReadAllText(Path.Combine(folder, "Tool_log.txt"));
        }

        [Fact]
        public void LogWritesEntriesFromTheMinimumLevelUp()
        {
            LoggingManager.LoggingLevels = LoggingLevels.Warning;

            LoggingManager.Logger.Log(LoggingLevels.Info, "below the minimum");
            LoggingManager.Logger.Log(LoggingLevels.Error, "kept");

            string log = ReadLog();
            // Only the Error entry appears. Each entry starts with a line break, then a
            // yyyy-MM-dd-HH.mm.ss stamp, three spaces, the level and a colon.
            Assert.Matches(@"^\r\n\d{4}-\d{2}-\d{2}-\d{2}\.\d{2}\.\d{2}   Error:  kept$", log);
        }

        [Fact]
        public void LogFromTwoThreadsAtOnceKeepsEveryEntryWhole()
        {
            Thread[] threads = new Thread[2];
            for (int t = 0; t < threads.Length; t++)
            {
                // Declared inside the loop so each thread's lambda captures its own text;
                // capturing t would let both threads read its final value.
                string message = "thread " + t;
                threads[t] = new Thread(() =>
                {
                    for (int i = 0; i < 200; i++)
                    {
                        LoggingManager.Logger.Log(LoggingLevels.Info, message);
                    }
                });
            }
            foreach (Thread thread in threads)
            {
                thread.Start();
            }
            foreach (Thread thread in threads)
            {
                thread.Join();
            }

            // RemoveEmptyEntries drops the empty piece before each entry's leading line break,
            // leaving one element per entry.
            string[] lines = ReadLog().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // 2 threads × 200 entries = 400. A whole-line match on each shows no two writes ran
            // into one another.
            Assert.Equal(400, lines.Length);
            Assert.All(lines, line => Assert.Matches(@"^[0-9.-]+   Info:  thread [01]$", line));
        }

        [Fact]
        public void LogBeforeInitializeThrowsWithTheResourceText()
        {
            // A new application domain holds a LoggingManager that was never initialized.
            AppDomain domain = AppDomain.CreateDomain("Uninitialized", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The new domain has its own copy of LoggingManager's statics, never initialized
                // there. The message comes back through SetData and GetData.
                domain.DoCallBack(LogUninitialized);
                string expected = LoggingTextProvider.ResourceFile.GetString("LoggingNotInitializedExceptionString");
                // Guards against a missing resource: null would otherwise equal an unset "message"
                // slot.
                Assert.NotNull(expected);
                Assert.Equal(expected, domain.GetData("message"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs in the other domain. If no LoggingNotInitializedException is thrown, "message"
        /// stays unset and GetData returns null, failing the Equal.
        /// </summary>
        static void LogUninitialized()
        {
            try
            {
                LoggingManager.Logger.Log(LoggingLevels.Info, "too early");
            }
            catch (LoggingNotInitializedException ex)
            {
                AppDomain.CurrentDomain.SetData("message", ex.Message);
            }
        }

        [Fact]
        public void LogOver512KBMovesToTheBackupAndStartsANewLog()
        {
            // 512 × 1024 + 1 = 524,289 ASCII characters, one byte past 512 KB when written as
            // UTF-8.
            string full = new string('x', 512 * 1024 + 1);
            File.WriteAllText(Path.Combine(folder, "Tool_log.txt"), full);

            LoggingManager.Logger.Log(LoggingLevels.Info, "after the rollover");

            // The backup must hold the old content unchanged, and the new log only the one new
            // entry.
            Assert.Equal(full, File.ReadAllText(Path.Combine(folder, "Tool_log.bak")));
            Assert.Matches(@"^\r\n[0-9.-]+   Info:  after the rollover$", ReadLog());
        }

        [Fact]
        public void LogWritesOneLineForEachExceptionFlag()
        {
            LoggingManager.ExceptionDescriptionLevel = ExceptionDescriptionLevels.Name | ExceptionDescriptionLevels.Description | ExceptionDescriptionLevels.Source
                | ExceptionDescriptionLevels.Target | ExceptionDescriptionLevels.StackTrace | ExceptionDescriptionLevels.InnerException;
            Exception outer = null;
            try
            {
                throw new InvalidOperationException("outer failure", new ArgumentException("inner failure"));
            }
            catch (InvalidOperationException ex)
            {
                outer = ex;
            }

            LoggingManager.Logger.Log(LoggingLevels.Error, outer, "failed");

            string[] lines = ReadLog().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // 1 message line + 6 flag lines + a closing line of 67 dashes = 8.
            Assert.Equal(8, lines.Length);
            Assert.EndsWith("   Error:failed", lines[0]);
            Assert.EndsWith("Name           : System.InvalidOperationException", lines[1]);
            Assert.EndsWith("Description    : outer failure", lines[2]);
            // The exception's Source is the assembly it was thrown from, here the test assembly.
            Assert.EndsWith("Source         : UpgradeDatabaseSQLCE.Tests", lines[3]);
            Assert.EndsWith("Target         : Void LogWritesOneLineForEachExceptionFlag()", lines[4]);
            // The exception was thrown and caught in this method, so its trace is one frame; Trim
            // removes the leading spaces it carries.
            Assert.EndsWith("Stack Trace    : " + outer.StackTrace.Trim(), lines[5]);
            Assert.EndsWith("Inner Excption : System.ArgumentException: inner failure", lines[6]);
            Assert.Equal(new string('-', 67), lines[7]);
        }
    }
}
