/*
 * Moves files between the local machine and a remote file transfer service for a job, over a
 * streamed NetTcp connection. The constructor resolves the service host to an IP address once, and
 * each public call opens its own client through Connect and disposes it when done. Uploads send
 * the file's MD5 hash and length with the stream. Downloads write into the directory the service
 * reports for the job, then check the size and hash and delete the file if either does not match.
 * Failures are logged and turned into false, an empty sequence or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.IO;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers.Clients;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Automation.Consumers
{

    /// <summary>
    /// File Transfer Service consumer.
    /// </summary>
    public class FileTransferServiceConsumer
    {

        #region Constants
        /// <summary>
        /// Context label passed to every log call and used to create the universal log.
        /// </summary>
        private static readonly String LOG_CTX = "File Transfer Service Consumer";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Stored by the constructor; none of the methods here read it.
        /// </summary>
        private readonly IConfig Config;
        private readonly IUniversalLog Log;
        #endregion // Properties

        /// <summary>
        /// URI as given by the caller; used for log messages and for GetClientHostName, so they
        /// show the host name rather than the IP.
        /// </summary>
        private readonly Uri _unresolvedUri;
        /// <summary>
        /// Same URI with its host replaced by an IP address; every connection targets this address,
        /// so DNS is looked up once per instance, not once per call.
        /// </summary>
        private readonly Uri _resolvedUri;

        #region Constructor(s)
        public FileTransferServiceConsumer(IConfig config, Uri serviceConnection)
        {
            _unresolvedUri = serviceConnection;
            // ResolveUri throws when the host has no addresses, so construction fails instead of
            // later transfers failing.
            _resolvedUri = ResolveUri(serviceConnection);
            this.Config = config;
            // The log factory is initialized before the universal log is created from it.
            LogFactory.Initialize(null, true);
            this.Log = LogFactory.CreateUniversalLog(LOG_CTX);
        }
        #endregion // Constructor(s)

        #region Public Methods
        
        /// <summary>
        /// Uploads a file into the current job directory
        /// </summary>
        /// <param name="job"></param>
        /// <param name="localFilename"></param>
        /// <param name="remoteFilename"></param>
        /// <returns></returns>
        public bool UploadFile(IJob job,
            String localFilename, String remoteFilename = "")
        {
            // An empty remote name defaults to the local file name, for example
            // "C:\work\scene.xml" becomes "scene.xml".
            if (String.Empty.Equals(remoteFilename))
            {
                remoteFilename = System.IO.Path.GetFileName(localFilename);
            }

            // The remote name must be relative to the job's directory on the service; a rooted
            // name is rejected before any connection is opened.
            if (System.IO.Path.IsPathRooted(remoteFilename))
            {
                Log.ErrorCtx(LOG_CTX,
                    "'remoteFilename' for File Transfer Consumer UploadFile is rooted ({0}).  Transfer aborted.",
                    remoteFilename);
                return false;
            }
            Log.DebugCtx(LOG_CTX, 
                "FileTransferServiceConsumer::UploadFile({0}, {1})", job.ID, localFilename);

            bool result = true;
            try
            {
                // Checked before connecting, so a missing file costs no network round trip.
                if (!System.IO.File.Exists(localFilename))
                {
                    Log.ErrorCtx(LOG_CTX, "File {0} does not exist to upload.", localFilename);
                    result = false;
                    return result;
                }

                // The proxy is disposed when the block ends; the outer catch records exceptions
                // raised outside the inner try, including any from that disposal.
                using (FileTransferServiceClient proxy = Connect())
                {
                    try
                    {
                        // Length is read from FileInfo and sent with the file so the receiver can
                        // compare sizes.
                        System.IO.FileInfo info = new System.IO.FileInfo(localFilename);
                        using (System.IO.FileStream stream = new System.IO.FileStream(localFilename,
                            System.IO.FileMode.Open,
                            System.IO.FileAccess.Read))
                        {
                            // The hash is computed from the same open stream that is then sent as
                            // the message body.
                            byte[] md5 = FileMD5.ComputeMD5(stream);
                            
                            Log.MessageCtx(LOG_CTX, "Uploading {0} to {1}.  MD5: {2}.",
                                localFilename, remoteFilename, FileMD5.Format(md5));
                            // The stream stays open inside the using block because, with streamed
                            // transfer mode, the body is read from it while proxy.UploadFile runs.
                            RemoteFile file = new RemoteFile
                            {
                                Filename = remoteFilename,
                                Length = info.Length,
                                Hash = md5,
                                Job = job.ID,
                                Stream = stream
                            };

                            TransferResponse response = proxy.UploadFile(file);
                            // The service's own success flag becomes the result, so a transfer
                            // that completes but is refused by the server still returns false.
                            result = response.Successful;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure during hashing, connecting or the call itself is logged here
                        // and reported as false.
                        Log.ToolException(ex, "Error uploading file: {0}.",
                            localFilename);
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error disposing File Transfer Service client.");
                result = false;
            }
            return (result);
        }

        /// <summary>
        /// Downloads a file from current job into the client's job file directory
        /// </summary>
        /// <param name="job"></param>
        /// <param name="remoteFilename"></param>
        /// <param name="localFilename"></param>
        /// <param name="md5"></param>
        /// <returns></returns>
        public bool DownloadFile(IJob job,
            String remoteFilename, String localFilename, out byte[] md5)
        {
            // Both names must be relative: the remote one inside the job's files on the service,
            // the local one inside the client file directory.
            if (System.IO.Path.IsPathRooted(remoteFilename))
            {
                Log.ErrorCtx(LOG_CTX,
                    "'remoteFilename' for File Transfer Consumer DownloadFile is rooted ({0}).  Transfer aborted.",
                    remoteFilename);
                // The out hash is set to FileMD5.Empty on every early return, so callers always
                // get a defined value.
                md5 = FileMD5.Empty;
                return false;
            }
            if (System.IO.Path.IsPathRooted(localFilename))
            {
                Log.ErrorCtx(LOG_CTX,
                    "'localFilename' for File Transfer Consumer DownloadFile is rooted ({0}).  Transfer aborted.",
                    localFilename);
                md5 = FileMD5.Empty;
                return false;
            }

            // The hash remains FileMD5.Empty unless the length check passes and a local hash is
            // computed.
            md5 = FileMD5.Empty;
            Log.MessageCtx(LOG_CTX,
                "FileTransferServiceConsumer::DownloadFile({0}, {1})", job.ID, remoteFilename);

            bool result = true;
            try
            {
                using (FileTransferServiceClient proxy = Connect())
                {
                    // Get client file directory
                    String directory = GetClientFileDirectory(job);
                    // GetClientFileDirectory opens its own separate connection, so a download
                    // opens two clients in sequence.
                    String filename = System.IO.Path.Combine(directory, localFilename);
                    try
                    {
                        // Fixed copy buffer; each pass writes only the number of bytes actually
                        // read.
                        int bufferSize = 65535;
                        byte[] bytes = new byte[bufferSize];

                        RemoteFileRequest request = new RemoteFileRequest
                        {
                            Filename = remoteFilename,
                            Job = job.ID
                        };
                        // The returned RemoteFile carries the body as a stream to be read until
                        // exhausted, along with the server's length and hash.
                        RemoteFile file = proxy.DownloadFile(request);

                        // Make sure target directory exists.
                        if (!System.IO.Directory.Exists(directory))
                            System.IO.Directory.CreateDirectory(directory);

                        // Read streamed local file.
                        using (System.IO.FileStream outstream = new System.IO.FileStream(filename,
                            System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                        {
                            // Copies until Read returns 0, which marks the end of the streamed
                            // body; FileMode.Create truncates any existing file of the same name.
                            int read = file.Stream.Read(bytes, 0, bytes.Length);
                            while (read > 0)
                            {
                                outstream.Write(bytes, 0, read);
                                read = file.Stream.Read(bytes, 0, bytes.Length);
                            }
                        }

                        // Validate transforms; first check the filesystem file lengths.
                        System.IO.FileInfo info = new System.IO.FileInfo(filename);
                        // Sizes are compared first because this check is cheap and a short read
                        // shows up here without hashing.
                        if (info.Length != file.Length)
                        {
                            Log.ErrorCtx(LOG_CTX, 
                                "Downloaded file remote and local sizes to not match.  File will be deleted.");
                            // A size mismatch deletes the partial file and leaves the out hash as
                            // FileMD5.Empty.
                            info.Delete();
                            result = false;
                        }
                        else
                        {
                            // Calculate MD5 hash and compare to remote file hash.
                            md5 = FileMD5.ComputeMD5(filename);
                            // The local hash is computed from the file on disk, so it covers what
                            // was actually written.
                            if (!FileMD5.Equal(file.Hash, md5))
                            {
                                Log.ErrorCtx(LOG_CTX, 
                                    "MD5 hash comparison failure: server: {0}, local: {1}.  File will be deleted.",
                                    FileMD5.Format(file.Hash), FileMD5.Format(md5));
                                // On a hash mismatch the file is deleted, but the out parameter
                                // still holds the local hash that was computed.
                                info.Delete();
                                result = false;
                            }
                            else
                            {
                                Log.MessageCtx(LOG_CTX, 
                                    "MD5 hash match: {0}.",
                                    FileMD5.Format(md5));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs both names; the local one is the full combined path.
                        Log.ToolException(ex, "Error downloading file: {0} to {1}.",
                            remoteFilename, filename);
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error disposing File Transfer Service client.");
                result = false;
            }
            return (result);
        }

        /// <summary>
        /// Gets the list of files available
        /// </summary>
        /// <param name="job"></param>
        public IEnumerable<string> FileAvailability(
            IJob job)
        {
            // Logs the job before opening the connection.
            Log.DebugCtx(LOG_CTX,
                "FileTransferServiceConsumer::FileAvailbility({0})", job.ID);

            try
            {
                using (FileTransferServiceClient proxy = Connect())
                {
                    try
                    {
                        RemoteFileAvailabilityRequest request = new RemoteFileAvailabilityRequest(job.ID);
                        RemoteFileAvailability availability = proxy.FileAvailability(request);
                        // Returning from inside the using block still disposes the proxy before
                        // the caller receives the names.
                        return (availability.Filenames);
                    }
                    catch (Exception ex)
                    {
                        Log.ToolException(ex, "Error reading file availability.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error disposing File Transfer Service client.");
            }
            // Reached only after a logged failure; an empty sequence comes back, which callers
            // cannot tell apart from a job with no files.
            return (Enumerable.Empty<String>());
        }
        
        /// <summary>
        /// Gets the information of the files available
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public IEnumerable<RemoteFileInfo> FileAvailability2(
            IJob job)
        {
            // Works like FileAvailability but returns file information objects instead of plain
            // names.
            Log.DebugCtx(LOG_CTX,
                "FileTransferServiceConsumer::FileAvailbility2({0})", job.ID);

            try
            {
                using (FileTransferServiceClient proxy = Connect())
                {
                    try
                    {
                        RemoteFileAvailabilityRequest request = new RemoteFileAvailabilityRequest(job.ID);
                        RemoteFileAvailability2 availability = proxy.FileAvailability2(request);
                        // The same request type as FileAvailability is sent; only the service
                        // operation and the response shape differ.
                        return (availability.Files);
                    }
                    catch (Exception ex)
                    {
                        Log.ToolException(ex, "Error reading file availability.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error disposing File Transfer Service client.");
            }
            // On failure the result is an empty sequence, not null, matching FileAvailability.
            return (Enumerable.Empty<RemoteFileInfo>());
        }

        /// <summary>
        /// Gets the directory the client can read / write files from / to.
        /// </summary>
        /// <returns></returns>
        public String GetClientFileDirectory(
            IJob job)
        {
            Log.DebugCtx(LOG_CTX, 
                "FileTransferServiceConsumer::GetClientFileDirectory({0})", job.ID);

            try
            {
                using (FileTransferServiceClient proxy = Connect())
                {
                    try
                    {
                        // The directory path comes from the service for the given job;
                        // DownloadFile combines its local file name with this path.
                        return proxy.GetClientFileDirectory(job);
                    }
                    catch (Exception ex)
                    {
                        Log.ToolException(ex, "Error reading file availability.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Error disposing File Transfer Service client.");
            }
            // Unlike the availability methods, failure here returns null.
            return (null);
        }

        /// <summary>
        /// Gets the hostname of the client used.
        /// </summary>
        /// <returns></returns>
        public String GetClientHostName()
        {
            // Returns the host as originally supplied, not the resolved IP used for connections.
            return _unresolvedUri.Host;
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Resolves the Uri by replacing the host portion of the Uri with the first found ip address for the host name.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private Uri ResolveUri(Uri uri)
        {
            var hostAddresses = Dns.GetHostAddresses(uri.DnsSafeHost);
            if (hostAddresses.Length < 1)
                throw new ArgumentException("Unable to resolve the service connection's IP.");
            // UriBuilder keeps the scheme, port and path, so only the host changes.
            var builder = new UriBuilder(uri);
            builder.Host = hostAddresses[0].ToString();
            return (builder.Uri);
        }

        /// <summary>
        /// Connect to the File Transfer Service; returning the service proxy.
        /// </summary>
        /// <returns></returns>
        private FileTransferServiceClient Connect()
        {
            // Logs the unresolved URI while the endpoint below uses the resolved one.
            Log.MessageCtx(LOG_CTX, "Connecting: {0}.", _unresolvedUri);
            EndpointAddress address = new EndpointAddress(_resolvedUri);
            NetTcpBinding binding = new NetTcpBinding();
            // Send and receive get 30 minutes so large streamed files can finish; opening and
            // closing get 30 seconds so an unreachable service fails quickly.
            binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            binding.SendTimeout = new TimeSpan(0, 30, 0);
            binding.OpenTimeout = new TimeSpan(0, 0, 30);
            binding.CloseTimeout = new TimeSpan(0, 0, 30);
            // The largest value the property accepts, so the message size quota does not cap
            // streamed file bodies.
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            // Streamed mode sends the body as a stream instead of buffering the whole file in
            // memory, which is why RemoteFile carries a Stream.
            binding.TransferMode = TransferMode.Streamed;

            FileTransferServiceClient client = null;
            try
            {
                // A new client is created and opened on every call; the caller owns it and
                // disposes it with using.
                client = new FileTransferServiceClient(binding, address);
                client.Open();
                return (client);
            }
            catch (Exception ex)
            {
                // Connection failures are logged here and null is returned; the calling methods
                // then end in their own logged failure paths.
                Log.ToolException(ex, "Error connecting to File Transfer Service.");
            }
            return (null);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Automation.Consumers namespace
