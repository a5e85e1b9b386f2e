/*
 * Answers lookups over a content tree, a graph of processes that each consume input nodes and
 * produce output nodes. Processes are recognised only by exact, case-sensitive comparison of their
 * processor class name with the constants below. Most lookups start from a 3ds Max source or
 * export node and step through the processes that consume or produce it. A scene XML node is never
 * found in the tree; it is built by swapping the export zip path's extension to .xml and passing
 * that path to the tree's CreateFile. The only state is the tree reference fixed at construction,
 * and DLC work also maps paths between a branch and the same-named branch of its Config project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using Ionic.Zlib;
using Ionic.Zip;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using System.IO;
using System.Xml;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Base.Extensions;
using System.Xml.Schema;

namespace LORVIVIO.Pipeline.Content
{
    public class ContentTreeHelper
    {
        /// <summary>
        /// Processor class names compared with String.Equals, which is ordinal and case-sensitive,
        /// against IProcess.ProcessorClassName; a name that differs only in case will not match.
        /// </summary>
        private const String Processor_MapPreProcess = "LORVIVIO.Pipeline.Processor.Map.PreProcess";
        private const String Processor_MapDummyCombine = "LORVIVIO.Pipeline.Processor.Map.DummyCombineProcessor";
        private const String Processor_MapDummyMetadataMerge = "LORVIVIO.Pipeline.Processor.Map.DummyMetadataMergeProcessor";
        private const string Processor_MapRejectionBounds = "LORVIVIO.Pipeline.Processor.Map.RejectionBoundsProcessor";
        private const string Processor_MapParentTextureDictionary = "LORVIVIO.Pipeline.Processor.Map.ParentTextureDictionary";
        private const String Processor_VehiclePreProcess = "LORVIVIO.Pipeline.Processor.Vehicle.PreProcess";
        private const string Processor_3dsmaxExport = "LORVIVIO.Pipeline.Processor.Common.Dcc3dsmaxExportProcessor";

        /// <summary>
        /// Values compared against the 3ds Max type parameter on an export process's first input;
        /// the instance placement value is instead tested as a substring of a file path.
        /// </summary>
        private const string interiorContainerMaxType_ = "interior";
        private const string lodContainerMaxType_ = "lod_container";
        private const string mapContainerMaxType_ = "map_container";
        private const string rejectionContainerMaxType_ = "rejection_container";
        private const string occlusionContainerMaxType_ = "occl_container";
        private const string propContainerMaxType_ = "props";
        private const string instancePlacementType_ = "instance_placement";

        /// <summary>
        /// Set only by the constructor, so every query in the helper reads from this one tree.
        /// </summary>
        public IContentTree ContentTree { get; private set; }

        public ContentTreeHelper(IContentTree contentTree)
        {
            // Every method dereferences the tree without checking, so a null tree is rejected here
            // rather than at the first query.
            if (contentTree == null)
            {
                throw new ArgumentNullException("contentTree");
            }

            this.ContentTree = contentTree;
        }

        /// <summary>
        /// Checks the inputs in order and returns the first output of the dummy combine process for
        /// the first input that has exactly one such consumer. An input with none, or with two or
        /// more, is skipped. For example, with inputs [a, b], where only b feeds a combine, the
        /// result is that combine's output. Returns null if no input qualifies.
        /// </summary>
        public IContentNode GetCombineOutputForNodes(IEnumerable<IContentNode> combineInputNodes)
        {
            // Get the combined map
            // Find the processes with the map preprocessor as an input and get the outputs.
            foreach (IContentNode inputProcessorNode in combineInputNodes)
            {
                IProcess[] processes = ContentTree.FindProcessesWithInput(inputProcessorNode).ToArray();
                IProcess[] combineProcesses = processes.Where(process => process.ProcessorClassName.Equals(Processor_MapDummyCombine)).ToArray();

                if (combineProcesses.Length == 1)
                {
                    // First() throws if the matching combine process has no outputs.
                    return combineProcesses[0].Outputs.First();
                }
            }

            // We failed to find anything.
            return null;
        }

        /// <summary>
        /// Gathers outputs from all processes that consume the max file, then picks an Asset whose
        /// type is ZipArchive; returns null if there is none. If several match, the pick follows
        /// HashSet enumeration order.
        /// </summary>
        public IContentNode GetExportZipNodeFromMaxFileNode(IContentNode maxFileNode)
        {
            IEnumerable<IContentNode> outputNodes = this.GetAllOutputsFromNode(maxFileNode);
            return outputNodes.OfType<Asset>().FirstOrDefault(n => n.AssetType.Equals(FileType.ZipArchive));
        }

        /// <summary>
        /// Matching is purely by file name: the extension is dropped and every "_collision" in the
        /// name is removed. For example, "hills_collision.zip" becomes "hills", which matches an
        /// export output such as ".../hills.zip" case-insensitively in any directory. The first
        /// match in process and output order wins; null if nothing matches.
        /// </summary>
        public IContentNode GetExportZipNodeFromUnprocessedCollisionNode(IFilesystemNode unprocessedCollisionNode)
        {
            string collisionFilename = Path.GetFileNameWithoutExtension(unprocessedCollisionNode.AbsolutePath);
            string parsedCollisionFilename = collisionFilename.Replace("_collision", "");

            IEnumerable<IProcess> maxExportProcesses = this.ContentTree.Processes.Where(proc => proc.ProcessorClassName.Equals(Processor_3dsmaxExport));
            foreach (IProcess maxExportProcess in maxExportProcesses)
            {
                IEnumerable<IFilesystemNode> outputFilesystems = maxExportProcess.Outputs.OfType<IFilesystemNode>();
                foreach (IFilesystemNode outputFs in outputFilesystems)
                {
                    string exportFilename = Path.GetFileNameWithoutExtension(outputFs.AbsolutePath);
                    if (!String.Equals(exportFilename, parsedCollisionFilename, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    return (outputFs);
                }
            }
            return (null);
        }

        public string GetBaseSceneXMLFromInstancePlacementFilename(string instancePlacementXML)
        {
            // Case-sensitive substring test on the whole path, so a directory name containing the
            // marker also triggers the lookup.
            if (instancePlacementXML.Contains(instancePlacementType_))
            {
                // For example, ".../instance_placement/hills.xml" gives "hills", which is compared
                // case-insensitively with each map container scene XML's Basename.
                string instanceMapName = Path.GetFileNameWithoutExtension(instancePlacementXML);

                // Get the list of all map container scene Xml's.
                IContentNode[] mapContainerNodes = this.GetAllSceneXmlNodesOfType(mapContainerMaxType_);
                foreach (IContentNode mapContainerNode in mapContainerNodes)
                {
                    File mapContainerFileNode = mapContainerNode as File;
                    if (mapContainerFileNode != null && string.Equals(mapContainerFileNode.Basename, instanceMapName, StringComparison.OrdinalIgnoreCase))
                    {
                        return mapContainerFileNode.AbsolutePath;
                    }
                }
            }
            
            // We failed to find anything we will just return the input..
            return instancePlacementXML;
        }

        /// <summary>
        /// Derives the scene XML path by changing only the extension, so "x/hills.zip" becomes
        /// "x/hills.xml" in the same directory. A node that is not a File, including null, raises
        /// ArgumentException because the is-test fails.
        /// </summary>
        public IContentNode GetSceneXmlNodeFromExportZipNode(IContentNode exportZipNode)
        {
            if (!(exportZipNode is File))
            {
                throw new ArgumentException("Unexpected node type.", "exportZipNode");
            }

            string exportZipNodePathname = ((File)exportZipNode).AbsolutePath;
            string sceneXmlNodePathname = Path.ChangeExtension(exportZipNodePathname, "xml");
            return ContentTree.CreateFile(sceneXmlNodePathname);
        }

        /// <summary>
        /// Inverse of the .xml mapping. There is no type check here, so the cast fails for a node
        /// that is not a File.
        /// </summary>
        public IContentNode GetExportZipNodeFromSceneXmlNode(IContentNode sceneXmlNode)
        {
            string exportZipNodePathname = Path.ChangeExtension(((File)sceneXmlNode).AbsolutePath, "zip");
            return ContentTree.CreateFile(exportZipNodePathname);
        }

        /// <summary>
        /// Returns the first output only when exactly one map pre-process consumes the zip; zero or
        /// several such processes give null.
        /// </summary>
        public IContentNode GetProcessedZipNodeFromExportZipNode(IContentNode exportZipNode)
        {
            IEnumerable<IProcess> exportZipProcesses = ContentTree.FindProcessesWithInput(exportZipNode);
            IEnumerable<IProcess> processedZipProcesses = exportZipProcesses.Where(process => process.ProcessorClassName.Equals(Processor_MapPreProcess));
            if (processedZipProcesses.Count() == 1)
            {
                return processedZipProcesses.First().Outputs.First();
            }
            else
            {
                // We are dealing with a container or something else 
                return null;
            }
        }

        /// <summary>
        /// Only File nodes are converted, so other node types are dropped and the result can be
        /// shorter than the input.
        /// </summary>
        public IContentNode[] GetSceneXmlNodesFromExportZipNodes(IEnumerable<IContentNode> exportZipNodes)
        {
            if (!exportZipNodes.Any())
            {
                return (new IContentNode[] { });
            }

            IContentNode[] sceneXmlNodes = (from exportZipNode in exportZipNodes.OfType<File>()
                                            let sceneXmlPathname = Path.ChangeExtension(exportZipNode.AbsolutePath, "xml")
                                            select ContentTree.CreateFile(sceneXmlPathname)).ToArray();
            return sceneXmlNodes;
        }

        /// <summary>
        /// Works like the combine lookup: the first scene XML with exactly one dummy metadata merge
        /// consumer decides the result, and null means none did.
        /// </summary>
        public IContentNode GetMetadataMergeNodeFromSceneXmlNodes(IEnumerable<IContentNode> sceneXmlNodes)
        {
            // Get the combined map
            // Find the processes with the dummy metadata preprocessor as an input and get the outputs.
            foreach (IContentNode inputContentNode in sceneXmlNodes)
            {
                IEnumerable<IProcess> processes = ContentTree.FindProcessesWithInput(inputContentNode);
                IEnumerable<IProcess> metaDataProcesses = processes.Where(process => process.ProcessorClassName.Equals(Processor_MapDummyMetadataMerge));

                if (metaDataProcesses.Count() == 1)
                {
                    return metaDataProcesses.First().Outputs.First();
                }
            }

            // We failed to find anything.
            return null;
        }

        /// <summary>
        /// Works like the processed zip lookup, but for the rejection bounds processor: exactly one
        /// consumer is required, otherwise null.
        /// </summary>
        public IContentNode GetRejectionBoundsNodeFromExportZipNode(IContentNode exportZipNode)
        {
            IEnumerable<IProcess> exportZipProcesses = ContentTree.FindProcessesWithInput(exportZipNode);
            IEnumerable<IProcess> processedZipProcesses = exportZipProcesses.Where(process => process.ProcessorClassName.Equals(Processor_MapRejectionBounds));
            if (processedZipProcesses.Count() == 1)
            {
                return processedZipProcesses.First().Outputs.First();
            }
            else
            {
                // We are dealing with a container or something else 
                return null;
            }
        }

        /// <summary>
        /// Takes the first parent texture dictionary process in the tree's process order and
        /// returns its first input. Returns null if there is no such process or if it has no
        /// inputs.
        /// </summary>
        public IContentNode GetParentTXDFileNode()
        {
            IProcess parentProcess = ContentTree.Processes.FirstOrDefault(item => item.ProcessorClassName.Equals(Processor_MapParentTextureDictionary));
            if (parentProcess == null)
            {
                return null;
            }
            return (parentProcess.Inputs.FirstOrDefault());
        }

        /// <summary>
        /// Unions the inputs of every process that produces the node; the set removes inputs shared
        /// between producers. A node that no process produces gives an empty set.
        /// </summary>
        public HashSet<IContentNode> GetAllInputsForNode(IContentNode contentNode)
        {
            HashSet<IContentNode> inputsHashSet = new HashSet<IContentNode>();

            IEnumerable<IProcess> outputProcesses = this.ContentTree.FindProcessesWithOutput(contentNode);
            foreach (IProcess process in outputProcesses)
            {
                foreach (IContentNode inputNode in process.Inputs)
                {
                    inputsHashSet.Add(inputNode);
                }
            }

            return inputsHashSet;
        }

        /// <summary>
        /// Dual of the method above: unions the outputs of every process that consumes the node,
        /// and gives an empty set if nothing consumes it.
        /// </summary>
        public HashSet<IContentNode> GetAllOutputsFromNode(IContentNode contentNode)
        {
            HashSet<IContentNode> outputsHashSet = new HashSet<IContentNode>();

            IEnumerable<IProcess> outputProcesses = this.ContentTree.FindProcessesWithInput(contentNode);
            foreach (IProcess process in outputProcesses)
            {
                foreach (IContentNode outputNode in process.Outputs)
                {
                    outputsHashSet.Add(outputNode);
                }
            }

            return outputsHashSet;
        }

        /// <summary>
        /// Keeps only those inputs of the node's producers that also appear in the supplied
        /// collection, in effect an intersection. Contains on an IEnumerable scans the sequence for
        /// each input.
        /// </summary>
        public HashSet<IContentNode> GetCombineInputsForNode(IContentNode combineOutputNode, IEnumerable<IContentNode> combineInputNodes)
        {
            HashSet<IContentNode> inputs = new HashSet<IContentNode>();

            IEnumerable<IProcess> outputProcesses = this.ContentTree.FindProcessesWithOutput(combineOutputNode);
            foreach (IProcess process in outputProcesses)
            {
                foreach (IContentNode inputNode in process.Inputs)
                {
                    if (combineInputNodes.Contains(inputNode))
                    {
                        inputs.Add(inputNode);
                    }
                }
            }

            return inputs;
        }

        /// <summary>
        /// Finds the other map pre-processes that feed the same combine. For example, if the
        /// combine's inputs are A, B and C and the process's inputs include A, the result is the
        /// single map pre-process consuming B and the one consuming C. An input with zero or
        /// several pre-process consumers is left out, and no combine gives an empty array.
        /// </summary>
        public IProcess[] GetMapPreProcessCombineSiblings(IProcess process)
        {
            // Find the combine output node.
            IContentNode combineOutput = this.GetCombineOutputForNodes(process.Inputs);
            if (combineOutput == null)
            {
                return new IProcess[] {};
            }

            IEnumerable<IProcess> combineProcesses = this.ContentTree.FindProcessesWithOutput(combineOutput);
            HashSet<IProcess> combineInputs = new HashSet<IProcess>();

            // Uses only the first producer of the combine output, and excludes the given process's
            // own inputs so that it is not reported as its own sibling.
            IEnumerable<IContentNode> combineInputNodes = combineProcesses.First().Inputs.Where(input => process.Inputs.Contains(input) == false);
            foreach (IContentNode inputNode in combineInputNodes)
            {
                IEnumerable<IProcess> inputProcesses = this.ContentTree.FindProcessesWithInput(inputNode);
                IEnumerable<IProcess> processesToAdd = inputProcesses.Where(pro => pro.ProcessorClassName.Equals(Processor_MapPreProcess));
                if (processesToAdd.Count() == 1)
                {
                    combineInputs.Add(processesToAdd.First());
                }
            }
            
            return combineInputs.ToArray();
        }

        /// <summary>
        /// Returns the inputs of every 3ds Max export process, not their outputs. SelectMany does
        /// not remove repeats, so an input shared by two export processes appears twice.
        /// </summary>
        public IContentNode[] GetAllMapExportNodes()
        {
            IEnumerable<IProcess> maxExportProcesses = this.ContentTree.Processes.Where(p => String.Equals(p.ProcessorClassName, Processor_3dsmaxExport));
            
            IEnumerable<IContentNode> exportNodes = maxExportProcesses.SelectMany(p => p.Inputs);
            return (exportNodes.ToArray());
        }

        public IContentNode[] GetAllVehiclesExportNodes()
        {
            // Inputs of every vehicle pre-process, in process order and without removing repeats.
            IEnumerable<IProcess> vehiclePreProcess = this.ContentTree.Processes.Where(p => p.ProcessorClassName.Equals(Processor_VehiclePreProcess));
            return vehiclePreProcess.SelectMany(p => p.Inputs).ToArray();
        }

        public IProcess[] GetAllMapExportProcesses()
        {
            IEnumerable<IProcess> maxExportProcesses = this.ContentTree.Processes.Where(p => p.ProcessorClassName.Equals(Processor_3dsmaxExport));

            return (maxExportProcesses.ToArray());
        }

        /// <summary>
        /// Returns the map definition nodes, the first input of each export process, whose 3ds Max
        /// type is map_container, rather than any export output.
        /// </summary>
        public IContentNode[] GetAllMapContainerMaxNodes()
        {
            return this.GetAllMaxNodesOfType(mapContainerMaxType_);
        }

        public IContentNode[] GetAllPropExportNodes()
        {
            return this.GetAllExportNodesOfType(propContainerMaxType_);
        }

        public IContentNode[] GetAllInteriorExportNodes()
        {
            return this.GetAllExportNodesOfType(interiorContainerMaxType_);
        }
        
        /// <summary>
        /// Maps every output of every export process to a scene XML node. Each output must be a
        /// File, otherwise the ArgumentException from the mapping propagates.
        /// </summary>
        public IContentNode[] GetAllMapSceneXmlNodes()
        {
            IEnumerable<IProcess> maxExportProcesses = this.ContentTree.Processes.Where(p => String.Equals(p.ProcessorClassName, Processor_3dsmaxExport));
            IEnumerable<IContentNode> exportNodes = maxExportProcesses.SelectMany(p => p.Outputs);

            return (exportNodes.Select(exportNode => GetSceneXmlNodeFromExportZipNode(exportNode)).Where(sceneXmlNode => sceneXmlNode != null).ToArray());
        }

        public IContentNode[] GetAllPropSceneXmlNodes()
        {
            return this.GetAllSceneXmlNodesOfType(propContainerMaxType_);
        }

        public IContentNode[] GetAllInteriorSceneXmlNodes()
        {
            return this.GetAllSceneXmlNodesOfType(interiorContainerMaxType_);
        }

        /// <summary>
        /// Scene XML nodes derived from the zip outputs of export processes whose type parameter is
        /// lod_container.
        /// </summary>
        public IContentNode[] GetAllLodSceneXmlNodes()
        {
            return GetAllSceneXmlNodesOfType(lodContainerMaxType_);
        } 
        
        /// <summary>
        /// Keeps the LOD scene XMLs whose absolute path starts, case-insensitively, with the
        /// directory of the given node, so files in subdirectories are included too. A node that is
        /// not a File gets the full unfiltered LOD list back.
        /// </summary>
        public IContentNode[] GetNeighbourLodSceneXmlNodes(IContentNode contentNode)
        {
            File contentFile = contentNode as File;
            IContentNode[] lodNodeList = GetAllSceneXmlNodesOfType(lodContainerMaxType_);

            if (contentFile == null)
            {
                return lodNodeList;
            }

            string dir = Path.GetDirectoryName(contentFile.AbsolutePath);
            List<IContentNode> neighbourNodeList = new List<IContentNode>();

            foreach (IContentNode lodNode in lodNodeList)
            {
                File lodFile = lodNode as File;
                
                if (lodFile != null && lodFile.AbsolutePath.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
                {
                    neighbourNodeList.Add(lodFile);
                }
            }

            return neighbourNodeList.ToArray();
        }

        /// <summary>
        /// Joins the max file's dependencies with their core-branch equivalents, which are present
        /// only for DLC projects. It then removes the max file's own export zip and scene XML, and
        /// de-duplicates by absolute path, so every remaining element must be a File.
        /// </summary>
        public IContentNode[] GetFilteredDependencies(IBranch branch, IContentNode maxFile)
        {
            IContentNode[] dependencies = GetDependencies(maxFile);
            IEnumerable<IContentNode> coreDependencies = GetCoreDependencies(branch, maxFile);

            List<IContentNode> expandedDependencies = new List<IContentNode>(dependencies.Length + coreDependencies.Count());
            expandedDependencies.AddRange(dependencies);
            expandedDependencies.AddRange(coreDependencies);

            // Make sure we don't include the output node.
            IContentNode outputNode = GetExportZipNodeFromMaxFileNode(maxFile);
            // GetDependencies includes the zip itself, because it collects the inputs of processes
            // found through that zip. Remove drops only the first equal entry, and the later
            // Distinct handles any others.
            expandedDependencies.Remove(outputNode);

            // Make sure we don't include the sceneXml node.
            IContentNode sceneXmlNode = GetSceneXmlNodeFromExportZipNode(outputNode);
            expandedDependencies.Remove(sceneXmlNode);

            // Make sure we don't include duplicates.
            return expandedDependencies.Distinct(cn => ((File)cn).AbsolutePath).ToArray();
        }

        /// <summary>
        /// Collects the inputs of three related processes: the first dummy combine consuming the
        /// export zip, and the first metadata merge and the first map pre-process consuming the
        /// derived scene XML. The set removes nodes shared between them. Because these processes
        /// consume the zip or scene XML, those nodes themselves usually appear in the result.
        /// </summary>
        public IContentNode[] GetDependencies(IContentNode maxFile)
        {
            IContentNode outputNode = GetExportZipNodeFromMaxFileNode(maxFile);
            IContentNode sceneXmlNode = GetSceneXmlNodeFromExportZipNode(outputNode);
            HashSet<IContentNode> dependencies = new HashSet<IContentNode>();

            IEnumerable<IProcess> exportZipProcesses = ContentTree.FindProcessesWithInput(outputNode);
            IProcess combineDummyProcess = exportZipProcesses.FirstOrDefault(p => p.ProcessorClassName.Equals(Processor_MapDummyCombine));
            if (null != combineDummyProcess)
            {
                dependencies.AddRange(combineDummyProcess.Inputs);
            }

            IEnumerable<IProcess> sceneXmlProcesses = ContentTree.FindProcessesWithInput(sceneXmlNode);
            IProcess metadataDummyProcess = sceneXmlProcesses.FirstOrDefault(p => p.ProcessorClassName.Equals(Processor_MapDummyMetadataMerge));
            if (null != metadataDummyProcess)
            {
                dependencies.AddRange(metadataDummyProcess.Inputs);
            }
            
            // The pre-process is searched among the scene XML's consumers, reusing the same
            // sequence as the metadata lookup, not among the zip's consumers.
            IProcess preprocessProcess = sceneXmlProcesses.FirstOrDefault(p => p.ProcessorClassName.Equals(Processor_MapPreProcess));
            if (null != preprocessProcess)
            {
                dependencies.AddRange(preprocessProcess.Inputs);
            }

            return dependencies.ToArray();
        }

        /// <summary>
        /// Non-DLC projects have no core dependencies. For DLC projects, each dependency is
        /// remapped in place to its core-branch path, and a core node's metadata merge output, when
        /// it has exactly one, is appended right after it.
        /// </summary>
        private IEnumerable<IContentNode> GetCoreDependencies(IBranch branch, IContentNode maxFile)
        {
            if (!(branch.Project is IProjectDLC))
            {
                return new IContentNode[] { };
            }

            IContentNode[] dependencies = GetDependencies(maxFile);
            for (int i = 0; i < dependencies.Length; ++i)
            {
                // Throws through GetCoreBranchEquivalent if any dependency is not a filesystem
                // node.
                dependencies[i] = GetCoreBranchEquivalent(branch, dependencies[i]);
            }

            // Capacity of twice the count covers the case where every dependency adds a metadata
            // node.
            List<IContentNode> expandedDependencies = new List<IContentNode>(dependencies.Length * 2);
            foreach (IContentNode dependency in dependencies)
            {
                expandedDependencies.Add(dependency);

                // Optionally add metadata-node.
                IContentNode metadataNode = GetMetadataNode(dependency);
                if (null != metadataNode)
                    expandedDependencies.Add(metadataNode);
            }
            return expandedDependencies;
        }

        private IContentNode GetMetadataNode(IContentNode contentNode)
        {
            // Uses the tree's overload that filters by processor class name; several matches are
            // treated like none.
            IEnumerable<IProcess> metadataMergeProcs = ContentTree.FindProcessesWithInput(contentNode, Processor_MapDummyMetadataMerge);
            if (metadataMergeProcs.Count() == 1)
            {
                return metadataMergeProcs.First().Outputs.First();
            }
            else
            {
                // We failed to find anything
                return null;
            }
        }

        /// <summary>
        /// Reads the 3ds Max type parameter from the first input of the first export process that
        /// produced the node, and gives an empty string if the parameter is absent. A node no
        /// export process produced throws on the [0] index.
        /// </summary>
        public string GetSceneTypeForExportNode(IContentNode exportNode)
        {
            IProcess[] outputProcesses = this.ContentTree.FindProcessesWithOutput(exportNode, Processor_3dsmaxExport).ToArray();
            IContentNode mapDefinition = outputProcesses[0].Inputs.First();
            if (mapDefinition.Parameters.ContainsKey(Constants.ParamMap_3dsmaxType))
            {
                return (mapDefinition.Parameters[Constants.ParamMap_3dsmaxType].ToString());
            }
            
            return (String.Empty);
        }

        public bool ExportNodeIsLODContainer(IContentNode exportNode)
        {
            return this.ExportNodeHas3dsMaxType(exportNode, lodContainerMaxType_);
        }

        public bool ExportNodeIsMapContainer(IContentNode exportNode)
        {
            return this.ExportNodeHas3dsMaxType(exportNode, mapContainerMaxType_);
        }

        public bool ExportNodeIsOcclusionContainer(IContentNode exportNode)
        {
            return this.ExportNodeHas3dsMaxType(exportNode, occlusionContainerMaxType_);
        }

        public bool ExportNodeIsPropContainer(IContentNode exportNode)
        {
            return this.ExportNodeHas3dsMaxType(exportNode, propContainerMaxType_);
        }

        /// <summary>
        /// This is getting wrapped in the content tree helper so it can be mocked up
        /// easily in the unit tests
        /// Returns an asset content node.
        /// </summary>
        public IContentNode CreateAsset(string pathname, LORVIVIO.Platform.Platform platform)
        {
            // Delegates to the tree unchanged; the wrapper adds no checks.
            return this.ContentTree.CreateAsset(pathname, platform);
        }

        /// <summary>
        /// This is getting wrapped in the content tree helper so it can be mocked up
        /// easily in the unit tests
        /// Returns a file content type.
        /// </summary>
        public IContentNode CreateFile(string pathname)
        {
            return this.ContentTree.CreateFile(pathname);
        }

        /// <summary>
        /// Maps a DLC-branch path to the same-named branch of the project reached through
        /// Config.Project. The path is reverse-substituted with the DLC branch environment and then
        /// substituted with the other branch's environment. A node is created for the result with
        /// no check that the file exists on disk.
        /// </summary>
        public IContentNode GetCoreBranchEquivalent(IBranch branch, IContentNode sourceNode)
        {
            if (!(branch.Project is IProjectDLC))
            {
                throw new ArgumentException("Branch is not owned by a DLC-project.  Internal error.");
            }
            if (!(sourceNode is IFilesystemNode))
            {
                throw new ArgumentException("Content-node needs to be a IFilesystemNode.  Internal error.");
            }

            // The branch name must exist in that project's branch collection; the lookup is by
            // name only.
            IBranch coreBranch = branch.Project.Config.Project.Branches[branch.Name];
            string sourceFilename = ((IFilesystemNode)sourceNode).AbsolutePath;
            string nonEnvFilename = branch.Environment.ReverseSubst(sourceFilename);
            string coreFilename = coreBranch.Environment.Subst(nonEnvFilename);
            return (this.CreateFile(coreFilename));
        }

        /// <summary>
        /// Reverse of the core mapping: it reverse-substitutes with the same-named Config.Project
        /// branch's environment and substitutes with this branch's environment. The mapped node is
        /// returned only for DLC projects and only when the file exists on disk; otherwise the
        /// source node comes back unchanged.
        /// </summary>
        public IContentNode TryGetDlcBranchEquivalent(IBranch branch, IContentNode sourceNode)
        {
            if (!(sourceNode is IFilesystemNode))
            {
                throw new ArgumentException("Content-node needs to be a IFilesystemNode.  Internal error.");
            }

            IContentNode resultNode = sourceNode;
            if ((branch.Project is IProjectDLC))
            {
                IBranch coreBranch = branch.Project.Config.Project.Branches[branch.Name];
                string sourceFilename = ((IFilesystemNode)sourceNode).AbsolutePath;
                string nonEnvFilename = coreBranch.Environment.ReverseSubst(sourceFilename);
                string coreFilename = branch.Environment.Subst(nonEnvFilename);

                if (System.IO.File.Exists(coreFilename))
                {
                    resultNode = this.CreateFile(coreFilename);
                }
            }

            return resultNode;
        }

        /// <summary>
        /// Walks down from the given outputs through producing processes, skipping 3ds Max export
        /// processes, so the walk stops where the export step begins. An input with no deeper
        /// non-export producer is a leaf: it is added to leaves and to the result. For example, if
        /// C is produced from B and B from A, and A's only producer (if any) is an export, calling
        /// with C returns [A]. An output with no non-export producer contributes nothing.
        /// </summary>
        public IEnumerable<IContentNode> GetLeavesInputsForAssetBuilderDeletes(IEnumerable<IContentNode> fromOutputs, ICollection<IContentNode> leaves)
        {
            List<IContentNode> notExportNodes = new List<IContentNode>();

            foreach (IContentNode outputNode in fromOutputs)
            {
                IEnumerable<IProcess> nonExportProcesses = this.ContentTree.FindProcessesWithOutput(outputNode).Where(p => p.ProcessorClassName != Processor_3dsmaxExport);
                
                if (nonExportProcesses.Any())
                {
                    List<IContentNode> lowerLevelNodes = nonExportProcesses.SelectMany(p => p.Inputs).ToList();
                    
                    foreach(IContentNode node in lowerLevelNodes)
                    {
                        // Try to dig deeper.
                        IEnumerable<IContentNode> insideNodes = GetLeavesInputsForAssetBuilderDeletes(new List<IContentNode> { node }, leaves);
                        // An empty result from the recursion means nothing lies below this node,
                        // so it is the leaf itself; otherwise the deeper leaves found stand in for
                        // it.
                        if (!insideNodes.Any())
                        {
                            leaves.Add(node);
                            notExportNodes.Add(node);
                        }
                        else
                        {
                            notExportNodes.AddRange(insideNodes);
                        }
                    }
                }
            }

            return notExportNodes;
        }

        /// <summary>
        /// This is really just the outputs of the dummy metadata merge processor.
        /// </summary>
        public IEnumerable<IContentNode> GetMetadataNodes()
        {
            // SelectMany is deferred, so the outputs are read each time the sequence is
            // enumerated, and outputs are not de-duplicated.
            return (this.ContentTree.FindProcessesOfType(Processor_MapDummyMetadataMerge).SelectMany(process => process.Outputs));
        }

        /// <summary>
        /// First() throws if no export process produced the node. The parameter's ToString is
        /// compared with == (ordinal, case-sensitive), and a missing parameter gives false.
        /// </summary>
        private bool ExportNodeHas3dsMaxType(IContentNode exportNode, String type)
        {
            IEnumerable<IProcess> outputProcesses = this.ContentTree.FindProcessesWithOutput(exportNode, Processor_3dsmaxExport);
            IContentNode mapDefinition = outputProcesses.First().Inputs.First();
            return (mapDefinition.Parameters.ContainsKey(Constants.ParamMap_3dsmaxType) && mapDefinition.Parameters[Constants.ParamMap_3dsmaxType].ToString() == type);
        }

        /// <summary>
        /// Returns all export nodes of a certain type.
        /// </summary>
        private IContentNode[] GetAllExportNodesOfType(String type)
        {
            List<IContentNode> exportNodes = new List<IContentNode>();

            IEnumerable<IProcess> maxExportProcesses = this.ContentTree.Processes.Where(process => process.ProcessorClassName.Equals(Processor_3dsmaxExport));
            foreach (IProcess maxExportProcess in maxExportProcesses)
            {
                IContentNode mapDefinition = maxExportProcess.Inputs.First();
                // The "" default means a missing parameter never matches a non-empty type.
                String sceneType = mapDefinition.GetParameter<String>(Constants.ParamMap_3dsmaxType, "");
                if (sceneType == type)
                {
                    // First() throws if a matching export process has no Asset output of type
                    // ZipArchive; only the first such zip is taken.
                    IContentNode exportNode = maxExportProcess.Outputs.OfType<Asset>().First(n => n.AssetType==FileType.ZipArchive);
                    exportNodes.Add(exportNode);
                }
            }
            return (exportNodes.ToArray());
        }

        /// <summary>
        /// Returns all max nodes of a certain type.
        /// </summary>
        private IContentNode[] GetAllMaxNodesOfType(String type)
        {
            List<IContentNode> maxNodes = new List<IContentNode>();

            IProcess[] maxExportProcesses = this.ContentTree.Processes.Where(process => process.ProcessorClassName.Equals(Processor_3dsmaxExport)).ToArray();
            foreach (IProcess maxExportProcess in maxExportProcesses)
            {
                IContentNode mapDefinition = maxExportProcess.Inputs.First();
                // Same test as ExportNodeHas3dsMaxType, but the map definition input is kept
                // instead of the export output.
                if (mapDefinition.Parameters.ContainsKey(Constants.ParamMap_3dsmaxType) && mapDefinition.Parameters[Constants.ParamMap_3dsmaxType].ToString() == type)
                {
                    maxNodes.Add(mapDefinition);
                }
            }
            return (maxNodes.ToArray());
        }

        /// <summary>
        /// Returns all scene xml nodes of a certain type.
        /// </summary>
        private IContentNode[] GetAllSceneXmlNodesOfType(String type)
        {
            IContentNode[] exportNodes = GetAllExportNodesOfType(type);
            // Each export zip node is mapped to a sibling .xml path, so the result follows the
            // order of the export processes.
            return (exportNodes.Where(sceneXmlNode => sceneXmlNode != null).Select(GetSceneXmlNodeFromExportZipNode).ToArray());
        }
    }
}
