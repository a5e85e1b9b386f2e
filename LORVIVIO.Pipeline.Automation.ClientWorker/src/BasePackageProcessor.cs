/*
 * Runs one packaging job on a client worker: it syncs tool and asset dependencies from Perforce,
 * runs an external package command, then zips the produced files and sends them to the file
 * transfer server. Process drives everything in order: SyncDependencies,
 * SyncProcessorSpecificAssets, Package (which runs Prebuild, the child process and Postbuild), the
 * subclass's GetZipFiles, UploadData, then MergeAndUploadLogs. Settings come from the processor's
 * Parameters table and are read once in the constructor into protected properties. Log, Branch,
 * Config and Content are assigned during Process, so the helper methods that use them assume
 * Process has already started. BuildErrorMessages is filled by the output callbacks while the
 * child process runs, and Package reads it afterwards to decide whether packaging failed.
 */
using Ionic.Zip;
using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SourceControl.Perforce;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Process = System.Diagnostics.Process;
using Label = LORVIVIO.Configuration.Label;
using System.Linq;
using System.Net;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{

    /// <summary>
    /// Class to handle the job distribution
    /// </summary>
    internal abstract class BasePackageProcessor : JobProcessorBase, IJobProcessor
    {
        #region Constants

        /// <summary>
        /// Keys into the processor Parameters table; each one is read once in the constructor, and
        /// its value is passed through branch environment substitution where noted there.
        /// </summary>
        protected static readonly String PARAM_PACKAGE_COMMAND = "Package Command";
        protected static readonly String PARAM_PACKAGE_COMMAND_ARGUMENTS = "Package Command Arguments";
        /// <summary>
        /// Its value replaces the "$(manifest_file)" token inside the package command arguments
        /// when Package builds the command line.
        /// </summary>
        protected static readonly String PARAM_MANIFEST_FILE = "Manifest File";
        /// <summary>
        /// Root folder of the zip output; a "clean" prebuild command empties it, and a missing
        /// value is reported as an error by the constructor.
        /// </summary>
        protected static readonly String PARAM_INPUT_ZIP_DIR = "Input Zip Directory";
        /// <summary>
        /// Semicolon-separated list of asset folders that is expanded for the core project and for
        /// every DLC project that has this branch.
        /// </summary>
        protected static readonly String PARAM_ASSET_DEP_DIR = "Asset Dependency Directory";
        /// <summary>
        /// When true, the tools bin folder is synced to the BuildPackageTools label instead of head
        /// revision.
        /// </summary>
        protected static readonly String PARAM_SYNC_TO_LABEL = "Sync to Label";        
        /// <summary>
        /// Despite its constant name, the key text is "Print Build Output", and it controls whether
        /// the child process streams are redirected.
        /// </summary>
        protected static readonly String PARAM_NO_BUILD_PROC_OUTPUT = "Print Build Output";
        /// <summary>
        /// Wildcard handed to the content tree when UploadData has to create a directory node for a
        /// zip path.
        /// </summary>
        protected static readonly String PARAM_CONTENT_WILDCARD= "Content Wildcard";
        /// <summary>
        /// When true, Process continues to upload even if Package returned false.
        /// </summary>
        protected static readonly String PARAM_UPLOAD_WITH_ERRORS = "Upload With Errors";
        /// <summary>
        /// Prebuild command text that triggers a wipe of ZipRootDir and adds --rebuild; it is
        /// compared case-insensitively.
        /// </summary>
        protected static readonly String CLEAN_COMAMND = "clean";

        /// <summary>
        /// Both monitor flags default to true when absent and, when present, are parsed from their
        /// string form with bool.Parse.
        /// </summary>
        protected static readonly String PARAM_MONITOR_DLC_PROJECTS = "Monitor DLC Projects";
        protected static readonly String PARAM_MONITOR_CORE_PROJECT = "Monitor Core Project";

        #endregion

        /// <summary>
        /// Reads every setting out of Parameters; the base is given the role and file transfer
        /// consumer plus a true flag, with the other three base arguments null.
        /// </summary>
        public BasePackageProcessor(CommandOptions options, CapabilityType role, FileTransferServiceConsumer fileTransferConsumer) :
            base(options, role, fileTransferConsumer, null, null, null, true)
        {
            if (Parameters.ContainsKey(PARAM_PACKAGE_COMMAND))
            {
                PackageCommand = options.Branch.Environment.Subst((String)Parameters[PARAM_PACKAGE_COMMAND]);
            }
            if (Parameters.ContainsKey(PARAM_PACKAGE_COMMAND_ARGUMENTS))
            {
                PackageCommandArguments = options.Branch.Environment.Subst((String)Parameters[PARAM_PACKAGE_COMMAND_ARGUMENTS]);
            }
            if (Parameters.ContainsKey(PARAM_INPUT_ZIP_DIR))
            {
                ZipRootDir = options.Branch.Environment.Subst((String)Parameters[PARAM_INPUT_ZIP_DIR]);
            }

            // These two flags decide which asset folders are expanded below and which
            // --supportcore/--supportdlc switches Package passes to the child process.
            SupportCore = (Parameters.ContainsKey(PARAM_MONITOR_CORE_PROJECT) ? bool.Parse(Parameters[PARAM_MONITOR_CORE_PROJECT].ToString()) : true);
            SupportDLC = (Parameters.ContainsKey(PARAM_MONITOR_DLC_PROJECTS) ? bool.Parse(Parameters[PARAM_MONITOR_DLC_PROJECTS].ToString()) : true);

            
            // Every semicolon part is expanded once per supported project; for example "a;b" with
            // core support and two DLC projects holding this branch yields six entries.
            SyncAssetDepDirs = new List<String>();
            if (Parameters.ContainsKey(PARAM_ASSET_DEP_DIR))
            {
                // Split keeps empty parts, so a trailing ';' adds an empty entry that is still
                // substituted and added.
                String[] assetDepDirs = ((String)Parameters[PARAM_ASSET_DEP_DIR]).Split(';');
                foreach (String dir in assetDepDirs)
                {
                    String branchName = Options.Branch.Name;

                    // The core project must define the same branch name as the current branch,
                    // otherwise construction fails with ArgumentException.
                    if (SupportCore)
                    {
                        if (Options.CoreProject.Branches.ContainsKey(branchName) == false)
                        {
                            throw new ArgumentException(String.Format("Core project does not have branch '{0}' defined.", branchName));
                        }
                        String coreAssetDir = Options.CoreProject.Branches[branchName].Environment.Subst(dir);
                        SyncAssetDepDirs.Add(coreAssetDir);
                    }

                    // DLC support requires Options.Project to have the branch; individual DLC
                    // projects that lack it are only skipped with a warning.
                    if (SupportDLC)
                    {
                        if (!Options.Project.Branches.ContainsKey(branchName))
                        {
                            throw new ArgumentException(String.Format("DLC project does not have branch '{0}' defined.", branchName));
                        }

                        // Each DLC project substitutes the same relative folder with its own
                        // branch environment, so one setting maps to a different path per project.
                        foreach (KeyValuePair<String, IProject> kvp in Options.Config.DLCProjects)
                        {
                            String name = kvp.Key;
                            IProject project = kvp.Value;

                            if (project.Branches.ContainsKey(branchName))
                            {
                                String dlcAssetDir = project.Branches[branchName].Environment.Subst(dir);
                                SyncAssetDepDirs.Add(dlcAssetDir);
                            }
                            else
                            {
                                // Log is only assigned inside Process, so constructor logging is
                                // guarded against a null log.
                                if (Log != null)
                                {
                                    Log.WarningCtx(LOG_CTX, "DLC project branch does not exist: {0}", branchName);
                                }
                            }                            
                        }
                    }
                }
            }
            // The manifest path is substituted here, and the arguments string is substituted again
            // in Package after the token is replaced.
            if (Parameters.ContainsKey(PARAM_MANIFEST_FILE))
            {
                ManifestFile = options.Branch.Environment.Subst((String)Parameters[PARAM_MANIFEST_FILE]);
            }
            if (Parameters.ContainsKey(PARAM_SYNC_TO_LABEL))
            {
                // These three values are cast directly, so the Parameters entries must already
                // hold bool objects; a stored string would raise InvalidCastException.
                SyncToLabel = (bool)Parameters[PARAM_SYNC_TO_LABEL];
            }
            if (Parameters.ContainsKey(PARAM_CONTENT_WILDCARD))
            {
                ContentWildcard= (String)Parameters[PARAM_CONTENT_WILDCARD];
            }
            if (Parameters.ContainsKey(PARAM_UPLOAD_WITH_ERRORS))
            {
                UploadWithErrors = (bool)Parameters[PARAM_UPLOAD_WITH_ERRORS];
            }
            if(Parameters.ContainsKey(PARAM_NO_BUILD_PROC_OUTPUT))
            {
                PrintBuildOutput = (bool)Parameters[PARAM_NO_BUILD_PROC_OUTPUT];
            }

            // A missing zip root is only logged, not thrown, so construction still succeeds
            // without it.
            if (String.IsNullOrEmpty(ZipRootDir) && Log != null)
            {
                Log.ErrorCtx(LOG_CTX, "Input Zip Directory must be defined for Packaging Processor. See Processor settings xml");
            }
            BuildErrorMessages = new List<String>();
        }
        #region Protected Functions


        /// <summary>
        /// Syncs every expanded asset dependency folder to the given changelist in one Perforce
        /// sync call and returns false if Perforce reported any error; Log must already exist, so
        /// this is only called from Process.
        /// </summary>
        protected bool SyncProcessorSpecificAssets(uint changelist)
        {
            // With no asset folders configured there is nothing extra to sync, and the method
            // reports success.
            if (!SyncAssetDepDirs.Any())
            {
                Log.MessageCtx(LOG_CTX, "No item \"Asset Dependency Directory\" defined in processor .xml. Using basic sync");
                return true;
            }
            Log.MessageCtx(LOG_CTX, "Syncing xml dependent assets...");
            // The connection is disposed at the end of the using block, after the results have
            // been read.
            using (P4 perforceConnection = Options.Config.Project.SCMConnect())
            {
                List<String> arguments = new List<String>();

                foreach (String syncAssetDepDir in SyncAssetDepDirs)
                {
                    // Each folder becomes a recursive revision spec; for example folder
                    // "d:\assets\x" and changelist 250 give "d:\assets\x\...@250".
                    arguments.Add(Path.Combine(syncAssetDepDir, String.Format("...@{0}", changelist)));
                }

                P4RecordSet results = perforceConnection.Run("sync", arguments.ToArray());
                foreach (String error in results.Errors)
                {
                    Log.ErrorCtx(LOG_CTX, error);
                }
                // Errors are logged one by one before the overall result is turned into a bool.
                return (!results.HasErrors());
            }
        }

        /// <summary>
        /// Deletes a directory tree bottom-up, because Directory.Delete without the recursive flag
        /// only removes an empty directory.
        /// </summary>
        protected void DeleteDirectory(string directory)
        {
            try
            {
                // Subdirectories are emptied and removed first, so by the time this level's files
                // are deleted the folder can be removed.
                String[] subdirectories = Directory.GetDirectories(directory);
                foreach (String subDir in subdirectories)
                {
                    DeleteDirectory(subDir);
                }
                {
                    String[] files = Directory.GetFiles(directory, "*.*");
                    foreach (String file in files)
                    {
                        File.Delete(file);
                    }
                    // The Exists check guards against a folder already removed by another path
                    // during the walk.
                    if (Directory.Exists(directory))
                        Directory.Delete(directory);
                }
            }
            catch (IOException )
            {
                // Only IOException is caught and logged, which stops the current level; other
                // exception types propagate to the caller.
                Log.WarningCtx(LOG_CTX, String.Format("Unable to clean directory {0}.", directory));
            }
            
        }


        /// <summary>
        /// Syncs the tools bin folder, the content configuration folder and one decal data file
        /// from the branch build folder, returning false on any Perforce error.
        /// </summary>
        protected bool SyncDependencies() 
        {
            Log.MessageCtx(LOG_CTX, "Syncing dependencies...");
            using (P4 perforceConnection = Options.Config.Project.SCMConnect())
            {
                List<String> arguments = new List<String>();
                // SyncToLabel pins tools to the BuildPackageTools label of the project; otherwise
                // the recursive spec without a revision syncs to head.
                if (SyncToLabel)
                {
                    arguments.Add(Path.Combine(Options.Config.ToolsBin, String.Format("...@{0}", Options.Project.Labels[Label.BuildPackageTools])));
                }
                else
                {
                    arguments.Add(Path.Combine(Options.Config.ToolsBin, "..."));
                }
                arguments.Add(Path.Combine(Options.Config.ToolsConfig, "content", "..."));
                // This single data file is synced alongside the tool folders so it is present
                // before the package command runs.
                arguments.Add(Path.Combine(Options.Branch.Build, "common", "data", "effects", "decals_cs.dat"));

                P4RecordSet results = perforceConnection.Run("sync", arguments.ToArray());
                foreach (String error in results.Errors)
                {
                    Log.ErrorCtx(LOG_CTX, error);
                }
                return (!results.HasErrors());
            }
        }

        /// <summary>
        /// Copies the listed files into a fresh temp folder, zips that folder into downloadCacheDir
        /// under exportZipName, then delivers the zip either by direct copy or through the file
        /// transfer service.
        /// </summary>
        protected bool UploadDirectory(String dir, IEnumerable<String> zipFiles, String downloadCacheDir,
            String exportZipName, IJob job, bool bSameVMClientAsServer)
        {
            bool success = true;
            using (ZipFile zipFile = new ZipFile())
            {
                // A GUID-named temp folder keeps concurrent jobs from sharing staging space; it is
                // deleted once the zip is saved.
                String tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(tempDir);
                foreach (String zipFileName in zipFiles)
                {
                    String lowerCaseDirectory = Path.GetDirectoryName(zipFileName);
                    // newzipFileName strips the dir prefix after normalising slashes, and its
                    // folder part is created inside tempDir.
                    String newzipFileName = zipFileName.Replace("/", "\\").Replace(dir, "");
                    Directory.CreateDirectory(Path.Combine(tempDir, Path.GetDirectoryName(newzipFileName)));
                    // The copy itself lands directly in tempDir under the bare file name, so files
                    // with the same name overwrite each other.
                    String zipCopyPath = Path.Combine(tempDir, Path.GetFileName(zipFileName));
                    File.Copy(zipFileName, zipCopyPath, true);
                    // Attributes are reset to Normal so read-only source files do not leave
                    // read-only copies that block the later Directory.Delete of tempDir.
                    File.SetAttributes(zipCopyPath, FileAttributes.Normal);
                }

                // AddDirectory adds the whole staging folder to the zip before it is saved.
                zipFile.AddDirectory(tempDir);
                zipFile.Save(Path.Combine(downloadCacheDir, exportZipName));
                Directory.Delete(tempDir, true);
            }
            // On the same host, the zip is copied into the server's folder instead of being
            // uploaded.
            if (bSameVMClientAsServer)
            {
                try
                {
                    // The server path is derived by replacing every case-sensitive "client" with
                    // "server", for example "c:\cache\client\7" becomes "c:\cache\server\7".
                    String serverDownloadDir = downloadCacheDir.Replace("client", "server");
                    if(!Directory.Exists(serverDownloadDir))
                    {
                        Directory.CreateDirectory(serverDownloadDir);
                    }
                    File.Copy(Path.Combine(downloadCacheDir, exportZipName), Path.Combine(serverDownloadDir, exportZipName), true);
                    success = success && true;
                }
                catch (Exception e)
                {
                    Log.ErrorCtx(LOG_CTX, "Recieved error while copying files directly: {0}", e.Message);
                    success = false;
                }
            }
            else
            {
                // UploadFile is only reached when success is still true, because &&
                // short-circuits.
                success = success && FileTransferServiceConsumer.UploadFile(job, Path.Combine(downloadCacheDir,
                    exportZipName), exportZipName);
            }
            

            return success;
        }




        #endregion

        #region IJobProcess implementation

        /// <summary>
        /// Entry point for a job; returns null for unsupported roles and for early failures,
        /// otherwise a JobResult whose Succeeded reflects packaging and upload.
        /// </summary>
        public override IJobResult Process(IJob job)
        {
            // Only the three zip-export roles are handled here; any other role yields null.
            if (job.Role != CapabilityType.ExportZips && job.Role != CapabilityType.CreateMergedMapZip && job.Role != CapabilityType.ExportZipsRPF)
            {
                return null;
            }

            // A new universal log is created per job, which is why the other methods depend on
            // Process having run first.
            this.Log = LogFactory.CreateUniversalLog("process");
            this.Log.MessageCtx(LOG_CTX, "Starting packaging process...");

            this.Branch = this.Options.Branch;
            this.Config = this.Options.Config;

            // Tool and configuration sync must succeed before anything else; failure returns null
            // instead of a failed result.
            if (!SyncDependencies())
            {
                this.Log.ErrorCtx(LOG_CTX, "Syncing dependencies failed.  Unable to process job.");
                return null;
            }

            
            // Changelist triggers sync asset folders to the newest change; for example changelists
            // 101, 250 and 199 sync everything to @250.
            IEnumerable<uint> changelistNumbers = TriggerHelper.ChangelistNumbers(job.Trigger);
            if (changelistNumbers.Any())
            {
                // The bool returned by the sync below is not checked, so processing continues
                // either way.
                uint highestChangelist = changelistNumbers.Max();
                SyncProcessorSpecificAssets(highestChangelist);
            }
            else //nothing was synced because no changes, check to see if its a timed trigger
            if (job.Trigger is TimedTrigger)
            {
                // A timed trigger with no changelists builds from whatever is on disk, without any
                // asset sync.
                this.Log.MessageCtx(LOG_CTX, "Processing TimedTrigger ----- Going to begin process with files currently on disk.");
            }
            else
            {
                this.Log.ErrorCtx(LOG_CTX, String.Format("Unknown trigger type: {0}.  Unable to process job.", job.Trigger.GetType().ToString()));
                return null;
            }
            
            // The result starts as failed, so every early return below reports failure.
            JobResult result = new JobResult(job.ID, false);

            bool packageSuccessful = Package(job);
            // A failed package aborts here unless UploadWithErrors is set; this early return also
            // skips closing the log and the log merge.
            if (!packageSuccessful && !this.UploadWithErrors)
            {
                this.Log.ErrorCtx(LOG_CTX, "Packaging has failed.  Aborting job...");
                return result;
            }
           
            // The subclass fills this map; UploadData treats each key as a project name and each
            // value as that project's zip file paths.
            Dictionary<String, List<String>> allZips = new Dictionary<String, List<String>>();
            GetZipFiles(ref allZips);
            // An empty map means nothing to upload, but the logs are still merged and uploaded
            // below.
            if(allZips.Count == 0)
            {
                Log.WarningCtx(LOG_CTX, String.Format("No zip files were changed.  No files will be uploaded."));
            }
            else
            {
                // &= keeps a packaging failure from being turned into success by a successful
                // upload.
                packageSuccessful &= UploadData(job, allZips);

                //Remove the clients directory tree from the UniversalFilestore Service.
                String downloadClientCacheDir = FileTransferServiceConsumer.GetClientFileDirectory(job);
                // The local client cache is removed after upload so the next job starts with an
                // empty staging area.
                if (Directory.Exists(downloadClientCacheDir))
                {
                    DeleteDirectory(downloadClientCacheDir);
                }
            }
            // The job log is closed before merging so that its file is complete when
            // MergeAndUploadLogs reads the log folder.
            LogFactory.CloseUniversalLog(Log);

            // The merge result does not change result.Succeeded.
            MergeAndUploadLogs(job);
            result.Succeeded = packageSuccessful;
            return result;
        }
        #endregion // IJobProcessor implementation
        #region BaseFunctions

        /// <summary>
        /// This function must set the ZipFiles to process.
        /// </summary>        
        protected abstract void GetZipFiles(ref Dictionary<String, List<String>> AllZips);

        /// <summary>
        /// For each project key it uploads one export zip per distinct zip folder, then builds and
        /// uploads one resourced zip per enabled target; it returns false as soon as one project
        /// fails.
        /// </summary>
        protected virtual bool UploadData(IJob job, Dictionary<String, List<String>> zipFiles)
        {
            bool bSameVMClientAsServer = false;
            // Matching host names mean the server folder is on this machine, so files are copied
            // directly rather than sent through the service.
            if (String.Equals(FileTransferServiceConsumer.GetClientHostName(), Dns.GetHostName()))
            {
                Log.MessageCtx(LOG_CTX, "This client has the same hostname as the FileTransferClient. Will use a direct copy instead of uploading for speed-up.");
                bSameVMClientAsServer = true;
            }


            //zip up directory structures.
            String downloadClientCacheDir = FileTransferServiceConsumer.GetClientFileDirectory(job);
            // Each project gets its own subfolder below this cache folder, named after the map
            // key.
            if (!Directory.Exists(downloadClientCacheDir))
            {
                Directory.CreateDirectory(downloadClientCacheDir);
            }
            bool success = true;

            Stopwatch timer = new Stopwatch();
            timer.Start();

            // Each key is looked up as a project name; unknown names fall back to the current
            // branch and its project.
            foreach (KeyValuePair<String, List<String>> kvp in zipFiles)
            {
                String sceneDownloadCacheDir = Path.Combine(downloadClientCacheDir, kvp.Key);
                if (!Directory.Exists(sceneDownloadCacheDir))
                {
                    Directory.CreateDirectory(sceneDownloadCacheDir);
                }
                List<String> rpfZipFiles = kvp.Value;

                String projectName = kvp.Key;
                IBranch branchToUse = this.Options.Branch;
                IProject p = branchToUse.Project;
                // A known project uses its own branch with the same name as the current branch;
                // the indexer throws if that project lacks the branch.
                if (this.Options.Config.AllProjects().ContainsKey(projectName))
                {
                    p = this.Options.Config.AllProjects()[projectName];
                    branchToUse = p.Branches[this.Options.Branch.Name];
                }

                
                // DLC projects build their content tree from dlc_content.xml in the project root;
                // other projects use the current branch.
                if (p.IsDLC)
                {
                    GraphML.GraphCollection projects = new GraphML.GraphCollection(Path.Combine(p.Root, "dlc_content.xml"));
                    this.Content = Factory.CreateTree(branchToUse, projects);
                }
                else
                {
                    this.Content = Factory.CreateTree(this.Branch);
                }

                // Zip paths are grouped by folder, so several zips in one folder produce a single
                // upload.
                List<String> zipDirs = kvp.Value.Select(zipPath => Path.GetDirectoryName(zipPath)).Distinct().ToList();

                foreach (String zipDir in zipDirs)
                {
                    Log.MessageCtx(LOG_CTX, String.Format("Beginning upload of Dir: {0}", zipDir));
                    String fileType = Path.GetFileName(zipDir);
                    // The whole folder is zipped, not only the listed paths, so other files in the
                    // folder are included too.
                    String[] zipFilesInRpfDirectory = Directory.GetFiles(zipDir);
                    //if there are zipfiles in the directory, zip it up and upload!
                    if (!zipFilesInRpfDirectory.Any())
                    {
                        continue;
                    }
                    // The zip name comes from the folder name; for example a folder ending in
                    // "textures" gives "exporttextures.zip".
                    success &= UploadDirectory(zipDir, zipFilesInRpfDirectory, sceneDownloadCacheDir, String.Format("export{0}.zip", fileType),
                        job, bSameVMClientAsServer);
                    if (!success)
                    {
                        Log.ErrorCtx(LOG_CTX, "Error uploading files in {0} to the server.", zipDir);
                    }
                }
                Log.MessageCtx(LOG_CTX, "Done uploading .zip's");
                // Failures are accumulated across every folder of this project and then checked
                // once.
                if (!success)
                {
                    Log.ErrorCtx(LOG_CTX, "Unable to upload asset/export/... *.zips to the server.");
                    return false;
                }

                // Disabled targets are skipped; each enabled target gets its own zip named after
                // its platform.
                foreach (ITarget target in branchToUse.Targets.Values)
                {
                    if (!target.Enabled)
                        continue;

                    // For example, a platform whose name is X produces "Xresourced.zip".
                    String RpfZipsToUploadFileName = target.Platform.ToString() + "resourced.zip";

                    using (ZipFile zipFile = new ZipFile())
                    {
                        // Ensure pack file is uploaded from export folder
                        String tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                        // Staging folder for this target's pack files, removed after the zip is
                        // saved.
                        Directory.CreateDirectory(tempDir);
                        // Stays null until a zip path leads to a filesystem output in the content
                        // tree; only the first such path is used.
                        String exportDir = null;
                        foreach (String zipFilePath in rpfZipFiles)
                        {
                            String zipDir = Path.GetDirectoryName(zipFilePath);
                            // An existing content node for the zip path is reused; otherwise a
                            // directory node is created with ContentWildcard.
                            IContentNode parent = this.Content.GetParentDirectoryFromWildcard(zipFilePath);
                            IContentNode dir;
                            if (parent == null)
                            {
                                dir = this.Content.CreateDirectory(zipDir, this.ContentWildcard, false);
                            }
                            else
                            {
                                dir = parent;
                            }

                            // The content process that takes this directory as input is what names
                            // the output location; without one, the zip is skipped.
                            IEnumerable<IProcess> ps = Search.FindProcessesWithInput(Content, dir);
                            if (ps.Count() == 0)
                            {
                                Log.WarningCtx(LOG_CTX, String.Format("Unable to find outputs for {0}.  Data for this scene will not be uploaded.", 
                                    Path.GetFileName(zipFilePath)));
                                continue;
                            }
                            IProcess process = null;
                            try
                            {
                                // Only the first matching process is used.
                                process = ps.First();
                            }
                            catch (AggregateException e)
                            {
                                foreach (Exception innerException in e.InnerExceptions)
                                {
                                    Log.ErrorCtx(LOG_CTX, innerException.Message);
                                    if (innerException is IndexOutOfRangeException)
                                    {
                                        Log.ErrorCtx(LOG_CTX, "The data source is corrupt. Query stopped.");
                                    }
                                }
                                process = ps.First();
                            }
                            // Only the first output of that process is considered, and it must be
                            // a filesystem node to give a path.
                            IContentNode parentContentOutput = process.Outputs.First();
                            if (parentContentOutput is IFilesystemNode)
                            {
                                String proposedRpfDirPath = (parentContentOutput as IFilesystemNode).AbsolutePath;
                                String filenameWithoutExtension = Path.GetFileName(zipFilePath);
                                // The name is cut at its first dot, so "scene_a.zip" becomes
                                // "scene_a" and "a.b.zip" becomes "a"; a name with no dot makes
                                // IndexOf return -1 and Substring throw.
                                filenameWithoutExtension = filenameWithoutExtension.Substring(0, filenameWithoutExtension.IndexOf('.'));

                                // The output path template carries a "$(filename)" token that is
                                // replaced by that base name.
                                String subbedFilename = proposedRpfDirPath.Replace("$(filename)", filenameWithoutExtension);

                                // The asset is created for this target's platform, and its path is
                                // substituted with the target environment to give the
                                // platform-specific export folder.
                                IFilesystemNode exportNode = (parentContentOutput.Owner.CreateAsset(subbedFilename, target.Platform) as IFilesystemNode);
                                String exportPathOutput = target.Environment.Subst(exportNode.AbsolutePath);
                                // Only the folder is kept; every .rpf file in it is packed below,
                                // not just the one for this zip.
                                exportDir = Path.GetDirectoryName(exportPathOutput);
                                break;
                            }
                        }

                        string[] files;
                        // Without an export folder the zip is still saved and sent, but it is
                        // empty.
                        if (exportDir != null)
                        {
                            Directory.CreateDirectory(exportDir);
                            // The export folder is created first, so a missing folder yields an
                            // empty list instead of an exception.
                            files = Directory.GetFiles(exportDir, "*.rpf");
                            
                            foreach (String exportFilepath in files)
                            {
                                String exportCopyPath = Path.Combine(tempDir, Path.GetFileName(exportFilepath));
                                File.Copy(exportFilepath, exportCopyPath, true);
                                File.SetAttributes(exportCopyPath, FileAttributes.Normal);
                            }

                        }
                        else
                        {
                            Log.ErrorCtx(LOG_CTX, "Could not find the rpf directory. No rpf files will be uploaded.");
                        }
                        //Zip up the pack file and upload it too.                    
                        zipFile.AddDirectory(tempDir);
                        // The resourced zip is saved next to the export zips in this project's
                        // cache folder.
                        zipFile.Save(Path.Combine(sceneDownloadCacheDir, RpfZipsToUploadFileName));
                        Directory.Delete(tempDir, true);
                    }
                    // The same direct-copy or upload choice as in UploadDirectory, applied to the
                    // target zip.
                    if (bSameVMClientAsServer)
                    {
                        try
                        {
                            // This copy does not create the server folder; it relies on the
                            // earlier UploadDirectory calls having created it.
                            File.Copy(Path.Combine(sceneDownloadCacheDir, RpfZipsToUploadFileName), 
                                Path.Combine(sceneDownloadCacheDir.Replace("client", "server"), RpfZipsToUploadFileName), true);
                            success = success && true;
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorCtx(LOG_CTX, "Got exception when directly copying to server directory:\n{0}", ex.Message);
                            success = false;
                        }
                    }
                    else
                    {
                        // The upload is only attempted while success is still true.
                        success = success && FileTransferServiceConsumer.UploadFile(job, Path.Combine(sceneDownloadCacheDir,
                            RpfZipsToUploadFileName), RpfZipsToUploadFileName);
                    }
                    if (!success)
                    {
                        Log.ErrorCtx(LOG_CTX, String.Format("Unable to upload {0} to the server.", RpfZipsToUploadFileName));
                        return false;
                    }
                }

            }
            // The timing covers all projects and targets, and is logged only when every upload
            // succeeded.
            timer.Stop();
            Log.MessageCtx(LOG_CTX, String.Format("Elapsed Time Uploading Files: {0}.", timer.Elapsed));
            return true;

        }

        /// <summary>
        /// Runs the configured package command as a child process between the prebuild and
        /// postbuild steps; it fails on a non-zero exit code or on any collected build error.
        /// </summary>
        virtual protected bool Package(IJob job)
        {
            if (String.IsNullOrWhiteSpace(PackageCommand))
            {
                this.Log.ErrorCtx(LOG_CTX, "The Package Command processor setting is not defined.  Unable to process job.");
                return false;
            }

            // Old tool logs are deleted before the build so the later log merge only sees this
            // run's files.
            ClearLogFiles();

            // The list is reset here because the output callbacks append to it while the process
            // runs.
            BuildErrorMessages = new List<String>();

            bool isClean = false;
            // Prebuild may set isClean when a "clean" command is present, which adds --rebuild
            // below.
            Prebuild(job, ref isClean);

            ProcessStartInfo psiInfo = new ProcessStartInfo();
            psiInfo.FileName = Options.Branch.Environment.Subst(PackageCommand);

            List<String> arguments = new List<string>();
            // For example, both flags set, a clean run and arguments "-m $(manifest_file)" with
            // manifest "m.xml" give "--supportcore --supportdlc --rebuild -m m.xml".
            if (SupportCore)
            {
                arguments.Add("--supportcore");
            }
            if (SupportDLC)
            {
                arguments.Add("--supportdlc");
            }

            if (isClean)
            {
                arguments.Add("--rebuild");
            }
            
            if (!String.IsNullOrWhiteSpace(PackageCommandArguments))
            {
                // The manifest token is replaced before environment substitution, so the manifest
                // path itself may not contain unexpanded tokens.
                String argument = PackageCommandArguments.Replace("$(manifest_file)", ManifestFile);
                argument = Options.Branch.Environment.Subst(argument);
                arguments.Add(argument);
            }
            // Parts are joined with single spaces and nothing is quoted, so paths with spaces must
            // already be quoted in the settings.
            psiInfo.Arguments = String.Join(" ", arguments);
            Log.MessageCtx(LOG_CTX, "Executing " + psiInfo.FileName + " " + psiInfo.Arguments + "...");
            psiInfo.UseShellExecute = false;
            // The streams are only redirected when PrintBuildOutput is set; the two callbacks are
            // handed to RunProcess in both cases.
            if (PrintBuildOutput)
            {            
                psiInfo.RedirectStandardOutput = true;
                psiInfo.RedirectStandardError = true;
            }

            // Each callback receives the log object and one output line, which ReadStandardOutput
            // and ReadStandardError cast back.
            Process p = RunProcess(Log, psiInfo, new Action<Object,Object>(this.ReadStandardOutput), new Action<Object,Object>(this.ReadStandardError));

            // Errors from stderr or from error lines on stdout make the build fail even when the
            // exit code is 0.
            if (p.ExitCode != 0 || BuildErrorMessages.Any())
            {
                Log.ErrorCtx(LOG_CTX, String.Format("Error has occurred executing the command: {0} {1}.  Exit code: {2}. Error Message Count: {3}.",
                    psiInfo.FileName, psiInfo.Arguments, p.ExitCode, BuildErrorMessages.Count()));
                // With exit code 0 the log alone would not show why it failed, so the collected
                // errors are repeated.
                if (p.ExitCode == 0)
                {
                    Log.ErrorCtx(LOG_CTX, "Repeating all errors as the exit code was 0. This is to help debug what the problem was.");
                    foreach (String error in this.BuildErrorMessages)
                    {
                        Log.ErrorCtx(LOG_CTX, error);
                    }
                }
                return false;
            }

            // Postbuild only runs after a successful build.
            Postbuild(job);

            return true;
        }


        /// <summary>
        /// Output callback for stdout: casts the log object and passes each string line to
        /// ParseLine; exceptions are logged and not rethrown, so a bad line does not stop the
        /// stream.
        /// </summary>
        virtual protected void ReadStandardOutput(Object logObj, Object obj)
        {
            IUniversalLog ulog = (IUniversalLog)logObj;
            String line = obj as String;
            if (line == null)
            {
                ulog.ToolErrorCtx(LOG_CTX, "Non String object send to ReadStandardError");
                return;
            }

            try
            {
                // ParseLine writes to this.Log, not to the log handed in by the callback.
                this.ParseLine(line);
            }
            catch (FormatException ex)
            {
                ulog.WarningCtx(LOG_CTX, String.Format("Error Occured while logging from stream stdout {0}", ex.ToString()));
            }
            catch (Exception ex)
            {
                ulog.ToolExceptionCtx(LOG_CTX, ex, "Exception parsing stdout stream.");
            }
        }

        /// <summary>
        /// Output callback for stderr: every non-blank line is logged as an error and counted as a
        /// build error, which makes Package fail.
        /// </summary>
        virtual protected void ReadStandardError(Object logObj, Object obj)
        {
            IUniversalLog ulog = (IUniversalLog)logObj;
            String line = obj as String;
            if (line == null)
            {
                ulog.ToolErrorCtx(LOG_CTX, "Non String object send to ReadStandardError");
                return;
            }

            try
            {
                // Blank stderr lines are ignored and do not count as errors.
                if (!String.IsNullOrWhiteSpace(line))
                {
                    ulog.ErrorCtx(LOG_CTX, line);
                    // Lines are stored without the LOG_CTX prefix, unlike the entries added by
                    // ParseLine.
                    this.BuildErrorMessages.Add(line);
                }
            }
            catch (FormatException ex)
            {
                ulog.WarningCtx(LOG_CTX, String.Format("Error Occured while logging from stream stderr {0}", ex.ToString()));
            }
            catch (Exception ex)
            {
                ulog.ToolExceptionCtx(LOG_CTX, ex, "Exception parsing stderr stream.");
            }
        }

        /// <summary>
        /// Sorts a stdout line by substring; for example "x.cpp(10): error C1" is an error and
        /// "x.cpp(4): warning C2" is a warning.
        /// </summary>
        virtual protected void ParseLine(String line)
        {
            // The error checks come first, so a line that holds both ": error" and ": warning"
            // counts as an error.
            if (line.Contains(": error") || line.Contains(": fatal error") || line.Contains("Build FAILED"))
            {
                this.Log.ErrorCtx(LOG_CTX, line);
                // Stored with LOG_CTX prepended, and Package fails if any entry was collected.
                this.BuildErrorMessages.Add(LOG_CTX + line);
            }
            else if (line.Contains(": warning"))
            {
                this.Log.WarningCtx(LOG_CTX, line);
            }
            else
            {
                this.Log.MessageCtx(LOG_CTX, line);
            }
        }

        /// <summary>
        /// Deletes the whole tools log folder; any exception is swallowed and reported as false.
        /// </summary>
        protected bool ClearLogFiles()
        {
            try
            {
                if (Directory.Exists(this.Config.ToolsLogs))
                {
                    Directory.Delete(this.Config.ToolsLogs, true);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges every .ulog file under the tools log folder into job.ulog in the client cache and
        /// uploads it; returns false if the merged log has errors or the upload fails.
        /// </summary>
        protected bool MergeAndUploadLogs(IJob job)
        {
            //merge logs
            String downloadCacheDir = FileTransferServiceConsumer.GetClientFileDirectory(job);
            if (!Directory.Exists(downloadCacheDir))
            {
                Directory.CreateDirectory(downloadCacheDir);
            }
            // All subfolders are searched; Directory.GetFiles throws if the tools log folder does
            // not exist at this point.
            String[] amqtLogFiles = Directory.GetFiles(this.Config.ToolsLogs, "*.ulog", SearchOption.AllDirectories);
            String mergedLogPath = Path.Combine(downloadCacheDir, "job.ulog");
            // The merged file sits in the client cache folder, which Process may have deleted just
            // before, so the folder is recreated above.
            UniversalLogFile.MergeLogs(mergedLogPath, amqtLogFiles);

            bool success = true;
            // Errors in the merged log mark failure, but the log is still uploaded.
            if (UniversalLogFile.ContainsErrors(mergedLogPath))
            {
                success = false;
                this.Log.Error("Job failed: Merged log contains errors - {0}", mergedLogPath);
            }
            //upload.
            if (!FileTransferServiceConsumer.UploadFile(job, mergedLogPath, ""))
            {
                success = false;
                this.Log.Error("Job failed: Upload of merged log failed - {0}", mergedLogPath);
            }
            return success;
        }

        /// <summary>
        /// Logs a banner and runs the job's prebuild commands; no commands, or a null list, counts
        /// as success with bIsClean left unchanged.
        /// </summary>
        protected bool Prebuild(IJob job, ref bool bIsClean)
        {
            // A null command list is treated the same as an empty one.
            if (job.PrebuildCommands == null || !job.PrebuildCommands.Any())
            {
                this.Log.MessageCtx(LOG_CTX, "--- No prebuild commands ---");
                return true;
            }

            this.Log.MessageCtx(LOG_CTX, " ");
            this.Log.MessageCtx(LOG_CTX, "<*******************************> ");
            this.Log.MessageCtx(LOG_CTX, "<* {0} {1} commands *>", "Prebuild running", job.PrebuildCommands.Count());
            this.Log.MessageCtx(LOG_CTX, "<*******************************> ");

            this.Log.ProfileCtx(LOG_CTX, "Prebuild");
            // bIsClean is passed through so ExecutePrebuild can report a clean request back to
            // Package.
            return this.ExecutePrebuild(job, ref bIsClean);
        }

        /// <summary>
        /// Counterpart of Prebuild for the job's postbuild commands; ExecutePostbuild does no work
        /// and reports success.
        /// </summary>
        protected bool Postbuild(IJob job)
        {
            if (job.PostbuildCommands == null || !job.PostbuildCommands.Any())
            {
                this.Log.MessageCtx(LOG_CTX, "--- No postbuild commands ---");
                return true;
            }

            this.Log.MessageCtx(LOG_CTX, " ");
            this.Log.MessageCtx(LOG_CTX, "<*******************************> ");
            this.Log.MessageCtx(LOG_CTX, "<* {0} {1} commands *>", "Postbuild running", job.PostbuildCommands.Count());
            this.Log.MessageCtx(LOG_CTX, "<*******************************> ");

            this.Log.ProfileCtx(LOG_CTX, "Postbuild");
            return this.ExecutePostbuild(job);
        }

        /// <summary>
        /// Only the clean command has an effect here; every other prebuild command is ignored, and
        /// the method returns true.
        /// </summary>
        protected bool ExecutePrebuild(IJob job, ref bool bIsClean)
        {
            foreach (String currentCommand in job.PrebuildCommands)
            {
                // Comparison ignores case, so "Clean" and "CLEAN" both match.
                if (String.Equals(currentCommand, CLEAN_COMAMND, StringComparison.OrdinalIgnoreCase))
                {
                    bIsClean = true;
                    try
                    {
                        Log.MessageCtx(LOG_CTX, "Got a clean command. Deleting all of {0}.", ZipRootDir);
                        // Read-only files would make the recursive Directory.Delete fail, so every
                        // file is set to Normal first.
                        foreach (String file in Directory.GetFiles(this.ZipRootDir, "*", SearchOption.AllDirectories))
                        {
                            File.SetAttributes(file, FileAttributes.Normal);
                        }
                        // The top-level subfolder names are captured before the delete so they can
                        // be recreated empty afterwards.
                        String[] cleanDirList = Directory.GetDirectories(this.ZipRootDir);
                        Directory.Delete(this.ZipRootDir, true);
                        Directory.CreateDirectory(this.ZipRootDir);
                        foreach (String directory in cleanDirList)
                        {
                            Directory.CreateDirectory(directory);
                        }
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // A missing zip root is created so the build still has an output folder;
                        // other exceptions propagate out of Package.
                        Log.WarningCtx(LOG_CTX, "Couldn't find directory: {0}.", this.ZipRootDir);
                        if (!Directory.Exists(this.ZipRootDir))
                        {
                            Directory.CreateDirectory(this.ZipRootDir);
                        }
                    }
                }              
            }
            // Always true; the return value is not used by Package.
            return true;
        }

        /// <summary>
        /// Always reports success without running the postbuild commands.
        /// </summary>
        protected bool ExecutePostbuild(IJob job)
        {
            return true;
        }

        #endregion // BaseFunctions


        #region Protected Properties
        /// <summary>
        /// Copied from Options in Process and used by UploadData for non-DLC content trees.
        /// </summary>
        protected IBranch Branch { get; set; }

        /// <summary>
        /// Copied from Options in Process; ClearLogFiles and MergeAndUploadLogs read the tools log
        /// path from it.
        /// </summary>
        protected IConfig Config { get; set; }

        /// <summary>
        /// Null until Process creates it, so the constructor checks for null and other methods
        /// assume it is set.
        /// </summary>
        protected IUniversalLog Log { get; set; }

        /// <summary>
        /// Rebuilt for each project in UploadData and used to find export outputs for zip paths.
        /// </summary>
        protected IContentTree Content { get; set; }
        #endregion // Protected Properties

        #region Protected Members
        protected String PackageCommand { get; set; }

        protected String PackageCommandArguments { get; set; }


        protected String ManifestFile { get; set; }

        /// <summary>
        /// Target of the "clean" prebuild command; emptied and recreated with its top-level
        /// subfolders.
        /// </summary>
        protected String ZipRootDir { get; set; }

        /// <summary>
        /// Filled once in the constructor with paths already substituted per project.
        /// </summary>
        protected List<String> SyncAssetDepDirs { get; set; }

        protected String ContentWildcard { get; set; }

        /// <summary>
        /// Reset at the start of Package and filled by the output callbacks during the child
        /// process.
        /// </summary>
        protected List<String> BuildErrorMessages { get; set; }

        /// <summary>
        /// Decides whether the child process output is redirected to the callbacks.
        /// </summary>
        protected bool PrintBuildOutput { get; set; }

        protected bool SyncToLabel { get; set; }

        protected bool UploadWithErrors { get; set; }

        protected bool SupportCore { get; set; }

        protected bool SupportDLC { get; set; }
        #endregion
        #region Constants

        /// <summary>
        /// An instance field, so it is initialized before the constructor body runs and can be used
        /// there.
        /// </summary>
        protected readonly string LOG_CTX = "Base Package Job Processor";
        #endregion // Constants
    } // BasePackageProcessor
}
