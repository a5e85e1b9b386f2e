/*
 * Uses the static TechArtPerforce methods against a StandInDepot. The test writes a file into the
 * workspace, adds it in a new pending changelist and submits it. It then reads back the file's
 * state, checks the connection and prints revision 1 to another local file.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.SourceControlPerforce;
using Xunit;
using TechArtPerforce = LORVIVIO.TechArt.SourceControl.Perforce;

namespace LORVIVIO.Tests.TechArtSourceControl
{
    /// <summary>
    /// The shared connection of 157's Perforce class, made from the tools configuration and the
    /// P4PORT/P4USER/P4CLIENT settings, against a stand-in depot.
    /// </summary>
    [Collection("Perforce depot")]
    public class PerforceTests
    {
        [Fact]
        public void AddedFileIsSubmittedInItsPendingChangelistAndPrintsToAFile()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                // RS_TOOLSROOT is pointed at ToolsRoot.Directory, so the tools configuration the
                // shared connection is made from is the one there.
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
                String file = Path.Combine(depot.WorkspaceRoot, "rig.txt");
                File.WriteAllText(file, "rig");

                int changelist = TechArtPerforce.CreatePendingChangelist("Rig update");
                // The file is added as binary in the changelist just created, and that changelist
                // is then submitted.
                TechArtPerforce.Add(changelist, FileCoreType.Binary, file);
                TechArtPerforce.Submit(changelist);

                // Single asserts that exactly one state comes back for the one path. A first
                // submit gives head revision 1 with action Add.
                FileState state = TechArtPerforce.GetFileState(file).Single();
                Assert.Equal(1, state.HeadRevision);
                Assert.Equal(FileAction.Add, state.HeadAction);
                Assert.True(TechArtPerforce.IsValidConnection());

                String printed = Path.Combine(depot.WorkspaceRoot, "printed.txt");
                // "#1" selects revision 1 of the depot file, and its contents are written to the
                // local path given first.
                TechArtPerforce.PrintFile(printed, "//depot/rig.txt#1");
                Assert.Equal("rig", File.ReadAllText(printed));
            }
        }
    }
}
