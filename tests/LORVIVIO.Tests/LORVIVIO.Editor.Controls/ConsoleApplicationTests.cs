/*
 * Checks the console application bases through small subclasses: a command registered by name, a
 * main supplied as a delegate, and an asset pipeline step that logs an error. Each test calls Run
 * with an argument array and checks the returned exit code, which is 0 for success and 1 for every
 * failure shown here. It also checks what actually ran. The "LogFactory" collection keeps these
 * tests from running in parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Editor.Controls;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// The console application bases: command line handling, console commands and scripts,
    /// and the exit code.
    /// </summary>
    [Collection("LogFactory")]
    public class ConsoleApplicationTests
    {
        /// <summary>
        /// An interactive console application that records the console commands it runs.
        /// </summary>
        private sealed class RecordingConsoleApplication : RsBasicInteractiveConsoleApplication
        {
            public RecordingConsoleApplication()
            {
                // The handler joins the arguments with "|" so that a test can see how the command
                // line was split into words.
                this.RegisterConsoleCommand("greet", (command, arguments) => this.Calls.Add(String.Join("|", arguments)), "Greets.");
            }

            public List<string> Calls { get; } = new List<string>();
        }

        /// <summary>
        /// A console application whose main method the test provides.
        /// </summary>
        private sealed class DelegateConsoleApplication : RsConsoleApplication
        {
            /// <summary>
            /// Supplies the exit code, or throws, in place of real work.
            /// </summary>
            private readonly Func<int> _main;

            public DelegateConsoleApplication(Func<int> main)
            {
                this._main = main;
            }

            public bool MainRan { get; private set; }

            /// <summary>
            /// Records that the main body was reached before returning. Tests use this to tell
            /// whether an option such as -help stopped the run first.
            /// </summary>
            protected override int ConsoleMain()
            {
                this.MainRan = true;
                return this._main();
            }
        }

        /// <summary>
        /// An asset pipeline application whose work logs an error.
        /// </summary>
        private sealed class FailingPipelineApplication : RsAssetPipelineConsoleApplication
        {
            protected override void AssetPipelineMain()
            {
                this.Log.Error("The asset could not be processed.");
            }
        }

        [Fact]
        public void CommandOptionRunsTheCommandWithQuotedArgumentsKeptWhole()
        {
            RecordingConsoleApplication app = new RecordingConsoleApplication();

            // The quoted name counts as one argument, so the handler sees two words: the full name
            // and "again".
            int exitCode = app.Run(new[] { "-command", "greet \"Bob Smith\" again" });

            Assert.Equal(0, exitCode);
            Assert.Equal(new[] { "Bob Smith|again" }, app.Calls);
        }

        [Fact]
        public void ScriptSkipsCommentsAndStopsAtExit()
        {
            string script = Path.Combine(Path.GetTempPath(), "051-console-" + Guid.NewGuid().ToString("N") + ".txt");
            // Lines starting with "#" or "//" are skipped and "exit" ends the script, so of the
            // three greet lines only "first" runs.
            File.WriteAllLines(script, new[] { "# a comment", "greet first", "// greet skipped", "exit", "greet never" });
            try
            {
                RecordingConsoleApplication app = new RecordingConsoleApplication();

                // A bare argument is taken as a script path, so no -script option is needed.
                int exitCode = app.Run(new[] { script });

                Assert.Equal(0, exitCode);
                Assert.Equal(new[] { "first" }, app.Calls);
            }
            finally
            {
                File.Delete(script);
            }
        }

        [Fact]
        public void UnknownCommandFailsTheRun()
        {
            RecordingConsoleApplication app = new RecordingConsoleApplication();

            // An unregistered command fails the run with exit code 1 and calls no handler.
            Assert.Equal(1, app.Run(new[] { "-command", "no-such-command" }));
            Assert.Empty(app.Calls);
        }

        [Fact]
        public void MissingScriptFileFailsTheRun()
        {
            RecordingConsoleApplication app = new RecordingConsoleApplication();

            // A fresh GUID name in the temp directory gives a script path that does not exist.
            int exitCode = app.Run(new[] { "-script", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) });

            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void HelpShowsUsageWithoutRunningMain()
        {
            DelegateConsoleApplication app = new DelegateConsoleApplication(() => 5);

            // -help succeeds with 0 even though the main would have returned 5, because the main
            // is never called.
            Assert.Equal(0, app.Run(new[] { "-help" }));
            Assert.False(app.MainRan);
        }

        [Fact]
        public void ExceptionFromMainGivesExitCodeOne()
        {
            DelegateConsoleApplication app = new DelegateConsoleApplication(() => { throw new InvalidOperationException("boom"); });

            // The exception does not escape Run; it becomes exit code 1 instead.
            Assert.Equal(1, app.Run(new string[0]));
            Assert.True(app.MainRan);
        }

        [Fact]
        public void LoggedErrorFailsAnAssetPipelineRun()
        {
            FailingPipelineApplication app = new FailingPipelineApplication();

            // The pipeline main returns normally, so the failure comes only from the error it
            // logged.
            Assert.Equal(1, app.Run(new string[0]));
        }
    }
}
