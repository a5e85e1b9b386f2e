using System;
using System.Collections.Generic;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// A clip: a named set of animations.
    /// </summary>
    public interface IClip : IAsset, IComparable<IClip>, IEquatable<IClip>
    {
        /// <summary>
        /// The animations this clip plays.
        /// </summary>
        IEnumerable<IAnimation> Animations { get; }
    } // IClip
} // LORVIVIO.Model.Common.Animation namespace
