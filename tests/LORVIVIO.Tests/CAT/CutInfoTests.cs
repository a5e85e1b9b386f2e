/*
 * Round-trips cutscene approval through the approval file. Saving writes each cutscene's flag, and
 * reading sets every flag in a dictionary from the file, overwriting the value held in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CAT;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.Cat
{
    /// <summary>
    /// The approval file of toolsroot's project (assets_ng/cuts/CutsceneApproval.xml), removed
    /// again by the test.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class CutInfoTests
    {
        [Fact]
        public void ApprovalStateIsSavedAndReadBackByCutsceneName()
        {
            // The approval file and the assets_ng folder cleaned up below both lie under this
            // branch's project root.
            projectConfig.branch = ToolsRoot.Config.Projects.Single().Branches["dev"];
            String assetsNg = Path.Combine(projectConfig.branch.Project.RootDirectory, "assets_ng");
            try
            {
                CutInfo info = new CutInfo();
                Dictionary<String, CutDef> saved = new Dictionary<String, CutDef>
                {
                    { "mission_01", new CutDef("mission_01") { isApproved = true } },
                    { "mission_02", new CutDef("mission_02") },
                };
                info.saveApprovalFile(saved);
                Assert.True(File.Exists(CutInfo.ApprovalFilename));

                // A cutscene new to the list, and one approved in memory only, read as unapproved.
                Dictionary<String, CutDef> read = new Dictionary<String, CutDef>
                {
                    { "mission_01", new CutDef("mission_01") },
                    { "mission_02", new CutDef("mission_02") { isApproved = true } },
                    { "mission_03", new CutDef("mission_03") { isApproved = true } },
                };
                info.readApprovalFile(read);
                // mission_01 was saved as approved, so the file's value wins over the unapproved
                // value in memory.
                Assert.True(read["mission_01"].isApproved);
                Assert.False(read["mission_02"].isApproved);
                Assert.False(read["mission_03"].isApproved);
            }
            finally
            {
                // The whole assets_ng folder is deleted, which also removes the approval file and
                // its cuts folder.
                if (Directory.Exists(assetsNg))
                    Directory.Delete(assetsNg, true);
            }
        }
    }
}
