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
    /// Whole builds through the engine and the map and in-game animation processors of the content of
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
            // The engine's animation tools (their stand-in) are in the repository's bin folder.
            Directory.CreateDirectory(Path.Combine(_root, "bin"));
            Shell("ln", "-s", Path.GetFullPath(Path.Combine(ToolsRoot.Directory, "..", "bin")), Path.Combine(_root, "bin", "anim"));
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
            foreach (string link in Links.Concat(new[] { "bin/anim" }))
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
                { UseShellExecute = false }))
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

        [Fact]
        public void CutsceneOfTwoShotsIsBuiltIntoItsPackFile()
        {
            // The exported scene: its cut files (the scene's, its stream, its two shots'), a character with a face
            // animation and a camera.
            string scene = Path.Combine(_branch.Export, "anim", "cutscene", "tb_shots", "tb_twoshot.icd.zip");
            string rpf = Path.Combine(_branch.Targets[LORVIVIO.Platform.Platform.Win64].ResourcePath, "anim", "cutscene", "cuts_tb_shots.rpf");
            const string clip = "<clip duration=\"2\"><property name=\"Compressionfile_DO_NOT_RESOURCE\"><attribute " +
                "name=\"Compressionfile_DO_NOT_RESOURCE\" type=\"string\">default.txt</attribute></property></clip>";
            const string cut = "<rage__cutfCutsceneFile2><fTotalDuration value=\"4\"/><pCutsceneObjects><Item type=\"rage__cutfPedModelObject\">" +
                "<cName>hero</cName></Item></pCutsceneObjects></rage__cutfCutsceneFile2>";
            Directory.CreateDirectory(Path.GetDirectoryName(scene));
            using (ZipFile zip = new ZipFile())
            {
                foreach (string cutFile in new[] { "data.cutxml", "data_stream.cutxml", "shot_1.cutxml", "shot_2.cutxml" })
                    zip.AddEntry(cutFile, cut);
                zip.AddEntry("hero.anim", "hero anim");
                zip.AddEntry("hero.clip", clip);
                zip.AddEntry("faces/hero_face.anim", "hero face");
                zip.AddEntry("camera.anim", "camera anim");
                zip.AddEntry("camera.clip", clip);
                zip.Save(scene);
            }

            Assert.Equal(true, Build(Path.GetDirectoryName(scene)));

            // The character's face was merged into its animation on the way to the compressed clips that were packed.
            string compressed = Path.Combine(_branch.Project.Cache, "convert", "dev", "anim", "cutscene", "tb_twoshot", "compression", "compression_templates");
            Assert.Contains("hero face", File.ReadAllText(Path.Combine(compressed, "hero.anim")));
            Assert.Equal(new[] { "camera.anim", "camera.clip", "hero.anim", "hero.clip" }, Entries(rpf));
        }
    }
}
