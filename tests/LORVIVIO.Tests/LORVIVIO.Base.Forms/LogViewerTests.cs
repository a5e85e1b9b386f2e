using System;
using LORVIVIO.Base.Logging;
using Xunit;

namespace LORVIVIO.Tests.Base.Forms
{
    /// <summary>
    /// The WinForms add-on's log viewer control takes a log's messages as one of its targets.
    /// The test project has no WinForms reference, so the control is made and read through
    /// reflection.
    /// </summary>
    [Collection("LogFactory")]
    public class LogViewerTests
    {
        [Fact]
        public void LoggerShowsMessagesOfTheLogItIsAttachedTo()
        {
            ILogTarget viewer = (ILogTarget)Activator.CreateInstance(typeof(LORVIVIO.Base.Forms.Logging.uiGenericLogger), new object[] { false });
            Func<String> text = () => ((String)viewer.GetType().GetProperty("Text").GetValue(viewer)).Replace("\r\n", "\n");
            try
            {
                Log log = new Log("viewer");
                log.AttachTarget(viewer);
                viewer.LogLevelOverride = LogLevel.Debug;
                log.Message("Loaded {0} files.", 3);
                log.Warning("Slow disk.");
                log.Error("Missing a.txt.");
                log.Debug("Not shown by this control.");

                Assert.Equal("Info: Loaded 3 files.\nWarning: Slow disk.\nError: Missing a.txt.\n", text());
                Assert.True((bool)viewer.GetType().GetProperty("HasErrors").GetValue(viewer));

                // A target's level override keeps out the messages below it.
                viewer.LogLevelOverride = LogLevel.Warning;
                log.Message("Hidden.");
                log.Warning("Shown.");
                Assert.EndsWith("Error: Missing a.txt.\nWarning: Shown.\n", text());
            }
            finally
            {
                ((IDisposable)viewer).Dispose();
            }
        }
    }
}
