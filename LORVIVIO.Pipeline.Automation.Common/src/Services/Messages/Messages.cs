using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace LORVIVIO.Pipeline.Automation.Common.Services.Messages
{
    /// <summary>
    /// Job control operation a response answers.
    /// </summary>
    [DataContract(Namespace = "")]
    public enum JobOp
    {
        [EnumMember] Skip,
        [EnumMember] Prioritised,
        [EnumMember] Reprocessed,
    }

    /// <summary>
    /// Answer to a job control request: the job, the operation and whether it was done.
    /// </summary>
    [DataContract(Namespace = "")]
    public class JobResponse
    {
        [DataMember]
        public Guid Job { get; set; }

        [DataMember]
        public JobOp Op { get; set; }

        [DataMember]
        public bool Successful { get; set; }

        public JobResponse(Guid job, JobOp op, bool successful)
        {
            this.Job = job;
            this.Op = op;
            this.Successful = successful;
        }
    } // JobResponse

    /// <summary>
    /// Answer to an upload.
    /// </summary>
    [MessageContract]
    public class TransferResponse
    {
        [MessageBodyMember]
        public bool Successful { get; set; }
    } // TransferResponse

    /// <summary>
    /// A file of a job, streamed: its name, length and MD5 hash travel as headers.
    /// </summary>
    [MessageContract]
    public class RemoteFile : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public String Filename { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public long Length { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public byte[] Hash { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public Guid Job { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }

        public void Dispose()
        {
            if (null != this.Stream)
            {
                this.Stream.Dispose();
                this.Stream = null;
            }
        }
    } // RemoteFile

    /// <summary>
    /// Request for a file of a job.
    /// </summary>
    [MessageContract]
    public class RemoteFileRequest
    {
        [MessageBodyMember]
        public String Filename { get; set; }

        [MessageBodyMember]
        public Guid Job { get; set; }
    } // RemoteFileRequest

    /// <summary>
    /// Request for the files a job has on the server.
    /// </summary>
    [MessageContract]
    public class RemoteFileAvailabilityRequest
    {
        [MessageBodyMember]
        public Guid Job { get; set; }

        public RemoteFileAvailabilityRequest()
        {
        }

        public RemoteFileAvailabilityRequest(Guid job)
        {
            this.Job = job;
        }
    } // RemoteFileAvailabilityRequest

    /// <summary>
    /// The names of the files a job has on the server.
    /// </summary>
    [MessageContract]
    public class RemoteFileAvailability
    {
        [MessageBodyMember]
        public String[] Filenames { get; set; }
    } // RemoteFileAvailability

    /// <summary>
    /// A file a job has on the server.
    /// </summary>
    [DataContract(Namespace = "")]
    public class RemoteFileInfo
    {
        [DataMember]
        public String Filename { get; set; }

        [DataMember]
        public long Length { get; set; }

        [DataMember]
        public DateTime LastModified { get; set; }
    } // RemoteFileInfo

    /// <summary>
    /// The files a job has on the server, with their sizes and times.
    /// </summary>
    [MessageContract]
    public class RemoteFileAvailability2
    {
        [MessageBodyMember]
        public RemoteFileInfo[] Files { get; set; }
    } // RemoteFileAvailability2
} // LORVIVIO.Pipeline.Automation.Common.Services.Messages namespace
