using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Bound object that is positioned around a centroid
    /// </summary>
    public class PrimitiveBoundObject : BoundObject
    {

        #region Properties

        public Vector3f Centroid
        {
            get;
            // The setter is public, unlike most bound properties.
            set;
        }

        #endregion Properties

        #region Constructors

        public PrimitiveBoundObject(Vector3f centroid)
        {
            this.Centroid = centroid;
        }

        #endregion Constructors
    }
}
