/*
 * Drives the P4 wrapper against a fresh StandInDepot in each fact. Each test opens connections
 * with depot.Connect for the default client or for an extra workspace, sends raw commands through
 * Run, and checks the parsed results through FileState, FileMapping, Changelist and the
 * pending-changelist helpers. Several facts dispose one connection and open a new one between
 * steps, so a later check runs on its own connection after the earlier command has completed. Like
 * the fixture tests, the class is in the "Perforce depot" collection.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.SourceControl.Perforce;
using P4API;
using Xunit;

namespace LORVIVIO.Tests.SourceControlPerforce
{
    /// <summary>
    /// 006's jobs through its P4 class against a stand-in depot: connect, sync, edit, add, submit, describe.
    /// </summary>
    [Collection("Perforce depot")]
    public class P4JobTests
    {
        [Fact]
        public void Connect_WithoutTicket_LogsInWithPassword()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                // Logging out drops the ticket, so the next Connect can only succeed by logging in
                // with the password passed to it.
                using (P4 p4 = depot.Connect(StandInDepot.Client))
                    p4.Run("logout");
                using (P4 p4 = new P4 { Port = depot.Port, User = StandInDepot.User, Client = StandInDepot.Client })
                {
                    p4.Connect(StandInDepot.Password);
                    Assert.True(p4.IsValidConnection(true, true));
                }
            }
        }

        [Fact]
        public void Sync_OtherWorkspace_GetsSubmittedFile()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                // CreateWorkspace returns the new workspace's root directory, and the synced file
                // is read from disk under it.
                String root = depot.CreateWorkspace("other_ws");
                using (P4 p4 = depot.Connect("other_ws"))
                {
                    P4RecordSet synced = p4.Run("sync");
                    // The depot starts with one file, //depot/config.xml, holding "<config />". A
                    // first sync of a new workspace therefore reports exactly that path and writes
                    // exactly that content.
                    Assert.Equal(new[] { "//depot/config.xml" }, p4.ParseAndLogRecordSetForDepotFilename("sync", synced));
                    Assert.Equal("<config />", File.ReadAllText(Path.Combine(root, "config.xml")));
                }
            }
        }

        [Fact]
        public void Edit_OpensFileAndOtherWorkspaceSeesIt()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.CreateWorkspace("other_ws");
                // The file is opened in the default client, and the next two connections check it
                // from both sides: OpenAction in the same client and OtherOpen from other_ws.
                using (P4 p4 = depot.Connect(StandInDepot.Client))
                    p4.Run("edit", depot.ConfigFile);
                using (P4 p4 = depot.Connect(StandInDepot.Client))
                    Assert.Equal(FileAction.Edit, new FileState(p4, depot.ConfigFile).OpenAction);
                using (P4 p4 = depot.Connect("other_ws"))
                    Assert.True(FileState.Create(p4, "//depot/config.xml").Single().OtherOpen);
            }
        }

        /// <summary>
        /// A pending change submitted after a later one was made is renumbered; 006 reads the new number
        /// from the submit messages.
        /// </summary>
        [Fact]
        public void AddAndSubmit_RenumberedChangeIsRead()
        {
            using (StandInDepot depot = new StandInDepot())
            using (P4 p4 = depot.Connect(StandInDepot.Client))
            {
                String tool = Path.Combine(depot.WorkspaceRoot, "tools", "tool.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(tool));
                File.WriteAllText(tool, "tool");
                P4PendingChangelist pending = p4.CreatePendingChangelist("Add tool.");
                p4.Run("add", "-c", pending.Number.ToString(), tool);
                P4PendingChangelist later = p4.CreatePendingChangelist("Later change.");

                // The depot already holds change 1, so pending is 2 and later is 3. Submitting
                // pending after later exists renumbers it to 4, which is later.Number + 1.
                // GetSubmittedChangelistNumber reads that number from the records SubmitModified
                // returns.
                int submitted = p4.GetSubmittedChangelistNumber(pending.SubmitModified(p4));

                Assert.Equal(later.Number + 1, submitted);
                Assert.True(p4.Exists("//depot/tools/tool.txt"));
            }
        }

        [Fact]
        public void Describe_SubmittedChangeIsParsed()
        {
            using (StandInDepot depot = new StandInDepot())
            using (P4 p4 = depot.Connect(StandInDepot.Client))
            {
                // Deleting and submitting config.xml makes change 2 on top of the depot's initial
                // change 1. "changes" lists newest first, which is why the numbers are { 2, 1 }
                // and changes[0] is the delete.
                p4.Run("delete", depot.ConfigFile);
                p4.Run("submit", "-d", "Remove tools config.");

                Changelist[] changes = Changelist.CreateFromChangesRecords(p4, p4.Run("changes", "//depot/..."));

                Assert.Equal(new uint[] { 2, 1 }, changes.Select(c => c.Number));
                Assert.Equal(ChangelistState.Submitted, changes[0].Status);
                Assert.Equal("Remove tools config.", changes[0].Description);
                Assert.Equal(StandInDepot.User, changes[0].Username);
                Assert.Equal(new[] { "//depot/config.xml" }, changes[0].Files);
                Assert.False(p4.Exists("//depot/config.xml"));
            }
        }

        [Fact]
        public void FileMapping_ExcludedPathIsUnmapped()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                // A view line that starts with "-" excludes //depot/secret/..., so secret/a.txt
                // has no client mapping while config.xml keeps the default one.
                depot.CreateWorkspace("partial_ws", "-//depot/secret/... //{0}/secret/...");
                using (P4 p4 = depot.Connect("partial_ws"))
                {
                    FileMapping[] mappings = FileMapping.Create(p4, "//depot/config.xml", "//depot/secret/a.txt");
                    // Mapped is reported in the order the paths were passed to Create: true for
                    // config.xml, then false for the excluded file.
                    Assert.Equal(new[] { true, false }, mappings.Select(m => m.Mapped));
                }
            }
        }
    }
}
