/*
 * Plain mutable holder of two public floats. The empty constructor leaves both at zero, and
 * because it is a class, assigning an instance shares it.
 */
using System;

namespace LORVIVIO.ManagedRage.Math
{
    /// <summary>
    /// Mutable two-float vector, as Vector3.
    /// </summary>
    public class Vector2
    {
        public float x;
        public float y;
        #region Constructors
        public Vector2(System.Single xx, System.Single yy)
        {
            x = xx;
            y = yy;
        }

        public Vector2()
        {
        }
        #endregion
    }
}
