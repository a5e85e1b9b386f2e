using System;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt;
using LORVIVIO.Tests.EditorTelemetry;
using Xunit;

namespace LORVIVIO.Tests.TechArt
{
    /// <summary>
    /// The cutscene parts of the project of a scratch copy of toolsroot/ (assets and art folders under
    /// its project root).
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class IProjectExtensionsTests
    {
        [Fact]
        public void EachCutsceneWhoseClipNamesAnFbxUnderTheScenesFolderIsListedWithItsMissionAndShots()
        {
            using (ToolsBranchRoot toolsRoot = new ToolsBranchRoot())
            {
                IProject project = toolsRoot.Config.Project;
                WriteCutscene(project, "tb_intro", "testbed", "TB_INTRO_P1", "TB_INTRO_P2");
                WriteCutscene(project, "tb_outro", "finale", "TB_OUTRO_P1");

                Assert.Equal(new[] { "TB_INTRO TESTBED TB_INTRO_P1 TB_INTRO_P2", "TB_OUTRO FINALE TB_OUTRO_P1" },
                    project.GetPartDefinitionList(true).OrderBy(p => p.Name)
                        .Select(p => String.Join(" ", new[] { p.Name, p.MissionName }.Concat(p.ShotDefinitionList.Select(s => s.Name)))));
            }
        }

        /// <summary>
        /// A cutscene folder under assets/cuts: its master file with the shots, and a clip naming the
        /// FBX under the mission's scenes folder.
        /// </summary>
        private static void WriteCutscene(IProject project, String name, String mission, params String[] shots)
        {
            String folder = Path.Combine(project.DefaultBranch.Assets, "cuts", name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "data_master.cutxml"), "<rage__cutfCutsceneFile2><concatDataList>" +
                String.Concat(shots.Select((s, n) => String.Format("<Item><cSceneName>{0}</cSceneName><iRangeStart value=\"{1}\"/>" +
                    "<iRangeEnd value=\"{2}\"/></Item>", s, n * 100, n * 100 + 99))) + "</concatDataList></rage__cutfCutsceneFile2>");
            File.WriteAllText(Path.Combine(folder, name + ".clip"), "<clip duration=\"1\"><property name=\"FBXFile_DO_NOT_RESOURCE\">" +
                "<attribute name=\"FBXFile_DO_NOT_RESOURCE\" type=\"string\">$(art)/animation/cutscene/!!scenes/" + mission + "/" + name +
                ".fbx</attribute></property></clip>");
        }
    }
}
