/*
 * Exercises the platform processors RpfCreateProcessor, Rage, RagePreprocessor and
 * ManifestCreateProcessor. The tests go through prebuild and Prepare, and some also run the tool a
 * task names. Prebuild asserts that ProcessorBase.Prebuild succeeds and returns the resulting
 * processes. Run starts the tool found by file name in the test output directory and returns its
 * exit code; under Mono it runs the tool through mono. The tests check which processes a prebuild
 * synthesizes and how they chain through shared nodes, which files it syncs, what Prepare writes,
 * and what ends up in the packed output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.Platform.Manifest;
using Xunit;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Pf = LORVIVIO.Platform.Platform;

namespace LORVIVIO.Tests.PipelineProcessors
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel with each other, and every test class
    /// in these files names this same collection.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class PlatformProcessorTests
    {
        private const string Ns = "LORVIVIO.Pipeline.Processor.Platform.";

        /// <summary>
        /// The processor is looked up by the process's own class name, so one helper serves every
        /// processor. The assert stops the test at once if Prebuild returns false.
        /// </summary>
        private static IEnumerable<IProcess> Prebuild(PipelineToolsRoot root, IProcess process, out IEnumerable<IContentNode> sync)
        {
            IEnumerable<IProcess> resultant;
            Assert.True(((ProcessorBase)root.Processor(process.ProcessorClassName)).Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));
            return resultant;
        }

        /// <summary>
        /// Runs a task's tool (the stand-in beside the tests) with the task's parameters; its exit code.
        /// </summary>
        private static int Run(ITool tool, ITaskJob task)
        {
            // Only the file name of tool.Path is kept, and the executable is taken from the test
            // run's base directory, whatever directory the tool path names.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(tool.Path));
            // The type Mono.Runtime exists only when running on Mono. In that case mono is started
            // with the quoted exe path as its first argument, followed by the task parameters;
            // otherwise the exe is started directly with the parameters.
            bool mono = Type.GetType("Mono.Runtime") != null;
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + task.Parameters) { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }))
            {
                // The exit code is read only after the process ends; the tests expect 0.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void RpfForOnePlatformIsPackedAfterItsManifestIsCreatedAndConverted()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // The rpf asset is made for the Win64 target's resource path, so prebuild works on
                // one platform only.
                ITarget target = root.Branch.Targets[Pf.Win64];
                IContentNode input = root.Tree.CreateFile(Path.Combine(root.Branch.Export, "data", "a.meta"));
                IContentNode rpf = root.Tree.CreateAsset(Path.Combine(target.ResourcePath, "data.rpf"), Pf.Win64);
                IProcess process = root.Tree.CreateProcess(root.Processor(Ns + "RpfCreateProcessor"), new[] { input }, new[] { rpf });

                IEnumerable<IContentNode> sync;
                List<IProcess> resultant = Prebuild(root, process, out sync).ToList();

                // Prebuild synthesizes exactly three processes in this order: manifest convert,
                // manifest create, then rpf pack. The indices 0, 1 and 2 used below rely on this
                // order.
                Assert.Equal(new[] { Ns + "ManifestConvert", Ns + "ManifestCreateProcessor", Ns + "RpfCreateProcessor" },
                    resultant.Select(p => p.ProcessorClassName));
                IContentNode convertedManifest = resultant[0].Outputs.Single();
                // Assert.Same checks identity: the convert step's input is the very node the
                // create step outputs, so the two steps are chained through one content node.
                Assert.Same(resultant[1].Outputs.Single(), resultant[0].Inputs.Single());
                Assert.Contains(convertedManifest, resultant[2].Inputs);
                Assert.Contains(input, resultant[2].Inputs);
                // GetParameter is read with a default of false, so the converted manifest must
                // really carry the RpfProcess_DoNotPack flag for this assert to pass.
                Assert.True(convertedManifest.GetParameter(Constants.RpfProcess_DoNotPack, false));
                // The original process ends Synthesized, and the three processes above take its
                // place.
                Assert.Equal(ProcessState.Synthesized, process.State);
            }
        }

        [Fact]
        public void RageSyncsTheTexturesAndTemplatesOfTheSpecificationsInsideAnExportZip()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                string export = root.Branch.Export;
                // Parent template of the specification; it sets skipProcessing to false.
                root.Write(Path.Combine(export, "tex", "templates", "diffuse.tcp"),
                    "<rage__CTextureConversionSpecification><skipProcessing value=\"false\"/></rage__CTextureConversionSpecification>");
                string drawable = Path.Combine(export, "models", "chair.idr");
                Directory.CreateDirectory(Path.GetDirectoryName(drawable));
                using (ZipFile zip = new ZipFile())
                {
                    // The specification refers to its parent, the resource texture and the source
                    // texture through $(export).
                    zip.AddEntry("chair.tcs",
                        "<rage__CTextureConversionSpecification><parent>$(export)/tex/templates/diffuse.tcp</parent>" +
                        "<imageSplitHD value=\"true\"/><resourceTextures><Item><pathname>$(export)/tex/chair.tif</pathname>" +
                        "<sourceTextures><Item><pathname>$(export)/tex/chair_src.tif</pathname></Item></sourceTextures>" +
                        "</Item></resourceTextures></rage__CTextureConversionSpecification>");
                    // A second entry that is not a specification; none of the synced names come
                    // from it.
                    zip.AddEntry("chair.mesh", "mesh");
                    zip.Save(drawable);
                }
                IContentNode input = root.Tree.CreateAsset(drawable, Pf.Independent);
                IContentNode output = root.Tree.CreateAsset(Path.Combine(root.Branch.Targets[Pf.Win64].ResourcePath, "models", "chair.ydr"), Pf.Win64);
                IProcess process = root.Tree.CreateProcess(root.Processor(Ns + "Rage"), new[] { input }, new[] { output });

                IEnumerable<IContentNode> sync;
                Prebuild(root, process, out sync);

                // Only filesystem nodes are compared, by file name in sorted order, so these three
                // names must make up the whole filtered sync set: the resource texture, its source
                // texture and the parent template.
                Assert.Equal(new[] { "chair.tif", "chair_src.tif", "diffuse.tcp" },
                    sync.OfType<IFilesystemNode>().Select(n => Path.GetFileName(n.AbsolutePath)).OrderBy(n => n));
                // Unlike the rpf case, the process itself ends Prebuilt rather than Synthesized.
                Assert.Equal(ProcessState.Prebuilt, process.State);
            }
        }

        [Fact]
        public void RagePrepareWritesARagebuilderPacketThatConvertsEachInputToItsOutput()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // The drawable is plain text rather than a zip; after the tool runs, the converted
                // output must hold the same text.
                string drawable = root.Write(Path.Combine(root.Branch.Export, "models", "table.idr"), "not a zip");
                IContentNode input = root.Tree.CreateAsset(drawable, Pf.Independent);
                string converted = Path.Combine(root.Branch.Targets[Pf.Win64].ResourcePath, "models", "table.ydr");
                IContentNode output = root.Tree.CreateAsset(converted, Pf.Win64);
                IProcessor rage = root.Processor(Ns + "Rage");
                IProcess process = root.Tree.CreateProcess(rage, new[] { input }, new[] { output });
                IEnumerable<IContentNode> sync;
                Prebuild(root, process, out sync);

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(rage.Prepare(root.Param, new[] { process }, out tools, out tasks));

                ITaskJob task = (ITaskJob)((ITaskJobGroup)tasks.Single()).Tasks.Single();
                Assert.EndsWith("ragebuilder.exe", tools.Single().Path);
                string packet = File.ReadAllText(task.SourceFile);
                // The packet must contain the opening of a convert2 call whose input and output
                // paths use forward slashes, e.g. C:\x\table.idr is written as C:/x/table.idr.
                Assert.Contains(String.Format("convert2(\"{0}\", \"{1}\"", drawable.Replace('\\', '/'), converted.Replace('\\', '/')), packet);
                // Prepare also records the job on the process under ProcessXGE_Task, and
                // Assert.Same checks it is the same object as the job in the returned group.
                Assert.Same(task, process.GetParameter(Constants.ProcessXGE_Task, null));

                // Running the tool with the job's parameters must exit with 0 and write the
                // converted file.
                Assert.Equal(0, Run(tools.Single(), task));
                Assert.Equal("not a zip", File.ReadAllText(converted));
            }
        }

        [Fact]
        public void ManifestTaskIsGivenTheInstancePlacementListingAndAssetBindingsItWrites()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                string manifestDir = Path.Combine(root.Branch.Project.Cache, "dev", "manifest", "data");
                List<string> placements = new List<string> { Path.Combine(root.Branch.Export, "levels", "grass.ityp") };
                IContentNode input = root.Tree.CreateDirectory(manifestDir, "*.*", false);
                IContentNode output = root.Tree.CreateAsset(Path.Combine(manifestDir, "data_manifest.imf"), Pf.Independent);
                IProcessor manifest = root.Processor(Ns + "ManifestCreateProcessor");
                IProcess process = root.Tree.CreateProcess(manifest, new[] { input }, new[] { output });
                // The placement files go in as a list of paths under the additions key; Prepare
                // writes them to a listing file in the manifest directory.
                process.Parameters.Add(Constants.ManifestProcess_InstancePlacementProcessorAdditions, placements);

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(manifest.Prepare(root.Param, new[] { process }, out tools, out tasks));

                ITaskJob task = (ITaskJob)((ITaskJobGroup)tasks.Single()).Tasks.Single();
                string listing = Path.Combine(manifestDir, "InstancePlacementManifestListing.xml");
                // The listing path must appear as the -instancePlacement argument followed by a
                // space, so the test fails if it is the last argument.
                Assert.Contains("-instancePlacement " + listing + " ", task.Parameters);
                // Reading the listing back gives the same paths in the same order.
                Assert.Equal(placements, InstancePlacementManifest.Deserialize(listing));
                // Takes the token between -assetbindings and the next space, e.g. "-assetbindings
                // C:/m/b.xml -x" gives C:/m/b.xml.
                string bindings = task.Parameters.Split(new[] { "-assetbindings " }, StringSplitOptions.None)[1].Split(' ')[0];
                // The bindings file must load as XML with the root element HDTxdAssetBindings.
                Assert.Equal("HDTxdAssetBindings", System.Xml.Linq.XDocument.Load(bindings).Root.Name.LocalName);
            }
        }

        [Fact]
        public void RageProcessOfTheContentTreeIsReplacedByItsConversionsButOneMadeByAProcessorIsKept()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // The input is a zip under the processed directory that holds one mesh entry.
                string drawable = Path.Combine(root.Branch.Processed, "models", "lamp.idr.zip");
                Directory.CreateDirectory(Path.GetDirectoryName(drawable));
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("lamp.mesh", "mesh");
                    zip.Save(drawable);
                }
                IContentNode input = root.Tree.CreateAsset(drawable, Pf.Independent);
                string resource = Path.Combine(root.Branch.Targets[Pf.Win64].ResourcePath, "models", "lamp.ydr");
                IContentNode output = root.Tree.CreateAsset(resource, Pf.Win64);
                IProcess fromTree = root.Tree.CreateProcess(root.Processor(Ns + "Rage"), new[] { input }, new[] { output });
                fromTree.State = ProcessState.Created;
                // This second process has the same input and output, but it keeps whatever state
                // CreateProcess gives it instead of Created.
                IProcess madeByProcessor = root.Tree.CreateProcess(root.Processor(Ns + "Rage"), new[] { input }, new[] { output });

                // Through the engine, the conversion that replaces the process is built (by the Ragebuilder stand-in).
                Assert.Equal(true, root.Build(fromTree));
                // The Created process ends as Discard. The resource its conversion wrote is a zip
                // holding only lamp.mesh.
                Assert.Equal(ProcessState.Discard, fromTree.State);
                using (ZipFile zip = ZipFile.Read(resource))
                    Assert.Equal(new[] { "lamp.mesh" }, zip.EntryFileNames);
                IEnumerable<IContentNode> sync;
                // The only difference from fromTree is the state, yet this process is prebuilt in
                // place and yields no processes. Replacement therefore depends on the process
                // starting as Created.
                Assert.Empty(Prebuild(root, madeByProcessor, out sync));
                Assert.Equal(ProcessState.Prebuilt, madeByProcessor.State);
            }
        }

        [Fact]
        public void PreprocessorConvertsEachInputIntoTheResourceCacheAndPacksTheResourcesIntoTheRpf()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                string drawable = root.Write(Path.Combine(root.Branch.Export, "models", "lamp.idr"), "drawable");
                IContentNode input = root.Tree.CreateFile(drawable);
                // The rpf path uses $(target) on a platform-independent asset; prebuild resolves
                // it for each target, here to Win64's resource path.
                IContentNode rpf = root.Tree.CreateAsset("$(target)/models.rpf", Pf.Independent);
                IProcess process = root.Tree.CreateProcess(root.Processor(Ns + "RagePreprocessor"), new[] { input }, new[] { rpf });

                IEnumerable<IContentNode> sync;
                List<IProcess> resultant = Prebuild(root, process, out sync).ToList();

                // Single fails if there is no conversion process or more than one, and the same
                // holds for the pack process below.
                IProcess convert = resultant.Single(p => p.ProcessorClassName == Ns + "RageProcessor");
                // The input is checked only as the first of the conversion's inputs, which may
                // hold more.
                Assert.Same(input, convert.Inputs.First());
                Asset resource = (Asset)convert.Outputs.Single();
                Assert.Equal(Pf.Win64, resource.Platform);
                IProcess pack = resultant.Single(p => p.ProcessorClassName == Ns + "RpfCreateProcessor");
                // GetFullPath on both sides lets the resolved $(target) path and the target's
                // ResourcePath differ in separators or relative segments and still match.
                Assert.Equal(Path.GetFullPath(Path.Combine(root.Branch.Targets[Pf.Win64].ResourcePath, "models.rpf")),
                    Path.GetFullPath(((Asset)pack.Outputs.Single()).AbsolutePath));
                // The pack process takes the converted resource as an input, so conversion output
                // feeds packing.
                Assert.Contains(resource, pack.Inputs);
            }
        }

        /// <summary>
        /// A preprocess whose directory input is converted at build time, as a map or vehicle preprocess makes it.
        /// </summary>
        private static IProcess DeferredDirectory(PipelineToolsRoot root, IContentNode directory)
        {
            IContentNode rpf = root.Tree.CreateAsset("$(target)/models.rpf", Pf.Independent);
            IProcess process = root.Tree.CreateProcess(root.Processor(Ns + "RagePreprocessor"), new[] { directory }, new[] { rpf });
            // With this flag set, the tests below see the conversion take the directory node
            // itself as its single input.
            process.Parameters.Add(Constants.RageProcess_DelayedDirectoryEvaluationParameterName, true);
            return process;
        }

        [Fact]
        public void DeferredDirectoryWithAPlatformOverrideIsConvertedForThatPlatform()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IContentNode directory = root.Tree.CreateDirectory(Path.Combine(root.Branch.Export, "models"), "*.*", false);
                // The platform override sits on the directory node, not on the process.
                directory.Parameters.Add(Constants.Platform_Override, Pf.Win64);

                IEnumerable<IContentNode> sync;
                IProcess convert = Prebuild(root, DeferredDirectory(root, directory), out sync).Single(p => p.ProcessorClassName == Ns + "RageProcessor");

                Assert.Same(directory, convert.Inputs.Single());
                // The platform parameter is read with Independent as the default, so Win64 must
                // have been set explicitly on the conversion.
                Assert.Equal(Pf.Win64, convert.GetParameter("platform", Pf.Independent));
            }
        }

        [Fact]
        public void DeferredDirectoryIsNotConvertedForATargetTheSupportedPlatformsLeaveOut()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IContentNode directory = root.Tree.CreateDirectory(Path.Combine(root.Branch.Export, "models"), "*.*", false);
                IProcess process = DeferredDirectory(root, directory);
                // The supported platforms name only PS4, which leaves out the Win64 target, so no
                // conversion process is made; other resulting processes are not checked.
                process.Parameters.Add(Constants.Supported_Platforms, "PS4");

                IEnumerable<IContentNode> sync;
                Assert.DoesNotContain(Prebuild(root, process, out sync), p => p.ProcessorClassName == Ns + "RageProcessor");
            }
        }

        [Fact]
        public void PlatformIndependentRpfIsPackedForEachEnabledTargetFromTheProcessInputs()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // Write returns the path of the file it created. The content alpha is checked
                // again after packing.
                string meta = root.Write(Path.Combine(root.Branch.Export, "data", "a.meta"), "alpha");
                IContentNode rpf = root.Tree.CreateAsset("$(target)/data.rpf", Pf.Independent);
                ProcessorBase rpfCreate = (ProcessorBase)root.Processor(Ns + "RpfCreateProcessor");
                IProcess process = root.Tree.CreateProcess(rpfCreate, new[] { root.Tree.CreateFile(meta) }, new[] { rpf });
                IEnumerable<IContentNode> sync;
                // Prebuild yields one process per enabled target; Single below shows that Win64 is
                // the only one here.
                IEnumerable<IProcess> perTarget = Prebuild(root, process, out sync);
                Asset output = (Asset)perTarget.Single().Outputs.Single();
                Assert.Equal(Pf.Win64, output.Platform);
                Assert.Equal(Path.GetFullPath(Path.Combine(root.Branch.Targets[Pf.Win64].ResourcePath, "data.rpf")), Path.GetFullPath(output.AbsolutePath));
                Assert.Equal(ProcessState.Synthesized, process.State);

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                // Prepare takes the per-target processes, not the original, which is now
                // Synthesized.
                Assert.True(rpfCreate.Prepare(root.Param, perTarget, out tools, out tasks));
                ITaskJob task = (ITaskJob)((ITaskJobGroup)tasks.Single()).Tasks.Single();
                Assert.Equal(0, Run(tools.Single(), task));

                // The packed rpf is read as a zip. The a.meta entry is matched by the ending of
                // its name, because its path inside the archive is not fixed here, and it must
                // hold alpha.
                using (ZipFile packed = ZipFile.Read(task.OutputFiles.Single()))
                    Assert.Equal("alpha", new StreamReader(packed.Entries.Single(e => e.FileName.EndsWith("a.meta")).OpenReader()).ReadToEnd());
            }
        }
    }
}
