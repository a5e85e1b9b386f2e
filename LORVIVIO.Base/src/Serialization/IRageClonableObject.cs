using System;

namespace LORVIVIO.Base.Serialization
{
    /// <summary>
    /// Clone comes from ICloneable, while CopyFrom overwrites this instance in place and Reset
    /// restores it.
    /// </summary>
    public interface IRageClonableObject : ICloneable
    {
        /// <summary>
        /// Copy the values from the other object over the values of this one. However, this only works
        /// if both object have the same health filter.
        /// </summary>
        /// <param name="other"></param>
        void CopyFrom(IRageClonableObject other);

        /// <summary>
        /// Resets the current object to the state they are created in.
        /// </summary>
        void Reset();
    } // IRageClonableObject
} // LORVIVIO.Base.Serialization
