using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Asset.Level;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Map3;
using LORVIVIO.Model.Report;
using LORVIVIO.Model.Report.Reports.Map;
using LORVIVIO.Model.Report.Reports.Cutscene;
using Xunit;
using ILevel = LORVIVIO.Model.Common.ILevel;

namespace LORVIVIO.Tests.ModelReport
{
    /// <summary>
    /// Reports of LORVIVIO.Model run through their generation task, as a report viewer runs them, over the testbed
    /// level and cutscenes loaded from the export data of a copy of toolsroot/.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ReportTests : IDisposable
    {
        private readonly String m_original;
        private readonly String m_copy;

        public ReportTests()
        {
            String root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "LORVIVIO.sln")))
                root = Path.GetDirectoryName(root);
            String toolsroot = Path.Combine(root, "toolsroot");

            m_copy = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));
            Copy(toolsroot, m_copy);
            // The content tree names the section's export zip; the SceneXml file lies beside it.
            String zip = Path.Combine(m_copy, "project", "assets", "export", "levels", "testbed", "testbed_01.zip");
            File.WriteAllText(Path.Combine(m_copy, "content.xml"),
                "<group name=\"content\" path=\"\"><group name=\"levels\" path=\"levels\"><level name=\"testbed\" path=\"testbed\">" +
                "<map name=\"testbed_01\" type=\"container\" exportdefinitions=\"true\" exportinstances=\"true\" />" +
                "<mapzip name=\"testbed_01_zip\" inputs=\"testbed_01\" filename=\"" + zip + "\" />" +
                "</level></group></group>");
            m_original = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", m_copy);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", m_original);
            Directory.Delete(m_copy, true);
        }

        private static void Copy(String from, String to)
        {
            Directory.CreateDirectory(to);
            foreach (String file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (String dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "logs"))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        private static void Run(IDynamicReport report, DynamicReportContext context)
        {
            report.GenerationTask.Execute(context);
            Assert.Null(report.GenerationTask.Exception);
        }

        [Fact]
        public void ShaderReportCountsTheLevelsArchetypesAndEntitiesByShader()
        {
            IConfig config = ConfigFactory.CreateConfig(NullLog.Default);
            using (ConfigGameView gv = new ConfigGameView())
            using (LevelFactory levelFactory = new LevelFactory(config, null))
            {
                ILevel level = levelFactory.CreateCollection(DataSource.Local).Single(item => item.Name == "testbed");
                level.MapHierarchy = new MapFactory(config, null, null).CreateHierarchy(DataSource.Local, level);

                ShaderReport report = new ShaderReport();
                report.Filename = Path.Combine(m_copy, "shaders.csv");
                Run(report, new DynamicLevelReportContext(gv, config, level, null));

                Assert.Equal(new[] {
                    "Shader Name,Archetype Usage Count,Entity Usage Count,Section Count,Sections,User Count,Users",
                    "default.sps,1,1,1,testbed_01,1,artist",
                    "normal_spec.sps,2,2,1,testbed_01,1,artist" }, File.ReadAllLines(report.Filename));
                Assert.Single(File.ReadAllLines(Path.Combine(m_copy, "shaders_interiors.csv")));
            }
        }

        [Fact]
        public void CutsceneReportListsThePedAndPropModelsOfTheExportedCutscenes()
        {
            IConfig config = ConfigFactory.CreateConfig(NullLog.Default);
            using (ConfigGameView gv = new ConfigGameView())
            using (LevelFactory levelFactory = new LevelFactory(config, null))
            {
                String scene = Path.Combine(gv.AssetsDir, "cuts", "tb_chase");
                Directory.CreateDirectory(scene);
                File.WriteAllText(Path.Combine(scene, "data.cutxml"),
                    "<rage__cutfCutsceneFile2><pCutsceneObjects>" +
                    "<Item type=\"rage__cutfPedModelObject\"><cName>A_M_Y_Tester</cName></Item>" +
                    "<Item type=\"rage__cutfPedModelObject\"><cName>a_m_y_tester</cName></Item>" +
                    "<Item type=\"rage__cutfPedModelObject\"><cName>a_m_y_double^1</cName></Item>" +
                    "<Item type=\"rage__cutfPropModelObject\"><cName>tb_bench</cName></Item>" +
                    "</pCutsceneObjects></rage__cutfCutsceneFile2>");

                ILevel level = levelFactory.CreateCollection(DataSource.Local).Single(item => item.Name == "testbed");
                CutsceneReport report = new CutsceneReport();
                Run(report, new DynamicLevelReportContext(gv, config, level, null));

                String html = new StreamReader(report.Stream).ReadToEnd();
                Assert.Contains("1 cutscene ped models currently used<br />1 cutscene prop models currently used<br />", html);
                Assert.Matches(@"Ped Models\s*</h2>a_m_y_tester<br />", html);
                Assert.Matches(@"Prop Models\s*</h2>tb_bench<br />\s*</body>", html);
            }
        }
    }
}
