/*
 * Runs several map and cutscene reports through their generation tasks over the testbed level,
 * each against a fresh copy of the repository's toolsroot folder. The constructor walks up from
 * the test binaries to the solution folder and copies toolsroot without its logs folders. It also
 * writes a content tree that names the testbed section's export zip and points RS_TOOLSROOT at the
 * copy. Dispose restores the variable and deletes the copy, so xUnit's new instance per fact
 * starts from unchanged data. Each fact creates its configuration and level after the constructor
 * has run, and some facts edit the copy's scene or content files before loading.
 */
using System;
using System.IO;
using System.IO.Compression;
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
using LORVIVIO.Model.Report2.Reports.Map;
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
        /// <summary>
        /// This holds RS_TOOLSROOT as it was before the constructor replaced it. It may be null,
        /// and Dispose writes it back either way.
        /// </summary>
        private readonly String m_original;
        /// <summary>
        /// A uniquely named folder under the temp path, one per fact, deleted recursively in
        /// Dispose.
        /// </summary>
        private readonly String m_copy;

        public ReportTests()
        {
            String root = AppDomain.CurrentDomain.BaseDirectory;
            // This requires LORVIVIO.sln to lie in the base directory or one of its parents; above
            // the drive root, GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "LORVIVIO.sln")))
                root = Path.GetDirectoryName(root);
            String toolsroot = Path.Combine(root, "toolsroot");

            m_copy = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));
            Copy(toolsroot, m_copy);
            // The content tree names the section's export zip; the SceneXml file lies beside it.
            String zip = Path.Combine(m_copy, "project", "assets", "export", "levels", "testbed", "testbed_01.zip");
            // This overwrites any content.xml copied from toolsroot. The mapzip node takes the
            // testbed_01 map node as input, and its filename is an absolute path inside the copy.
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
            // The recursive delete also removes the reports and edited files the facts wrote into
            // the copy.
            Directory.Delete(m_copy, true);
        }

        /// <summary>
        /// Copies files and folders recursively, skipping folders named logs at every depth.
        /// File.Copy does not overwrite, which is fine here because each target folder is new.
        /// </summary>
        private static void Copy(String from, String to)
        {
            Directory.CreateDirectory(to);
            foreach (String file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (String dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "logs"))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// The task reports a failure through its Exception property, so the property is checked
        /// right after Execute to fail the fact with the task's error.
        /// </summary>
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
                // Single throws unless the copy's configuration yields exactly one level named
                // testbed.
                ILevel level = levelFactory.CreateCollection(DataSource.Local).Single(item => item.Name == "testbed");
                // The hierarchy is built from the local export data and assigned before the report
                // runs, so the report sees the testbed_01 section.
                level.MapHierarchy = new MapFactory(config, null, null).CreateHierarchy(DataSource.Local, level);

                ShaderReport report = new ShaderReport();
                report.Filename = Path.Combine(m_copy, "shaders.csv");
                Run(report, new DynamicLevelReportContext(gv, config, level, null));

                // In this data, default.sps has one archetype and one entity using it, while
                // normal_spec.sps has two of each; all are in section testbed_01 and were exported
                // by a single user.
                Assert.Equal(new[] {
                    "Shader Name,Archetype Usage Count,Entity Usage Count,Section Count,Sections,User Count,Users",
                    "default.sps,1,1,1,testbed_01,1,artist",
                    "normal_spec.sps,2,2,1,testbed_01,1,artist" }, File.ReadAllLines(report.Filename));
                // The report also writes a second file beside the given filename, and here that
                // file holds a single line.
                Assert.Single(File.ReadAllLines(Path.Combine(m_copy, "shaders_interiors.csv")));
            }
        }

        [Fact]
        public void DrawableLodReportSizesTheHighDetailEntitiesOfDrawableLodArchetypesFromTheSectionsPackFile()
        {
            // tb_rock gets a higher drawable LOD, tb_rock_high; the section's processed zip names its pack file in the
            // build folder, which holds tb_rock's drawable and its texture dictionary.
            String scene = Path.Combine(m_copy, "project", "assets", "export", "levels", "testbed", "testbed_01.xml");
            // The first Replace adds a DrawableLod link from the object that has the LOD parent to
            // the new guid. The second inserts tb_rock_high at (10, 20, 0) before the closing
            // children tag. Replace leaves the text unchanged when a pattern is missing, so both
            // patterns must appear in the scene file exactly as written.
            File.WriteAllText(scene, File.ReadAllText(scene)
                .Replace("<lod><parent guid=\"22222222-0000-0000-0000-000000000001\"/></lod>",
                    "<lod><parent guid=\"22222222-0000-0000-0000-000000000001\"/></lod><links><link channel=\"DrawableLod\" guid=\"22222222-0000-0000-0000-000000000004\"/></links>")
                .Replace("   </children>", "<object name=\"tb_rock_high\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"22222222-0000-0000-0000-000000000004\">" +
                    "<transform><node><position x=\"10\" y=\"20\" z=\"0\"/></node></transform></object></children>"));
            String content = Path.Combine(m_copy, "content.xml");
            // This adds a processed map zip fed by the export zip node. Its absolute filename
            // points into the copy's processed folder.
            File.WriteAllText(content, File.ReadAllText(content).Replace("</level>", "<processedmapzip name=\"testbed_01_processed\" inputs=\"testbed_01_zip\" filename=\"" +
                Path.Combine(m_copy, "project", "assets", "processed", "levels", "testbed", "testbed_01.zip") + "\" /></level>"));
            // The pack file sits under build/ps3 with the section's name and is written as a zip
            // archive.
            String rpf = Path.Combine(m_copy, "build", "ps3", "levels", "testbed", "testbed_01.rpf");
            Directory.CreateDirectory(Path.GetDirectoryName(rpf));
            using (ZipArchive archive = ZipFile.Open(rpf, ZipArchiveMode.Create))
            {
                // The two entries hold 1000 and 300 zero bytes and are stored with NoCompression.
                // They appear in the row as 1000, 300 and their sum 1300.
                foreach (var entry in new[] { Tuple.Create("tb_rock.cdr", 1000), Tuple.Create("tb_rocks.ctd", 300) })
                    using (Stream stream = archive.CreateEntry(entry.Item1, CompressionLevel.NoCompression).Open())
                        stream.Write(new byte[entry.Item2], 0, entry.Item2);
            }

            IConfig config = ConfigFactory.CreateConfig(NullLog.Default);
            using (ConfigGameView gv = new ConfigGameView())
            using (LevelFactory levelFactory = new LevelFactory(config, null))
            {
                ILevel level = levelFactory.CreateCollection(DataSource.Local).Single(item => item.Name == "testbed");
                level.MapHierarchy = new MapFactory(config, null, null).CreateHierarchy(DataSource.Local, level);

                DrawableLodTxdsAndDistances report = new DrawableLodTxdsAndDistances();
                report.Filename = Path.Combine(m_copy, "drawable_lods.csv");
                report.GenerationTask.Execute(new DynamicLevelReportContext(gv, config, level, null));
                Assert.Null(report.GenerationTask.Exception);

                String[] lines = File.ReadAllLines(report.Filename);
                // The file holds the header plus one row for tb_rock.
                Assert.Equal(2, lines.Length);
                // Virtual sizes are the entries' full sizes, physical ones their stored sizes.
                Assert.StartsWith("tb_rock,testbed_01,n/a,n/a,10,20,0,tb_rock,1000,300,1300,", lines[1]);
                Assert.EndsWith(",150", lines[1]);
            }
        }

        [Fact]
        public void CutsceneReportListsThePedAndPropModelsOfTheExportedCutscenes()
        {
            IConfig config = ConfigFactory.CreateConfig(NullLog.Default);
            using (ConfigGameView gv = new ConfigGameView())
            using (LevelFactory levelFactory = new LevelFactory(config, null))
            {
                // The cutscene file goes under the game view's assets folder, in cuts/tb_chase,
                // before the report runs.
                String scene = Path.Combine(gv.AssetsDir, "cuts", "tb_chase");
                Directory.CreateDirectory(scene);
                // Two ped names differ only in case, and a third carries ^1. The expected output
                // counts a single ped model, a_m_y_tester, in lower case.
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
                // The counts of distinct models of each kind are matched as literal HTML,
                // including the br tags.
                Assert.Contains("1 cutscene ped models currently used<br />1 cutscene prop models currently used<br />", html);
                // \s* allows whitespace between the heading and the first name; the prop pattern
                // also requires the list to end the body.
                Assert.Matches(@"Ped Models\s*</h2>a_m_y_tester<br />", html);
                Assert.Matches(@"Prop Models\s*</h2>tb_bench<br />\s*</body>", html);
            }
        }

        /// <summary>
        /// Unlike the other level facts, no MapHierarchy is assigned here, and no proc-type
        /// metadata is written. Both reports must still finish without an exception.
        /// </summary>
        [Fact]
        public void ArchetypeAndProcTypeReportsAreGeneratedForALevelWithoutMapHierarchyOrProcTypeMetadata()
        {
            IConfig config = ConfigFactory.CreateConfig(NullLog.Default);
            using (ConfigGameView gv = new ConfigGameView())
            using (LevelFactory levelFactory = new LevelFactory(config, null))
            {
                ILevel level = levelFactory.CreateCollection(DataSource.Local).Single(item => item.Name == "testbed");
                MapArchetypeReport archetypes = new MapArchetypeReport();
                Run(archetypes, new DynamicLevelReportContext(gv, config, level, null));
                Assert.Contains("Map Archetypes Report", new StreamReader(archetypes.Stream).ReadToEnd());

                ProcTypeMissingReport procTypes = new ProcTypeMissingReport();
                Run(procTypes, new DynamicLevelReportContext(gv, config, level, null));
                // "Procedual" is matched with the spelling used in the report's text.
                Assert.Contains("Number of Missing Procedual Types: 0", new StreamReader(procTypes.Stream).ReadToEnd());
            }
        }
    }
}
