using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zip;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Incredibuild;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Build;
using LORVIVIO.Pipeline.Engine;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.PipelineEngine
{
    /// <summary>
    /// Whole builds through the engine and the map, character and animation processors of the content of
    /// etc/content/builds.xml, on a copy of toolsroot/ (as RS_TOOLSROOT; its Win64 target enabled and given the
    /// Ragebuilder stand-in), their XGE jobs run by the xgConsole stand-in and the programs found in the copy's
    /// ironlib folders, links to the tests' folder (the animation programs' folder holds links to its files and
    /// to the stand-ins of the animation programs that are not in the repository).
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ProcessorBuildTests : IDisposable
    {
        /// <summary>The copy's program folders, links to the tests' folder.</summary>
        private static readonly string[] Links = { "ironlib/lib", "ironlib/bin/maps" };

        /// <summary>The animation programs that are not in the repository, their stand-ins in its bin folder.</summary>
        private static readonly string[] StandIns = { "Postprocess", "Cutscene.InjectDof", "Cutscene.InjectPrefix",
            "Cutscene.MergeSubtitle", "Cutscene.MergeLights", "Cutscene.FinaliseCutfile", "Cutscene.Postprocess" };

        /// <summary>An exported clip, compressed with the default compression template.</summary>
        private const string Clip = "<clip duration=\"2\"><property name=\"Compressionfile_DO_NOT_RESOURCE\"><attribute " +
            "name=\"Compressionfile_DO_NOT_RESOURCE\" type=\"string\">default.txt</attribute></property></clip>";

        private readonly string _root;
        private readonly IBranch _branch;

        public ProcessorBuildTests()
        {
            _root = Path.Combine(Path.GetTempPath(), "095-build-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.TopDirectoryOnly)
                .Concat(new[] { "etc", "project" }.SelectMany(d => Directory.GetFiles(Path.Combine(ToolsRoot.Directory, d), "*", SearchOption.AllDirectories))))
            {
                string target = Path.Combine(_root, file.Substring(ToolsRoot.Directory.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.CreateDirectory(Path.Combine(_root, "ironlib", "bin"));
            foreach (string link in Links)
                Shell("ln", "-s", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), Path.Combine(_root, link));
            string anim = Path.Combine(_root, "ironlib", "bin", "anim");
            Directory.CreateDirectory(anim);
            Shell("sh", "-c", "ln -s $0/* $1", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), anim);
            foreach (string standIn in StandIns)
                Shell("ln", "-sf", Path.GetFullPath(Path.Combine(ToolsRoot.Directory, "..", "bin", "LORVIVIO.Pipeline.Animation." + standIn + ".exe")), anim);
            // The engine's animation tools (their stand-in) are in the repository's bin folder, the Ruby interpreter
            // (the slice program's) in the tools root's.
            Directory.CreateDirectory(Path.Combine(_root, "bin"));
            Shell("ln", "-s", Path.GetFullPath(Path.Combine(ToolsRoot.Directory, "..", "bin")), Path.Combine(_root, "bin", "anim"));
            Shell("ln", "-s", Path.Combine(ToolsRoot.Directory, "bin", "ruby"), Path.Combine(_root, "bin", "ruby"));
            Replace("Configuration.meta", "</ConfigurationFilename>",
                "</ConfigurationFilename><LocalConfigurationFilename>$(root)/project.local.xml</LocalConfigurationFilename>");
            File.WriteAllText(Path.Combine(_root, "project", "project.local.xml"), "<local><branches default=\"dev\"><branch name=\"dev\">" +
                "<targets><target platform=\"win64\" enabled=\"true\" /></targets></branch></branches></local>");
            Replace(Path.Combine("project", "project.xml"), "<Name>dev</Name>", "<Name>dev</Name><Rage><Ragebuilders>" +
                "<Ragebuilder platform=\"Win64\"><Executable>$(toolsroot)/ironlib/lib/ragebuilder.exe</Executable>" +
                "<Arguments>-nopopups</Arguments></Ragebuilder></Ragebuilders></Rage>");
            // The branch's content tree is the one of the builds.
            Replace(Path.Combine("etc", "content", "content.xml"), "levels.xml", "builds.xml");

            Environment.SetEnvironmentVariable("RS_TOOLSROOT", _root);
            Environment.SetEnvironmentVariable(Incredibuild.INSTALL_DIR_VARIABLE, AppDomain.CurrentDomain.BaseDirectory);
            _branch = ConfigFactory.CreateWritableConfig(NullLog.Default, _root).Projects.Single().Branches["dev"];
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The link goes first, so that deleting the copy cannot reach the tests' folder.
            foreach (string link in Links.Concat(new[] { "bin/anim", "bin/ruby" }))
                Shell("rm", Path.Combine(_root, link));
            Shell("rm", "-r", Path.Combine(_root, "ironlib", "bin", "anim"));
            Directory.Delete(_root, true);
        }

        private void Replace(string file, string text, string with)
        {
            string path = Path.Combine(_root, file);
            File.WriteAllText(path, File.ReadAllText(path).Replace(text, with));
        }

        private static void Shell(string program, params string[] args)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, String.Join(" ", args.Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Builds a file of the content tree with a new engine; the build's result, or null if it has not ended
        /// within three minutes.
        /// </summary>
        private bool? Build(string path)
        {
            Engine2 engine = new Engine2(_branch, EngineFlags.XGE | EngineFlags.ContentTree | EngineFlags.DeleteBuiltFiles,
                new[] { LORVIVIO.Platform.Platform.Win64 });
            Task<bool> task = Task.Run(() =>
            {
                IEnumerable<IOutput> outputs;
                TimeSpan time;
                return engine.Build(new[] { path }, out outputs, out time);
            });
            return task.Wait(TimeSpan.FromMinutes(3)) ? task.Result : (bool?)null;
        }

        private static string[] Entries(string zip)
        {
            using (ZipFile archive = ZipFile.Read(zip))
                return archive.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void MapExportIsBuiltIntoItsMetadataAndCollisionThroughTheMapProcessors()
        {
            string export = Path.Combine(_branch.Export, "levels", "testbed", "testbed_01.zip");
            string section = Path.Combine(_branch.Project.Cache, "processed", "maps", "testbed_01");

            Assert.Equal(true, Build(export));

            // The preprocessor extracted the export zip; the metadata serialiser program wrote the section's
            // archetypes and entities, and the bounds processor's collision was packed beside the processed zip.
            Assert.Equal(new[] { "tb_bench.idr.zip", "tb_rock.idr.zip", "tb_rocks.itd.zip" },
                Directory.GetFiles(Path.Combine(_branch.Project.Cache, "raw", "maps", "testbed_01")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Contains("testbed_01.imap", Directory.GetFiles(Path.Combine(section, "map_metadata")).Select(Path.GetFileName));
            Assert.Contains("testbed_01.ityp", Directory.GetFiles(Path.Combine(section, "map_metadata")).Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(_branch.Processed, "levels", "testbed", "testbed_01_collision.zip")));
        }

        [Fact]
        public void MapExportWithGrassPlacementWritesItsPlacementOutput()
        {
            // Instance placement of grass on every map container from the global grass textures of the tools root.
            File.WriteAllText(Path.Combine(_root, "etc", "processors", "LORVIVIO.Pipeline.Processor.Map.PreProcess.xml"), "<Parameters>" +
                "<Parameter name=\"Map Instance Placement Pipeline Enabled\" type=\"bool\" value=\"true\" />" +
                "<Parameter name=\"Place Instances on All Map Containers\" type=\"bool\" value=\"true\" />" +
                "<Parameter name=\"Global Instance Placement Texture\" type=\"string\" value=\"$(assets)/metadata/terrain/instance_placement/grass_global.png\" />" +
                "<Array name=\"Enabled Instance Placement Types\" type=\"string\"><Parameter name=\"Grass\" type=\"string\" value=\"Grass\" /></Array>" +
                "</Parameters>");
            // The section's export holds its collision (the processed one of the tools root).
            string export = Path.Combine(_branch.Export, "levels", "testbed", "testbed_01.zip");
            using (ZipFile zip = ZipFile.Read(export))
            {
                zip.AddFile(Path.Combine(_branch.Processed, "levels", "testbed", "testbed_01_collision.zip"), "");
                zip.Save();
            }
            string placement = Path.Combine(_branch.Project.Cache, "processed", "maps", "testbed_01", "instance_placement");

            Assert.Equal(true, Build(export));

            // The placement program wrote the section's grass and its processed scene xml.
            Assert.Contains("testbed_01_grass_0.imap", Directory.GetFiles(placement).Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(placement, "testbed_01.xml")));
        }

        [Fact]
        public void InGameAnimationGroupIsBuiltIntoItsPackFileWithTheDictionaryMods()
        {
            string group = Path.Combine(_branch.Export, "anim", "ingame", "tb_ambient");
            string rpf = Path.Combine(_branch.Targets[LORVIVIO.Platform.Platform.Win64].ResourcePath, "anim", "ingame", "tb_ambient.rpf");

            Assert.Equal(true, Build(group));

            // The post-process step packed the compressed clips into the dictionary zip that was converted and packed.
            Assert.Contains("default@player@0_sit.clip", Entries(Path.Combine(_branch.Processed, "anim", "ingame", "clip_tb_ambient", "win64", "ambient_sit.icd.zip")));
            // The dictionary mods left out the stand clip and took in the shared idle clip as sit_idle.
            Assert.Contains(Entries(rpf), n => n.Contains("ambient_sit"));
            string[] compressed = Directory.GetFiles(Path.Combine(_branch.Project.Cache, "dev", "iga", "ambient_sit", "cmp"), "*.clip", SearchOption.AllDirectories);
            Assert.Equal(new[] { "default@player@0_sit.clip", "default@player@0_sit_idle.clip" }, compressed.Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CutsceneOfTwoShotsIsBuiltIntoItsPackFile(bool rebuildScene)
        {
            // The exported scene: its cut files (the scene's, its stream, its master and part list, its two shots'), a
            // character with a face animation and a camera; beside it the shots' ranges (EST metadata) for a rebuild.
            string scene = Path.Combine(_branch.Export, "anim", "cutscene", "tb_shots", "tb_twoshot.icd.zip");
            string rpf = Path.Combine(_branch.Targets[LORVIVIO.Platform.Platform.Win64].ResourcePath, "anim", "cutscene", "cuts_tb_shots.rpf");
            const string cut = "<rage__cutfCutsceneFile2><fTotalDuration value=\"4\"/><pCutsceneObjects><Item type=\"rage__cutfPedModelObject\">" +
                "<cName>hero</cName></Item></pCutsceneObjects></rage__cutfCutsceneFile2>";
            const string range = "<Item><Hour value=\"0\"/><Minute value=\"0\"/><Second value=\"{0}\"/><Frame value=\"0\"/></Item>";
            Directory.CreateDirectory(Path.GetDirectoryName(scene));
            File.WriteAllText(Path.ChangeExtension(Path.ChangeExtension(scene, null), ".xml"), "<ShotDef><ReelList>" + String.Concat(new[] { 1, 2 }.Select(i =>
                "<Item><EditName>tb_twoshot.avi</EditName><ShotName>shot_" + i + ".cutxml</ShotName><SourceTimeCode>" +
                String.Format(range, 2 * i - 2) + String.Format(range, 2 * i) + "</SourceTimeCode></Item>")) + "</ReelList></ShotDef>");
            if (rebuildScene)
                Replace(Path.Combine("etc", "processors", "LORVIVIO.Pipeline.Processor.Animation.Cutscene.PreProcess.xml"),
                    "\"RebuildScene\" type=\"bool\" value=\"false\"", "\"RebuildScene\" type=\"bool\" value=\"true\"");
            using (ZipFile zip = new ZipFile())
            {
                foreach (string cutFile in new[] { "data.cutxml", "data_stream.cutxml", "data_master.cutxml" })
                    zip.AddEntry(cutFile, cut);
                foreach (string shot in new[] { "shot_1", "shot_2" })
                    zip.AddEntry(shot + ".cutxml", "<rage__cutfCutsceneFile2><fTotalDuration value=\"2\"/><pCutsceneEventList><Item><cName>" +
                        shot + "_camera</cName></Item></pCutsceneEventList></rage__cutfCutsceneFile2>");
                zip.AddEntry("data.cutpart", "<RexRageCutscenePartFile><parts><Item><name>shot_1</name></Item><Item><name>shot_2</name></Item>" +
                    "</parts></RexRageCutscenePartFile>");
                zip.AddEntry("hero.anim", "hero anim");
                zip.AddEntry("hero.clip", Clip);
                zip.AddEntry("faces/hero_face.anim", "hero face");
                zip.AddEntry("camera.anim", "camera anim");
                zip.AddEntry("camera.clip", Clip);
                zip.Save(scene);
            }

            Assert.Equal(true, Build(Path.GetDirectoryName(scene)));

            // The character's face was merged into its animation on the way to the compressed clips that were packed.
            string compressed = Path.Combine(_branch.Project.Cache, "convert", "dev", "anim", "cutscene", "tb_twoshot", "compression", "compression_templates");
            Assert.Contains("hero face", File.ReadAllText(Path.Combine(compressed, "hero.anim")));
            Assert.Equal(new[] { "camera.anim", "camera.clip", "hero.anim", "hero.clip", "tb_twoshot.cutxml" }, Entries(rpf));
            // The finalised cut file is the scene's; a rebuilt scene was sliced into its shots, their cut files joined.
            string packed;
            using (ZipFile archive = ZipFile.Read(rpf))
            using (StreamReader reader = new StreamReader(archive["tb_twoshot.cutxml"].OpenReader()))
                packed = reader.ReadToEnd();
            Assert.Contains("<cName>hero</cName>", packed);
            Assert.Equal(rebuildScene, packed.Contains("shot_2_camera"));
            Assert.Equal(rebuildScene, File.Exists(Path.Combine(compressed, "..", "..", "rebuild", "shot_2", "hero.anim")));
        }

        /// <summary>
        /// Exports a one-shot scene (shot_1, its event named after the first object) into the zip: its cut files, part list
        /// and stream file of the shot, a light of each object (data.lightxml), and an animation and clip of each object and
        /// of its face; beside the zip the shot's range (EST metadata) for a rebuild.
        /// </summary>
        private static void ExportScene(string zipPath, params string[] objects)
        {
            string cut = "<rage__cutfCutsceneFile2><fTotalDuration value=\"2\"/><pCutsceneObjects>" + String.Concat(objects.Select(o =>
                "<Item type=\"rage__cutfPedModelObject\"><cName>" + o + "</cName></Item>")) + "</pCutsceneObjects></rage__cutfCutsceneFile2>";
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (ZipFile zip = new ZipFile())
            {
                foreach (string cutFile in new[] { "data.cutxml", "data_stream.cutxml", "data_master.cutxml", "shot_1/data_stream.cutxml" })
                    zip.AddEntry(cutFile, cut);
                zip.AddEntry("shot_1.cutxml", cut.Replace("</rage__cutfCutsceneFile2>", "<pCutsceneEventList><Item><cName>" +
                    objects[0] + "_shot_1</cName></Item></pCutsceneEventList></rage__cutfCutsceneFile2>"));
                zip.AddEntry("data.cutpart", "<RexRageCutscenePartFile><parts><Item><name>shot_1</name></Item></parts></RexRageCutscenePartFile>");
                zip.AddEntry("data.lightxml", "<rage__cutfCutsceneFile2><pCutsceneObjects>" + String.Concat(objects.Select(o =>
                    "<Item type=\"rage__cutfLightObject\"><cName>" + o + "_light</cName></Item>")) + "</pCutsceneObjects></rage__cutfCutsceneFile2>");
                foreach (string o in objects)
                {
                    zip.AddEntry(o + ".anim", o + " anim");
                    zip.AddEntry(o + ".clip", Clip);
                    zip.AddEntry("faces/" + o + "_face.anim", o + " face");
                    zip.AddEntry("faces/" + o + "_face.clip", Clip);
                }
                zip.Save(zipPath);
            }
            const string time = "<Item><Hour value=\"0\"/><Minute value=\"0\"/><Second value=\"{0}\"/><Frame value=\"0\"/></Item>";
            File.WriteAllText(Path.ChangeExtension(Path.ChangeExtension(zipPath, null), ".xml"), "<ShotDef><ReelList><Item><EditName>" +
                Path.GetFileName(zipPath).Split('.')[0] + ".avi</EditName><ShotName>shot_1.cutxml</ShotName><SourceTimeCode>" +
                String.Format(time, 0) + String.Format(time, 2) + "</SourceTimeCode></Item></ReelList></ShotDef>");
        }

        [Theory]
        [InlineData(null)]
        [InlineData("ProcessConcatLighting")]
        [InlineData("RebuildScene")]
        [InlineData("ProcessConcatLighting,RebuildScene")]
        public void ConcatListOfTwoScenesIsBuiltIntoItsPackWithBothScenesFiles(string parameters)
        {
            // The shipped concat list tb_full (assets/cuts/!!Cutlists) joins tb_intro and tb_outro, with the cutscene
            // preprocessor's parameters set.
            string mission = Path.Combine(_branch.Export, "anim", "cutscene", "tb_shots");
            ExportScene(Path.Combine(mission, "tb_intro.icd.zip"), "hero");
            ExportScene(Path.Combine(mission, "tb_outro.icd.zip"), "villain");
            foreach (string parameter in (parameters ?? String.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                Replace(Path.Combine("etc", "processors", "LORVIVIO.Pipeline.Processor.Animation.Cutscene.PreProcess.xml"),
                    "\"" + parameter + "\" type=\"bool\" value=\"false\"", "\"" + parameter + "\" type=\"bool\" value=\"true\"");

            Assert.Equal(true, Build(mission));

            string concat = Path.Combine(_branch.Assets, "export", "anim", "cutscene_concat", "tb_shots", "tb_full.icd.zip");
            Assert.Subset(new HashSet<string>(Entries(concat)),
                new HashSet<string> { "hero.anim", "hero.clip", "villain.anim", "villain.clip", "data.cutxml" });
            // The lighting concatenation joined both scenes' lights (a rebuilt scene has no light file of its own); the
            // scenes rebuilt from their shots were joined.
            bool lighting = parameters != null && parameters.Contains("ProcessConcatLighting");
            bool rebuild = parameters != null && parameters.Contains("RebuildScene");
            using (ZipFile archive = ZipFile.Read(concat))
            {
                Assert.Equal(lighting, archive.ContainsEntry("data.lightxml"));
                Assert.Equal(lighting && !rebuild, lighting && new[] { "hero_light", "villain_light" }.All(
                    new StreamReader(archive["data.lightxml"].OpenReader()).ReadToEnd().Contains));
                Assert.Equal(rebuild, new[] { "hero_shot_1", "villain_shot_1" }.All(
                    new StreamReader(archive["data.cutxml"].OpenReader()).ReadToEnd().Contains));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnimationIsCompressedWithTheDefaultTemplatesWhenTheCompressionSettingsFileIsMissing(bool cutscene)
        {
            // The in-game and cutscene preprocessors' CompressionFile names a settings file that is not there.
            File.Delete(Path.Combine(_root, "etc", "config", "anim", "compression.xml"));
            string folder = Path.Combine(_branch.Export, "anim", "ingame", "tb_ambient");
            string compressed = Path.Combine(_branch.Project.Cache, "dev", "iga", "ambient_sit", "cmp", "compression_templates");
            if (cutscene)
            {
                folder = Path.Combine(_branch.Export, "anim", "cutscene", "tb_shots");
                ExportScene(Path.Combine(folder, "tb_solo.icd.zip"), "hero");
                compressed = Path.Combine(_branch.Project.Cache, "convert", "dev", "anim", "cutscene", "tb_solo", "compression", "compression_templates");
            }

            Assert.Equal(true, Build(folder));

            Assert.NotEmpty(Directory.GetFiles(compressed, "*.clip", SearchOption.AllDirectories));
        }

        [Fact]
        public void MergeListOfTwoScenesIsBuiltIntoItsPackWithBothScenesFiles()
        {
            string mission = Path.Combine(_branch.Export, "anim", "cutscene", "tb_shots");
            ExportScene(Path.Combine(mission, "tb_body.icd.zip"), "hero");
            ExportScene(Path.Combine(mission, "tb_face.icd.zip"), "hero_face");
            string list = Path.Combine(_branch.Assets, "cuts", "!!Mergelists", "tb_merged.mergelist");
            Directory.CreateDirectory(Path.GetDirectoryName(list));
            File.WriteAllText(list, "<RexRageCutscenePartFile><path>x:/cuts/tb_merged</path><parts>" +
                "<Item><filename>x:/cuts/tb_body/data.cutpart</filename></Item><Item><filename>x:/cuts/tb_face/data.cutpart</filename></Item>" +
                "</parts></RexRageCutscenePartFile>");

            Assert.Equal(true, Build(mission));

            Assert.Subset(new HashSet<string>(Entries(Path.Combine(_branch.Assets, "export", "anim", "cutscene_merge", "tb_shots", "tb_merged.icd.zip"))),
                new HashSet<string> { "hero.anim", "hero.clip", "hero_face.anim", "hero_face.clip", "data.cutxml", "shot_1/data_stream.cutxml" });
        }
            [Fact]
        public void PedWithAMaterialPresetIsBuiltWithThePresetConverted()
        {
            // A ped (its character metadata beside) whose drawable dictionary holds a drawable with a material preset
            // (its template and the definitions are the tools root's), built by the character processor; the preset
            // converter is found in the copy's ironlib/bin.
            string ped = Path.Combine(_branch.Export, "models", "cdimages", "tb_peds", "tb_ped.ped.zip");
            Replace(Path.Combine("etc", "content", "builds.xml"), "</graph>", String.Join("\n", "<node id=\"tb_ped\">",
                "<data key=\"content_type\">asset</data>", "<data key=\"path\">$(export)/models/cdimages/tb_peds/tb_ped.ped.zip</data>",
                "</node>", "<node id=\"tb_ped_rpf\">", "<data key=\"content_type\">asset</data>",
                "<data key=\"path\">$(target)/models/cdimages/tb_peds/tb_ped.rpf</data>", "</node>", "<edge source=\"tb_ped\" target=\"tb_ped_rpf\">",
                "<data key=\"processor\">LORVIVIO.Pipeline.Processor.Common.CharacterProcessor</data>", "</edge>", "</graph>"));
            Directory.CreateDirectory(Path.Combine(_branch.Metadata, "characters"));
            File.WriteAllText(Path.Combine(_branch.Metadata, "characters", "tb_ped.pso.meta"), "<CPedModelInfo__InitData/>");
            Shell("sh", "-c", "for f in $0/*; do [ -f $f ] && ln -s $f $1; done; true", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'),
                Path.Combine(_root, "ironlib", "bin"));
            Directory.CreateDirectory(Path.GetDirectoryName(ped));
            using (MemoryStream drawables = new MemoryStream())
            {
                using (ZipFile idd = new ZipFile())
                {
                    idd.AddEntry("tb_head/tb_head.mesh", "mesh");
                    idd.AddEntry("tb_head/plain.mpo", "<MaterialPreset><Parent>templates/default.mpt</Parent><FriendlyName>plain</FriendlyName>" +
                        "<TexMaps/><Floats/><Ints/><Vec4s/><Vec3s/><Vec2s/><Properties><Shader>default.sps</Shader></Properties></MaterialPreset>");
                    idd.Save(drawables);
                }
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("tb_ped.idd.zip", drawables.ToArray());
                    zip.Save(ped);
                }
            }

            Assert.Equal(true, Build(ped));

            Assert.Equal(new[] { "tb_head/plain.sva", "tb_head/tb_head.mesh" },
                Entries(Path.Combine(_branch.Processed, "models", "cdimages", "tb_peds", "tb_ped", "tb_ped.idd.zip")));
        }
    }
}
