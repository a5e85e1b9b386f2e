/*
 * Tests PerforceSession against a StandInDepot. Each test sets up a workspace, points the process
 * environment at the depot through OpenSession, and calls the session's queries, sync, edit and
 * submit. Two log targets act on the log line that marks a command's start, so a test can act in
 * the middle of a command: DepotBusyWhenCommandStarts takes the depot's lock file and cancels, and
 * ActionWhenCommandStarts runs nested session calls on the thread that holds the connection. Tests
 * that wait on other threads use bounded waits, so a hang fails the test and does not block the
 * run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.TechArt.Interop.Perforce;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.SourceControlPerforce;
using Xunit;

namespace LORVIVIO.Tests.TechArtInteropPerforce
{
    /// <summary>
    /// 150's Perforce session, made by its PerforceClient from the tools configuration, against a stand-in depot
    /// (P4PORT, P4USER and P4CLIENT name the depot and workspace).
    /// </summary>
    [Collection("Perforce depot")]
    public class PerforceSessionTests
    {
        /// <summary>
        /// Environment variables apply to the whole process, so the shared "Perforce depot"
        /// collection keeps xUnit from running these tests at the same time as others that set
        /// them.
        /// </summary>
        private static PerforceSession OpenSession(StandInDepot depot, String client, ILog log = null)
        {
            // Sets the depot's tools environment before P4CLIENT and before building the client,
            // because PerforceClient reads its settings from ToolsRoot.Config when it is created.
            depot.SetToolsEnvironment();
            Environment.SetEnvironmentVariable("P4CLIENT", client);
            PerforceClient perforceClient = new PerforceClient(ToolsRoot.Config, "LORVIVIO.Tests");
            // Without a log the session writes to NullLog.Default, so the tests that need no log
            // target pass none.
            return perforceClient.CreateSession(log ?? NullLog.Default);
        }

        /// <summary>
        /// When the session starts the given command, another process takes the depot (its lock file) and the caller
        /// cancels; the depot is free again half a second later.
        /// </summary>
        private sealed class DepotBusyWhenCommandStarts : LogTargetBase
        {
            private readonly String _start;
            private readonly String _port;
            private readonly CancellationTokenSource _cancellation;
            /// <summary>
            /// Still null until the first matching message, and it then blocks any further trigger,
            /// so the lock is taken only once.
            /// </summary>
            private Task _release;

            public DepotBusyWhenCommandStarts(String start, String port, CancellationTokenSource cancellation)
                : base(true, false, false)
            {
                _start = start;
                _port = port;
                _cancellation = cancellation;
            }

            protected override void ProcessMessageCore(LogMessageEventArgs args)
            {
                // The log target fires only on messages that start with the given command-start
                // text, and only the first time.
                if (null != _release || !args.Message.StartsWith(_start))
                    return;
                // CreateNew with FileShare.None takes the depot's server.lock only if no such file
                // exists yet; DeleteOnClose removes the file when the stream is disposed.
                FileStream held = new FileStream(Path.Combine(_port, "server.lock"), FileMode.CreateNew, FileAccess.Write,
                    FileShare.None, 1, FileOptions.DeleteOnClose);
                // Cancels only after the lock is held, so the command meets a busy depot and a
                // cancelled token at once.
                _cancellation.Cancel();
                // Half a second later the stream is disposed, which deletes the lock file and
                // frees the depot for the command that is waiting.
                _release = Task.Delay(500).ContinueWith(delay => held.Dispose());
            }
        }

        /// <summary>
        /// When the session starts the given command, runs the given action once on the same thread, which holds the
        /// connection.
        /// </summary>
        private sealed class ActionWhenCommandStarts : LogTargetBase
        {
            private readonly String _start;
            private readonly Action _action;
            /// <summary>
            /// Set before the action runs, so log lines from the action's own commands cannot start
            /// it again.
            /// </summary>
            private bool _done;

            public ActionWhenCommandStarts(String start, Action action)
                : base(true, false, false)
            {
                _start = start;
                _action = action;
            }

            protected override void ProcessMessageCore(LogMessageEventArgs args)
            {
                if (_done || !args.Message.StartsWith(_start))
                    return;
                _done = true;
                // Runs inside the logging call for the command start, so the nested session calls
                // happen while the outer command is still running.
                _action();
            }
        }

        [Fact]
        public void Exists_IdleTimeoutRunsOutWhileTheConnectionIsHeld_NextCommandReturns()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.CreateWorkspace("other_ws");
                Log log = new Log("session");
                PerforceSession session = OpenSession(depot, "other_ws", log);
                // 100 ms is far shorter than the 500 ms pause in the action, so the idle timer is
                // sure to run out while the connection is held.
                session.IdleDisconnectTimeout = TimeSpan.FromMilliseconds(100);
                log.AttachTarget(new ActionWhenCommandStarts("Starting command [FSTAT]", () =>
                {
                    session.Exists("//depot/config.xml");
                    // That command's idle timeout runs out while this thread still holds the connection.
                    Thread.Sleep(500);
                    session.Exists("//depot/config.xml");
                }));

                // The outer Exists runs on a pool thread, so a deadlock between nested calls and
                // the idle disconnect shows up as a failed Wait and does not hang the test.
                Task<bool> exists = Task.Run(() => session.Exists("//depot/config.xml"));

                // Thirty seconds is only an upper bound; the check is that the outer call and its
                // nested calls all return.
                Assert.True(exists.Wait(TimeSpan.FromSeconds(30)), "The commands did not return.");
                Assert.True(exists.Result);
            }
        }

        [Fact]
        public void Sync_OtherWorkspace_BringsItOnLatest()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                String root = depot.CreateWorkspace("other_ws");
                PerforceSession session = OpenSession(depot, "other_ws");

                // Exists asks the server, so it gives true before anything is synced and false for
                // a path the depot lacks.
                Assert.True(session.Exists("//depot/config.xml"));
                Assert.False(session.Exists("//depot/missing.xml"));
                // A new workspace has nothing synced yet, so the depot file cannot be on latest.
                Assert.False(session.OnLatest("//depot/config.xml"));
                session.Sync("//depot/config.xml");

                Assert.Equal("<config />", File.ReadAllText(Path.Combine(root, "config.xml")));
                // After Sync the file is in the workspace root with its depot content, and
                // OnLatest now holds.
                Assert.True(session.OnLatest("//depot/config.xml"));
            }
        }

        [Fact]
        public void Sync_CancelledWhileTheDepotIsBusy_ReturnsOnlyOnceItsCommandIsOver()
        {
            using (StandInDepot depot = new StandInDepot())
            using (CancellationTokenSource cancellation = new CancellationTokenSource())
            {
                String root = depot.CreateWorkspace("other_ws");
                Log log = new Log("session");
                // The log target is attached before the session is opened, so it sees the SYNC
                // command's start line.
                log.AttachTarget(new DepotBusyWhenCommandStarts("Starting command [SYNC]", depot.Port, cancellation));
                PerforceSession session = OpenSession(depot, "other_ws", log);

                try
                {
                    // The token is cancelled while the depot is locked; the call may fail with an
                    // AggregateException, which the catch below accepts.
                    session.Sync("//depot/config.xml", cancellationToken: cancellation.Token);
                }
                catch (AggregateException)
                {
                    // A command that the server cancels fails; the stand-in server runs it to its end.
                }

                // The sync command ran once the depot was free, before the call returned.
                Assert.Equal("<config />", File.ReadAllText(Path.Combine(root, "config.xml")));
            }
        }

        [Fact]
        public void GetFileCount_FolderWithSubmittedFilesNobodyOpened_CountsThem()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.CreateWorkspace("other_ws");
                PerforceSession session = OpenSession(depot, "other_ws");

                // The count covers the whole depot path; the test depot holds one submitted file,
                // config.xml, which nobody has opened.
                Assert.Equal(1, session.GetFileCount("//depot/..."));
            }
        }

        [Fact]
        public void PendingChangelistExists_UnknownNumber_IsFalse()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.CreateWorkspace("other_ws");
                PerforceSession session = OpenSession(depot, "other_ws");

                // 99 is not a pending changelist in the test depot; the call returns false and
                // does not throw.
                Assert.False(session.PendingChangelistExists(99));
            }
        }

        [Fact]
        public void Edit_LocalPathUnderDepotFolder_OpensTheDepotFileThatIsSubmittedWithItsDescription()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                // The session maps a workspace root to "//", so depot "//depot/..." lies in "<root>/depot/...".
                String root = depot.CreateWorkspace("art_ws", "//depot/... //{0}/depot/...");
                PerforceSession session = OpenSession(depot, "art_ws");
                session.Sync("//depot/config.xml");
                // Syncing does not open a file, so the file is not yet opened for edit.
                Assert.False(session.OpenedForEdit("//depot/config.xml"));

                String local = Path.Combine(root, "depot", "config.xml");
                // Edit takes the local file path, not the depot path; the session maps it to the
                // depot file through the workspace view.
                session.Edit(local);

                // A separate connection to the same workspace checks on the server that the file
                // is really open.
                using (var p4 = depot.Connect("art_ws"))
                {
                    // Single also checks that the Edit call opened exactly one file.
                    P4API.P4Record opened = p4.Run("opened").Records.Single();
                    Assert.Equal("//depot/config.xml", opened["depotFile"]);
                    Assert.Equal("edit", opened["action"]);
                }
                Assert.True(session.OpenedForEdit("//depot/config.xml"));

                File.WriteAllText(local, "<config art=\"1\" />");
                // Creates a pending changelist, moves the opened file into it and submits it; the
                // returned number is then used to read back its description.
                int submitted = session.CreatePendingChangelistReopenAndSubmit("//depot/config.xml", "Art config");
                Assert.Equal("Art config", session.GetChangelist(submitted).Description);
                // After the submit the file is no longer open for edit.
                Assert.False(session.OpenedForEdit("//depot/config.xml"));
            }
        }
    }
}
