using LORVIVIO.Base.Attributes;
using System;

namespace LORVIVIO.Platform.Attributes
{
    /// <summary>
    /// Provides file extension definition information on a provided file type enum field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FileTypeExtensionAttribute : FileExtensionAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileTypeExtensionAttribute"/> class.
        /// </summary>
        /// <param name="exportExt">
        /// The input file extension that is being taken from the export data.
        /// </param>
        /// <param name="platformExt">
        /// The output file extension that is generated.
        /// </param>       
        public FileTypeExtensionAttribute(string exportExt, string platformExt)
            : base(exportExt)
        {
            // Stored as given, with no check; it may be null.
            this.PlatformExtension = platformExt;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTypeExtensionAttribute"/> class.
        /// </summary>
        /// <param name="exportExt">
        /// The input file extension that is being taken from the export data.
        /// </param>
        /// <param name="platformExt">
        /// The output file extension that is generated.
        /// </param>
        /// <param name="highMipSuffix">
        /// The suffix of pre generation high mip textures associated to this platform.
        /// </param>
        public FileTypeExtensionAttribute(string exportExt, string platformExt, string highMipSuffix)
            : this(exportExt, platformExt)
        {
            // Runs after the two-argument constructor, so both extensions are already set. It is
            // null when the two-argument form is used.
            this.HighMipSuffix = highMipSuffix;
        }

        /// <summary>
        /// Output file extension for the file this attribute is associated with.
        /// </summary>
        public string PlatformExtension { get; private set; }

        /// <summary>
        /// Gets the extension of pre generation high mip textures associated to this platform.
        /// </summary>
        public string HighMipSuffix { get; private set; }
    }
}
