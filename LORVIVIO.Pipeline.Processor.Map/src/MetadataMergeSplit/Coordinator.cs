/*
 * Prepares the metadata merge-and-split build for a merge node. GetMergeDetails collects the
 * node's scene XML inputs, falling back to the core branch path for DLC projects when the file is
 * missing locally. It walks each scene to find the processed scene XML nodes of the files it
 * references, records the node as considered and checks whether its MapExportAdditions.xml file
 * exists. BuildMergedContentProcesses then turns those details into an optional asset pack process
 * followed by a Rage process. The singleton keeps the considered list and the rebuild flag until
 * Reset is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetPack;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.SceneXml;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;

namespace LORVIVIO.Pipeline.Processor.Map.MetadataMergeSplit
{
    internal class Coordinator
    {
        #region Properties
        internal static Coordinator Instance
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = new Coordinator();
                }
                return instance_;
            }
        }

        /// <summary>
        /// Once any merge node is found without its additions file, this stays true for every later
        /// node until Reset.
        /// </summary>
        internal bool IsMetadataTargetRebuildRequired
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Member Data
        private static Coordinator instance_;

        /// <summary>
        /// Merge nodes that GetMergeDetails has processed. Lookups are linear scans of the list.
        /// </summary>
        private List<IContentNode> processedMetadataMergeNodes_;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Private constructor; for singleton pattern.
        /// </summary>
        private Coordinator()
        {
            this.processedMetadataMergeNodes_ = new List<IContentNode>();
            this.IsMetadataTargetRebuildRequired = false;
        }
        #endregion // Constructor(s)

        #region Methods
        internal void Reset()
        {
            this.IsMetadataTargetRebuildRequired = false;
            this.processedMetadataMergeNodes_.Clear();
        }

        internal bool HasMergeNodeBeenConsidered(IContentNode metadataMergeNode)
        {
            return (this.processedMetadataMergeNodes_.Contains(metadataMergeNode));
        }

        internal MergeSplitDetails GetMergeDetails(IContentNode metadataMergeNode, IEngineParameters engineParameters, ContentTreeHelper contentTreeHelper)
        {
            // Every input of the merge node must be a File, or Cast throws an
            // InvalidCastException.
            IEnumerable<IContentNode> processInputsForMergeNode = contentTreeHelper.GetAllInputsForNode(metadataMergeNode);
            File[] inputSceneXmlFiles = processInputsForMergeNode.Cast<File>().ToArray();
            List<File> inputXmlNodes = new List<File>();
            HashSet<IContentNode> refSceneXmlFileNodes = new HashSet<IContentNode>();
            HashSet<IContentNode> sceneXmlNodeDependencies = new HashSet<IContentNode>();
            foreach (File inputSceneXmlFile in inputSceneXmlFiles)
            {
                String sceneXmlPathname = inputSceneXmlFile.AbsolutePath;
                // For a DLC project whose scene XML is not on disk, the branch export root is
                // swapped for the core branch export root. Both roots are lowercased first and
                // Replace is case-sensitive, so the swap only happens when the path contains the
                // lowercase form of the root. The replacement file node is created under the
                // original file's owner.
                if (engineParameters.Branch.Project.IsDLC && !System.IO.File.Exists(inputSceneXmlFile.AbsolutePath))
                {
                    sceneXmlPathname = inputSceneXmlFile.AbsolutePath.Replace(
                        engineParameters.Branch.Export.ToLower(),
                        engineParameters.CoreBranch.Export.ToLower());
                    inputXmlNodes.Add((File)inputSceneXmlFile.Owner.CreateFile(sceneXmlPathname));
                }
                else
                {
                    inputXmlNodes.Add(inputSceneXmlFile);
                }

                // The scene is loaded from the resolved path, so in the fallback case references
                // are read from the core branch copy.
                Scene sceneXml = new Scene(contentTreeHelper.ContentTree, contentTreeHelper, sceneXmlPathname, LoadOptions.Export, true);
                foreach (TargetObjectDef targetObject in sceneXml.Walk(Scene.WalkMode.DepthFirst, null))
                {
                    if (targetObject.IsRefObject() && null != targetObject.RefFile)
                    {
                        IContentNode refSceneXmlFileNode = contentTreeHelper.CreateFile(targetObject.RefFile);
                        // The set's Add returns false for a file already seen, so each referenced
                        // file is resolved only once across all input scenes.
                        if (refSceneXmlFileNodes.Add(refSceneXmlFileNode))
                        {
                            // Maps a referenced file to its export zip node and then to its
                            // processed scene XML node. If either lookup returns null, that
                            // reference is dropped without an error.
                            IContentNode refSceneXmlExportZipFileNode = contentTreeHelper.GetExportZipNodeFromMaxFileNode(refSceneXmlFileNode);
                            if (null != refSceneXmlExportZipFileNode)
                            {
                                IContentNode refSceneXmlProcessedZipFileNode = contentTreeHelper.GetSceneXmlNodeFromExportZipNode(refSceneXmlExportZipFileNode);
                                if (null != refSceneXmlProcessedZipFileNode)
                                {
                                    sceneXmlNodeDependencies.Add(refSceneXmlProcessedZipFileNode);
                                }
                            }
                        }
                    }
                }
            }
            // The node is recorded only after every scene has been walked, so an exception above
            // leaves it unrecorded.
            this.processedMetadataMergeNodes_.Add(metadataMergeNode);

            // The additions file lives in the project cache, under the branch name, then
            // "manifest", then the merge node's name.
            string metadataMergeContentProcessorDataPath = Path.Combine(engineParameters.Branch.Project.CacheDirectory, engineParameters.Branch.Name, "manifest", metadataMergeNode.Name, "MapExportAdditions.xml");
            if (!System.IO.File.Exists(metadataMergeContentProcessorDataPath))
            {
                this.IsMetadataTargetRebuildRequired = true;
            }

            return (new MergeSplitDetails(metadataMergeNode, inputXmlNodes, sceneXmlNodeDependencies, metadataMergeContentProcessorDataPath));
        }

        /// <summary>
        /// Returns the processes in build order. When buildingProcessedZips is true there are two:
        /// the asset pack process that writes the merge node's zip, then the Rage process.
        /// Otherwise only the Rage process is returned.
        /// </summary>
        internal IProcess[] BuildMergedContentProcesses(MergeSplitDetails mergeSplitDetails, Directory metadataOutputDirectoryNode, String mapCacheDirectory, IEnumerable<MapMetadataSerialiserManifestDependency> additionalManifestDependencies, IProcessorCollection processors, IContentTree sourceOwner, IContentTree targetOwner, bool buildingProcessedZips)
        {
            List<IProcess> processes = new List<IProcess>();
            Asset metadataMergeSplitNode = (Asset)mergeSplitDetails.MetadataMergeSplitNode;

            if (buildingProcessedZips)
            {
                // 2. Generate asset pack schedule file for final "Merge and split" content containing the merged object.ipl
                //    file from the merge and split content processor (as well as extra manifest data) and
                //    create a process builder for the asset pack asset
                AssetPackScheduleBuilder builder = new AssetPackScheduleBuilder();
                AssetPackZipArchive archive = builder.AddZipArchive(metadataMergeSplitNode.AbsolutePath, DuplicateBehaviour.Append);
                // The zip receives the whole metadata output directory, the additions file and
                // each additional IMAP file.
                archive.AddDirectory(metadataOutputDirectoryNode.AbsolutePath, null, null, false);
                archive.AddFile(mergeSplitDetails.MapExportAdditionsPathname, null);
                foreach (MapMetadataSerialiserManifestDependency dependency in additionalManifestDependencies)
                    archive.AddFile(dependency.IMAPPath, null);
                // The schedule file is written to the map cache directory and named after the
                // merge node, with "_asset_pack_schedule.xml" appended.
                string assetPackScheduleFile = Path.Combine(mapCacheDirectory, mergeSplitDetails.MetadataMergeSplitNode.Name + "_asset_pack_schedule.xml");
                builder.Save(assetPackScheduleFile);

                ProcessBuilder assetPackProcessBuilder;
                CreateAssetPackProcessBuilder(processors, targetOwner, out assetPackProcessBuilder);
                IContentNode assetPackScheduleFileNode = targetOwner.CreateFile(assetPackScheduleFile);
                assetPackProcessBuilder.Inputs.Add(assetPackScheduleFileNode);
                // The schedule file is the input and the merge node is the output, which places
                // this process ahead of the Rage process that consumes the same node.
                assetPackProcessBuilder.Outputs.Add(metadataMergeSplitNode);
                processes.Add(assetPackProcessBuilder.ToProcess());
            }

            // 3. Move the newly merged zip file through the RAG converter

            ProcessBuilder rageProcessBuilder;
            // The Rage builder's outputs come from the existing Rage processes in sourceOwner that
            // already take the merge node as input.
            CreateRAGEProcessBuilder(processors, sourceOwner, targetOwner, metadataMergeSplitNode, out rageProcessBuilder);
            rageProcessBuilder.Inputs.Add(metadataOutputDirectoryNode);
            foreach (MapMetadataSerialiserManifestDependency dependency in additionalManifestDependencies)
                rageProcessBuilder.Inputs.Add(targetOwner.CreateFile(dependency.IMAPPath));
            // Passes the delayed directory evaluation flag and the additions pathname to the Rage
            // process as parameters.
            rageProcessBuilder.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.RageProcess_DelayedDirectoryEvaluationParameterName, true);
            rageProcessBuilder.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.ManifestProcess_MapExportAdditions, mergeSplitDetails.MapExportAdditionsPathname);
            processes.Add(rageProcessBuilder.ToProcess());

            return (processes.ToArray());
        }

        private bool CreateAssetPackProcessBuilder(IProcessorCollection processors, IContentTree owner, out ProcessBuilder assetPackProcessBuilder)
        {
            // Matches the processor by its full name. When no processor has that name, it returns
            // false with a null builder.
            IProcessor assetPackProcessor = processors.Where(p => 0 == String.Compare("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", p.Name)).FirstOrDefault();
            if (null == assetPackProcessor)
            {
                assetPackProcessBuilder = null;
                return (false);
            }

            assetPackProcessBuilder = new ProcessBuilder(assetPackProcessor, owner);
            return (true);
        }

        private bool CreateRAGEProcessBuilder(IProcessorCollection processors, IContentTree sourceOwner, IContentTree targetOwner, IContentNode processedNode, out ProcessBuilder rageProcessBuilder)
        {
            // Looks up the Rage processor by exact name and returns false with a null builder when
            // it is not found.
            IProcessor rageProcessor = processors.FirstOrDefault(p => String.Equals("LORVIVIO.Pipeline.Processor.Platform.Rage", p.Name));
            if (null == rageProcessor)
            {
                rageProcessBuilder = null;
                return (false);
            }

            rageProcessBuilder = new ProcessBuilder(rageProcessor, targetOwner);

            IEnumerable<IProcess> consumingProcesses =
                from p in LORVIVIO.Pipeline.Content.Algorithm.Search.FindProcessesWithInput(sourceOwner, processedNode)
                where p.ProcessorClassName.Equals(rageProcessor.Name)
                select p;

            foreach (IProcess consumingProcess in consumingProcesses)
            {
                // Takes only the first output of each matching consumer process as an output of
                // the new builder.
                rageProcessBuilder.Outputs.Add(consumingProcess.Outputs.First());
            }

            return (true);
        }
        #endregion // Methods
    } // Coordinator
}
