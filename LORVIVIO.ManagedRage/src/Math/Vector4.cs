/*
 * Mutable class of four public floats. The empty constructor leaves x, y, z and w at zero, and
 * assigning an instance shares it rather than copying the values.
 */
using System;

namespace LORVIVIO.ManagedRage.Math
{
    /// <summary>
    /// Mutable four-float vector, as Vector3.
    /// </summary>
    public class Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;
        #region Constructors
        public Vector4(System.Single xx, System.Single yy, System.Single zz, System.Single ww)
        {
            x = xx;
            y = yy;
            z = zz;
            w = ww;
        }

        public Vector4()
        {
        }
        #endregion
    }
}
