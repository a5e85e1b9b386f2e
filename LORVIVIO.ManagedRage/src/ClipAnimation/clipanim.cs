/*
 * Holds three- and four-component vectors whose components are stored boxed as ValueType, so
 * readers must unbox each component to its exact stored type.
 */
using System;

namespace LORVIVIO.ManagedRage.ClipAnimation
{
    public class Vector3
    {
        /// <summary>
        /// The constructors store arguments unchecked, so components may be null or of mixed types.
        /// </summary>
        public ValueType x, y, z;

        public Vector3(ValueType xx, ValueType yy, ValueType zz)
        {
            x = xx;
            y = yy;
            z = zz;
        }
    }

    public class Vector4
    {
        public ValueType x, y, z, w;

        public Vector4(ValueType xx, ValueType yy, ValueType zz, ValueType ww)
        {
            x = xx;
            y = yy;
            z = zz;
            w = ww;
        }
    }
}
