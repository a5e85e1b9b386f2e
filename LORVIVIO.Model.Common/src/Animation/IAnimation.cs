using System;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// A single animation; animations are equal when their names are.
    /// </summary>
    public interface IAnimation : IAsset, IComparable<IAnimation>, IEquatable<IAnimation>
    {
    } // IAnimation
} // LORVIVIO.Model.Common.Animation namespace
