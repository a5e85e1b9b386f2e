using System.Xml.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// File extension association class.
    /// </summary>
    internal class FileExtension : IFileExtension
    {
        #region Properties

        /// <summary>
        /// File extension association content type.
        /// </summary>
        public string ContentType { get; }

        /// <summary>
        /// File extension string (including the wildcard, e.g. *.doc).
        /// </summary>
        public string Extension { get; }

        /// <summary>
        /// Parent file handler.
        /// </summary>
        public IFileHandler Handler { get; }

        /// <summary>
        /// File extension association perceived type.
        /// </summary>
        public string PerceivedType { get; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="handler">Parent file handler.</param>
        /// <param name="xElement">Related Xml element.</param>
        public FileExtension(IFileHandler handler, XElement xElement)
        {
            Handler = handler;
            // Each missing sub-element becomes an empty string, never null.
            Extension = xElement.GetSubElementValue("Extension", string.Empty);
            ContentType = xElement.GetSubElementValue("ContentType", string.Empty);
            PerceivedType = xElement.GetSubElementValue("PerceivedType", string.Empty);
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.Configuration.Implementation namespace
