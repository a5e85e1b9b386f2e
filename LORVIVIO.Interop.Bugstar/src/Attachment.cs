/*
 * Represents one Bugstar attachment, identified by Id, and fetches its bytes through a local disk
 * cache. An instance comes from an explicit id, or from an XML document or stream whose attachment
 * element is deserialised to get the id. Download() returns the cache file under
 * Util.Creation.AttachmentCacheDir named after the id if it was written less than a day ago.
 * Otherwise it runs the Query property against the connection and writes the response both to that
 * cache file and to an in-memory stream. Download(filename) copies that stream into a new file and
 * reports success as a bool.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using System.IO;

namespace LORVIVIO.Interop.Bugstar
{
	public class Attachment : BugstarObject
	{
		#region Members
        /// <summary>
        /// Chunk size used by both copy loops; each Read returns at most this many bytes before
        /// they are written out.
        /// </summary>
        private static readonly int DOWNLOAD_BUFFER_SIZE  = 32768;
		#endregion // Members
		
		#region Constructor(s)
		/// <summary>
		/// Sets only the id, which is all the Query property needs; no other data is loaded.
		/// </summary>
		public Attachment(BugstarConnection connection, UInt32 id)
            : base(connection)
		{
			this.Id = id;
		}

        internal Attachment(BugstarConnection connection, XDocument xmlAttachmentDocument)
            : base(connection)
		{
			XElement xmlAttachmentElem = xmlAttachmentDocument.Element("attachment");
			Deserialise(xmlAttachmentElem);
		}
        
        internal Attachment(BugstarConnection connection, Stream stream)
            : base(connection)
        {
            XDocument xmlAttachmentDocument = XDocument.Load(stream);
            XElement xmlAttachmentElem = xmlAttachmentDocument.Element("attachment");
            this.Deserialise(xmlAttachmentElem);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        
        public bool Download(String filename)
		{
            try
            {
                // Download attachment to specified filename
                using (Stream stream = this.Download())
                {
                    if (null == stream)
                        throw new InvalidOperationException("No attachment data was returned.");

				// CreateNew throws if the target file already exists; the catch below turns that
				// into a false return, so an existing file is never overwritten.
				using (FileStream fsDisk = new FileStream(filename, FileMode.CreateNew, FileAccess.Write))
				{
					byte[] buffer = new byte[DOWNLOAD_BUFFER_SIZE];
					int bytesRead = 0;

                        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fsDisk.Write(buffer, 0, bytesRead);
                        }

                    return true;
				}
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here with a log entry and a false result, whether it is a
                // null stream, an existing target file or a query error.
                BugstarConnection.Log.Exception(ex, "Failed to download attachment {0}.", this.Id);
                return false;
            }
        }
        
        public Stream Download()
		{
            Stream stream = null;

            // Check to see if the file is already on the disk (cache).
            if (!Directory.Exists(Util.Creation.AttachmentCacheDir))
                Directory.CreateDirectory(Util.Creation.AttachmentCacheDir);
            String cachedFile = Path.Combine(Util.Creation.AttachmentCacheDir, Id.ToString());

            if (File.Exists(cachedFile))
            {  
                FileInfo info = new FileInfo(cachedFile);
                // A cached file counts only while its last write is less than one day old. For
                // example, a file written 30 hours ago is ignored and downloaded again, which
                // rewrites it and resets its age.
                if ((DateTime.Now - info.LastWriteTime).TotalDays < 1.0)
                stream = new FileStream(cachedFile, FileMode.Open, FileAccess.Read);
            }

            // Not cached locally, download from bugstar.
            if (null == stream)
            {
                using (Stream responseStream = Connection.RunQuery(Query))
                {
                    if (null != responseStream)
                    {
                        // Download attachment to memory stream and then copy 
                        // it to the disk cache.
                        MemoryStream memoryStream = new MemoryStream();
                        // FileMode.Create truncates any older cache file for the same id, so the
                        // fresh download replaces it.
                        FileStream fileStream = new FileStream(cachedFile, FileMode.Create, FileAccess.Write);

                        byte[] buffer = new byte[DOWNLOAD_BUFFER_SIZE];
                        int bytesRead = 0;
                        while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            memoryStream.Write(buffer, 0, bytesRead);
                            fileStream.Write(buffer, 0, bytesRead);
                        }

                        fileStream.Flush();
                        fileStream.Close();

                        // Rewinds the memory copy so the caller reads from the first byte; if the
                        // response stream was null, stream stays null and the method returns null.
                        memoryStream.Position = 0;
                        stream = memoryStream;
                    }
                }
            }
            
            return (stream);
		}
		#endregion // Controller Methods
		
		#region Query Methods
        public override IRestQuery Query
        {
            get
            {
                AttachmentQuery query = new AttachmentQueryBuilder(Connection)
                {
                    RelativeQuery = Common.Commands.BugstarDownloadAttachment,
                    Parameters = 
                    {
                        { "id", Id.ToString() },
                    }
                }.ToQuery();
                return query;
            }
        }
		#endregion // Query Methods
		
		#region Serialisation Methods
		protected override void Deserialise(XElement xmlObjectElem)
		{
			base.Deserialise(xmlObjectElem);

            // The base pass reads an id element. The attachmentId element is a fallback, read only
            // when that pass left Id at zero; an unparsable value keeps it at zero.
            if (this.Id == 0)
			{
                XElement xmlIdElem = xmlObjectElem.Element("attachmentId");
				if (null != xmlIdElem)
                {
					UInt32 value = 0;
					if(UInt32.TryParse(xmlIdElem.Value, out value))
					{
						this.Id = value;
					}
                }
			}
		}
		#endregion // Serialisation Methods
	}

} // LORVIVIO.Interop.Bugstar namespace
