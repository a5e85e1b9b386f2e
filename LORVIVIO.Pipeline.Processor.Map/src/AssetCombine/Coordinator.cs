/*
 * Turns groups of map export inputs into combined drawable and texture dictionary zips in the map
 * cache, then builds pipeline processes that pack and convert them. ConsiderInputs runs first for
 * each set of map inputs: it writes a config, runs the external asset combine tool, loads the
 * resulting Document and extracts and rezips the dictionaries. Later, BuildMergedContentProcesses
 * walks the cached documents to create one asset pack process and, when it has inputs, one Rage
 * process per combine node. GetFilesMarkedForExclude returns the per-zip entry names recorded
 * during dictionary building. All this state sits in one shared instance and lasts until Reset is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Ionic.Zip;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetPack;
using LORVIVIO.Pipeline.Services.Map.AssetCombine;
using File = System.IO.File;
using MapAsset = LORVIVIO.SceneXml.MapExport.MapAsset;
using Directory = System.IO.Directory;
using LORVIVIO.Configuration;
using AssetCombineConfig = LORVIVIO.Pipeline.Services.AssetCombine.AssetCombineConfig;
using AssetCombineConfigTask = LORVIVIO.Pipeline.Services.AssetCombine.AssetCombineTask;
using AssetCombineConfigInput = LORVIVIO.Pipeline.Services.AssetCombine.AssetCombineInput;
using AssetCombineConfigOutput = LORVIVIO.Pipeline.Services.AssetCombine.AssetCombineOutput;

namespace LORVIVIO.Pipeline.Processor.Map.AssetCombine
{
    /// <summary>
    /// Holds all asset combine state for one content-tree lifetime; callers reach it only through
    /// Instance.
    /// </summary>
    public class Coordinator
    {
        /// <summary>
        /// Created lazily by the Instance getter on first access, then reused by every later call.
        /// </summary>
        private static Coordinator instance_;

        /// <summary>
        /// Combine output node mapped to the Document the tool produced for it. Presence here means
        /// the tool already ran for that node.
        /// </summary>
        private Dictionary<IContentNode, Document> cachedCombineDocuments_;

        /// <summary>
        /// Every input node of a combine output mapped to that output's .meta pathname, so a later
        /// call with any of those inputs finds the same document path.
        /// </summary>
        private Dictionary<IContentNode, String> inputNodeToCombineDocumentMap_;

        /// <summary>
        /// IDs of combine nodes whose asset pack and Rage processes were already returned, so
        /// repeated calls to BuildMergedContentProcesses never duplicate them.
        /// </summary>
        private SortedSet<Guid> nodesProcessesHaveBeenBuiltFor_;

        /// <summary>
        /// Source zip pathname mapped to the single content node created for it, so every
        /// dictionary input naming the same zip shares one node and one exclusion list.
        /// </summary>
        private Dictionary<String, IContentNode> pathnameToNodeMap_;

        /// <summary>
        /// Source zip node mapped to the entry names (input name plus .idr.zip or .itd.zip) that
        /// must be excluded from that zip later.
        /// </summary>
        private Dictionary<IContentNode, List<String>> filesToExcludeMap_;

        #region Properties
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static Coordinator Instance
        {
            // The check and creation take no lock, so the first access creates the instance that
            // every later access returns.
            get
            {
                if (instance_ == null)
                {
                    instance_ = new Coordinator();
                }
                return instance_;
            }
        }
        #endregion // Properties

        #region Construcor(s)
        /// <summary>
        /// Constructor. Privatised as a singleton.
        /// </summary>
        private Coordinator()
            : base()
        {
            this.cachedCombineDocuments_ = new Dictionary<IContentNode, Document>();
            this.inputNodeToCombineDocumentMap_ = new Dictionary<IContentNode, String>();
            this.nodesProcessesHaveBeenBuiltFor_ = new SortedSet<Guid>();
            this.pathnameToNodeMap_ = new Dictionary<String, IContentNode>();
            this.filesToExcludeMap_ = new Dictionary<IContentNode, List<String>>();
        }
        #endregion // Constructor(s)

        #region Public Method
        /// <summary>
        /// Empties every cache so the next ConsiderInputs reruns the tool and the next
        /// BuildMergedContentProcesses builds processes again.
        /// </summary>
        public void Reset()
        {
            this.cachedCombineDocuments_.Clear();
            this.inputNodeToCombineDocumentMap_.Clear();
            this.nodesProcessesHaveBeenBuiltFor_.Clear();
            this.pathnameToNodeMap_.Clear();
            this.filesToExcludeMap_.Clear();
        }
        #endregion // Public Method

        #region Internal Methods
        /// <summary>
        /// Returns false only when the combine tool fails. When the inputs feed no combine output
        /// it returns true and leaves the pathname null, so callers must check the pathname before
        /// using it.
        /// </summary>
        internal bool ConsiderInputs(IEngineParameters engineParameters, IContentTree contentTree, ContentTreeHelper contentTreeHelper, 
            IEnumerable<IContentNode> mapPreProcessInputs, String mapCacheDirectory, out String combineDocumentPathname)
        {
            combineDocumentPathname = null;

            // A null result means these map inputs belong to no asset combine group, and the
            // method falls through to return true.
            IContentNode assetCombineNode = contentTreeHelper.GetCombineOutputForNodes(mapPreProcessInputs);
            if (assetCombineNode != null)
            {
                // We need a cached version of this metadata for the pipeline to build the custom RBS for - keep it around
                // for the duration of the content-tree lifetime.
                if (this.cachedCombineDocuments_.ContainsKey(assetCombineNode))
                {
                    // The document was made by an earlier call, and that call mapped every input
                    // of the combine node to its .meta path, so the first of these inputs resolves
                    // to it.
                    combineDocumentPathname = this.inputNodeToCombineDocumentMap_[mapPreProcessInputs.First()];
                }
                else
                {
                    // For a cache directory D:\cache\map and a node named downtown this gives
                    // D:\cache\map\asset_combine_downtown.meta, which the tool is told to write.
                    combineDocumentPathname = Path.Combine(mapCacheDirectory, String.Format("asset_combine_{0}.meta", assetCombineNode.Name));

                    // Uses every input of the combine node, not just the inputs passed in, so one
                    // tool run covers the whole group.
                    HashSet<IContentNode> assetCombineInputs = contentTreeHelper.GetAllInputsForNode(assetCombineNode);
                    foreach (IContentNode assetCombineInputNode in assetCombineInputs)
                    {
                        this.inputNodeToCombineDocumentMap_.Add(assetCombineInputNode, combineDocumentPathname);
                    }

                    {
                        Document assetCombineDocument = null;
                        // On failure it returns before the document is cached, so nothing is built
                        // from a missing document.
                        if (!RunAssetCombineProcess(engineParameters, contentTreeHelper, mapCacheDirectory, assetCombineInputs,
                            assetCombineNode.Name, combineDocumentPathname, out assetCombineDocument))
                        {
                            return (false);
                        }
                        // Caching by node before the data is built is what makes later calls for
                        // other inputs of the same group take the branch above.
                        this.cachedCombineDocuments_.Add(assetCombineNode, assetCombineDocument);

                        // Extracts and zips the dictionaries and fills the exclusion map, so
                        // GetFilesMarkedForExclude has no entries for a group until this has run.
                        BuildDataFromDocument(engineParameters, contentTree, assetCombineDocument);
                    }
                }
            }

            return (true);
        }

        /// <summary>
        /// Returns a copy of the names recorded for this zip node, or an empty array if no
        /// dictionary input named it. The node must be the same one held in pathnameToNodeMap_ for
        /// the lookup to match.
        /// </summary>
        internal String[] GetFilesMarkedForExclude(IContentNode exportZipNode)
        {
            if (this.filesToExcludeMap_.ContainsKey(exportZipNode))
            {
                return (this.filesToExcludeMap_[exportZipNode].ToArray());
            }
            return (new String[0]);
        }

        /// <summary>
        /// Build additional processes for asset combine (content merge).
        /// </summary>
        /// <param name="processors"> Processor collection. </param>
        /// <param name="sourceOwner"> Map content owner content tree. </param>
        /// <param name="targetOwner"> Map content owner content tree. </param>
        internal IProcess[] BuildMergedContentProcesses(IEngineParameters engineParameters, IProcessorCollection processors, IContentTree sourceOwner, IContentTree targetOwner)
        {
            // Collects processes only for documents cached since the last build. A second call
            // with nothing new returns an empty array.
            List<IProcess> processesBuilt = new List<IProcess>();
            foreach (KeyValuePair<IContentNode, Document> combineDocumentKVP in this.cachedCombineDocuments_)
            {
                // Don't build the same process multiple times.
                if (this.nodesProcessesHaveBeenBuiltFor_.Contains(combineDocumentKVP.Key.ID))
                {
                    continue;
                }

                // The cast assumes every combine output node is an Asset, whose AbsolutePath names
                // the combined zip the asset pack writes.
                Asset exportZipNode = (Asset)combineDocumentKVP.Key;
                Document combineDocument = combineDocumentKVP.Value;

                AssetPackScheduleBuilder assetPackScheduleBuilder = new AssetPackScheduleBuilder();
                // The pack contains every dictionary zip listed in the document, including DLC
                // dictionaries skipped below. Duplicate entries are ignored, as the
                // DuplicateBehaviour argument selects.
                AssetPackZipArchive combinedZipArchive = assetPackScheduleBuilder.AddZipArchive(exportZipNode.AbsolutePath, DuplicateBehaviour.Ignore);

                // Add the drawable dictionary zips to the zip archive that forms the asset pack.
                foreach (DrawableDictionary drawableDictionary in combineDocument.Map.DrawableDictionaries)
                {
                    String ddZip = Path.Combine(combineDocument.Map.CacheDirectory, drawableDictionary.Name + ".idd.zip");
                    combinedZipArchive.AddFile(ddZip);
                }

                // Add the texture dictionary zips to the zip archive that forms the asset pack.
                foreach (TextureDictionary textureDictionary in combineDocument.Map.TextureDictionaries)
                {
                    String tdZip = Path.Combine(combineDocument.Map.CacheDirectory, textureDictionary.Name + ".itd.zip");
                    combinedZipArchive.AddFile(tdZip);
                }

                // Save the schedule document to the map-data cache before creating the processor.
                String assetPackScheduleFile = Path.Combine(combineDocument.Map.CacheDirectory, "asset_pack_schedule.xml");
                // Every document with the same Map.CacheDirectory writes the same
                // asset_pack_schedule.xml name, and the file must be on disk before the asset pack
                // process reads it.
                assetPackScheduleBuilder.Save(assetPackScheduleFile);

                ProcessBuilder assetPackProcessBuilder;
                CreateAssetPackProcessBuilder(processors, targetOwner, out assetPackProcessBuilder);
                // The asset pack builder is given its input and turned into a process here. If the
                // asset pack processor is missing, the builder is null and this dereference throws.
                IContentNode assetPackScheduleFileNode = targetOwner.CreateFile(assetPackScheduleFile);

                // Set up the asset pack processor to use the schedule file.
                assetPackProcessBuilder.Inputs.Add(assetPackScheduleFileNode);
                // The asset pack process always comes before the Rage process in the returned
                // array.
                processesBuilt.Add(assetPackProcessBuilder.ToProcess());

                ProcessBuilder rageProcessBuilder;
                // The builder receives the outputs of existing Rage processes in sourceOwner that
                // read the export zip, so the merged dictionaries replace that conversion.
                CreateRAGEProcessBuilder(processors, sourceOwner, targetOwner, exportZipNode, out rageProcessBuilder);

                // Add as inputs, the drawable dictionaries...
                foreach (DrawableDictionary drawableDictionary in combineDocument.Map.DrawableDictionaries)
                {
                    // DLC Dictionaries only get built if they are new.
                    if (engineParameters.Branch.Project.IsDLC && !drawableDictionary.IsNewDlc)
                    {
                        // In a DLC project only drawable dictionaries flagged as new become Rage
                        // inputs, the same filter BuildDataFromDocument applies before zipping
                        // them.
                        continue;
                    }

                    // Uses the same .idd.zip pathname that BuildDrawableDictionary writes, so the
                    // Rage input is the zip just built.
                    String drawableReference = Path.Combine(combineDocument.Map.CacheDirectory, drawableDictionary.Name + ".idd.zip");
                    IContentNode drawableReferenceNode = targetOwner.CreateFile(drawableReference);
                    rageProcessBuilder.Inputs.Add(drawableReferenceNode);
                }

                // ...and the texture dictionaries to the prebuilt dictionary builder.
                foreach (TextureDictionary textureDictionary in combineDocument.Map.TextureDictionaries)
                {
                    // DLC Dictionaries only get built if they are new.
                    // Do not re-build the TXD if the CDD belonging to it has been rebuilt.
                    if (engineParameters.Branch.Project.IsDLC && (!textureDictionary.IsNewDlc || (textureDictionary.IsNewDlc && !textureDictionary.IsNewTxd)))
                    {
                        // Skipped in DLC unless both IsNewDlc and IsNewTxd are true. For example,
                        // IsNewDlc true with IsNewTxd false is skipped.
                        continue;
                    }

                    String textureReference = Path.Combine(combineDocument.Map.CacheDirectory, textureDictionary.Name + ".itd.zip");
                    IContentNode textureReferenceNode = targetOwner.CreateFile(textureReference);
                    rageProcessBuilder.Inputs.Add(textureReferenceNode);
                }

                // If every dictionary was filtered out, as can happen in DLC, no Rage process is
                // created, though the asset pack process above still is.
                if (0 < rageProcessBuilder.Inputs.Count)
                {
                    processesBuilt.Add(rageProcessBuilder.ToProcess());
                }
                // Marked as built even when only the asset pack process was produced, so later
                // calls skip this node entirely.
                this.nodesProcessesHaveBeenBuiltFor_.Add(combineDocumentKVP.Key.ID);
            }
            return (processesBuilt.ToArray());
        }
        #endregion // Internal Methods

        #region Private Methods
        /// <summary>
        /// Returns false with a null document when the tool exits nonzero. Otherwise it loads the
        /// document from assetCombineOutputPathname, which the config tells the tool to write.
        /// </summary>
        private bool RunAssetCombineProcess(IEngineParameters engineParameters, ContentTreeHelper contentTreeHelper, String mapCacheDirectory, 
            HashSet<IContentNode> combineInputs, String combinedZipName, String assetCombineOutputPathname, out Document document)
        {
            document = null;

            if (!Directory.Exists(mapCacheDirectory))
            {
                Directory.CreateDirectory(mapCacheDirectory);
            }

            // Only Asset nodes become tool inputs; any other node type in the set is ignored.
            IEnumerable<Asset> inputFileNodes = combineInputs.OfType<Asset>();

            List<AssetCombineConfigInput> assetCombineConfigInputs = new List<AssetCombineConfigInput>();

            foreach (Asset fileNode in inputFileNodes)
            {
                // In DLC an input whose file exists on disk also gets a DLC entry, flagged true,
                // alongside the core entry added below for every input.
                if (engineParameters.Branch.Project.IsDLC && File.Exists(fileNode.AbsolutePath))
                {
                    String sceneType = contentTreeHelper.GetSceneTypeForExportNode(fileNode);

                    String absolutePath = fileNode.AbsolutePath;
                    String sceneXmlFile = Path.ChangeExtension(absolutePath, ".xml");
                    // The scene XML pathname is the zip pathname with its extension changed to
                    // .xml, e.g. maps\a.zip gives maps\a.xml.
                    assetCombineConfigInputs.Add(new AssetCombineConfigInput(sceneXmlFile, absolutePath, sceneType, true));
                }

                String coreSceneType = contentTreeHelper.GetSceneTypeForExportNode(fileNode);

                // Replace 'overload' paths with 'core' paths for core export nodes
                // as we cannot guarantee that the map hasn't been dirtied somewhere along the process path
                String coreAbsolutePath = fileNode.AbsolutePath.Replace(engineParameters.Branch.Export, engineParameters.CoreBranch.Export, StringComparison.OrdinalIgnoreCase);

                // With Branch.Export D:\dlc\export and CoreBranch.Export D:\core\export,
                // D:\dlc\export\maps\a.zip becomes D:\core\export\maps\a.zip, and this gives
                // D:\core\export\maps\a.xml. A path not under the branch export is left unchanged.
                String coreSceneXmlFile = Path.ChangeExtension(coreAbsolutePath, ".xml");
                // Every Asset input gets this core entry flagged false, so a DLC input on disk
                // contributes two entries.
                assetCombineConfigInputs.Add(new AssetCombineConfigInput(coreSceneXmlFile, coreAbsolutePath, coreSceneType, false));
            }

            // The syncer is disposed after syncing; outside DLC it is created but nothing is
            // synced.
            using (AssetCombineSyncer syncer = new AssetCombineSyncer(engineParameters))
            {
                // Scene XML files and zips are synced as two separate distinct lists, and an empty
                // list skips its sync call.
                if (engineParameters.Branch.Project.IsDLC)
                {
                    // Scene xml files
                    IEnumerable<String> dependencyFiles = assetCombineConfigInputs.Select(input => input.SceneXmlPathname).Distinct().ToList();
                    if (dependencyFiles.Any())
                    {
                        syncer.SyncDependencies(engineParameters, dependencyFiles);
                    }

                    // Export Zip files
                    dependencyFiles = assetCombineConfigInputs.Select(input => input.ZipPathname).Distinct().ToList();
                    if (dependencyFiles.Any())
                    {
                        syncer.SyncDependencies(engineParameters, dependencyFiles);
                    }
                }
            }

            // The config sits next to the output .meta, e.g. asset_combine_downtown_config.meta
            // for a group named downtown.
            String assetCombineConfigFilepath = Path.Combine(mapCacheDirectory, String.Format("asset_combine_{0}_config.meta", combinedZipName));

            // The output names both the cache directory and the exact .meta pathname that
            // Document.Load reads back.
            AssetCombineConfigOutput assetCombineOutput = new AssetCombineConfigOutput(mapCacheDirectory, assetCombineOutputPathname);
            AssetCombineConfigTask assetCombineConfigTask = new AssetCombineConfigTask(combinedZipName, assetCombineConfigInputs, assetCombineOutput);

            AssetCombineConfig config = new AssetCombineConfig(new[] { assetCombineConfigTask });
            config.Save(assetCombineConfigFilepath);

            // Resolves the asset combine executable; only its Path is used here.
            ITool assetCombineTool = XGEFactory.GetMapProcessorTool(engineParameters.Log, engineParameters.Branch.Project.Config, XGEFactory.MapToolType.AssetCombineProcessor, "Asset Combine", true);
            String assetCombineExecutable = assetCombineTool.Path;

            // Dependency Cache Generation
            StringBuilder createCacheCommand = new StringBuilder();

            // Each argument value is quoted to keep paths with spaces whole. The --dlc option,
            // naming the project, is added only for DLC projects.
            createCacheCommand.AppendFormat("--branch \"{0}\" ", engineParameters.Branch.Name);
            createCacheCommand.AppendFormat("--config \"{0}\" ", assetCombineConfigFilepath);

            if (engineParameters.Branch.Project.IsDLC)
            {
                createCacheCommand.AppendFormat("--dlc \"{0}\"", engineParameters.Branch.Project.Name);
            }

            // The same argument string is logged below, so the logged command line matches what
            // runs.
            Command dependencyScanCommand = new Command(assetCombineExecutable, createCacheCommand.ToString());

            engineParameters.Log.Message("Running '{0} {1}'", assetCombineExecutable, createCacheCommand.ToString());
            engineParameters.Log.Message("Determining Asset Combine requirements for '{0}'", combinedZipName);

            // Runs synchronously and blocks until the tool exits. Any nonzero exit code counts as
            // failure.
            int returnCode = dependencyScanCommand.Run(engineParameters.Log);
            if (returnCode != 0)
            {
                return (false);
            }

            // Only reached on a zero exit code, which is taken to mean the .meta was written.
            document = Document.Load(assetCombineOutputPathname);
            return (true);
        }

        /// <summary>
        /// Builds the extracted dictionary zips on disk and records exclusions. It does not create
        /// pipeline processes; BuildMergedContentProcesses does that later from the same document.
        /// </summary>
        private void BuildDataFromDocument(IEngineParameters engineParameters, IContentTree contentTree, Document combineDocument)
        {
            // Runs before any dictionary build, which asks the same manager for RBS pathnames to
            // place in the drawable dictionary zips.
            CustomRBSManager.Instance.CreateCustomRBSFiles(combineDocument.Map.CacheDirectory);

            foreach (DrawableDictionary drawableDictionary in combineDocument.Map.DrawableDictionaries)
            {
                // DLC Dictionaries only get built if they are new.
                if (engineParameters.Branch.Project.IsDLC && !drawableDictionary.IsNewDlc)
                {
                    // Mirrors the DLC filter in BuildMergedContentProcesses, so skipped
                    // dictionaries are neither zipped nor given to Rage.
                    continue;
                }

                BuildDrawableDictionary(drawableDictionary, combineDocument.Map.CacheDirectory, engineParameters.Log, engineParameters.Flags.HasFlag(EngineFlags.Rebuild), contentTree);
            }

            foreach (TextureDictionary textureDictionary in combineDocument.Map.TextureDictionaries)
            {
                // DLC Dictionaries only get built if they are new.
                if (engineParameters.Branch.Project.IsDLC && (!textureDictionary.IsNewDlc || (textureDictionary.IsNewDlc && !textureDictionary.IsNewTxd)))
                {
                    // Skipped in DLC unless the dictionary is both new DLC and a new TXD, the same
                    // rule BuildMergedContentProcesses applies.
                    continue;
                }

                BuildTextureDictionary(textureDictionary, combineDocument.Map.CacheDirectory, engineParameters.Log, engineParameters.Flags.HasFlag(EngineFlags.Rebuild), contentTree);
            }
        }

        /// <summary>
        /// Writes &lt;cacheDirectory&gt;\&lt;name&gt;.idd.zip from the .idr.zip entries of each
        /// input's source zip plus two RBS scripts. The exclusion entries are recorded even when
        /// the zip is up to date.
        /// </summary>
        private void BuildDrawableDictionary(DrawableDictionary drawableDictionary, String cacheDirectory, IUniversalLog log, bool rebuild, IContentTree contentTree)
        {
            String drawableDictionaryPathname = Path.Combine(cacheDirectory, drawableDictionary.Name + ".idd.zip");
            // The Rebuild engine flag forces a build. Otherwise BuildRequired decides from file
            // existence and timestamps.
            bool drawableDictionaryRequiresBuild = (rebuild || BuildRequired(drawableDictionary, drawableDictionaryPathname));

            // Because of the way Asset Combine calculates it's inputs we need to mark any file inputs that are deemed necessary for exclusion later. e.g. export
            // zips must not be passed to Rage - as it would include assets that aren't required for TearDown networking to work correctly.
            foreach (DrawableDictionaryInput input in drawableDictionary.Inputs)
            {
                // The entry name excluded from the source zip is the drawable input name plus
                // .idr.zip, e.g. input tree01 gives tree01.idr.zip.
                String mapZipName = input.Name + ".idr.zip";

                IContentNode node;
                // Reusing the stored node keeps one node per source zip, so names from several
                // dictionaries build up in a single exclusion list.
                if (this.pathnameToNodeMap_.ContainsKey(input.SourceZipPathname))
                {
                    node = this.pathnameToNodeMap_[input.SourceZipPathname];
                }
                else
                {
                    node = contentTree.CreateFile(input.SourceZipPathname);
                    this.pathnameToNodeMap_.Add(input.SourceZipPathname, node);
                }
                    
                if (!this.filesToExcludeMap_.ContainsKey(node))
                {
                    this.filesToExcludeMap_.Add(node, new List<String>());
                }

                // No duplicate check is made, so a name recorded by two dictionaries appears twice
                // in the returned array.
                this.filesToExcludeMap_[node].Add(mapZipName);
            }

            // When no build is needed the existing .idd.zip is left as it is, and only the
            // exclusion map above was updated.
            if (drawableDictionaryRequiresBuild)
            {
                log.Message("Building Drawable Dictionary '{0}'", drawableDictionary.Name);

                String drawableDictionaryDirectory = Path.GetDirectoryName(drawableDictionaryPathname);
                if (!Directory.Exists(drawableDictionaryDirectory))
                {
                    Directory.CreateDirectory(drawableDictionaryDirectory);
                }

                // Extract input zip items.
                Dictionary<String, String> addFiles = new Dictionary<String, String>();
                // Set when any extracted drawable file is a .dds or .tif. It chooses which custom
                // and finish RBS pathnames go into the zip.
                Boolean dictionaryContainsVehicles = false;

                foreach (DrawableDictionaryInput input in drawableDictionary.Inputs)
                {
                    String inputFilename = input.Name + ".idr.zip";
                    String inputFilepath = Path.Combine(input.CacheDirectory, inputFilename);
                    // The query name becomes the folder inside the output zip under which this
                    // input's files are stored.
                    String queryName = input.Name;

                    // DLC: names are prefixed when they're processed/exported, so the query name needs the map prefix.
                    if (input.IsNewDLC)
                    {
                        // New DLC inputs were exported with the map prefix, so the folder name
                        // gets the same prefix.
                        queryName = MapAsset.AppendMapPrefixIfRequired(contentTree.Branch.Project, input.Name);
                    }

                    // The source map zip holds a nested <name>.idr.zip, which is extracted first
                    // and then opened for its individual files.
                    using (ZipFile zip = ZipFile.Read(input.SourceZipPathname))
                    {
                        ZipEntry entry = zip.Entries.FirstOrDefault(zipEntry => String.Equals(zipEntry.FileName, inputFilename, StringComparison.OrdinalIgnoreCase));
                        if (null != entry)
                        {
                            if (!Directory.Exists(input.CacheDirectory))
                            {
                                Directory.CreateDirectory(input.CacheDirectory);
                            }
                            // Existing files are overwritten, so a rebuild always works from the
                            // current source zip contents.
                            entry.Extract(input.CacheDirectory, ExtractExistingFileAction.OverwriteSilently);

                            // Each input gets its own folder, cacheDirectory\<dictionary>\<input>,
                            // so identically named files from different inputs do not overwrite
                            // one another.
                            String inputCacheBase = Path.Combine(cacheDirectory, drawableDictionary.Name, input.Name);
                            if (!Directory.Exists(inputCacheBase))
                            {
                                Directory.CreateDirectory(inputCacheBase);
                            }

                            // Every entry of the nested zip is extracted and later added, unlike
                            // texture dictionaries, which filter by required items.
                            using (ZipFile rpfIdrZip = ZipFile.Read(inputFilepath))
                            {
                                foreach (ZipEntry drawableEntry in rpfIdrZip)
                                {
                                    drawableEntry.Extract(inputCacheBase, ExtractExistingFileAction.OverwriteSilently);

                                    // Right now all drawable dictionaries are embedded so we don't need external textures.  A dictionary
                                    // holding textures is flagged so the matching custom and finish rbs files are used.
                                    String extension = Path.GetExtension(drawableEntry.FileName).ToLower();
                                    // The extension is lowercased before comparing, so .DDS and
                                    // .Tif also set the flag.
                                    if (extension == ".dds" || extension == ".tif")
                                    {
                                        dictionaryContainsVehicles = true;
                                    }

                                    // Patched in place after extraction and before the zip is
                                    // built, so the zipped .tcl carries the rewritten variables.
                                    if (extension == ".tcl")
                                    {
                                        String extractedTCL = Path.Combine(inputCacheBase, drawableEntry.FileName);
                                        PatchExtractedTCL(extractedTCL, input.IsNewDLC);
                                    }

                                    String extractedFilename = Path.Combine(inputCacheBase, drawableEntry.FileName);
                                    // Key is the extracted file on disk and value the folder in
                                    // the zip. Dictionary.Add throws if the same extracted path is
                                    // added twice.
                                    addFiles.Add(extractedFilename, queryName);
                                }
                            }
                        }
                        else
                        {
                            // A missing drawable is logged as an error but the build goes on, and
                            // the dictionary zip is written without that input.
                            log.Error("Input map zip '{0}' does not include required drawable '{1}'.", input.SourceZipPathname, inputFilename);
                        }
                    }
                }

                // Custom rbs - instructs Rage to run its own custom rbs process.
                String rbsFilepath = CustomRBSManager.Instance.GetCustomRBSPathname(drawableDictionary.LOD, dictionaryContainsVehicles);
                // An empty folder value places the RBS script at the zip root.
                addFiles.Add(rbsFilepath, "");

                // Finish rbs - post process step in Rage.
                String finishRbsFilepath = CustomRBSManager.Instance.GetCustomFinishRBSPathname(dictionaryContainsVehicles);
                addFiles.Add(finishRbsFilepath, "");

                // Build drawable dictionary zip from those input items.
                if (File.Exists(drawableDictionaryPathname))
                {
                    // The old zip is deleted first so the new archive holds only the entries added
                    // now.
                    File.Delete(drawableDictionaryPathname);
                }
                // Save writes the zip when the using block's body runs, and disposal then releases
                // the file handle.
                using (ZipFile zip = new ZipFile(drawableDictionaryPathname))
                {
                    foreach (KeyValuePair<String, String> addFile in addFiles)
                    {
                        zip.AddFile(addFile.Key, addFile.Value);
                    }
                    zip.Save();
                }
            }
        }

        /// <summary>
        /// Rewrites a .tcl in place, replacing $(assets) and ${RS_ASSETS} with $(core_assets)
        /// case-insensitively. New DLC inputs are returned from untouched.
        /// </summary>
        private void PatchExtractedTCL(String tclFilepath, Boolean isNewDLC)
        {
            // We don't support dlc map exports patching the core $(asssets) to $(core_assets)
            // i.e. the dlc version of rage won't know about the $(core_assets) variable.
            if (isNewDLC)
            {
                return;
            }

            // Reads the file as lines, so line endings are normalised to the writer's newline when
            // written back.
            String[] tclData = File.ReadAllLines(tclFilepath);
            for (int line = 0; line < tclData.Length; ++line )
            {
                tclData[line] = tclData[line].Replace("$(assets)", "$(core_assets)", StringComparison.OrdinalIgnoreCase);
                tclData[line] = tclData[line].Replace("${RS_ASSETS}", "$(core_assets)", StringComparison.OrdinalIgnoreCase);
            }

            // Deleting before OpenWrite keeps no leftover bytes when the patched text is shorter
            // than the old file.
            File.Delete(tclFilepath);
            using (FileStream fs = File.OpenWrite(tclFilepath))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // An empty file is written back empty.
                    if (0 < tclData.Length)
                    {
                        for (int line = 0; line < tclData.Length - 1; ++line)
                        {
                            sw.WriteLine(tclData[line]);
                        }
                        // The last line is written without a newline, so no extra line ending is
                        // added at the end of the file.
                        sw.Write(tclData[tclData.Length - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the pipeline should build the supplied map dictionar(ies).
        /// </summary>
        private static bool BuildRequired(DrawableDictionary drawableDictionary, String drawableDictionaryPathname)
        {
            // True when the .idd.zip is missing, any input source zip is missing, or any input zip
            // was written after the dictionary zip. For example, a dictionary zip written at 10:00
            // with an input changed at 10:05 returns true. An existing zip with no inputs returns
            // false.
            if (!File.Exists(drawableDictionaryPathname))
            {
                return (true);
            }
            FileInfo drawableDictFI = new FileInfo(drawableDictionaryPathname);
            foreach (DrawableDictionaryInput inputItem in drawableDictionary.Inputs)
            {
                if (!File.Exists(inputItem.SourceZipPathname))
                {
                    return (true);
                }

                FileInfo inputFI = new FileInfo(inputItem.SourceZipPathname);
                if (inputFI.LastWriteTimeUtc > drawableDictFI.LastWriteTimeUtc)
                {
                    return (true);
                }
            }       
            return (false);
        }

        /// <summary>
        /// Writes &lt;cacheDirectory&gt;\&lt;name&gt;.itd.zip from the files in each input's nested
        /// .itd.zip whose names match its required items. All files go to the zip root, and
        /// exclusion names are recorded even when no build is needed.
        /// </summary>
        private void BuildTextureDictionary(TextureDictionary textureDictionary, String cacheDirectory, IUniversalLog log, bool rebuild, IContentTree contentTree)
        {
            String textureDictionaryPathname = Path.Combine(cacheDirectory, textureDictionary.Name + ".itd.zip");
            // Rebuild forces the build. Otherwise the TextureDictionary overload of BuildRequired
            // checks existence and timestamps.
            bool textureDictionaryRequiresBuild = (rebuild || BuildRequired(textureDictionary, textureDictionaryPathname));

            // Because of the way Asset Combine calculates it's inputs we need to mark any file inputs that are deemed necessary for exclusion later. e.g. export
            // zips must not be passed to Rage - as it would include assets that aren't required for TearDown networking to work correctly.
            foreach (TextureDictionaryInput input in textureDictionary.Inputs)
            {
                // The name excluded from the source zip is the texture input name plus .itd.zip.
                String mapZipName = input.Name + ".itd.zip";

                IContentNode node;
                if (this.pathnameToNodeMap_.ContainsKey(input.SourceZipPathname))
                {
                    node = this.pathnameToNodeMap_[input.SourceZipPathname];
                }
                else
                {
                    node = contentTree.CreateFile(input.SourceZipPathname);
                    this.pathnameToNodeMap_.Add(input.SourceZipPathname, node);
                }

                if (!this.filesToExcludeMap_.ContainsKey(node))
                {
                    this.filesToExcludeMap_.Add(node, new List<String>());
                }

                this.filesToExcludeMap_[node].Add(mapZipName);
            }

            // Build the Texture Dictionary zip if needed.
            if (textureDictionaryRequiresBuild)
            {
                log.Message("Building Texture Dictionary '{0}'", textureDictionary.Name);

                String textureDictionaryDirectory = Path.GetDirectoryName(textureDictionaryPathname);
                if (!Directory.Exists(textureDictionaryDirectory))
                {
                    Directory.CreateDirectory(textureDictionaryDirectory);
                }

                // Extract input zip items.
                List<String> addFiles = new List<String>();
                // Lowercased entry names already taken. Because all files land in the zip root,
                // the first input providing a name wins and later same-named files are not added.
                SortedSet<String> sortedAddFiles = new SortedSet<String>();

                foreach (TextureDictionaryInput input in textureDictionary.Inputs)
                {
                    // The source zip holds a nested <name>.itd.zip, extracted into the input cache
                    // directory and then read entry by entry.
                    String inputFilename = input.Name + ".itd.zip";
                    
                    using (ZipFile zip = ZipFile.Read(input.SourceZipPathname))
                    {
                        // Compares names case-insensitively, matching the drawable lookup.
                        ZipEntry entry = zip.Entries.FirstOrDefault(zipEntry => zipEntry.FileName.Equals(inputFilename, StringComparison.OrdinalIgnoreCase));
                        if (null != entry)
                        {
                            if (!Directory.Exists(input.CacheDirectory))
                            {
                                Directory.CreateDirectory(input.CacheDirectory);
                            }
                            entry.Extract(input.CacheDirectory, ExtractExistingFileAction.OverwriteSilently);

                            String inputFilepath = Path.Combine(input.CacheDirectory, inputFilename);
                            using (ZipFile itdPackZip = ZipFile.Read(inputFilepath))
                            {
                                foreach (ZipEntry inputEntry in itdPackZip)
                                {
                                    String filenameWithoutExtension = Path.GetFileNameWithoutExtension(inputEntry.FileName);
                                    // An input with no required items takes every file. Otherwise
                                    // the flag starts false and is set by a prefix match below.
                                    Boolean containsItem = !input.RequiredItems.Any();
                                    foreach (String requiredItem in input.RequiredItems)
                                    {
                                        // A case-insensitive prefix match on the name without
                                        // extension: required item bark takes Bark_01.dds but not
                                        // oak_bark.dds.
                                        containsItem |= filenameWithoutExtension.ToLower().StartsWith(requiredItem.ToLower());
                                    }

                                    if (containsItem)
                                    {
                                        // Extract from <texturedictionary>.itd.zip as a temp folder / not user visible location.
                                        inputEntry.Extract(input.CacheDirectory, ExtractExistingFileAction.OverwriteSilently);

                                        String extractedFilename = Path.Combine(input.CacheDirectory, inputEntry.FileName);
                                        // A file that is skipped as a duplicate is still extracted
                                        // above, overwriting the copy in the input cache
                                        // directory.
                                        if (false == sortedAddFiles.Contains(inputEntry.FileName.ToLower()))
                                        {
                                            addFiles.Add(extractedFilename);
                                            sortedAddFiles.Add(inputEntry.FileName.ToLower());
                                        }

                                        String extension = Path.GetExtension(extractedFilename).ToLower();
                                        if (extension == ".tcl")
                                        {
                                            // Core IMAP .tcls contain variables of the form $(assets), stylesheets.pl assumes $(core_assets).
                                            PatchExtractedTCL(extractedFilename, input.IsNewDLC);
                                        }
                                    }
                                    else
                                    {
                                        // Unmatched files are only logged and never extracted or
                                        // zipped.
                                        log.Message("Didn't take '{0}' as it isn't required", inputEntry.FileName);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unlike a missing drawable, a missing texture dictionary is only a
                            // warning, and the zip is built from the remaining inputs.
                            log.Warning("Input map zip '{0}' does not include required texture dictionary '{1}'.",
                                input.SourceZipPathname, inputFilename);
                        }
                    }
                }

                // Build Texture Dictionary zip from those input items.
                if (File.Exists(textureDictionaryPathname))
                {
                    // Deleted first so the new archive contains only this build's files.
                    File.Delete(textureDictionaryPathname);
                }
                using (ZipFile zip = new ZipFile(textureDictionaryPathname))
                {
                    foreach (String addFile in addFiles)
                    {
                        // An empty folder puts every texture file at the zip root, which is why
                        // duplicate names were dropped above.
                        zip.AddFile(addFile, "");
                    }
                    zip.Save();
                }
            }
        }

        /// <summary>
        /// Returns true if the pipeline should build the supplied map dictionar(ies).
        /// </summary>
        private static bool BuildRequired(TextureDictionary textureDictionary, String textureDictionaryPathname)
        {
            // Same rules as the drawable overload: missing output, a missing input zip, or a newer
            // input zip all require a build.
            if (!File.Exists(textureDictionaryPathname))
            {
                return (true);
            }
            // Compared in UTC, so local time-zone changes do not affect the result.
            FileInfo texDictFI = new FileInfo(textureDictionaryPathname);
            foreach (TextureDictionaryInput inputItem in textureDictionary.Inputs)
            {
                if (!File.Exists(inputItem.SourceZipPathname))
                {
                    return (true);
                }

                FileInfo inputFI = new FileInfo(inputItem.SourceZipPathname);
                if (inputFI.LastWriteTimeUtc > texDictFI.LastWriteTimeUtc)
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Returns false and a null builder if no processor has the asset pack processor's full
        /// name. Otherwise the builder's process belongs to owner.
        /// </summary>
        private bool CreateAssetPackProcessBuilder(IProcessorCollection processors, IContentTree owner, 
            out ProcessBuilder assetPackProcessBuilder)
        {
            // Matches on the exact processor name string; a renamed processor is not found.
            IProcessor assetPackProcessor = processors.FirstOrDefault(p => p.Name == "LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor");
            // i.e. If the core branch does not have the asset pack processor in it's processor list then we
            // are going to fail.
            if (null == assetPackProcessor)
            {
                assetPackProcessBuilder = null;
                return (false);
            }
            assetPackProcessBuilder = new ProcessBuilder(assetPackProcessor, owner);
            return (true);
        }

        /// <summary>
        /// Returns false and a null builder if the Rage processor is absent. Otherwise the builder
        /// is owned by targetOwner and pre-loaded with outputs.
        /// </summary>
        private bool CreateRAGEProcessBuilder(IProcessorCollection processors, IContentTree sourceOwner, IContentTree targetOwner, IContentNode processedNode, out ProcessBuilder rageProcessBuilder)
        {
            // Matches the Rage processor by its exact name; the same name selects existing
            // processes below.
            IProcessor rageProcessor = processors.FirstOrDefault(p => (p.Name == "LORVIVIO.Pipeline.Processor.Platform.Rage"));
            // i.e. If the core branch does not have the rage processor in it's processor list then we
            // are going to fail.
            if (null == rageProcessor)
            {
                rageProcessBuilder = null;
                return (false);
            }
            rageProcessBuilder = new ProcessBuilder(rageProcessor, targetOwner);

            // Finds processes in sourceOwner that take processedNode as input and run on the Rage
            // processor.
            IEnumerable<IProcess> passThroughProcesses = Search.FindProcessesWithInput(sourceOwner, processedNode).Where(p => p.ProcessorClassName.Equals(rageProcessor.Name));
            foreach (IProcess passThroughProcess in passThroughProcesses)
            {
                // Only the first output of each matching process is taken, so the new process
                // writes where the existing Rage conversion of the export zip wrote.
                rageProcessBuilder.Outputs.Add(passThroughProcess.Outputs.First());
            }

            return (true);
        }
        #endregion // Private Methods
    } // Coordinator
} // LORVIVIO.Pipeline.Processor.Map.AssetCombine
