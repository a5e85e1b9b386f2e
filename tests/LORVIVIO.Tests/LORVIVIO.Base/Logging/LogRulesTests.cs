/*
 * Tests the Log class and the log-file model directly, mostly with in-memory targets whose
 * captured LogMessage lists are checked for level, text and flags. Other tests round-trip LogFile
 * through a MemoryStream in each LogFileFormat and cap text loading with MaxMessageCount. The rest
 * drive the async and buffering target wrappers to see what reaches the wrapped target, and when.
 * CurrentLogLevel is shared with the rest of the collection, so a test that changes it restores it
 * in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Base.Logging.Targets;
using LORVIVIO.Services.Statistics.Clients;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;
using Xunit;
using LogFile = LORVIVIO.Base.Logging.Model.LogFile;

namespace LORVIVIO.Tests.Base.Logging
{
    /// <summary>
    /// The rules the logs and log files rest on: level filtering, error and warning flags,
    /// message formatting and codes, and the log file formats.
    /// </summary>
    [Collection("LogFactory")]
    public class LogRulesTests
    {
        /// <summary>
        /// A minimal message code with prefix "TST"; number 7 is expected to print as "TST0007",
        /// zero-padded to four digits.
        /// </summary>
        private sealed class TestCode : LoggableMessageCode
        {
            public TestCode(UInt16 number, LogLevel level, String format)
                : base("TST", number, level, format)
            {
            }
        }

        [Fact]
        public void TargetsFollowCurrentLevelUnlessOverridden()
        {
            Log log = new Log("filter");
            MemoryTarget followsLog = new MemoryTarget();
            // LogLevelOverride lets this target take Debug messages whatever the current level is.
            MemoryTarget debugTarget = new MemoryTarget { LogLevelOverride = LogLevel.Debug };
            log.AttachTarget(followsLog);
            log.AttachTarget(debugTarget);
            LogLevel saved = LogFactory.CurrentLogLevel;
            // At Profile level, a target without an override receives Profile, ProfileEnd and
            // Warning but not Debug, so Debug ranks below Profile and Warning above it.
            LogFactory.CurrentLogLevel = LogLevel.Profile;
            try
            {
                log.Debug("Detail.");
                log.Profile("Step.");
                log.ProfileEnd();
                log.Warning("Careful.");
            }
            finally
            {
                // Restored in finally because CurrentLogLevel is global.
                LogFactory.CurrentLogLevel = saved;
            }

            Assert.Equal(new[] { LogLevel.Profile, LogLevel.ProfileEnd, LogLevel.Warning }, followsLog.Messages.Select(m => m.Level).ToArray());
            // The target with the Debug override receives all four messages.
            Assert.Equal(4, debugTarget.Messages.Count);
        }

        [Fact]
        public void FlagsFollowLevelsAndEnabled()
        {
            Log log = new Log("flags");
            MemoryTarget target = new MemoryTarget();
            log.AttachTarget(target);

            // A disabled log neither forwards messages nor sets HasErrors.
            log.Enabled = false;
            log.Error("Ignored.");
            Assert.False(log.HasErrors);
            Assert.Empty(target.Messages);

            log.Enabled = true;
            // Logs at warning level and sets only HasWarnings; the message text is expected to
            // contain the exception's type and message, as in "System.InvalidOperationException:
            // oops".
            log.ToolExceptionAsWarning(new InvalidOperationException("oops"), "Recovered from {0}.", "x");
            Assert.True(log.HasWarnings);
            Assert.False(log.HasErrors);
            Assert.Contains("System.InvalidOperationException: oops", target.Messages.Single().Message);

            // ToolError is what sets HasErrors.
            log.ToolError("Failed.");
            Assert.True(log.HasErrors);
        }

        [Fact]
        public void MessagesAreFormattedAndCodesApplied()
        {
            Log log = new Log("format");
            MemoryTarget target = new MemoryTarget();
            log.AttachTarget(target);

            // EscapeMessage makes the braces literal, so the text survives formatting; the
            // unescaped text throws FormatException because "{not a format}" is read as a bad
            // format item.
            log.Message(Log.EscapeMessage("{not a format}"));
            Assert.Throws<FormatException>(() => log.Message("{not a format}"));
            // The code carries its own level and format: Warning with "Missing '{0}'." and "a.xml"
            // gives "Missing 'a.xml'." and sets HasWarnings.
            log.MessageCode(new TestCode(7, LogLevel.Warning, "Missing '{0}'."), "a.xml");

            Assert.Equal("{not a format}", target.Messages[0].Message);
            // The coded message sits at index 1, so the call that threw added nothing to the
            // target.
            LogMessage coded = target.Messages[1];
            Assert.Equal(LogLevel.Warning, coded.Level);
            Assert.Equal("Missing 'a.xml'.", coded.Message);
            Assert.Equal("TST0007", coded.MessageCode.ToString());
            Assert.True(log.HasWarnings);
        }

        [Fact]
        public void AsyncWrapperGoesOnAfterAMessageItsTargetCannotTake()
        {
            // The statistics client's profile session target, the wrapper's user, pops a sample
            // for each profile end.
            ProfileSession session = new ProfileSession { Samples = new List<ProfileSample>() };
            // The target type is not public, so it is looked up by name in the client assembly and
            // built through its non-public constructor taking the session.
            Type targetType = typeof(ProfileSessionContext<>).Assembly.GetType("LORVIVIO.Services.Statistics.Clients.ProfileSessionTarget");
            ILogTarget target = (ILogTarget)Activator.CreateInstance(targetType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { session }, null);
            // The Profile override lets Profile and ProfileEnd through whatever the current level
            // is.
            AsyncTargetWrapper wrapper = new AsyncTargetWrapper(target) { LogLevelOverride = LogLevel.Profile };
            Log log = new Log("profile");
            log.AttachTarget(wrapper);

            // An unmatched ProfileEnd the wrapped target cannot take; the wrapper must still
            // deliver the following pair, which yields exactly one sample with metric "Export.".
            log.ProfileEnd();
            log.Profile("Export.");
            log.ProfileEnd();
            // Shutdown is expected to drain the queue before the sample list is checked.
            wrapper.Shutdown();

            Assert.Equal("Export.", session.Samples.Single().Metric);
        }

        /// <summary>
        /// Two messages must survive Save and Load in each format: the first carries context,
        /// system context, code and timestamp, the second a task id of 12.
        /// </summary>
        [Theory]
        [InlineData(LogFileFormat.Xml)]
        [InlineData(LogFileFormat.Text)]
        [InlineData(LogFileFormat.Zip)]
        public void LogFileSavesAndLoadsEachFormat(LogFileFormat format)
        {
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5);
            LogFile file = new LogFile();
            // MessageCode("CFG", 1) is expected to print as "CFG0001" after loading.
            file.Messages.Add(new LogMessage(LogLevel.Warning, "ctx", "Check it.", new MessageCode("CFG", 1), time, "Build", "worker", null, null));
            file.Messages.Add(new LogMessage(LogLevel.Info, null, "Done.", null, time, null, null, 12, null));

            LogFile read;
            using (MemoryStream stream = new MemoryStream())
            {
                file.Save(stream, format);
                // Rewinds so that Load starts at the beginning of what Save wrote.
                stream.Position = 0;
                read = LogFile.Load(stream, new LogFileLoadOptions { Format = format });
            }

            Assert.Equal(2, read.Messages.Count);
            // Messages are found by level, so the test does not depend on the order in which a
            // format loads them.
            LogMessage first = read.Messages.Single(m => m.Level == LogLevel.Warning);
            Assert.Equal("Check it.", first.Message);
            Assert.Equal("ctx", first.Context);
            Assert.Equal("Build", first.SystemContext);
            Assert.Equal("CFG0001", first.MessageCode.ToString());
            Assert.Equal(time, first.Timestamp);
            Assert.Equal(12, read.Messages.Single(m => m.Level == LogLevel.Info).TaskId);
        }

        /// <summary>
        /// With MaxMessageCount 2 over three saved messages, only the first two are kept, in file
        /// order.
        /// </summary>
        [Fact]
        public void TextLogLoadsNoMoreThanTheMaximumMessageCount()
        {
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5);
            LogFile file = new LogFile();
            file.Messages.Add(new LogMessage(LogLevel.Error, null, "First.", null, time, null, null, null, null));
            file.Messages.Add(new LogMessage(LogLevel.Error, null, "Second.", null, time, null, null, null, null));
            file.Messages.Add(new LogMessage(LogLevel.Error, null, "Third.", null, time, null, null, null, null));

            LogFile read;
            using (MemoryStream stream = new MemoryStream())
            {
                file.Save(stream, LogFileFormat.Text);
                stream.Position = 0;
                read = LogFile.Load(stream, new LogFileLoadOptions { Format = LogFileFormat.Text, MaxMessageCount = 2 });
            }

            Assert.Equal(new[] { "First.", "Second." }, read.Messages.Select(m => m.Message).ToArray());
        }

        /// <summary>
        /// Setting FlushTimeout to zero after a non-zero value must stop timed flushing: only the
        /// error, listed in FlushOnMessageLevels, reaches the target during the wait, and the Info
        /// message arrives only at Shutdown.
        /// </summary>
        [Fact]
        public void BufferingWrapperStopsTimedFlushingAtAZeroTimeout()
        {
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5);
            MemoryTarget target = new MemoryTarget();
            BufferingTargetWrapper wrapper = new BufferingTargetWrapper(target);
            wrapper.FlushOnMessageLevels.Add(LogLevel.Error);
            wrapper.FlushTimeout = TimeSpan.FromMilliseconds(20);
            // If the 20 ms timer were still running, "Waiting." would be flushed during the sleep
            // below and the first assertion would fail.
            wrapper.FlushTimeout = TimeSpan.Zero;
            Assert.Equal(TimeSpan.Zero, wrapper.FlushTimeout);

            // The error flushes at once; the message after it waits for the next flush.
            wrapper.ProcessMessages(new LogMessage(LogLevel.Error, null, "Failed.", null, time, null, null, null, null));
            wrapper.ProcessMessages(new LogMessage(LogLevel.Info, null, "Waiting.", null, time, null, null, null, null));
            // 300 ms is fifteen times the earlier 20 ms timeout, long enough for a leftover timer
            // to fire.
            Thread.Sleep(300);
            Assert.Equal(new[] { "Failed." }, target.Messages.Select(m => m.Message).ToArray());

            // Shutdown flushes what is still buffered.
            wrapper.Shutdown();
            Assert.Equal(new[] { "Failed.", "Waiting." }, target.Messages.Select(m => m.Message).ToArray());
        }
    }
}
