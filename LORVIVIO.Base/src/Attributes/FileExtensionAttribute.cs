using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// File extension (without the leading period) for an enum field; a field may carry several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FileExtensionAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="extension">File extension, stored as given.</param>
        public FileExtensionAttribute(String extension)
        {
            this.Extension = extension;
        }

        /// <summary>
        /// File extension, as given to the constructor.
        /// </summary>
        public String Extension { get; private set; }
    }

} // LORVIVIO.Base.Attributes namespace
