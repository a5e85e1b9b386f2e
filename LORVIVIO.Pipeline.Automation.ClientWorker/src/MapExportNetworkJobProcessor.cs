using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Export;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Common.Utils;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.Platform;
using LORVIVIO.SceneXml;
using LORVIVIO.SourceControl.Perforce;
using Ionic.Zip;
using File = System.IO.File;
using Directory = System.IO.Directory;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Job Processor for network exporting maps.
    /// </summary>
    internal class MapExportNetworkJobProcessor : MapExportJobProcessorBase
    {
        // Job Processor Implementation

        private readonly int processWaitForExitTimeout_ = 60000;

        public MapExportNetworkJobProcessor(CommandOptions options, FileTransferServiceConsumer fileTransferConsumer)
            : base(options, CapabilityType.MapExportNetwork, fileTransferConsumer)
        {
        }

        /// <summary>
        /// Process a map export performing all required tasks.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public override IJobResult Process(IJob job)
        {
            // Other job and trigger types return null rather than a failed result, so the caller
            // can tell that the job was not handled from a real failure.
            if (!(job is MapExportJob))
                return null; // Unsupported Job
            if (!(job.Trigger is IUserRequestTrigger))
                return null; // Unsupported Job
            Init(job);
            JobResult jobResult = new JobResult(job.ID, false);

            // Ensure the stored Job type and Trigger type are correct.
            MapExportJob mapExportJob = (MapExportJob)job;

            IUniversalLog log = LogFactory.CreateUniversalLog("process");
            ILogTarget processLogUniversalFile = LogFactory.CreateUniversalLogFile("process", log, "automation", mapExportJob.ID.ToString());
            bool result = true;

            try
            {
                // Verify everything's in order before continuing
                if (!VerifyMapJobProcess(log, mapExportJob))
                {
                    processLogUniversalFile.Flush();
                    LogFactory.CloseUniversalLogFile(processLogUniversalFile);
                    LogFactory.CloseUniversalLog(log);
                    // The logs are closed before they are merged and uploaded, so the file is
                    // complete. Messages written to log after this point do not reach the uploaded
                    // file.
                    MergeLogsScanErrorAndUpload(log, processLogUniversalFile, job);
                    return jobResult;
                }
               
                //verify the 3dsmax install, if verification fails, don't continue
                string max3dsTargetVersion = string.Empty;
                if (!VerifyAutodesk3dsmaxInstall(log, mapExportJob, out max3dsTargetVersion))
                {
                    processLogUniversalFile.Flush();
                    LogFactory.CloseUniversalLogFile(processLogUniversalFile);
                    LogFactory.CloseUniversalLog(log);
                    MergeLogsScanErrorAndUpload(log, processLogUniversalFile, job);
                    log.Error("Job failed: VerifyAutodesk3dsmaxInstall check failed, exiting Process function.");
                    return jobResult;
                }

                // Step 1: Sync the dependencies the exporter needs.
                SyncDependencies(log);

                //download all files needed for this job from the server and copy over local source folders
                //(which are mapped straight to x: drive)
                if (!DownloadAndCopySourceFiles(log, mapExportJob))
                {
                    processLogUniversalFile.Flush();
                    LogFactory.CloseUniversalLogFile(processLogUniversalFile);
                    LogFactory.CloseUniversalLog(log);
                    MergeLogsScanErrorAndUpload(log, processLogUniversalFile, job);
                    log.Error("Job failed: DownloadAndCopySourceFiles failed, exiting Process function.");

                    // Tidy Up (default altered output files to 'save changes' rather than 'autorevert')
                    CleanupDCCSourceAndExportData(log, processLogUniversalFile, mapExportJob);
                    return jobResult;
                }

                // Step 2: Iterate over each Export Process - starting to process 
                //'dirty' (modified) maps
                foreach (ExportProcess exportProcess in mapExportJob.ExportProcesses)
                {
                    // One failed export does not stop the rest. Every process is exported, and
                    // upload still runs with the partial results.
                    result &= Export(log, processLogUniversalFile, max3dsTargetVersion, mapExportJob, exportProcess, FileMode.ForceWritable);
                    log.Message("Export result {0}", result);
                }

                // Step 3: Upload the resulting data (+ to the priority queue).
                if (!UploadExportAndBuildData(log, mapExportJob))
                {
                    processLogUniversalFile.Flush();
                    LogFactory.CloseUniversalLogFile(processLogUniversalFile);
                    LogFactory.CloseUniversalLog(log);
                    MergeLogsScanErrorAndUpload(log, processLogUniversalFile, job);
                    log.Message("UploadExportAndBuildData failed, exiting Process function");

                    // Tidy Up (default altered output files to 'save changes' rather than 'autorevert')
                    CleanupDCCSourceAndExportData(log, processLogUniversalFile, mapExportJob);
                    return jobResult;
                }
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Exception processing map network export job {0}: {1}", job.ID, ex.Message);
                // After an exception the code falls through to the shared tail, so the logs are
                // still uploaded and the machine cleaned up.
                result = false;
            }

            processLogUniversalFile.Flush();
            LogFactory.CloseUniversalLogFile(processLogUniversalFile);
            LogFactory.CloseUniversalLog(log);

            // A failed log upload also fails the job.
            result &= MergeLogsScanErrorAndUpload(log, processLogUniversalFile, job);

            // Tidy Up (default altered output files to 'save changes' rather than 'autorevert')
            CleanupDCCSourceAndExportData(log, processLogUniversalFile, mapExportJob);

            log.Message("Final Process result returning: {0}", result);

            jobResult.Succeeded = result;
            return jobResult;
        }

        /// <summary>
        /// Download the 3rd party files and any texture files and scene xmls needed for this job
        /// </summary>
        private bool DownloadAndCopySourceFiles(IUniversalLog log, MapExportJob job)
        {
            bool result = true;

            //first get a list of all files available at the server for download...
            IEnumerable<string> availableServerFiles = FileTransferServiceConsumer.FileAvailability(job);

            //initialise a source control connection so we can check 
            //the dependent scene xml files for texture deps
            using (P4 p4 = Options.Config.Project.SCMConnect())
            {
                foreach (ExportProcess exportProcess in job.ExportProcesses)
                {
                    //get the xml scene file
                    string sceneXMLFile = exportProcess.ExportFiles.Where(f => Path.GetExtension(f).Equals(@".xml")).FirstOrDefault();
                    if (sceneXMLFile != null)
                    {
                        //check it is available at the server
                        string sceneXMLFileName = Path.GetFileName(sceneXMLFile);
                        // Matches by exact file name with no extension loosening, unlike the scene
                        // and texture lookups below. A scene xml is only downloaded if a server
                        // file has that same name, and a miss here is silently skipped rather than
                        // failing the job.
                        string sceneXMLServerFile = availableServerFiles.Where(f => f.Equals(sceneXMLFileName)).FirstOrDefault();
                        if (sceneXMLServerFile != null)
                        {
                            //download and copy local if available
                            result &= DownloadAndCopySourceFilesAction(log, job, sceneXMLServerFile, sceneXMLFile, true);
                        }
                    }

                    // Stops at the first export process whose scene xml download failed. Later
                    // processes are not attempted, and nothing downloaded so far is undone here;
                    // cleanup is left to the caller.
                    if (result == false) return (result);

                    //Get all the texture dependencies for this map and all its ancestors
                    //in the export processes from the scene xml itself
                    List<string> textureDependencies = new List<string>();
                    // If no scene xml was found for this process, sceneXMLFile is null and
                    // File.Exists returns false. Texture dependencies then stay empty and no
                    // texture sync happens.
                    if (File.Exists(sceneXMLFile))
                    {
                        Scene scene = Scene.Load(sceneXMLFile, LORVIVIO.SceneXml.LoadOptions.Export, false);
                        if (scene != null)
                        {
                            scene.GetSceneTextureFilenames(ref textureDependencies, true);
                        }
                        else
                        {
                            log.ErrorCtx(LOG_CTX, "Failed to load scene xml to get source textures from: {0}.", sceneXMLFile);
                            return false;
                        }
                    }

                    if (textureDependencies.Any())
                    {
                        //now sync the perforce source texture files on the worker
                        using (P4 p4connection = Options.Config.Project.SCMConnect())
                        {
                            FileMapping[] deps = FileMapping.Create(p4connection, textureDependencies.ToArray());
                            List<string> syncString = new List<string>();
                            syncString.Add("-f");
                            syncString.AddRange(deps.Select(fm => fm.DepotFilename));
                            log.MessageCtx(LOG_CTX, "\tSyncing source textures.");
                            // "-f" forces Perforce to resync even files it believes are up to
                            // date. Any stale local copy of a texture is then overwritten with the
                            // depot revision before the edited versions are copied over it.
                            p4connection.Run("sync", syncString.ToArray());
                        }
                    }

                    //now download and copy the custom source files for this map and all the ancestors, from the scene xml

                    //download this map source scene file from the server
                    string dccSourceFileBasename = Path.GetFileName(exportProcess.DCCSourceFilename);
                    // Matches on the name without its extension, so a server file with the same
                    // base name but a different extension is picked, and the first such match
                    // wins. If none matches, the null passed on makes the action fail, because
                    // errorIfNotFound is true.
                    string maxSourceFileServer = availableServerFiles.Where(f => Path.GetFileNameWithoutExtension(f).Equals(Path.GetFileNameWithoutExtension(dccSourceFileBasename))).FirstOrDefault();
                    result &= DownloadAndCopySourceFilesAction(log, job, maxSourceFileServer, exportProcess.DCCSourceFilename, true);

                    //for each edited texture file, check for server availability and perform the same
                    foreach (string editedSourceTexture in exportProcess.EditedSourceTextures)
                    {
                        string sourceFileBasename = Path.GetFileName(editedSourceTexture);
                        // Same extension-insensitive base-name match as the scene file. Two edited
                        // textures that differ only by extension resolve to the same server file.
                        string sourceFileServer = availableServerFiles.Where(f => Path.GetFileNameWithoutExtension(f).Equals(Path.GetFileNameWithoutExtension(sourceFileBasename))).FirstOrDefault();
                       //edited texture files will only be available if saved, so they shouldn't 
                        //throw errors when the back off locally from the server
                        result &= DownloadAndCopySourceFilesAction(log, job, sourceFileServer, editedSourceTexture, false);
                    }
                }
            }

            if (!result)
            {
                log.ErrorCtx(LOG_CTX, "Source file(s) download to worker failed.");
            }

            return result;
        }

        private bool DownloadAndCopySourceFilesAction(IUniversalLog log, MapExportJob job, string serverFilename, string fullFilename, bool errorIfNotFound)
        {
            bool result = true;
            log.MessageCtx(LOG_CTX, "Checking for file on server that will get copied to {0}...", fullFilename);
            // With errorIfNotFound false, an empty server name falls through and returns true
            // without doing anything.
            if (String.IsNullOrEmpty(serverFilename))
            {
                if (errorIfNotFound)
                {
                    log.ErrorCtx(LOG_CTX, "Source file {0} not available on server.", fullFilename);
                    result = false;
                    return result;
                }
            }
            else
            {
                //if it's available, get it from the transfer service
                byte[] md5 = FileMD5.Empty;
                // The download's local name is only the file name part, so it lands flat in the
                // client file directory given by GetClientFileDirectory. Files with the same name
                // from different folders would collide there.
                result &= FileTransferServiceConsumer.DownloadFile(job, serverFilename, Path.GetFileName(serverFilename), out md5);
                if (!result)
                {
                    log.ErrorCtx(LOG_CTX, "File {0} download failed.  MD5: {1}.", serverFilename, FileMD5.Format(md5));
                    //bail - it seems something has gone wrong with the transfer service, abort the job
                    return result;
                }

                //downloads go to the temp download dir, copy them over to their proper local destination
                //destination based on xml's sourcePath value
                string sourceFilelocal = Path.Combine(FileTransferServiceConsumer.GetClientFileDirectory(job), Path.GetFileName(serverFilename));
                if (!File.Exists(sourceFilelocal))
                {
                    if (errorIfNotFound)
                    {
                        log.ErrorCtx(LOG_CTX, "Source file {0} did not download correctly; cannot copy to {1}.", Path.GetFileName(serverFilename), sourceFilelocal);
                        result = false;
                    }
                    else
                    {
                        log.MessageCtx(LOG_CTX, "Source texture file {0} doesn't exist on server (likely an unedited texture in perforce which will be sync'd).", Path.GetFileName(serverFilename), sourceFilelocal);
                    }
                }
                else
                {
                    //Create destination directory if it doesn't exist
                    string destinationDirectory = Path.GetDirectoryName(fullFilename);
                    if (!Directory.Exists(destinationDirectory))
                        Directory.CreateDirectory(destinationDirectory);

                    //The destination the file will be copied to (resolved to local machine)
                    string copyDestination = Path.Combine(destinationDirectory, serverFilename);

                    try
                    {
                        FileInfo dependencyFileInfo = new FileInfo(sourceFilelocal);
                        // A zero-byte download is treated as a failed transfer, even when
                        // errorIfNotFound is false.
                        if (dependencyFileInfo.Length == 0)
                        {
                            log.ErrorCtx(LOG_CTX, "Source file {0} is 0 bytes in size!", sourceFilelocal);
                            result = false;
                            return result;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorCtx(LOG_CTX, "Exception while checking file size of {0}: {1}", sourceFilelocal, ex.Message);
                        result = false;
                        return result;
                    }

                    //Copy result locally
                    log.MessageCtx(LOG_CTX,
                        "Copying source file {0} to {1}.",
                        sourceFilelocal,
                        copyDestination
                        );

                    //forcibly copy over whatever exists locally if it's available at the server, we want the latest changes
                    if (File.Exists(copyDestination))
                    {
                        FileAttributes attr = File.GetAttributes(copyDestination);
                        // Perforce leaves synced files read-only. The flag is cleared first so
                        // that File.Copy with overwrite does not throw
                        // UnauthorizedAccessException.
                        File.SetAttributes(copyDestination, attr & ~FileAttributes.ReadOnly);
                    }
                    File.Copy(sourceFilelocal, copyDestination, true);
                    //clean up downloaded file after it has been copied to the right spot
                    TryDeleteFile(sourceFilelocal, log);
                }
            }
            return result;
        }

        /// <summary>
        /// Zip up build data and upload export and build data.
        /// </summary>
        private bool UploadExportAndBuildData(IUniversalLog log, MapExportJob job)
        {
            bool result = true;

            IProject project;
            // The core project is matched case-insensitively, while other projects are looked up
            // with the dictionary's own key comparison.
            if (Options.Config.CoreProject.Name.Equals(job.ProjectName, StringComparison.OrdinalIgnoreCase))
                project = Options.Config.CoreProject;
            else if (Options.Config.AllProjects().ContainsKey(job.ProjectName))
                project = Options.Config.AllProjects()[job.ProjectName];
            else
            {
                log.ErrorCtx(LOG_CTX, "Project is null in UploadExportAndBuildData - does the job have a project name?");
                return false;
            }
            
            IBranch branch;
            // The project != null check also catches a null entry stored in AllProjects under the
            // job's name.
            if (project != null && project.Branches.ContainsKey(job.BranchName))
                branch = project.Branches[job.BranchName];
            else
            {
                log.ErrorCtx(LOG_CTX, "Branch is not in UploadExportAndBuildData - does the job have a branch name?");
                return false;
            }

            string mapsCacheDir = Path.Combine(project.Cache, "raw", "maps");
            if (!Directory.Exists(mapsCacheDir))
                Directory.CreateDirectory(mapsCacheDir);

            // Create Content Tree
            IContentTree tree = LORVIVIO.Pipeline.Content.Factory.CreateTree(branch);
            ContentTreeHelper contentHelper = new ContentTreeHelper(tree);

            foreach (ExportProcess exportProcess in job.ExportProcesses)
            {
                log.MessageCtx(LOG_CTX, "Uploading export and build data for {0} ({1} export files)...", exportProcess.DCCSourceFilename, exportProcess.ExportFiles.Count());

                //upload to the fileupload/priority exchange + queue
                string maxFilename = Path.GetFileName(exportProcess.DCCSourceFilename);
                string maxFilenameNoExt = Path.GetFileNameWithoutExtension(maxFilename);

                foreach (string exportFile in exportProcess.ExportFiles)
                {
                    //for export files, they're all local so we need to convert the paths
                    string fileBaseName = Path.GetFileName(exportFile);
                    log.MessageCtx(LOG_CTX, "  Uploading {0}", exportFile);
                    // A failed upload clears result but does not stop the loop, so every file is
                    // still attempted and the job reports failure at the end.
                    result &= FileTransferServiceConsumer.UploadFile(job, exportFile, fileBaseName);
                }

                // Find build tree item....
                IContentNode maxNode = tree.CreateFile(exportProcess.DCCSourceFilename);
                if (maxNode == null || maxNode == null)
                {
                    log.ErrorCtx(LOG_CTX, "Failed to find build data for map: {0}.", maxFilenameNoExt);
                    result = false;
                }
                else
                {
                    //generate a list of targets to convert for, this is defined in the job
                    List<ITarget> targets = new List<ITarget>();

                    if ( exportProcess.ExportPlatforms != null )
                        foreach (LORVIVIO.Platform.Platform platform in exportProcess.ExportPlatforms)
                            if (branch.Targets.ContainsKey(platform))
                                targets.Add(branch.Targets[platform]);

                    // An empty, null or fully unmatched ExportPlatforms list all widen to every
                    // target on this branch, including disabled ones. The disabled ones are then
                    // skipped inside the target loop.
                    if (!targets.Any())
                    {
                        targets = branch.Targets.Values.ToList();
                        log.Warning("No platforms specified in MapExportJob - using all enabled platforms on this network exporter");
                    }

                    IContentNode mapNode = contentHelper.GetExportZipNodeFromMaxFileNode(maxNode);
                    // The return value is discarded. Only the call itself is needed here.
                    contentHelper.GetProcessedZipNodeFromExportZipNode(mapNode);

                    // For each platform (or platform restricted) RPF copy we need to zip up the RPFs and upload them,
                    // same with building source files for the artists.
                    bool isMapContainer = contentHelper.GetSceneTypeForExportNode(mapNode).Equals("map_container");
                    // Throws NullReferenceException if the export zip node is not a Content.File.
                    // That exception is caught by Process and turns into a failed job.
                    string mapCoordsPart = (mapNode as LORVIVIO.Pipeline.Content.File).AbsolutePath;
                    foreach (ITarget target in targets)
                    {
                        if (!target.Enabled)
                        {
                            log.WarningCtx(LOG_CTX, "A requested target for the network export job, isn't enabled on this client: {0}", target.Platform.ToString());
                            continue;
                        }

                        if (isMapContainer)
                        {
                            string platformedRPFFile = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(target, mapCoordsPart);
                            string platformedRPFDir = Path.GetDirectoryName(platformedRPFFile);
                            // The platform name is prefixed so that zips for several targets of
                            // the same map folder do not overwrite each other in the shared maps
                            // cache folder. For example, a folder named "area1" on a platform
                            // named "PS3" gives "PS3area1.zip".
                            string mapZipFilename = target.Platform.ToString() + Path.GetFileName(platformedRPFDir) + ".zip";
                            string mapAreaZipFilename = Path.Combine(mapsCacheDir, mapZipFilename);

                            log.MessageCtx(LOG_CTX, "Map area zip file to be created: {0}", mapAreaZipFilename);
                            if (File.Exists(mapAreaZipFilename))
                            {
                                log.MessageCtx(LOG_CTX, "Existing mapAreaZipFilename found, deleting: {0}", mapAreaZipFilename);
                                // A leftover zip from an earlier run is removed first, so
                                // Zip.Create starts from an empty archive.
                                TryDeleteFile(mapAreaZipFilename, log);
                            }

                            //Zip up the individual rpf
                            log.MessageCtx(LOG_CTX, "Checking {0} for {1} RPFs", platformedRPFDir, target.Platform.ToString());
                            // Directory.GetFiles throws if the platform folder does not exist. The
                            // exception escapes to Process and fails the whole upload step for
                            // every remaining process.
                            string[] rpfFileName = Directory.GetFiles(platformedRPFDir);
                            if (rpfFileName.Any())
                            {
                                if (!Zip.Create(branch, mapAreaZipFilename, rpfFileName, true, null))
                                {
                                    result = false;
                                    log.ErrorCtx(LOG_CTX, "Error creating map area zip file: {0}", mapAreaZipFilename);
                                }
                                else
                                {
                                    //Upload zipped files
                                    log.MessageCtx(LOG_CTX, "  Uploading {0}", mapAreaZipFilename);
                                    result &= FileTransferServiceConsumer.UploadFile(job, mapAreaZipFilename, mapZipFilename);
                                    // result holds the running total for the whole job, so after
                                    // any earlier failure the local zip and RPF folder are no
                                    // longer deleted, even when this upload succeeded.
                                    if (result)
                                    {
                                        TryDeleteFile(mapAreaZipFilename, log);
                                        TryDeleteDirectory(platformedRPFDir, log);
                                    }
                                }
                            }
                            else
                            {
                                // A missing set of platform files is logged as an error but does
                                // not clear result, so the job can still succeed.
                                log.ErrorCtx(LOG_CTX, "No platform files found at {0}!", platformedRPFDir);
                            }
                        }
                        else
                        {
                            //just a file as-is so it needs to be platform-converted
                            string platformedMapFilename = PlatformPathConversion.ConvertAndRemapFilenameToPlatform(target, Path.GetFullPath(mapCoordsPart));
                            // The platform prefix keeps the uploaded names unique per target, just
                            // like the zip names above.
                            string platformedFilename = target.Platform.ToString() + Path.GetFileName(platformedMapFilename);
                            log.MessageCtx(LOG_CTX, "  Uploading {0}", platformedMapFilename);
                            result &= FileTransferServiceConsumer.UploadFile(job, platformedMapFilename, platformedFilename); ;
                        }
                    }
                }

                //Find the map changelist folder, create a zip file with all the textures etc in it
                //and  upload it, so the map processor can submit it
                string mapChangelistZip = Path.Combine(mapsCacheDir, CommonFuncs._networkExportChangelistFilesZip);
                // This runs once per export process, but the changelist text file is deleted on
                // the first pass. Later processes therefore usually find nothing and upload no
                // zip.
                result &= CreateAutoSubmitChangelistZipIfRequired(log, mapChangelistZip, mapsCacheDir);
                // The zip only exists when the changelist holds files outside the art folder.
                // Otherwise the helper has deleted any older zip, and nothing is uploaded.
                if (File.Exists(mapChangelistZip))
                {
                    string mapChlistZipBasename = Path.GetFileName(mapChangelistZip);
                    log.MessageCtx(LOG_CTX, "  Uploading {0}", mapChangelistZip);
                    result &= FileTransferServiceConsumer.UploadFile(job, mapChangelistZip, mapChlistZipBasename); ;
                }
            }

            if (!result)
            {
                log.ErrorCtx(LOG_CTX, @"Export and build data upload failed.");
            }
            return result;
        }

        /// <summary>
        /// Checks to see if the network exporter submitted any files to be changelisted as part of the map export
        /// if so, it zips up the txts with the changelist info, plus it zips up any of the files that aren't under
        /// the art directory (so textures, tcs, anims, particle fx etc but not art source assets) - this is because some
        /// files (.tcs, txt speed trees and anims) need to be checked/verified/fixed by perforce triggers - this way
        /// without having to do so many elvin messages, the network exporter just gives the texture/tcs/anim files to the map exporter
        /// to be submitted and let the server-side do the verification
        /// </summary>
        private bool CreateAutoSubmitChangelistZipIfRequired(IUniversalLog log, string zipFilename, string mapCacheDirectory)
        {
            bool result = true;
            try
            {
                //clear out any old existing zip
                TryDeleteFile(zipFilename, null);

                //check for the txt containing the changelist
                string changelistNumberTextFile = mapCacheDirectory + @"\networkExportChangelistNumber.txt";
                if (File.Exists(changelistNumberTextFile))
                {
                    using (P4 p4 = Options.Config.Project.SCMConnect())
                    {
                        // Every line of the text file is passed as a changelist number. An empty
                        // trailing line would be passed to Perforce as an argument too.
                        string[] networkChangelistNumbers = File.ReadLines(changelistNumberTextFile).ToArray();
                        // The changelists are described before any revert, so the captured file
                        // list still includes files that "revert -a" later drops as unchanged.
                        P4API.P4RecordSet changelist = p4.Run("describe", networkChangelistNumbers);                        
                        try
                        {
                            foreach (string changeListNumber in networkChangelistNumbers)
                            {
                                // "-a" reverts only files left unchanged. It runs before the zip
                                // is built, so the zip holds files from the earlier describe even
                                // if they have since been reverted.
                                p4.Run("revert", "-a", "-c", changeListNumber);
                            }
                                // The text file is deleted here, before the zip is created. If a
                                // later step fails, the changelist numbers are not recorded
                                // anywhere for a retry.
                                TryDeleteFile(changelistNumberTextFile, log);
                        }
                        catch (Exception ex)
                        {
                            log.Warning("Perforce exception trying to revert unchanged files in map export changelist or deleting changelist txt file: {0}", ex.Message);
                        }

                        //get all the files in the changelist, we need to filter out the texture/tcs/anims etc from the ones in the art folder
                        List<string> changelistFiles = new List<string>();
                        foreach (P4API.P4Record record in changelist)
                        {
                            if (record.ArrayFields.ContainsKey("depotFile"))
                                changelistFiles.AddRange(record.ArrayFields["depotFile"]);
                        }

                        if (changelistFiles.Any())
                        {
                            FileMapping[] deps = FileMapping.Create(p4, changelistFiles.ToArray());

                            string artDirectory = Path.GetFullPath(Options.Branch.Environment.Subst("$(art)"));

                            // Both the paths and artDirectory are lowercased before the Contains
                            // test, so the match ignores case.
                            IEnumerable<string> excludedChangelistFiles = deps.Select(fileMap => Path.GetFullPath(fileMap.LocalFilename).ToLower())
                                .Where(fileMap => !fileMap.Contains(artDirectory.ToLower()));

                                if (excludedChangelistFiles.Any())
                                {
                                    if (!Zip.Create(Options.Branch, zipFilename, excludedChangelistFiles, true, null))
                                    {
                                        result = false;
                                        log.ErrorCtx(LOG_CTX, "Error creating texture/TCS/anim zip data: {0}", zipFilename);
                                    }
                                }

                            try
                            {
                                foreach (string changeListNumber in networkChangelistNumbers)
                                {
                                    // Everything left in each changelist is reverted and the
                                    // changelist deleted, but only after the zip has captured the
                                    // files. If the revert throws, the changelist remains.
                                    p4.Run("revert", "-c", changeListNumber, "//...");
                                    p4.Run("change", "-d", changeListNumber);
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Warning("Perforce exception trying to revert unchanged files in map export changelist: {0}", ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in CreateTexturesZipIfRequired: {0}", ex.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Clean up the 3rd party tools and local files as well as revert any opened perforce files.
        /// </summary>
        private bool CleanupDCCSourceAndExportData(IUniversalLog log, ILogTarget logFile, MapExportJob job)
        {

            log.MessageCtx(LOG_CTX, "Cleaning up for job {0}...", job.ID);

            //Max cleanup (ideally needs to be completely killing max w/ the pid the exporter got - this kills all maxes)
            List<MaxInstance> maxInstances = Autodesk3dsmax.GetRunningInstances().ToList();
            foreach (MaxInstance maxInstance in maxInstances)
            {
                try
                {
                    log.MessageCtx(LOG_CTX, "Trying to close 3dsMax process ID: {0}", maxInstance.Process.Id);
                    // CloseMainWindow returns false when there is no window to close. In that case
                    // the process is not waited on and is killed straight away if it is still
                    // running.
                    if (maxInstance.Process.CloseMainWindow())
                        maxInstance.Process.WaitForExit(processWaitForExitTimeout_);
                    if (!maxInstance.Process.HasExited)
                    {
                        log.MessageCtx(LOG_CTX, "Killing 3dsMax process ID: {0}", maxInstance.Process.Id);
                        maxInstance.Process.Kill(); ;
                    }
                }
                catch (Exception ex)
                {
                    log.WarningCtx(LOG_CTX, "Swallowed exception while trying to close/kill max process - {0}", ex.ToString());
                }
            }

            //remove the max source and export files from perforce
            //the /dev maps local folder that the dcc source files save into, found in the cache folder
            foreach (ExportProcess exportProcess in job.ExportProcesses)
            {
                string localMapsDirectory = Options.Branch.Environment.Subst(Path.Combine("$(cache)", "maps", "dev",
                    Path.GetFileNameWithoutExtension(exportProcess.DCCSourceFilename)));
                TryDeleteDirectory(localMapsDirectory, log);
            }

            //revert all the map export files through perforce on the worker machine
            //collect all export files first
            List<string> exportFiles = new List<string>();
            exportFiles.AddRange(job.ExportProcesses.Select(p => p.DCCSourceFilename));
            exportFiles.AddRange(job.ExportProcesses.SelectMany(p => p.EditedSourceTextures));
            using (P4 p4 = Options.Config.Project.SCMConnect())
            {
                try
                {
                    FileMapping[] deps = FileMapping.Create(p4, exportFiles.ToArray());
                    //the -f specifies to remove the map export files from the workspace as well, keeps the workspace diskspace down/tidy

                    //sync them to zero size, to remove them from the worker
                    //this will also not affect those max files that are opened by an artist at the same time!
                    List<string> syncList = new List<string>();
                    // "#none" syncs to no revision, which removes the file from this workspace
                    // only. Other workspaces, such as an artist who has the same file open, are
                    // not affected.
                    syncList.AddRange(deps.Select(f => (f.DepotFilename + "#none")));

                    //sync back to none revision for any scene xml and any textures created from autosaves
                    FileMapping[] exportFileMappings = FileMapping.Create(p4, job.ExportProcesses.SelectMany(p => p.ExportFiles).ToArray());
                    IEnumerable<string> filesToRevert = exportFileMappings.Select(f => f.DepotFilename);
                    // Export files are added without a revision, so they are synced to head rather
                    // than removed.
                    syncList.AddRange(filesToRevert);
                    if (filesToRevert.Any())
                    {
                        try
                        {
                            // The revert runs before the sync, because Perforce does not update
                            // files that are open in the workspace. Files that were never opened
                            // make it throw; that is only logged.
                            p4.Run("revert", filesToRevert.ToArray());
                        }
                        catch (Exception ex)
                        {
                            log.Warning("Exception while trying to revert export files from perforce (they might not have been checked out): {0}", ex.Message);
                        }
                    }

                    if (syncList.Any())
                    {
                        List<string> syncString = new List<string>();
                        syncString.Add("-f");
                        syncString.AddRange(syncList);
                        // One is subtracted so the "-f" flag is not counted as a file.
                        log.MessageCtx(LOG_CTX, "\tRemoving {0} source and export files from perforce workspace.", (syncString.Count - 1));
                        try
                        {
                            p4.Run("sync", syncString.ToArray());
                            // The local source and texture files are deleted only when the sync
                            // succeeded.
                            TryDeleteFiles(exportFiles, log);
                        }
                        catch (Exception ex)
                        {
                            log.Warning("Exception while removing source and export files from perforce workspace!  {0}", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warning("Swallowed exception reverting export files - {0}", ex.ToString());
                }
            }

            return true;
        }

        /// <summary>
        /// Sync all the files the network map exporter needs 
        /// </summary>
        private void SyncDependencies(IUniversalLog log)
        {
            //parent txds
            string parentTxdFile = Options.Branch.Environment.Subst(Path.Combine("$(assets)", "maps", "ParentTxds.xml"));

            //rmptfx
            string ptfxFolder = Options.Branch.Environment.Subst(Path.Combine("$(art)", "VFX", "rmptfx", "..."));

            //Find interior and prop export xml files in build
            string interiorMapExportXmlPath = Options.Branch.Environment.Subst(
                Path.Combine(new string[]{"$(assets)", "export", "levels", Options.Branch.Project.Name, "interiors", "....xml"})
                );
            string propsMapExportXmlPath = Options.Branch.Environment.Subst(
                Path.Combine(new string[] { "$(assets)", "export", "levels", Options.Branch.Project.Name, "props", "....xml" })
                );

            List<string> dependencies = new List<string>();
            dependencies.Add(parentTxdFile);
            dependencies.Add(ptfxFolder);
            dependencies.Add(interiorMapExportXmlPath);
            dependencies.Add(propsMapExportXmlPath);

            try
            {
                using (P4 p4 = Options.Config.Project.SCMConnect())
                {
                    // Adds the depot files whose change would make the worker restart and resync,
                    // so they are refreshed together with the map dependencies.
                    List<string> resyncDependencies = ConfigSync.DepotFilesTriggeringRestartResync(p4, Options.Branch, Options.Config, true, true).ToList();
                    dependencies.AddRange(resyncDependencies);
                    
                    FileMapping[] deps = FileMapping.Create(p4, dependencies.ToArray());

                    //top level content tree sync
                    List<string> depotFilenames = deps.Select(fm => fm.DepotFilename).ToList();
                    string[] contentNodes = {
                         Options.Branch.Environment.Subst(
                             Path.Combine("$(build)", "common", "...")
                         )
                     };
                    FileMapping[] contentDependencies = FileMapping.Create(p4, contentNodes);
                    // Only the first mapping of the build/common wildcard is synced. First throws
                    // if the mapping is empty, and the outer catch then skips the whole sync.
                    depotFilenames.Add(contentDependencies.Select(fm => fm.DepotFilename).First());

                    log.MessageCtx(LOG_CTX, "\tSyncing files.");
                    if (depotFilenames.Any())
                    {
                        p4.Run("sync", depotFilenames.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed sync is only a warning. The export goes on with whatever is already in
                // the workspace.
                log.WarningCtx(LOG_CTX, "Dependency sync had an exception: {0}", ex.Message);
            }
        }
    }
}
