/*
 * Drives a PerforceSession against a throwaway StandInDepot. Each test creates a workspace, then
 * points the tools environment and P4CLIENT at it, then opens a session through PerforceClient. It
 * then checks what the session reports against files on disk or against a second, direct
 * connection to the depot. The depot settings are process-wide environment variables, so the
 * "Perforce depot" collection keeps tests in that collection from running at the same time.
 */
using System;
using System.IO;
using System.Linq;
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
        /// The order matters: SetToolsEnvironment comes first, then P4CLIENT is overwritten with
        /// the workspace under test, and only then are PerforceClient and its session made. That
        /// way the named workspace is the one in place when they are created.
        /// </summary>
        private static PerforceSession OpenSession(StandInDepot depot, String client)
        {
            depot.SetToolsEnvironment();
            Environment.SetEnvironmentVariable("P4CLIENT", client);
            PerforceClient perforceClient = new PerforceClient(ToolsRoot.Config, "LORVIVIO.Tests");
            return perforceClient.CreateSession(NullLog.Default);
        }

        [Fact]
        public void Sync_OtherWorkspace_BringsItOnLatest()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                String root = depot.CreateWorkspace("other_ws");
                PerforceSession session = OpenSession(depot, "other_ws");

                // Exists is checked for a depot file that is present and for one that is not.
                // OnLatest starts false because the freshly created workspace has synced nothing.
                Assert.True(session.Exists("//depot/config.xml"));
                Assert.False(session.Exists("//depot/missing.xml"));
                Assert.False(session.OnLatest("//depot/config.xml"));
                session.Sync("//depot/config.xml");

                // With the default workspace mapping, //depot/config.xml lands directly under the
                // workspace root, so the synced text can be read from root/config.xml.
                Assert.Equal("<config />", File.ReadAllText(Path.Combine(root, "config.xml")));
                Assert.True(session.OnLatest("//depot/config.xml"));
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
                Assert.False(session.OpenedForEdit("//depot/config.xml"));

                // Edit is given the local path, not the depot path. The assertions below therefore
                // check that the session resolves it back to //depot/config.xml.
                String local = Path.Combine(root, "depot", "config.xml");
                session.Edit(local);

                // A separate connection as art_ws reads the server's own "opened" list, so the
                // open is confirmed without relying on the session's answer.
                using (var p4 = depot.Connect("art_ws"))
                {
                    P4API.P4Record opened = p4.Run("opened").Records.Single();
                    Assert.Equal("//depot/config.xml", opened["depotFile"]);
                    Assert.Equal("edit", opened["action"]);
                }
                Assert.True(session.OpenedForEdit("//depot/config.xml"));

                File.WriteAllText(local, "<config art=\"1\" />");
                // The returned number is the submitted changelist, which lets its description be
                // read back. After the submit, the file is no longer open for edit.
                int submitted = session.CreatePendingChangelistReopenAndSubmit("//depot/config.xml", "Art config");
                Assert.Equal("Art config", session.GetChangelist(submitted).Description);
                Assert.False(session.OpenedForEdit("//depot/config.xml"));
            }
        }
    }
}
