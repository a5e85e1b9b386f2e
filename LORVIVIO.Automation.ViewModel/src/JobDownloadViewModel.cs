/*
 * Tracks one job's downloads for the UI: fetching its log or, for map export jobs, its output
 * files from the job's file transfer service, and reporting progress, status and size through
 * notifying properties. The constructor fixes the download type and derives the Swarm changelist
 * link and ownership from the job's trigger. Each download command builds a
 * FileTransferServiceConsumer from the config and the job's service, then runs the transfer on a
 * background task that sets status to Downloading, then Downloaded or Failed with progress 1. A
 * successful log download opens the log viewer; the private helpers copy downloaded files into
 * place and delete the current user's empty pending changelists that match a description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Consumers;
using P4API;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using System.Collections.ObjectModel;
using LORVIVIO.Base.IO;
using LORVIVIO.Base;
using System.IO;
using System.Diagnostics;
using LORVIVIO.Configuration;

namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// View model for a job
    /// </summary>
    public partial class JobDownloadViewModel : ViewModelBase
    {
        #region Static Variables

        /// <summary>
        /// Description given to the changelists created by network exports.
        /// </summary>
        private static readonly string NetworkExportChangelistDescription = "Network export changes";

        #endregion

        #region Private Members

        private JobViewModel _job;
        private JobDownloadType _jobDownloadType;
        private String _changelistUri;
        private ObservableCollection<String> _files;
        private float _downloadProgress;
        private string _downloadProgressStatus;
        private UInt64 _outputFileSize;
        private String _outputFileSizeText;
        private bool _ownedByCurrentUser;
        private IConfig _config;

        #endregion

        #region Properties

        public JobViewModel Job
        {
            get { return _job; }
            private set { SetProperty(ref _job, value); }
        }

        public JobDownloadType DownloadType
        {
            get { return _jobDownloadType; }
            private set { SetProperty(ref _jobDownloadType, value); }
        }

        public ITrigger Trigger
        {
            get { return _job.Trigger; }
        }

        public String ChangelistUri
        {
            get { return _changelistUri; }
            private set { SetProperty(ref _changelistUri, value); }
        }

        public ObservableCollection<String> Files
        {
            get { return _files; }
            private set { SetProperty(ref _files, value); }
        }

        public float DownloadProgress
        {
            get { return _downloadProgress; }
            // Raises notifications for both DownloadProgress and DownloadProgressStatus, so bound
            // status text refreshes whenever progress changes.
            private set { SetProperty(ref _downloadProgress, value, "DownloadProgress", "DownloadProgressStatus"); }
        }

        public String DownloadProgressStatus
        {
            get { return _downloadProgressStatus; }
            set { SetProperty(ref _downloadProgressStatus, value); }
        }

        public UInt64 OutputFileSize
        {
            get { return _outputFileSize; }
            private set
            {
                SetProperty(ref _outputFileSize, value);
                // Recomputes the display text on every size change using FileSize's formatting, so
                // the two never diverge; the constructor's zero sets both.
                OutputFileSizeText = String.Format("{0}", (FileSize)OutputFileSize);
            }
        }

        public String OutputFileSizeText
        {
            get { return _outputFileSizeText; }
            private set { SetProperty(ref _outputFileSizeText, value); }
        }

        public bool OwnedByCurrentUser
        {
            get { return _ownedByCurrentUser; }
            private set { SetProperty(ref _ownedByCurrentUser, value); }
        }

        #endregion // Properties

        #region Constructor

        public JobDownloadViewModel(IConfig config, JobDownloadType type, JobViewModel job)
        {
            _config = config;
            DownloadType = type;
            Job = job;
            // Files starts empty and the commands add names to it; status starts at Pending with
            // zero progress before any download runs.
            Files = new ObservableCollection<string>();
            OutputFileSize = 0;
            DownloadProgress = 0;
            DownloadProgressStatus = "Pending";

            // Stays empty for trigger types other than changelist and user request triggers, and
            // ChangelistUri is then left null.
            String trigger_username = String.Empty;

            // Get the changelist uri if this is a changelist trigger
            if (_job.Trigger is ChangelistTrigger)
            {
                ChangelistTrigger changelistTrigger = (ChangelistTrigger)Trigger;
                Uri uri = new Uri(String.Format("http://{0}", _config.CurrentStudio.PerforceSwarmServer));
                this.ChangelistUri = String.Format("{0}{1}?ac=10", uri, changelistTrigger.Changelist);
                trigger_username = changelistTrigger.Username;
            }
            else if (_job.Trigger is UserRequestTrigger)
            {
                UserRequestTrigger userRequestTrigger = (UserRequestTrigger)Trigger;
                trigger_username = userRequestTrigger.Username;
            }

            // Ordinal, case-sensitive match of the trigger's user against the current login name;
            // written through SetProperty with an explicit name so OwnedByCurrentUser raises its
            // change.
            SetProperty<bool>(ref _ownedByCurrentUser, trigger_username.Equals(Environment.UserName), "OwnedByCurrentUser");
        }

        #endregion // Constructor

        #region Commands

        public async Task DownloadJobLogAsync()
        {
            IJob last_job = _job.Job; // we have to cache this because lambda expressions and async methods can't use out parameters
            // A fresh consumer per command, built from the config and the job's file transfer
            // service.
            FileTransferServiceConsumer consumer = new FileTransferServiceConsumer(_config, _job.FileTransferService);

            // The client directory is created up front so the download has a folder to write into.
            string client_file_dir = consumer.GetClientFileDirectory(last_job);
            if (!Directory.Exists(client_file_dir))
            {
                Directory.CreateDirectory(client_file_dir);
            }

            string filename = String.Format("job_{0}.ulog", last_job.ID);
            // The name is listed before the transfer starts, so it stays in Files even if the
            // download fails.
            Files.Add(filename);

            // The transfer runs on a thread-pool task, so every property change below is raised
            // from a background thread.
            Task<bool> pending_task = Task.Factory.StartNew(() =>
                {
                    DownloadProgressStatus = "Downloading";
                    // The remote file list is fetched twice, once to test for job.ulog and once to
                    // read its length; without a match the size stays unchanged.
                    if (consumer.FileAvailability2(last_job).Any(f => f.Filename.Contains("job.ulog")))
                    {
                        OutputFileSize = (UInt64)consumer.FileAvailability2(last_job).First(f => f.Filename.Contains("job.ulog")).Length;
                    }

                    Byte[] md5;
                    // Saves the remote job.ulog under the job-specific local name; the returned
                    // MD5 is not used here.
                    bool ret = consumer.DownloadFile(last_job, "job.ulog", filename, out md5);
                    DownloadProgress = 1;
                    DownloadProgressStatus = ret ? "Downloaded" : "Failed";

                    if (ret)
                    {
                        // Opens the viewer only after a successful download, still on the
                        // background task.
                        this.OpenLogInViewer();
                    }

                    return ret;
                });

            // Awaiting the single task lets exceptions thrown inside it surface to the caller.
            await Task.WhenAll(pending_task);
        }

        public void OpenLogInViewer()
        {
            IJob last_job = _job.Job; // we have to cache this because lambda expressions and async methods can't use out parameters
            FileTransferServiceConsumer consumer = new FileTransferServiceConsumer(_config, _job.FileTransferService);

            // Open the text viewer at the end of the download
            // Get the location where the job files are stored
            string client_file_dir = consumer.GetClientFileDirectory(last_job);
            // Rebuilds the same directory and job_<ID>.ulog name that DownloadJobLogAsync uses, so
            // it can also reopen an earlier download.
            String file = Path.Combine(client_file_dir, String.Format("job_{0}.ulog", last_job.ID));
            if (File.Exists(file))
            {
                ProcessStartInfo proc_start_info = new ProcessStartInfo();
                proc_start_info.FileName = String.Format("{0}/UniversalLogViewer/UniversalLogViewer.exe", _config.ToolsBin);
                // Quotes the path so directories with spaces reach the viewer as one argument.
                proc_start_info.Arguments = String.Format("\"{0}\"", file);

                Process proc = new Process();
                proc.StartInfo = proc_start_info;
                // Starts the viewer and returns without waiting for it to exit.
                proc.Start();
            }
            else
            {
                Log.Log__Warning("Universal log file does not exist to open:{0}", file);
            }
        }

        public async Task DownloadOutputFilesAsync()
        {
            FileTransferServiceConsumer consumer = new FileTransferServiceConsumer(_config, _job.FileTransferService);

            IJob job = _job.Job;
            // Only map export jobs download output files here; DownloadMapExportNetwork does the
            // transfer and its result sets the final status.
            if (job is MapExportJob)
            {
                Task<bool> pending_task = Task.Factory.StartNew(() =>
                {
                    DownloadProgressStatus = "Downloading";
                    bool ret = this.DownloadMapExportNetwork(_config.Project.DefaultBranch, consumer, (MapExportJob)job); // for network export
                    DownloadProgress = 1;
                    DownloadProgressStatus = ret ? "Downloaded" : "Failed";
                    // Raises a change for Files after the export so bindings re-read the list.
                    NotifyPropertyChanged("Files");
                    return ret;
                });

                await Task.WhenAll(pending_task);
            }
            else if (!job.Role.HasFlag(CapabilityType.CutsceneConvert) && !job.Role.HasFlag(CapabilityType.MetadataConvert))
            {
                // Jobs that are neither map exports nor cutscene or metadata conversions get this
                // exception, and because the method is async it surfaces when the task is awaited;
                // cutscene and metadata conversion jobs return without downloading anything.
                throw new NotSupportedException("Downloading output files is not supported for this job type.");
            }
        }

        /// <summary>
        /// Downloads a single job file, then copies it to its destination and deletes the downloaded copy.
        /// </summary>
        private bool DownloadCopyAndDeleteFile(FileTransferServiceConsumer consumer, MapExportJob job, 
                                                string relFilename, string downFilename, string destFilename)
        {
            byte[] md5;
            // Only the file name of downFilename is passed, so downFilename must be the full path
            // where the consumer stores that name for the later copy and delete.
            bool downloadSuccessful = consumer.DownloadFile(job, relFilename, Path.GetFileName(downFilename), out md5);
            if (!downloadSuccessful)
            {
                // On failure nothing is copied, and md5 is whatever DownloadFile set.
                Log.Log__Error("Error downloading export file: {0} for job {1}.  MD5: {2}.",
                    relFilename, job.ID, FileMD5.Format(md5));

            }
            else
            {
                try
                {
                    string destDir = Path.GetDirectoryName(destFilename);
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    // Overwrites any existing destination; the downloaded copy is deleted only
                    // after the copy succeeds, so a failed copy leaves it in place.
                    File.Copy(downFilename, destFilename, true);
                    File.Delete(downFilename);
                }
                catch (Exception ex)
                {
                    Log.Log__Error("Exception in job {0} while copying or deleting file: {1} to {2}: {3}",
                        job.ID, downFilename, destFilename, ex.Message);
                    // Any exception from creating the folder, copying or deleting turns the result
                    // to false, even though the download itself worked.
                    downloadSuccessful = false;
                }
            }

            return downloadSuccessful;
        }

        /// <summary>
        /// Deletes the current user's empty pending changelists whose description
        /// contains the given text.
        /// </summary>
        private void DeleteEmptyPendingChangelists(P4 p4, String changelistDescription)
        {
            // Without this guard an empty description would match every pending changelist, since
            // every string contains the empty string.
            if (changelistDescription.Equals(String.Empty))
            {
                return;
            }
            // Lists this user's pending changelists with full descriptions (-l), so matching sees
            // the whole text rather than a truncated line.
            string[] changesArray = { "-l", "-s", "pending", "-u", p4.User };
            P4RecordSet changelists = p4.Run("changes", changesArray);
            List<String> changesToDelete = new List<String>();
            foreach (P4Record p4record in changelists.Records)
            {
                if (p4record.Fields.ContainsKey("desc") && p4record.Fields.ContainsKey("change"))
                {
                    String msg = p4record.Fields["desc"].ToLower();
                    // Case-insensitive substring match: a description "Network export changes for
                    // map A" matches "network export changes".
                    if (msg.Contains(changelistDescription.ToLower()))
                    {
                        changesToDelete.Add(p4record.Fields["change"]);
                    }
                }
            }

            if (changesToDelete.Any())
            {
                // One describe call covers all matched changelists, returning a record per change.
                P4RecordSet results = p4.Run("describe", changesToDelete.ToArray());
                foreach (P4Record p4record in results.Records)
                {
                    // A record without depotFile entries has no files opened, so only empty
                    // changelists are deleted and ones with files are kept.
                    if (p4record.Fields.ContainsKey("change") &&
                        !p4record.ArrayFields.ContainsKey("depotFile"))
                    {
                        // change -d removes the changelist by its number.
                        p4.Run("change", new string[] { "-d", p4record.Fields["change"] });
                    }
                }
            }
        }

        #endregion // Commands
    }
}
