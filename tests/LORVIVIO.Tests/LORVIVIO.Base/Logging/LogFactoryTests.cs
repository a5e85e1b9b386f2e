/*
 * Tests the process-wide LogFactory through its public calls. Each test shuts logging down,
 * initialises it into a fresh temporary folder, writes through universal logs or the console
 * target, shuts down again, and reads the written .ulog files back with LogFile.Load to check
 * levels, text and context. The application log, its filename and its targets are shared by every
 * test in the collection. So each test ends with ApplicationShutdown, often in a finally block, to
 * let the next one start clean. TempDirectory supplies the per-test folders and removes them on
 * dispose.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using Xunit;
using LogFile = LORVIVIO.Base.Logging.Model.LogFile;

namespace LORVIVIO.Tests.Base.Logging
{
    /// <summary>
    /// The jobs of LogFactory: universal log files, the application log, the console target and
    /// the first commit's NUnit fixture. LogFactory is process wide, so these run one at a time.
    /// </summary>
    [Collection("LogFactory")]
    public class LogFactoryTests
    {
        /// <summary>
        /// Expects a universal log file under root/subfolder/name.ulog that keeps both messages in
        /// order, with their formatted text and system context, and ignores messages sent after it
        /// is closed.
        /// </summary>
        [Fact]
        public void UniversalLogFileIsWrittenAndReadBack()
        {
            using (TempDirectory dir = new TempDirectory())
            {
                // Shutting down before Initialize drops any application log left by an earlier
                // test; InitialisationWhileTheApplicationLogIsSetUpKeepsIt shows that Initialize
                // alone would keep the old setup.
                LogFactory.ApplicationShutdown();
                LogFactory.Initialize(dir.Path, false);
                try
                {
                    IUniversalLog log = LogFactory.CreateUniversalLog("job");
                    // The file is tied to log, so what log writes from here on goes into
                    // process_1.ulog.
                    IUniversalLogFile file = LogFactory.CreateUniversalLogFile("process_1", log, "automation");
                    // MessageCtx records "Build" as the system context; formatting "Built {0}
                    // assets." with 3 gives "Built 3 assets." at Info level.
                    log.MessageCtx("Build", "Built {0} assets.", 3);
                    log.Error("Missing {0}.", "a.txt");
                    // Closing comes before reading back, since the assertions below expect both
                    // messages to be in the file.
                    LogFactory.CloseUniversalLogFile(file);

                    Assert.Equal(Path.Combine(dir.Path, "automation", "process_1.ulog"), file.Filename);
                    LogFile read = LogFile.Load(file.Filename);
                    Assert.Equal(new[] { LogLevel.Info, LogLevel.Error }, read.Messages.Select(m => m.Level).ToArray());
                    Assert.Equal("Built 3 assets.", read.Messages[0].Message);
                    Assert.Equal("Build", read.Messages[0].SystemContext);
                    Assert.Equal("Missing a.txt.", read.Messages[1].Message);
                    // ContainsErrors reads the file by name and is true here because of the Error
                    // message.
                    Assert.True(UniversalLogFile.ContainsErrors(file.Filename));

                    // Closed files take no more messages.
                    log.Error("After close.");
                    Assert.Equal(2, LogFile.Load(file.Filename).Messages.Count);
                }
                finally
                {
                    // Runs even when an assertion fails, so the shared factory does not carry this
                    // test's log into later tests.
                    LogFactory.ApplicationShutdown();
                }
            }
        }

        /// <summary>
        /// Both the application log and the static Log class must write into the file named by
        /// ApplicationLogFilename, and that name must be cleared by shutdown.
        /// </summary>
        [Fact]
        public void ApplicationLogFileGetsApplicationAndStaticLogMessages()
        {
            using (TempDirectory dir = new TempDirectory())
            {
                LogFactory.ApplicationShutdown();
                LogFactory.Initialize(dir.Path, false);
                // Captured now because ApplicationLogFilename is null after ApplicationShutdown,
                // as the last assertion checks.
                String filename = LogFactory.ApplicationLogFilename;
                LogFactory.ApplicationLog.Warning("Low on {0}.", "disk");
                // The static Log is expected to reach the same application log file, at Info
                // level.
                Log.Log__Message("From the static log.");
                LogFactory.ApplicationShutdown();

                Assert.StartsWith(dir.Path, filename);
                LogFile read = LogFile.Load(filename);
                Assert.Contains(read.Messages, m => m.Level == LogLevel.Warning && m.Message == "Low on disk.");
                Assert.Contains(read.Messages, m => m.Level == LogLevel.Info && m.Message == "From the static log.");
                // A Warning alone does not make ContainsErrors true.
                Assert.False(UniversalLogFile.ContainsErrors(filename));
                Assert.Null(LogFactory.ApplicationLogFilename);
            }
        }

        /// <summary>
        /// A second Initialize with another root, while an application log exists, must keep the
        /// first log file and write nothing into the new root; only after shutdown does Initialize
        /// take the new root.
        /// </summary>
        [Fact]
        public void InitialisationWhileTheApplicationLogIsSetUpKeepsIt()
        {
            using (TempDirectory dir = new TempDirectory())
            using (TempDirectory other = new TempDirectory())
            {
                LogFactory.ApplicationShutdown();
                LogFactory.Initialize(dir.Path, false);
                String filename = LogFactory.ApplicationLogFilename;
                IUniversalLog log = LogFactory.CreateUniversalLog("sync");
                // Profile writes "Syncing" as a message that is found in the file below;
                // ProfileEnd closes that timing.
                log.Profile("Syncing");
                // As a library that sets up logging for itself does.
                LogFactory.Initialize(other.Path, false);
                log.Message("Synced.");
                log.ProfileEnd();
                Assert.Equal(filename, LogFactory.ApplicationLogFilename);
                LogFactory.ApplicationShutdown();

                LogFile read = LogFile.Load(filename);
                Assert.Contains(read.Messages, m => m.Message == "Syncing");
                Assert.Contains(read.Messages, m => m.Message == "Synced.");
                // No file may appear anywhere under the second root, subfolders included.
                Assert.Empty(Directory.GetFiles(other.Path, "*", SearchOption.AllDirectories));

                // After the shutdown, logging is set up anew.
                LogFactory.Initialize(other.Path, false);
                Assert.StartsWith(other.Path, LogFactory.ApplicationLogFilename);
                LogFactory.ApplicationShutdown();
            }
        }

        /// <summary>
        /// Console.Out and Console.Error are redirected to StringWriters to check that info and
        /// profile output go to standard output and errors go only to standard error.
        /// </summary>
        [Fact]
        public void ConsoleTargetWritesToOutputAndErrors()
        {
            TextWriter oldOut = Console.Out;
            TextWriter oldError = Console.Error;
            StringWriter output = new StringWriter();
            StringWriter error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                IUniversalLog log = LogFactory.CreateUniversalLog("console");
                // The console target is attached after the log was created, and the log is still
                // expected to reach it.
                LogFactory.CreateApplicationConsoleLogTarget();
                log.Message("Hello {0}", "console");
                // An empty ProfileContext block is expected to print a "'Step' took:" line when it
                // is disposed.
                using (new ProfileContext(log, "Step"))
                {
                }
                log.Error("Broken");
                // Shutdown happens inside try, so the real writers are restored only after the
                // target has finished writing to the StringWriters.
                LogFactory.ApplicationShutdown();
            }
            finally
            {
                // Console is process wide, so the original writers must be put back for other
                // tests.
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }

            Assert.Contains("[info] Hello console", output.ToString());
            Assert.Contains("'Step' took:", output.ToString());
            Assert.Contains("[error] Broken", error.ToString());
            Assert.DoesNotContain("Broken", output.ToString());
        }

        /// <summary>
        /// A ProfileEnd with no Profile before it must not stop the console target from writing
        /// later messages.
        /// </summary>
        [Fact]
        public void ConsoleTargetGoesOnAfterAMessageItCannotWrite()
        {
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                IUniversalLog log = LogFactory.CreateUniversalLog("console");
                LogFactory.CreateApplicationConsoleLogTarget();
                log.ProfileEnd();
                log.Message("After the unmatched end");
                LogFactory.ApplicationShutdown();
            }
            finally
            {
                Console.SetOut(oldOut);
            }

            Assert.Contains("[info] After the unmatched end", output.ToString());
        }

        /// <summary>
        /// Runs two methods of LORVIVIO.Base.Test.LoggingTest directly under xUnit; the finally
        /// shutdown keeps whatever logging they leave set up from reaching later tests.
        /// </summary>
        [Fact]
        public void FirstCommitNUnitFixture()
        {
            LORVIVIO.Base.Test.LoggingTest fixture = new LORVIVIO.Base.Test.LoggingTest();
            try
            {
                fixture.TestLogFactory();
                fixture.TestConsoleLog();
            }
            finally
            {
                LogFactory.ApplicationShutdown();
            }
        }
    }

    /// <summary>
    /// A fresh directory under the temporary folder, deleted afterwards.
    /// </summary>
    internal sealed class TempDirectory : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form (32 hex digits, no dashes) gives each instance its own folder name
        /// under the temporary path.
        /// </summary>
        public String Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "logtests_" + Guid.NewGuid().ToString("N"));

        public TempDirectory()
        {
            Directory.CreateDirectory(this.Path);
        }

        public void Dispose()
        {
            // Deletes recursively; an IOException, such as one from a file still held open, is
            // swallowed so that cleanup does not fail the test.
            try { Directory.Delete(this.Path, true); } catch (IOException) { }
        }
    }
}
