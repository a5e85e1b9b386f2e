using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CAT;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.SourceControlPerforce;
using P4API;
using Xunit;

namespace LORVIVIO.Tests.Cat
{
    /// <summary>
    /// The Submit button's work on a stand-in depot, with a workspace rooted at toolsroot's project.
    /// </summary>
    [Collection("Perforce depot")]
    public class SourceControlTests
    {
        [Fact]
        public void NewApprovalFileIsAddedAndSubmitted()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
                projectConfig.branch = ToolsRoot.Config.Projects.Single().Branches["dev"];
                String assetsNg = Path.Combine(projectConfig.branch.Project.RootDirectory, "assets_ng");
                // The workspace's root and view must be saved before submit runs, so that the
                // approval file lies inside the workspace and maps into //depot.
                using (P4 p4 = depot.Connect("cat_ws"))
                {
                    P4Form client = p4.Fetch_Form("client", "cat_ws");
                    client["Root"] = projectConfig.branch.Project.RootDirectory;
                    client.ArrayFields["View"] = new[] { "//depot/... //cat_ws/..." };
                    p4.Save_Form(client);
                }
                // Submit finds the workspace through P4CLIENT, because the test passes it no other
                // way.
                Environment.SetEnvironmentVariable("P4CLIENT", "cat_ws");
                try
                {
                    new CutInfo().saveApprovalFile(new Dictionary<String, CutDef> { { "mission_01", new CutDef("mission_01") { isApproved = true } } });

                    Assert.True(sourceControl.submit());
                    using (P4 p4 = depot.Connect("cat_ws"))
                        Assert.Equal("1", p4.Run("fstat", CutInfo.ApprovalFilename)[0]["headRev"]);
                }
                finally
                {
                    if (Directory.Exists(assetsNg))
                        Directory.Delete(assetsNg, true);
                }
            }
        }
    }
}
