/*
 * Models one named animation whose identity is its name alone. Ordering goes through the AssetBase
 * name comparison and equality compares names. A null argument sorts first and is never equal.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// An animation asset model item. This corresponds to a single animation in an animation
    /// dictionary.
    /// </summary>
    [DataContract]
    public class Animation : AssetBase, IAnimation
    {
        #region Constructor(s)
        public Animation(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)

        #region IComparable<IAnimation> Interface Method Implementations
        public int CompareTo(IAnimation other)
        {
            // Returning 1 places this instance after a null argument.
            if (other == null)
                return 1;

            return base.CompareTo(other);
        }
        #endregion // IComparable<IAnimation> Interface Method Implementations

        #region IEquatable<IAnimation> Interface Method Implementations
        public bool Equals(IAnimation other)
        {
            if (other == null)
            {
                return false;
            }

            // Ordinal, case-sensitive string equality, so two animations with null names are
            // equal.
            return (this.Name == other.Name);
        }
        #endregion // IEquatable<IAnimation> Interface Method Implementations
    } // Animation
} // LORVIVIO.Model.Common.Animation
