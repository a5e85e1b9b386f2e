/*
 * Universal log files are written either through LogFactory or by hand as raw XML. They are then
 * read back by UniversalLogListener, which fills DataTable rows, and by UniversalLogFileListener,
 * which fills a message buffer. LogFactory is static shared state, so the test that uses it shuts
 * it down before and after initialising it on a temporary folder. The xUnit collection keeps it
 * from running alongside other LogFactory tests. The other tests cover a malformed file, which
 * keeps the messages before the fault and reports the failure. They also cover an empty file,
 * which is skipped, and a followed file, which gains only newly flushed messages.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Tests.Base.Logging;
using LORVIVIO.UniversalLog;
using Xunit;

namespace LORVIVIO.Tests.UniversalLog
{
    /// <summary>
    /// The universal log viewer's reading side: universal log files written by LogFactory are
    /// read by the listeners, and followed as they grow.
    /// </summary>
    [Collection("LogFactory")]
    public class UniversalLogListenerTests
    {
        /// <summary>
        /// Writes a universal log file through LogFactory with the given messages logged by the
        /// action, and returns its path.
        /// </summary>
        private static String WriteLog(String directory, String name, Action<IUniversalLog> logMessages)
        {
            // The log and its file share one name; the file is attached to the log, so the
            // action's messages reach it.
            IUniversalLog log = LogFactory.CreateUniversalLog(name);
            IUniversalLogFile file = LogFactory.CreateUniversalLogFile(name, log);
            logMessages(log);
            // The file is closed before its path is returned, so the listeners open it only after
            // writing has finished.
            LogFactory.CloseUniversalLogFile(file);
            return (file.Filename);
        }

        [Fact]
        public void ListenersReadMessagesWrittenByLogFactory()
        {
            using (TempDirectory dir = new TempDirectory())
            {
                // Shutting down first discards whatever an earlier test left, so Initialize places
                // this test's files in the temporary folder.
                LogFactory.ApplicationShutdown();
                LogFactory.Initialize(dir.Path, false);
                try
                {
                    String filename = WriteLog(dir.Path, "export", log =>
                    {
                        // The arguments are formatted into the text before it is stored; the rows
                        // expect "Exported 2 maps.".
                        log.MessageCtx("Maps", "Exported {0} maps.", 2);
                        log.WarningCtx("Maps", "Map {0} is empty.", "testbed");
                        // This message has no context, so its row carries
                        // UniversalLogFile.DefaultContext.
                        log.Error("Export failed.");
                    });

                    UniversalLogListener listener = new UniversalLogListener(new[] { filename });
                    DataRow[] rows = listener.Logs.Rows.Cast<DataRow>().ToArray();
                    Assert.False(listener.HasErrors);
                    Assert.Equal(new[] { "message", "warning", "error" }, rows.Select(r => (String)r["Type"]).ToArray());
                    Assert.Equal(new[] { "Exported 2 maps.", "Map testbed is empty.", "Export failed." }, rows.Select(r => (String)r["Message"]).ToArray());
                    Assert.Equal(new[] { "Maps", "Maps", UniversalLogFile.DefaultContext }, rows.Select(r => (String)r["Context"]).ToArray());
                    // Every row records the full path of the file it came from.
                    Assert.All(rows, r => Assert.Equal(filename, r["Filename"]));

                    // The in-memory listener tags each message with the file's name as its source.
                    UniversalLogFileListener fileListener = new UniversalLogFileListener(filename);
                    Assert.False(fileListener.HasErrors);
                    // A message logged with MessageCtx comes back at LogLevel.Info.
                    Assert.Equal(new[] { LogLevel.Info, LogLevel.Warning, LogLevel.Error }, fileListener.Buffer.Select(m => m.Level).ToArray());
                    Assert.All(fileListener.Buffer, m => Assert.Equal("export", m.Source));
                }
                finally
                {
                    LogFactory.ApplicationShutdown();
                }
            }
        }

        [Fact]
        public void UnreadableFileIsReportedAsParseError()
        {
            using (TempDirectory dir = new TempDirectory())
            {
                // The second message has a timestamp that does not parse, and the file is cut off
                // after it.
                String filename = Path.Combine(dir.Path, "broken.ulog");
                // The context and ulog elements are never closed, and the warning's timestamps are
                // words. Parsing therefore fails after the first message.
                File.WriteAllText(filename, "<ulog><context name=\"Build\">" +
                    "<error timestamp=\"2026-01-02T03:04:05\" timestamp_ticks=\"639029462450000000\">Failed</error>" +
                    "<warning timestamp=\"yesterday\" timestamp_ticks=\"yesterday\">Slow</warning>");

                UniversalLogListener listener = new UniversalLogListener(new[] { filename });
                Assert.True(listener.HasErrors);
                // Only the message read before the fault is kept.
                Assert.Equal("Failed", listener.Logs.Rows.Cast<DataRow>().Single()["Message"]);
                // The failure becomes its own row, and its context names the file by its name
                // alone, not by its path.
                DataRow error = listener.LoggedErrors.Rows.Cast<DataRow>().Single();
                Assert.Equal("File Parsing Error: broken.ulog", error["Context"]);
                Assert.Equal("error", error["Type"]);

                UniversalLogFileListener fileListener = new UniversalLogFileListener(filename);
                Assert.True(fileListener.HasErrors);
                Assert.Equal("Failed", fileListener.Buffer.Single().Message);
                Assert.Equal("File Parsing Error: broken.ulog", fileListener.ParseErrors.Single().Context);
            }
        }

        [Fact]
        public void EmptyFileIsSkippedAndTheFilesAfterItAreLoaded()
        {
            using (TempDirectory dir = new TempDirectory())
            {
                String empty = Path.Combine(dir.Path, "empty.ulog");
                File.WriteAllText(empty, String.Empty);
                String filename = Path.Combine(dir.Path, "build.ulog");
                File.WriteAllText(filename, "<ulog><context name=\"Build\">" +
                    "<error timestamp=\"2026-01-02T03:04:05\">Failed</error></context></ulog>");

                // The empty file comes first, so loading must carry on past it to reach
                // build.ulog. HasErrors stays false, so an empty file does not count as a parse
                // error.
                UniversalLogListener listener = new UniversalLogListener(new[] { empty, filename });
                Assert.False(listener.HasErrors);
                Assert.Equal("Failed", listener.Logs.Rows.Cast<DataRow>().Single()["Message"]);
            }
        }

        [Fact]
        public void WatchedFileAddsOnlyNewMessages()
        {
            using (TempDirectory dir = new TempDirectory())
            {
                String filename = Path.Combine(dir.Path, "live.ulog");
                // The file is written directly, not through LogFactory, so this test touches no
                // shared state.
                UniversalLogFile target = new UniversalLogFile(filename, FileMode.Create, FlushMode.Default);
                LORVIVIO.Base.Logging.UniversalLog log = new LORVIVIO.Base.Logging.UniversalLog("live", true);
                log.AttachTarget(target);
                log.Message("First.");
                // Flushing puts "First." on disk before the listener opens the file.
                target.Flush();

                // The second argument makes the listener follow the file, which the rest of the
                // test relies on.
                UniversalLogListener listener = new UniversalLogListener(filename, true);
                Assert.Single(listener.Logs.Rows);

                Thread.Sleep(20);
                log.Message("Second.");
                target.Flush();

                // This waits up to ten seconds for the listener to notice the appended message.
                DateTime deadline = DateTime.UtcNow.AddSeconds(10);
                while (listener.Logs.Rows.Count < 2 && DateTime.UtcNow < deadline)
                    Thread.Sleep(50);
                // This extra wait lets any further rows arrive, so the exact comparison fails if
                // "First." is read a second time.
                Thread.Sleep(300);
                Assert.Equal(new[] { "First.", "Second." },
                    listener.Logs.Rows.Cast<DataRow>().Select(r => (String)r["Message"]).ToArray());
            }
        }
    }
}
