namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Bounding circle given by its centre and radius.
    /// </summary>
    public class BoundingCirclef
    {
        #region Fields
        /// <summary>
        /// Circle centre.
        /// </summary>
        public Vector2f Centre;

        /// <summary>
        /// Circle radius.
        /// </summary>
        public float Radius;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// The circle around a box: centred on the box centre, through its corners. An empty
        /// box gives a zero circle at the origin.
        /// </summary>
        public BoundingCirclef(BoundingBox2f box)
        {
            if (null == box || box.Min.X > box.Max.X || box.Min.Y > box.Max.Y)
            {
                this.Centre = new Vector2f();
                this.Radius = 0.0f;
                return;
            }
            this.Centre = new Vector2f((box.Min.X + box.Max.X) * 0.5f, (box.Min.Y + box.Max.Y) * 0.5f);
            this.Radius = (box.Max - this.Centre).Magnitude();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Whether the two circles overlap or touch.
        /// </summary>
        public bool Intersects(BoundingCirclef other)
        {
            return ((this.Centre - other.Centre).Magnitude() <= this.Radius + other.Radius);
        }
        #endregion // Methods
    }

} // LORVIVIO.Base.Math namespace
