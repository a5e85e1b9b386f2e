using System;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// Defines the exception that is thrown when a method encounters some error while it is parsing
    /// image manifest file.
    /// </summary>
    public class ImageManifestParseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageManifestParseException"/> class.
        /// </summary>
        public ImageManifestParseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageManifestParseException"/> class with its
        /// message string set to <paramref name="message"/>.
        /// </summary>
        /// <param name="message">
        /// A string that describes the error.
        /// </param>
        public ImageManifestParseException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageManifestParseException"/> class with a
        /// specified error message and a reference to the inner exception that is the cause of this
        /// exception.
        /// </summary>
        /// <param name="message">
        /// A string that describes the error.
        /// </param>
        /// <param name="innerException">
        /// The inner exception.
        /// </param>
        public ImageManifestParseException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageManifestParseException"/> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        protected ImageManifestParseException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    } // LORVIVIO.Editor.Imaging.ImageManifestParseException {Class}
} // LORVIVIO.Editor.Imaging {Namespace}
