using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Per-user configuration folder of an enum field (an application version), relative to a
    /// special folder; one per bitness.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class UserConfigPathAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="folder">Special folder the path is relative to.</param>
        /// <param name="path">Path below the special folder.</param>
        /// <param name="is64Bit">True for the 64-bit application's folder.</param>
        public UserConfigPathAttribute(Environment.SpecialFolder folder, String path, bool is64Bit)
        {
            this.Folder = folder;
            this.Path = path;
            this.Is64Bit = is64Bit;
        }

        /// <summary>
        /// Special folder the path is relative to.
        /// </summary>
        public Environment.SpecialFolder Folder { get; private set; }

        /// <summary>
        /// Path below the special folder.
        /// </summary>
        public String Path { get; private set; }

        /// <summary>
        /// True when this is the 64-bit application's folder.
        /// </summary>
        public bool Is64Bit { get; private set; }

        /// <summary>
        /// The absolute folder: the special folder's location joined with the path.
        /// </summary>
        public String GetFullPath()
        {
            return (System.IO.Path.Combine(Environment.GetFolderPath(this.Folder), this.Path));
        }
    }

} // LORVIVIO.Base.Attributes namespace
