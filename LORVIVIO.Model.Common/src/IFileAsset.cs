using System;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// An asset that is backed by a file.
    /// </summary>
    public interface IFileAsset : IAsset
    {
        /// <summary>
        /// Asset backing filename.
        /// </summary>
        String Filename { get; set; }
    } // IFileAsset
} // LORVIVIO.Model.Common namespace
