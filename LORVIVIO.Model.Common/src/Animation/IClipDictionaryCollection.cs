using System.Collections.Generic;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// A collection of clip dictionaries.
    /// </summary>
    public interface IClipDictionaryCollection : IAsset, ICollection<IClipDictionary>
    {
        /// <summary>
        /// The clip dictionaries in this collection.
        /// </summary>
        ICollection<IClipDictionary> ClipDictionaries { get; }
    } // IClipDictionaryCollection
} // LORVIVIO.Model.Common.Animation namespace
