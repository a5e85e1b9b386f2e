/*
 * Expands a character asset process, in two Prebuild passes, into the processes that build it. The
 * first pass only declares the characters metadata directory and the shared ragdoll data directory
 * as sync dependencies and marks the process Initialised. The second pass unpacks each .ped.zip or
 * .prop.zip input into a folder under the processed cache and gathers the extracted files and
 * matching character .pso.meta files into a static directory. For any embedded .idd.zip holding
 * preset files it queues a material preset process. It then returns a Rage platform process that
 * reads the ragdoll directory and the static directory and writes the original Asset output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Interop.Incredibuild.XGE;
using Directory = LORVIVIO.Pipeline.Content.Directory;
using File = LORVIVIO.Pipeline.Content.File;

namespace LORVIVIO.Pipeline.Processor.Common
{
    /// <summary>
    /// Character extraction processor.
    /// </summary>
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.None)]
    public class CharacterProcessor : ProcessorBase, IProcessor, IHasParameters
    {
        #region Constants
        private static readonly String DESCRIPTION = "Character Asset Processor";
        private static readonly String LOG_CTX = "Character";
        #endregion // Constants

        #region Constructor(s)
        public CharacterProcessor()
            : base(DESCRIPTION)
        {            
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Prebuild pass.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="process"></param>
        /// <param name="processors"></param>
        /// <param name="owner"></param>
        /// <param name="syncDependencies"></param>
        /// <param name="resultantProcesses"></param>
        /// <returns></returns>
        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
                                      IContentTree owner, out IEnumerable<IContentNode> syncDependencies,
                                      out IEnumerable<IProcess> resultantProcesses)
        {
            ICollection<IProcess> processes = new List<IProcess>();
            // Exactly one input and one output are required; each failed check returns empty sync
            // dependencies and no processes.
            if (1 != process.Inputs.Count())
            {
                param.Log.ErrorCtx(LOG_CTX, "Invalid input; inputs count {0}.", process.Inputs.Count());
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return (false);
            }
            if (1 != process.Outputs.Count())
            {
                param.Log.ErrorCtx(LOG_CTX, "Invalid output; outputs count {0}.", process.Outputs.Count());
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return (false);
            }
            // The single output must be an Asset node; that same node is later handed to the Rage
            // process as its output.
            if (!(process.Outputs.First() is Asset))
            {
                param.Log.ErrorCtx(LOG_CTX, "Invalid output; output wrong type {0}.", process.Outputs.First().GetType());
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return (false);
            }

            bool result = true;
            // Only DLC projects look up outfit-specific metadata through the process that produced
            // the input.
            bool isDLC = param.Branch.Project.IsDLC;
            String metadataDirectory = Path.Combine(param.Branch.Metadata, "characters");
            String ragdollDirectory = Path.Combine(param.CoreBranch.Common, "data", "ragdoll");
            // The ragdoll directory node is built from the core branch's common data on every
            // pass, so both passes refer to the same path.
            IContentNode targetRagdollMetadataDirectory = owner.CreateDirectory(ragdollDirectory);
            
            // These files should not be converted by the RageProcess; they are .pso resources extracted
            // from the .ped or .prop.
            if (!targetRagdollMetadataDirectory.Parameters.ContainsKey(Constants.RageProcess_DoNotConvert))
            {
                // Guarded so that a later pass, which reaches this line again, does not add the
                // key a second time.
                targetRagdollMetadataDirectory.Parameters.Add(Constants.RageProcess_DoNotConvert, true);
            }

            ICollection<IContentNode> syncDeps = new List<IContentNode>();
            // First pass: it returns no processes, marks the process Initialised and leaves
            // extraction to a later call in which the state is no longer Uninitialised.
            if (ProcessState.Uninitialised == process.State)
            {
                // Add metadata directory and ragdoll directory as sync dependency.
                syncDeps.Add(owner.CreateDirectory(metadataDirectory));
                syncDeps.Add(targetRagdollMetadataDirectory);
                syncDependencies = syncDeps;

                resultantProcesses = processes;
                process.State = ProcessState.Initialised;
                return (result);
            }

            // We rely on Directory being specified by PedZip aggregation, or
            // a singular Zip file specified.
            Directory extractDirectory;
            // A Directory input is used as it is. A File input is wrapped in a directory node over
            // its folder whose wildcard is the file name between two stars.
            if (process.Inputs.First() is Directory)
            {
                extractDirectory = (process.Inputs.First() as Directory);
            }
            else if (process.Inputs.First() is File)
            {
                File inputFile = (process.Inputs.First() as File);
                extractDirectory = (owner.CreateDirectory(inputFile.Directory,
                    "*" + Path.GetFileName(process.Inputs.First().Name) + "*", false) as Directory);
            }
            else
            {
                param.Log.ErrorCtx(LOG_CTX, "Invalid input type {0}.", process.Inputs.First().GetType());
                syncDependencies = new List<IContentNode>();
                resultantProcesses = new List<IProcess>();
                return (false);
            }

            // Create the target directory to contain the metadata files.
            String directoryFullPath = extractDirectory.AbsolutePath;
            // For a wildcard other than "*.*", the text before the first star is appended as a
            // subfolder. For the "*name*" wildcard built above that text is empty, and
            // Path.Combine with an empty string leaves the path unchanged.
            if (extractDirectory.Wildcard != "*.*")
            {
                string baseDirName = extractDirectory.Wildcard.Split('*')[0];
                directoryFullPath = Path.Combine(extractDirectory.AbsolutePath, baseDirName);
            }
            // The folder is remapped into the processed cache, and then the output's name without
            // extension is appended, so each character extracts into its own folder. That folder
            // becomes the static directory node that gathers every file for the Rage process.
            string remappedFilename = RemapFilenameToProcessedCache(param.Branch, directoryFullPath);

            remappedFilename = Path.Combine(remappedFilename, Path.GetFileNameWithoutExtension(process.Outputs.First().Name));
            StaticDirectory targetDirectory = (owner.CreateStaticDirectory(remappedFilename) as StaticDirectory);
            // sourceFiles records whether anything was collected; when it stays false, no Rage
            // process is created.
            bool sourceFiles = false;
            // EvaluateInputs expands the directory's wildcard into its matching nodes, and each
            // one is expected to be a File below.
            IEnumerable<IContentNode> inputs = extractDirectory.EvaluateInputs();
            ICollection<ProcessBuilder> materialPresetProcesses = new List<ProcessBuilder>();

            foreach (IContentNode input in inputs)
            {
                File inputFile = (input as File);
                if (inputFile.AbsolutePath.EndsWith(".ped.zip") || inputFile.AbsolutePath.EndsWith(".prop.zip"))
                {
                    // Extract the Zip content for each input to the targetDirectory.
                    bool success = true;
                    IEnumerable<string> extractedFiles;
                    // A full extraction with Zip.ExtractAll runs when the process has no rebuild
                    // type or when missing assets are being rebuilt; otherwise Zip.ExtractNewer is
                    // used.
                    if (process.Rebuild == RebuildType.None || param.Flags.HasFlag(EngineFlags.RebuildMissingAssets))
                    {
                        success = Zip.ExtractAll(inputFile.AbsolutePath, remappedFilename, true, null, out extractedFiles);
                    }
                    else
                    {
                        success = Zip.ExtractNewer(inputFile.AbsolutePath, remappedFilename, null, out extractedFiles);
                    }

                    // A failed extraction is logged but leaves the result unchanged, and that
                    // input contributes no files.
                    if (!success)
                    {
                        param.Log.ErrorCtx(LOG_CTX, "Extracting '{0}' to '{1}' failed.",
                            inputFile, extractDirectory.AbsolutePath);
                    }
                    else
                    {
                        foreach (string extractedFile in extractedFiles)
                        {
                            // The extracted list may name directories; only paths that exist as
                            // files become nodes.
                            if (!System.IO.File.Exists(extractedFile))
                            {
                                param.Log.WarningCtx(LOG_CTX, 
                                    "Directory in zip extracted file list ({0}, {1}).  Ignoring.",
                                    inputFile.AbsolutePath, extractedFile);
                            }
                            else
                            {
                                IContentNode extractedFileNode = owner.CreateFile(extractedFile);

                                // An embedded .idd.zip is inspected for material preset files and
                                // is still added as a static file below.
                                if (extractedFile.Contains(".idd.zip"))
                                {
                                    ExtractAndProcessPedMaterials(process, param, extractedFile, remappedFilename, processors, owner, ref materialPresetProcesses);
                                }

                                // The folder below the extraction root is found by removing the
                                // root text. For root "R" and file "R\sub\a.ydr", the relative
                                // path is "\sub\a.ydr", its directory is "\sub", and trimming
                                // gives "sub". Files in subfolders keep that folder and skip BVH
                                // generation; files at the root get neither parameter.
                                String relativePath = extractedFile.Replace(remappedFilename, "");
                                String directoryName = Path.GetDirectoryName(relativePath);
                                directoryName = directoryName.Trim(new char[] { '\\', '/' });
                                if (!String.IsNullOrEmpty(directoryName))
                                {
                                    extractedFileNode.Parameters[Constants.Preserve_Folder_Structure] = directoryName;
                                    extractedFileNode.Parameters[Constants.No_BVH_Generation] = true;
                                }

                                targetDirectory.StaticFiles.Add(extractedFileNode);
                                sourceFiles = true;
                            }
                        }

                        // If this is a prop then find the correct character metadata file.
                        if (!inputFile.AbsolutePath.EndsWith(".prop.zip") && isDLC == true)
                        {
                            IEnumerable<IProcess> outputProcesses = Search.FindProcessesWithOutput(process.Owner, inputFile);
                            IProcess ownerProcess = outputProcesses.FirstOrDefault();
                            if (null != ownerProcess)
                            {
                                foreach (IContentNode ownerProcessInput in ownerProcess.Inputs)
                                {
                                    string characterFilename = inputFile.Basename;
                                    string outputCharacterFilename = String.Empty;

                                    string outfit = String.Empty;
                                    if (ownerProcessInput.Parameters.ContainsKey(Constants.Character_DLCOutfit))
                                    {
                                        outfit = (string)ownerProcessInput.Parameters[Constants.Character_DLCOutfit];
                                        outputCharacterFilename = Path.Combine(metadataDirectory,
                                            String.Format("{0}_{1}", characterFilename, outfit));
                                    }
                                    else
                                    {
                                        outputCharacterFilename = Path.Combine(metadataDirectory, characterFilename);
                                    }

                                    outputCharacterFilename = Path.ChangeExtension(outputCharacterFilename, "pso.meta");

                                    param.Log.MessageCtx(LOG_CTX, "Character metadata file: {0} (IsDLC: {1}, Outfit: {2}).",
                                        outputCharacterFilename, isDLC, outfit);
                                    // A missing DLC metadata file is logged as an error but leaves
                                    // the result true, unlike a missing owner process below or the
                                    // non-DLC case.
                                    if (System.IO.File.Exists(outputCharacterFilename))
                                    {
                                        // Found the pre-cooked 
                                        targetDirectory.StaticFiles.Add(owner.CreateFile(outputCharacterFilename));
                                    }
                                    else
                                    {
                                        param.Log.Error("Character metadata file: {0} does not exist.", outputCharacterFilename);
                                    }
                                }
                            }
                            else
                            {
                                param.Log.Error("No processes found for output: {0}.", inputFile);
                                result = false;
                            }
                        }
                        else if (!inputFile.AbsolutePath.EndsWith(".prop.zip"))
                        {
                            // Check if it's a mounter part...
                            String characterMetaFile = Path.Combine(metadataDirectory, inputFile.Basename);
                            characterMetaFile = Path.ChangeExtension(characterMetaFile, "pso.meta");
                            if (System.IO.File.Exists(characterMetaFile))
                            {
                                targetDirectory.StaticFiles.Add(owner.CreateFile(characterMetaFile));
                            }
                            else
                            {
                                param.Log.Error("Character metadata file: {0} does not exist.", characterMetaFile);
                                result = false;
                            }
                        }
                    }
                }                
                else
                {
                    // All other files (from extracted zip) live alongside the .wpr.
                    targetDirectory.StaticFiles.Add(input);
                    sourceFiles = true;
                }
            }

            // The Rage process reads the ragdoll directory first and the collected static
            // directory second, and writes the original Asset output.
            if (sourceFiles)
            {
                // Create processor to extract .idr and .wpr (for .prop) to
                // Data/Ragdoll directory.
                ProcessBuilder rageProcessor = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Platform.Rage", processors, owner);
                rageProcessor.Inputs.Add(targetRagdollMetadataDirectory);
                rageProcessor.Inputs.Add(targetDirectory);
                rageProcessor.Outputs.Add(process.Outputs.First());

                // BVH generation is switched off on both input nodes, including the shared ragdoll
                // directory node.
                foreach (IContentNode rageProcessInput in rageProcessor.Inputs)
                {
                    rageProcessInput.SetParameter(Constants.No_BVH_Generation, true);
                }

                // Queue pre-processing for material presets
                if (materialPresetProcesses.Count > 0)
                {
                    materialPresetProcesses.ForEach(materialProcess => processes.Add(materialProcess.ToProcess()));
                }

                processes.Add(rageProcessor.ToProcess());
            }

            resultantProcesses = processes;
            // Marked Prebuilt even when some metadata lookups failed; the returned result carries
            // those failures, and syncDeps is empty on this pass.
            process.State = ProcessState.Prebuilt;

            syncDependencies = syncDeps;
            return (result);
        }

        #endregion // Controller Methods

        #region Static Functions

        #region Private Static Functions

        /// <summary>
        /// It's possible that, when DLC characters get packaged up (*.xxx.zip), their 
        /// file paths are remaped to the processedCache branch
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string RemapFilenameToProcessedCache(IBranch branch, string filename)
        {            
            // The path is substituted and made absolute, and then the lower-cased export root is
            // swapped for the processed root. The prefix test is case-sensitive, so only a path
            // whose export part is already lower case is remapped; any other path comes back with
            // only substitution and normalisation applied.
            string fullFilename = Path.GetFullPath(branch.Environment.Subst(filename));
            if (fullFilename.StartsWith(branch.Export.ToLower()))
            {
                fullFilename = fullFilename.Replace(branch.Export.ToLower(), branch.Processed);
            }

            return fullFilename;
        }

        /// <summary>
        /// For dependent material data: extract
        /// </summary>
        /// <param name="process"></param>
        /// <param name="filename"></param>
        /// <param name="param"></param>
        /// <param name="processors"></param>
        /// <param name="targetContentTree"></param>
        /// <param name="materialPresetProcesses"></param>
        private void ExtractAndProcessPedMaterials(IProcess process, IEngineParameters param, String filename, string processedDirectory,
                                           IProcessorCollection processors, IContentTree targetContentTree, 
                                           ref ICollection<ProcessBuilder> materialPresetProcesses)
        {
            IEnumerable<string> extractedFiles;
            // The short name drops one more extension from the result of Filename.GetBasename, and
            // presets go to processedDirectory\transformed\<short name>.
            String shortFilename = Path.GetFileNameWithoutExtension(Filename.GetBasename(filename));
            String materialPresetFilesDirectory = Path.Combine(processedDirectory, "transformed", shortFilename);            

            // First extract material preset files to use as dependent data to the processor
            Zip.GetFileList(filename, out extractedFiles);

            // The zip is only listed at first; extraction and a preset process happen only when at
            // least one entry has a .mpo or .mpi extension, compared case-insensitively.
            int numContentFiles = extractedFiles.Where(zipFile => Path.GetExtension(zipFile).ToLower() == ".mpo" || Path.GetExtension(zipFile).ToLower() == ".mpi").Count();
            if (numContentFiles > 0)
            {
                if (!System.IO.Directory.Exists(materialPresetFilesDirectory))
                {
                    System.IO.Directory.CreateDirectory(materialPresetFilesDirectory);
                }

                // The whole archive is extracted, not only the preset entries, with the same
                // choice between full and newer extraction as the main extraction; the outcome is
                // not checked.
                if (process.Rebuild == RebuildType.None || param.Flags.HasFlag(EngineFlags.RebuildMissingAssets))
                {
                    Zip.ExtractAll(filename, materialPresetFilesDirectory, true, null, out extractedFiles);
                }
                else
                {
                    Zip.ExtractNewer(filename, materialPresetFilesDirectory, null, out extractedFiles);
                }

                // Then add material preset processes
                ProcessBuilder materialProcessor = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Material.MaterialPresetProcessor", processors, targetContentTree);
                materialProcessor.Parameters.Add("ContainsSubDirectories", true);
                materialProcessor.Inputs.Add(targetContentTree.CreateDirectory(materialPresetFilesDirectory));
                materialProcessor.Outputs.Add(targetContentTree.CreateFile(filename));
                materialPresetProcesses.Add(materialProcessor);
            }
        }

        #endregion // Private Static Functions

        #endregion Static Functions        
    }

} // LORVIVIO.Pipeline.Processor.Common namespace
