/*
 * Runs the P4 wrapper's jobs against a depot that each test builds and disposes. The tests connect
 * with and without a password login callback, then cover sync, edit, add, submit, describe, file
 * mapping and P4Batch. Open sets process-wide environment variables and writes a config file
 * naming the client into the workspace root, so the wrapper picks up client, port and user without
 * arguments. The collection attribute keeps these tests from running in parallel with each other.
 * The last two tests check parsing and hashing helpers without a depot.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Interop.Perforce;
using LORVIVIO.Interop.Perforce.Commands;
using LORVIVIO.Tests.SourceControlPerforce;
using Perforce.P4;
using Xunit;

namespace LORVIVIO.Tests.InteropPerforce
{
    /// <summary>
    /// 064's jobs through its P4 class (P4API.NET) against a stand-in depot: connect, sync, edit, add, submit,
    /// describe, file mapping and command batches.
    /// </summary>
    [Collection("Perforce depot")]
    public class P4JobTests
    {
        /// <summary>
        /// Shared by every P4 built in this class.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// 064's P4 on a workspace: P4CLIENT from a P4CONFIG file in its root, port and user from the environment.
        /// </summary>
        private static P4 Open(StandInDepot depot, String client, String root, Func<P4, bool> passwordLogin = null)
        {
            // SetToolsEnvironment supplies port and user, and P4CONFIG names the file that sets
            // the client.
            depot.SetToolsEnvironment();
            Environment.SetEnvironmentVariable("P4CONFIG", "p4config.txt");
            File.WriteAllText(Path.Combine(root, "p4config.txt"), "P4CLIENT=" + client + Environment.NewLine);
            P4 p4 = new P4(passwordLogin, "LORVIVIO.Tests", new P4Config(root), Timeout);
            // Every caller needs a live connection, so a failure stops the test here.
            Assert.True(p4.Connect());
            return p4;
        }

        [Fact]
        public void Connect_ExpiredTicket_AsksForPasswordLogin()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                // Logging out invalidates the stored ticket, so the next connection must log in
                // again.
                using (var p4 = depot.Connect(StandInDepot.Client))
                    p4.Run("logout");
                bool asked = false;
                // The assignment yields true, so the callback always records the call and then
                // logs in with the password.
                using (P4 p4 = Open(depot, StandInDepot.Client, depot.WorkspaceRoot, p => (asked = true) && p.Login(StandInDepot.Password)))
                {
                    Assert.True(asked);
                    Assert.Equal(StandInDepot.Client, p4.ClientName);
                    Assert.True(p4.IsConnectionValid());
                }
            }
        }

        [Fact]
        public void Connect_ExpiredTicketWithoutLogin_IsRefused()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                using (var p4 = depot.Connect(StandInDepot.Client))
                    p4.Run("logout");
                depot.SetToolsEnvironment();
                // There is no callback, so nothing can renew the ticket.
                using (P4 p4 = new P4(null, Timeout))
                {
                    Assert.False(p4.Connect());
                    // Commands on the refused connection throw rather than returning an empty
                    // result.
                    Assert.Throws<P4Exception>(() => p4.Run(P4CommandOp.Sync));
                }
            }
        }

        [Fact]
        public void Sync_OtherWorkspace_GetsSubmittedFile()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                // This second workspace has never synced, so sync must bring down the file already
                // in the depot.
                String root = depot.CreateWorkspace("other_ws");
                using (P4 p4 = Open(depot, "other_ws", root))
                {
                    P4CommandResult result = p4.Run(P4CommandOp.Sync);
                    // There is one tagged record per synced file, and config.xml is the only one.
                    Assert.Equal("//depot/config.xml", result.TaggedOutput.Single()["depotFile"]);
                    Assert.Equal("<config />", File.ReadAllText(Path.Combine(root, "config.xml")));
                }
            }
        }

        [Fact]
        public void Edit_FileMetaDataShowsEdit()
        {
            using (StandInDepot depot = new StandInDepot())
            using (P4 p4 = Open(depot, StandInDepot.Client, depot.WorkspaceRoot))
            {
                p4.Run(P4CommandOp.Edit, depot.ConfigFile);
                // Metadata looked up by local path shows the file open for edit in this workspace.
                FileMetaData data = p4.Repository.GetFileMetaData(
                    DefaultOptions.GetDefaultFileMetaDataCmdOptions(GetFileMetadataCmdFlags.None),
                    new FileSpec(new LocalPath(depot.ConfigFile), null)).Single();
                Assert.Equal(FileAction.Edit, data.Action);
            }
        }

        [Fact]
        public void AddSubmitDescribe_ChangeHoldsAddedFile()
        {
            using (StandInDepot depot = new StandInDepot())
            using (P4 p4 = Open(depot, StandInDepot.Client, depot.WorkspaceRoot))
            {
                String tool = Path.Combine(depot.WorkspaceRoot, "tools", "tool.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(tool));
                File.WriteAllText(tool, "tool");
                p4.Run(P4CommandOp.Add, tool);
                // The change number is in the last tagged record of submit's output.
                String change = p4.Run(P4CommandOp.Submit, "-d", "Add tool.").TaggedOutput.Last()["submittedChange"];

                // Describe -s returns per-file fields with an index suffix; index 0 is the only
                // file.
                TaggedObject described = p4.Run(P4CommandOp.Describe, "-s", change).TaggedOutput.Single();
                Assert.Equal("Add tool.", described["desc"]);
                Assert.Equal("//depot/tools/tool.txt", described["depotFile0"]);
                Assert.Equal("add", described["action0"]);
            }
        }

        [Fact]
        public void FileMapping_ExcludedPathIsUnmapped()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                // The leading minus leaves the private directory unmapped in this client's view.
                String root = depot.CreateWorkspace("mapped_ws", "-//depot/private/... //{0}/private/...");
                using (P4 p4 = Open(depot, "mapped_ws", root))
                {
                    FileMapping[] mappings = FileMapping.Create(p4, Path.Combine(root, "private", "a.txt"), Path.Combine(root, "b.txt"));
                    // Results keep the order of the paths given: the private file is unmapped and
                    // b.txt is mapped.
                    Assert.Equal(new[] { false, true }, mappings.Select(m => m.Mapped));
                    Assert.Equal("//depot/b.txt", mappings[1].DepotFilename);
                }
            }
        }

        /// <summary>
        /// Commands added one after another with the same switches run as one command.
        /// </summary>
        [Fact]
        public void Batch_SameCommandsAreMergedAndRun()
        {
            using (StandInDepot depot = new StandInDepot())
            using (P4 p4 = Open(depot, StandInDepot.Client, depot.WorkspaceRoot))
            {
                String[] files = { Path.Combine(depot.WorkspaceRoot, "a.txt"), Path.Combine(depot.WorkspaceRoot, "b.txt") };
                foreach (String file in files)
                    File.WriteAllText(file, file);
                using (P4Batch batch = new P4Batch(p4, "add"))
                {
                    // Two adds with the same switches return the same command, so both files merge
                    // into one add.
                    Assert.Equal(batch.Add(P4CommandOp.Add, files[0]), batch.Add(P4CommandOp.Add, files[1]));
                    Assert.True(batch.Execute(P4BatchExecutionMode.StopOnError));
                }
                Assert.Equal(2, p4.Run(P4CommandOp.Opened).TaggedOutput.Count);
            }
        }

        /// <summary>
        /// In ContinueOnError mode a failed command leaves the later commands to run.
        /// </summary>
        [Fact]
        public void Batch_ContinueOnError_RunsCommandsAfterAFailure()
        {
            using (StandInDepot depot = new StandInDepot())
            using (P4 p4 = Open(depot, StandInDepot.Client, depot.WorkspaceRoot))
            {
                String file = Path.Combine(depot.WorkspaceRoot, "a.txt");
                File.WriteAllText(file, "a");
                using (P4Batch batch = new P4Batch(p4, "mixed"))
                {
                    batch.Add(P4CommandOp.Describe, "-s", "999");
                    batch.Add(P4CommandOp.Add, file);
                    // Describe of change 999 fails, so Execute reports false, yet the add after it
                    // still runs.
                    Assert.False(batch.Execute(P4BatchExecutionMode.ContinueOnError));
                }
                Assert.Equal("//depot/a.txt", p4.Run(P4CommandOp.Opened).TaggedOutput.Single()["depotFile"]);
            }
        }

        /// <summary>
        /// The server sends dates as seconds since 1970.
        /// </summary>
        [Fact]
        public void TaggedDate_IsReadAsUnixSeconds()
        {
            TaggedObject record = new TaggedObject { { "time", "1500000000" } };

            // 1500000000 / 86400 is 17361 whole days with 9600 seconds left over, which is 2 h 40
            // min, matching the UTC time expected.
            Assert.Equal(new DateTime(2017, 7, 14, 2, 40, 0, DateTimeKind.Utc), TaggedObjectParser.GetDateTimeField(record, "time"));
        }

        /// <summary>
        /// A UTF-16 file without a byte order mark is hashed whole.
        /// </summary>
        [Fact]
        public void FileDigest_Utf16WithoutByteOrderMark_KeepsTheFirstCharacters()
        {
            String file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            // Encoding.Unicode.GetBytes writes no byte order mark, so the file is six raw UTF-16
            // bytes.
            byte[] content = System.Text.Encoding.Unicode.GetBytes("abc");
            File.WriteAllBytes(file, content);
            try
            {
                // The expected hash covers all six bytes, so the digest must not drop the first
                // characters while looking for a mark.
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                    Assert.Equal(md5.ComputeHash(content), FileDigest.GetFileHash(file, BaseFileType.UTF16));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
