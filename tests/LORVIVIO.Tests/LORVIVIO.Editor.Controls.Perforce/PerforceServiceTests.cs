/*
 * Exercises PerforceService against a StandInDepot that each test creates and disposes. The tests
 * cover creating changelists, opening files for edit or add, submitting, cancelling a sync,
 * reverting and deleting changelists. Each test calls SetToolsEnvironment before building the
 * service with no arguments, and some tests check the outcome through a separate connection that
 * runs p4 commands directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVIVIO.Editor.Controls.Perforce;
using LORVIVIO.Interop.Perforce;
using LORVIVIO.Tests.SourceControlPerforce;
using Xunit;

namespace LORVIVIO.Tests.EditorControlsPerforce
{
    /// <summary>
    /// 055's PerforceService against a stand-in depot, with P4PORT, P4USER and P4CLIENT pointing at it.
    /// </summary>
    [Collection("Perforce depot")]
    public class PerforceServiceTests
    {
        [Fact]
        public void EditFiles_IntoNewChangelist_SubmitsEditAndAdd()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                PerforceService service = new PerforceService();
                String added = Path.Combine(depot.WorkspaceRoot, "levels.xml");
                // levels.xml exists only in the workspace, not in the depot, so EditFiles has to
                // open it for add rather than edit.
                File.WriteAllText(added, "<levels />");

                int changelistId = service.CreateChangelist("Tools data edit");
                service.EditFiles(new[] { depot.ConfigFile, added }, changelistId, true);
                // Only the file opened for edit counts as checked out, so the added file is
                // missing from the result.
                Assert.Equal(new[] { depot.ConfigFile }, service.GetCheckedOutFiles(new[] { depot.ConfigFile, added }));

                File.WriteAllText(depot.ConfigFile, "<config edited=\"true\" />");
                service.SubmitChangelist(changelistId);
                // The submitted edit moves config.xml to revision 2, and levels.xml gets its first
                // revision. Results come in the order the paths were passed.
                Assert.Equal(new[] { 2, 1 }, service.GetFileMetaData(new[] { depot.ConfigFile, added }).Select(m => m.HeadRevision));
            }
        }

        [Fact]
        public void CancelSync_WhileTheSyncRuns_StopsIt()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                PerforceService service = new PerforceService();

                // The loop below keeps calling CancelSync until the task ends, so a cancel lands
                // at whatever point the sync has reached.
                Task<PerforceService.CLAndErrorReportObject> sync = Task.Run(() =>
                    service.GetLatestWithOptionsAndReturnChangelistNumber(PerforceFileSpec.LocalSpecList(new[] { depot.ConfigFile }), true));
                // The user cancels at some moment while it runs.
                while (!sync.IsCompleted)
                    service.CancelSync();

                // A changelist number of 0 is the result the test expects from a cancelled sync.
                Assert.Equal(0, sync.Result.CLNumber);
            }
        }

        [Fact]
        public void Revert_FullySpecifiedFiles_RevertsEveryFile()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                PerforceService service = new PerforceService();
                String added = Path.Combine(depot.WorkspaceRoot, "levels.xml");
                File.WriteAllText(added, "<levels />");
                service.EditFiles(new[] { depot.ConfigFile, added }, service.CreateChangelist("Tools data edit"), true);

                // Each spec gives the workspace, depot and local path of one file, so the revert
                // covers both the edited file and the added file.
                service.Revert(new IPerforceFileSpec[] {
                    new PerforceFileSpec("//tools_ws/config.xml", "//depot/config.xml", depot.ConfigFile),
                    new PerforceFileSpec("//tools_ws/levels.xml", "//depot/levels.xml", added) });

                using (var p4 = depot.Connect(StandInDepot.Client))
                {
                    // opened lists the files open in the workspace, so no records means both files
                    // were reverted.
                    Assert.Empty(p4.Run("opened").Records);
                }
            }
        }

        [Fact]
        public void TryToDeleteChangelist_KeepsChangelistWithFiles()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                PerforceService service = new PerforceService();
                int empty = service.CreateChangelist("Nothing yet");
                int withFiles = service.CreateChangelist("Config edit");
                service.EditFiles(new[] { depot.ConfigFile }, withFiles, false);

                service.TryToDeleteChangelist(empty);
                service.TryToDeleteChangelist(withFiles);

                using (var p4 = depot.Connect(StandInDepot.Client))
                {
                    // The change field comes back as text, hence ToString on the id. Only the
                    // changelist holding files is still pending.
                    Assert.Equal(new[] { withFiles.ToString() },
                        p4.Run("changes", "-s", "pending").Records.Select(r => r.Fields["change"]));
                }
            }
        }
    }
}
