using System;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Content type string (e.g. "text/plain") and top-level media type of a
    /// <see cref="MimeContentType"/> field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MimeContentTypeAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="contentType">Content type string, e.g. "text/plain".</param>
        /// <param name="type">Top-level media type.</param>
        public MimeContentTypeAttribute(String contentType, MimeType type)
        {
            this.ContentType = contentType;
            this.Type = type;
        }

        /// <summary>
        /// Content type string, e.g. "text/plain".
        /// </summary>
        public String ContentType { get; private set; }

        /// <summary>
        /// Top-level media type.
        /// </summary>
        public MimeType Type { get; private set; }

        /// <summary>
        /// Description of the content type.
        /// </summary>
        public String Description { get; set; }
    }

} // LORVIVIO.Base.Attributes namespace
