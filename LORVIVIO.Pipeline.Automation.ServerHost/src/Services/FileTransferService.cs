/*
 * Keeps each job's uploaded files in a folder of its own on the server and serves them back. Every
 * operation turns a job id and a relative filename into a path through JobFilename, which rejects
 * rooted names and ".." segments before combining the name with GetJobDirectory. UploadFile writes
 * the request stream to that path and deletes the result unless its length matches the request,
 * and its MD5 too when one is sent. DownloadFile and the two availability calls read the same
 * folder. WCF makes a new instance for each call and may run calls concurrently, so the
 * configuration sits in one static field shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;

namespace LORVIVIO.Pipeline.Automation.ServerHost.Services
{
    /// <summary>
    /// The server's file store for jobs: a folder a job under the tools temporary directory
    /// (automation/jobs/&lt;job id&gt;) that workers upload their logs and outputs into and clients download from.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    [AutomationKnownTypes]
    public class FileTransferService : IFileTransferService
    {
        #region Constants
        private static readonly String LOG_CTX = "File Transfer Service";
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Shared by every per-call instance; null until the first Config read creates it.
        /// </summary>
        private static IConfig s_Config;
        private static readonly Object s_ConfigLock = new Object();
        #endregion // Member Data

        #region Properties
        private IConfig Config
        {
            get
            {
                // Concurrent calls may read Config at once; the lock makes the first caller create
                // the configuration and every later one reuse it.
                lock (s_ConfigLock)
                {
                    if (null == s_Config)
                        s_Config = ConfigFactory.CreateConfig();
                    return (s_Config);
                }
            }
        }
        #endregion // Properties

        #region IFileTransferService Methods
        public TransferResponse UploadFile(RemoteFile request)
        {
            // Resolved outside the try, so an invalid name reaches the caller as a fault rather
            // than as an unsuccessful response.
            String filename = JobFilename(this.Config, request.Job, request.Filename);
            try
            {
                // Names may hold subfolders: "logs/build.txt" creates jobs/<id>/logs first, and an
                // existing folder is left as it is.
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                // FileMode.Create truncates an earlier upload of the same name, and FileShare.None
                // keeps others from opening the file while it is written.
                using (FileStream output = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                    request.Stream.CopyTo(output);
                byte[] md5 = FileMD5.ComputeMD5(filename);
                // Both checks use the file as written. A request claiming 1000 bytes that produced
                // 998 fails, and a null or empty hash skips the MD5 comparison.
                bool successful = (new FileInfo(filename).Length == request.Length) &&
                    (null == request.Hash || 0 == request.Hash.Length || FileMD5.Equal(request.Hash, md5));
                if (!successful)
                {
                    Log.StaticLog.ErrorCtx(LOG_CTX, "Upload of {0} for job {1} does not match its length or hash.", request.Filename, request.Job);
                    // Removed so a mismatched file is neither listed nor downloaded later.
                    File.Delete(filename);
                }
                return (new TransferResponse() { Successful = successful });
            }
            catch (Exception ex)
            {
                // Any error, including a failed write or copy, is logged and answered with
                // Successful false instead of a fault.
                Log.StaticLog.ToolExceptionCtx(LOG_CTX, ex, "Error receiving {0} for job {1}.", request.Filename, request.Job);
                return (new TransferResponse() { Successful = false });
            }
        }

        public RemoteFile DownloadFile(RemoteFileRequest request)
        {
            String filename = JobFilename(this.Config, request.Job, request.Filename);
            if (!File.Exists(filename))
                throw new FaultException(String.Format("Job {0} has no file {1}.", request.Job, request.Filename));
            FileInfo info = new FileInfo(filename);
            // The MD5 is computed by reading the whole file before the stream is returned;
            // FileShare.Read lets concurrent downloads of the same file open it too.
            return (new RemoteFile()
            {
                Filename = request.Filename,
                Job = request.Job,
                Length = info.Length,
                Hash = FileMD5.ComputeMD5(filename),
                Stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)
            });
        }

        public RemoteFileAvailability FileAvailability(RemoteFileAvailabilityRequest request)
        {
            // FileInfo.Name drops folders, so "logs/build.txt" is listed as "build.txt".
            return (new RemoteFileAvailability() { Filenames = JobFiles(this.Config, request.Job).Select(f => f.Name).ToArray() });
        }

        public RemoteFileAvailability2 FileAvailability2(RemoteFileAvailabilityRequest request)
        {
            return (new RemoteFileAvailability2()
            {
                Files = JobFiles(this.Config, request.Job).Select(f => new RemoteFileInfo()
                {
                    Filename = f.Name,
                    Length = f.Length,
                    LastModified = f.LastWriteTimeUtc
                }).ToArray()
            });
        }

        public String GetClientFileDirectory(IJob job)
        {
            return (Path.Combine(this.Config.ToolsTempDirectory, "automation", "downloads", job.ID.ToString()));
        }
        #endregion // IFileTransferService Methods

        #region Static Methods
        /// <summary>
        /// The server folder of a job's files.
        /// </summary>
        public static String GetJobDirectory(IConfig config, Guid jobId)
        {
            // For example <tools temp>/automation/jobs/<job guid>: the folder JobFilename builds
            // on and CleanJobFiles removes.
            return (Path.Combine(config.ToolsTempDirectory, "automation", "jobs", jobId.ToString()));
        }

        /// <summary>
        /// Delete the files of a job that is cleaned from its task.
        /// </summary>
        public static void CleanJobFiles(IConfig config, IJob job, ILog log)
        {
            String directory = GetJobDirectory(config, job.ID);
            try
            {
                if (Directory.Exists(directory))
                {
                    // Deletes subfolders too; any error is logged and swallowed, so the caller
                    // carries on.
                    Directory.Delete(directory, true);
                    log.MessageCtx(LOG_CTX, "Deleted files of job {0}.", job.ID);
                }
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Error deleting files of job {0}.", job.ID);
            }
        }

        private static String JobFilename(IConfig config, Guid jobId, String filename)
        {
            // Splitting on both separators catches "../x", "a\..\b" and "a/../b"; "sub/log.txt"
            // passes and is combined under the job folder.
            if (String.IsNullOrEmpty(filename) || Path.IsPathRooted(filename) || filename.Split('/', '\\').Contains(".."))
                throw new FaultException(String.Format("Invalid job filename '{0}'.", filename));
            return (Path.Combine(GetJobDirectory(config, jobId), filename));
        }

        private static IEnumerable<FileInfo> JobFiles(IConfig config, Guid jobId)
        {
            DirectoryInfo directory = new DirectoryInfo(GetJobDirectory(config, jobId));
            // An unknown job, or one with no uploads yet, yields an empty list instead of an
            // exception.
            return (directory.Exists ? directory.GetFiles("*", SearchOption.AllDirectories) : new FileInfo[0]);
        }
        #endregion // Static Methods
    } // FileTransferService
} // LORVIVIO.Pipeline.Automation.ServerHost.Services namespace
