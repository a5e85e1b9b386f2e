namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Bounding sphere given by its centre and radius.
    /// </summary>
    public class BoundingSpheref
    {
        #region Fields
        /// <summary>
        /// Sphere centre.
        /// </summary>
        public Vector3f Centre;

        /// <summary>
        /// Sphere radius.
        /// </summary>
        public float Radius;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// The sphere around a box: centred on the box centre, through its corners. An empty
        /// box gives a zero sphere at the origin.
        /// </summary>
        public BoundingSpheref(BoundingBox3f box)
        {
            if (null == box || box.IsEmpty)
            {
                this.Centre = new Vector3f();
                this.Radius = 0.0f;
                return;
            }
            this.Centre = new Vector3f((box.Min.X + box.Max.X) * 0.5f,
                (box.Min.Y + box.Max.Y) * 0.5f, (box.Min.Z + box.Max.Z) * 0.5f);
            this.Radius = (box.Max - this.Centre).Magnitude();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Math namespace
