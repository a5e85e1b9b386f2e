using System;
using System.Collections.Generic;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// A clip dictionary: a categorised collection of clips.
    /// </summary>
    public interface IClipDictionary : IAsset, ICollection<IClip>, IComparable<IClipDictionary>, IEquatable<IClipDictionary>
    {
        /// <summary>
        /// The clips in this dictionary.
        /// </summary>
        ICollection<IClip> Clips { get; }

        /// <summary>
        /// The use this dictionary is built for.
        /// </summary>
        ClipDictionaryCategory Category { get; set; }
    } // IClipDictionary
} // LORVIVIO.Model.Common.Animation namespace
