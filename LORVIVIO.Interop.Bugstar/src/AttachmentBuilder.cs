using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;

namespace LORVIVIO.Interop.Bugstar
{
    public sealed class AttachmentBuilder
    {
        #region Constants
        private static readonly int BUFFER_SIZE = 32768;
        #endregion // Constants

        #region Properties
        public Organisation.Project Project { get; private set; }
        public String UploadFilename { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public AttachmentBuilder(Organisation.Project project)
        {
            this.Project = project;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Create a new Bugstar attachment from local file.
        /// </summary>
        /// <param name="filename"></param>
        /// Requires that the file exists;  
        /// otherwise this method throws an exception.
        /// 
        public Attachment ToAttachment(BugstarConnection connection, String filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Attachment failed: file not found.", filename);
            // The local file name is used only when no upload name was set; a previous call's name
            // is kept for later uploads.
            if (String.IsNullOrEmpty(this.UploadFilename))
                this.UploadFilename = Path.GetFileName(filename);

            using (FileStream fsFile = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return this.ToAttachment(connection, fsFile);
            }
        }

        public Attachment ToAttachment(BugstarConnection connection, Stream stream)
        {
            // The stream overload has no file to take a name from, so an upload name must already
            // be set.
            if (String.IsNullOrEmpty(this.UploadFilename))
            {
                throw new AttachmentBuilderException("UploadFilename is empty!");
            }

            // Convert file to Base64 encoding; this must be done in-memory because
            // of the need to construct a String.  If we could send a Base64 memory
            // stream then we wouldn't have this memory overhead.
            byte[] encoded = Base64EncodeDecode.Encode(stream, BUFFER_SIZE);

            // Base64 output is ASCII, so decoding it as UTF-8 yields the same characters.
            String Base64EncodedFile = System.Text.Encoding.UTF8.GetString(encoded);
            // The XML body carries the file name and the base64 text; with base64 about 4/3 the
            // file size, a 3 MB file gives roughly 4 MB of content.
            XDocument xmlDoc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement("attachment",
                    new XElement("filename", this.UploadFilename),
                    new XElement("content", Base64EncodedFile))
            );

            BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(this.Project.Query);
            queryBuilder.RelativeQuery = Commands.BugstarCreateAttachment;
            // Creation is sent as a PUT with the XML as the request data.
            queryBuilder.Method = RequestMethod.PUT;
            using(MemoryStream memoryStream = new MemoryStream())
            {
                xmlDoc.Save(memoryStream);
                String streamData = System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());

                queryBuilder.Data = streamData;
            }

            // Send changes to Bugstar server and return newly created attachment.
            BugstarQuery query = queryBuilder.ToQuery();
            // The server's reply describes the new attachment; its id comes from "id" or, failing
            // that, "attachmentId".
            XDocument xmlAttachmentDoc = connection.RunQueryWithXmlResult(query);
            return (new Attachment(connection, xmlAttachmentDoc));
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Interop.Bugstar namespace
