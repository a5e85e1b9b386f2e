using System;

namespace LORVIVIO.Rage.Data
{
    /// <summary>
    /// Reader of a platform resource file's header and data.
    /// </summary>
    public interface IResourceReader
    {
        /// <summary>
        /// Magic bytes at the start of the file.
        /// </summary>
        byte[] Magic { get; }

        /// <summary>
        /// Platform the resource was built for.
        /// </summary>
        LORVIVIO.Platform.Platform Platform { get; }

        /// <summary>
        /// Resource version.
        /// </summary>
        Int32 Version { get; }

        /// <summary>
        /// The resource's data.
        /// </summary>
        byte[] GetResourceData();
    }
}
