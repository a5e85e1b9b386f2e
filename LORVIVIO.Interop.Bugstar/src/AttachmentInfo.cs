using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Immutable snapshot of one attachment element from a web service reply, except the creator
    /// actor, which is looked up on first use.
    /// </summary>
    public class AttachmentInfo
    {
        #region Private Constants
        /// <summary>
        /// Download buffer size, in bytes.
        /// </summary>
        private const int DownloadBufferSizeInBytes = 32768;
        #endregion // Private Constants

        #region Private Data Members
        /// <summary>
        /// Bug this attachment belongs to.
        /// </summary>
        private readonly Bug _bug;

        /// <summary>
        /// Attachment content type (DLC-MIME types).
        /// </summary>
        private readonly String _contentType;

        /// <summary>
        /// Timestamp for when attachment was created.
        /// </summary>
        private readonly DateTime _createdAt;

        /// <summary>
        /// UserID that created the attachment.
        /// </summary>
        private readonly uint _createdById;

        /// <summary>
        /// Attachment unique id.
        /// </summary>
        private readonly uint _id;

        /// <summary>
        /// Is this attachment archived?
        /// </summary>
        private readonly bool _isArchived;
        
        /// <summary>
        /// Attachment name.
        /// </summary>
        private readonly String _name;

        /// <summary>
        /// Attachment filesize.
        /// </summary>
        private readonly uint _fileSize;

        /// <summary>
        /// Actor that created this attachment.
        /// </summary>
        /// We lazily fetch this from the bug web service when requested.
        private Actor _createdBy;
        #endregion // Private Data Members

        #region Constructor(s)
        /// <summary>
        /// Constructor. (From Web Service query).
        /// </summary>
        /// <param name="bug">Bug this attachment belongs to.</param>
        /// <param name="element">XElement with web service data.</param>
        public AttachmentInfo(Bug bug, XElement element)
        {
            if (null == bug)
                throw new ArgumentNullException("bug");
            if (null == element)
                throw new ArgumentNullException("element");

            this._bug = bug;
            // Explicit XElement casts throw if the child element is missing (for the value types)
            // or its text does not parse; the string casts yield null for a missing element
            // instead.
            this._id = (uint)element.Element("id");
            this._createdAt = (DateTime)element.Element("createdAt");
            this._createdById = (uint)element.Element("createdBy");
            this._name = (String)element.Element("name");
            this._fileSize = (uint)element.Element("fileSize");
            this._contentType = (String)element.Element("contentType");
            this._isArchived = (bool)element.Element("isArchived");
        }

        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Attachment content type (DLC-MIME types).
        /// </summary>
        public String ContentType
        {
            get { return (this._contentType); }
        }

        /// <summary>
        /// Timestamp for when attachment was created.
        /// </summary>
        public DateTime CreatedAt
        {
            get { return (this._createdAt); }
        }

        /// <summary>
        /// Actor that created the attachment.
        /// </summary>
        public Actor CreatedBy
        {
            get
            {
                // An id of zero means no creator, so no lookup is made and null is returned. A
                // lookup that returns null is retried on every later call.
                if (null == _createdBy && 0 != this._createdById)
                    this._createdBy = User.GetUserById(this._bug.Project, this._createdById);
                return (_createdBy);
            }
        }

        /// <summary>
        /// Actor id that created the attachment.
        /// </summary>
        public uint CreatedById
        {
            get { return (this._createdById); }
        }

        /// <summary>
        /// Attachment unique id.
        /// </summary>
        public uint Id
        {
            get { return (this._id); }
        }

        /// <summary>
        /// Is this attachment archived?
        /// </summary>
        public bool IsArchived
        {
            get { return (this._isArchived); }
        }
        /// <summary>
        /// Attachment name.
        /// </summary>
        public String Name
        {
            get { return (this._name); }
        }
        
        /// <summary>
        /// Attachment file size.
        /// </summary>
        public uint FileSize
        {
            get { return (this._fileSize); }
        }
        #endregion // Properties

        #region Public Methods
        /// <summary>
        /// Download Attachment to the specified stream.
        /// </summary>
        /// <param name="stream">Stream to write attachment contents to.</param>
        public async Task DownloadAsync(System.IO.Stream stream)
        {
            if (null == stream)
                throw new ArgumentNullException("stream");
            if (!stream.CanWrite)
                throw new ArgumentException("Supplied stream must be writeable.", "stream");
            // Seeking is required because the stream is rewound after the copy so the caller can
            // read it straight away.
            if (!stream.CanSeek)
                throw new ArgumentException("Supplied stream must be able to seek.", "stream");

            IRestQuery query = this.CreateDownloadQuery();
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context, so
            // blocking on this task from a UI thread does not deadlock here.
            using (System.IO.Stream webStream = await this._bug.Connection.RunQueryAsync(query).ConfigureAwait(false))
            {
                // A null reply writes nothing and leaves the caller's stream and its position
                // untouched.
                if (null != webStream)
                {
                    byte[] buffer = new byte[DownloadBufferSizeInBytes];
                    int read;

                    // Copies in 32 KB chunks until the web stream reports end of data; writes go
                    // at the stream's current position, so existing content is not cleared first.
                    while ((read = await webStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                    {
                        stream.Write(buffer, 0, read);
                    }
                    // Rewinds to the start, not to where writing began, so any data the stream
                    // held before the download is also in front of the caller's next read.
                    stream.Position = 0;
                }
            }
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Create a parameterised web service query for attachment download.
        /// </summary>
        /// <returns>Query for use with the connection.</returns>
        private IRestQuery CreateDownloadQuery()
        {
            BugstarQueryBuilder qb = new BugstarQueryBuilder(this._bug.Connection.AttachmentService);
            qb.RelativeQuery = "DownloadAttachment";
            // The id is encoded twice: its decimal text is Base64 encoded, a ";" is appended, and
            // the whole is Base64 encoded again. For id 5: "5" becomes "NQ==", then "NQ==;"
            // becomes "TlE9PTs=".
            String id = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.Id.ToString()));
            id += ";";
            id = Convert.ToBase64String(Encoding.UTF8.GetBytes(id));
            qb.Parameters.Add("id", id);
            return (qb.ToQuery());
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Interop.Bugstar namespace
