/*
 * Mutable three-component float vector with public fields.
 */
using System;

namespace LORVIVIO.ManagedRage.Math
{
    public class Vector3
    {
        public float x;
        public float y;
        public float z;
        #region Constructors
        /// <summary>
        /// Copies each component, so the new vector is independent of v; a null v throws.
        /// </summary>
        public Vector3(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3(System.Single xx, System.Single yy, System.Single zz)
        {
            x = xx;
            y = yy;
            z = zz;
        }

        public Vector3()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
        }
        #endregion
    }
}
