using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LORVIVIO.Pipeline.Automation.Consumers.Clients
{
    /// <summary>
    /// Proxy for file transfer with the coordinator. Each method sends its request object and
    /// returns the reply unchanged.
    /// </summary>
    internal sealed class FileTransferServiceClient : ClientBase<IFileTransferService>, IFileTransferService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="FileTransferServiceClient"/> class.
        /// </summary>
        public FileTransferServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
            ServiceKnownTypes.Apply(this.Endpoint);
        }

        #endregion // Constructor(s)

        #region IFileTransferService Interface Members

		/// <summary>
		/// Uploads a file meta data object to the coordinator service so that it can be examinied on a website.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public TransferResponse UploadFile(RemoteFile request)
		{
			// Whether the upload succeeded is reported only through the returned TransferResponse.
			return (this.Channel.UploadFile(request));
		}

		/// <summary>
		/// Retreives a file from the coordinator server.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public RemoteFile DownloadFile(RemoteFileRequest request)
		{
			return (this.Channel.DownloadFile(request));
		}

		/// <summary>
		/// Determines if the specified file is available, downloads it, or uploads it.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
        [Obsolete("Use FileAvailability2 - more file information is provided in an extensible way.")]
		public RemoteFileAvailability FileAvailability(RemoteFileAvailabilityRequest request)
		{
			// Kept only for existing callers. FileAvailability2 takes the same request type, so
			// moving to it needs no change on the request side.
			return (this.Channel.FileAvailability(request));
		}

		/// <summary>
		/// Determines if the specified file is available, downloads it, or uploads it.
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public RemoteFileAvailability2 FileAvailability2(RemoteFileAvailabilityRequest request)
		{
            // Returns the extended availability record. Prefer it over FileAvailability.
            return (this.Channel.FileAvailability2(request));
		}

		/// <summary>
		/// Gets the client file directory for the specified job.
		/// </summary>
		/// <param name="job"></param>
		/// <returns></returns>
        public String GetClientFileDirectory(IJob job)
		{
            // The directory is decided by the remote service for the given job, not worked out
            // locally.
            return (this.Channel.GetClientFileDirectory(job));
		}
        #endregion
    }

} // LORVIVIO.Pipeline.Automation.Consumers.Clients namespace
