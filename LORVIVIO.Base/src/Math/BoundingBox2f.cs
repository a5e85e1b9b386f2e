namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Axis-aligned 2D bounding box given by its Min and Max corners.
    /// </summary>
    /// <remarks>
    /// A new box is empty (Min above Max) until it is expanded with a point or another box.
    /// </remarks>
    public class BoundingBox2f
    {
        #region Fields
        /// <summary>
        /// Minimum corner.
        /// </summary>
        public Vector2f Min;

        /// <summary>
        /// Maximum corner.
        /// </summary>
        public Vector2f Max;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Extent along X.
        /// </summary>
        public float Width
        {
            get { return (Max.X - Min.X); }
        }

        /// <summary>
        /// Extent along Y.
        /// </summary>
        public float Height
        {
            get { return (Max.Y - Min.Y); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructs an empty box.
        /// </summary>
        public BoundingBox2f()
        {
            Min = new Vector2f(float.MaxValue, float.MaxValue);
            Max = new Vector2f(float.MinValue, float.MinValue);
        }

        /// <summary>
        /// Constructs a box from copies of its corners.
        /// </summary>
        public BoundingBox2f(Vector2f min, Vector2f max)
        {
            Min = new Vector2f(min);
            Max = new Vector2f(max);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public BoundingBox2f(BoundingBox2f box)
            : this(box.Min, box.Max)
        {
        }

        /// <summary>
        /// The XY footprint of a 3D box (Z is dropped).
        /// </summary>
        public BoundingBox2f(BoundingBox3f box)
        {
            Min = new Vector2f(box.Min.X, box.Min.Y);
            Max = new Vector2f(box.Max.X, box.Max.Y);
        }
        #endregion // Constructor(s)

        #region Public functions
        /// <summary>
        /// Grows the box to hold a point.
        /// </summary>
        public void Expand(Vector2f point)
        {
            Min.X = System.Math.Min(Min.X, point.X);
            Min.Y = System.Math.Min(Min.Y, point.Y);
            Max.X = System.Math.Max(Max.X, point.X);
            Max.Y = System.Math.Max(Max.Y, point.Y);
        }

        /// <summary>
        /// Grows the box to hold another box; an empty box adds nothing.
        /// </summary>
        public void Expand(BoundingBox2f box)
        {
            if (box.Min.X > box.Max.X || box.Min.Y > box.Max.Y)
                return;
            Expand(box.Min);
            Expand(box.Max);
        }

        /// <summary>
        /// True when the point lies in the box; points on an edge count.
        /// </summary>
        public bool Contains(Vector2f point)
        {
            return (point.X >= Min.X && point.X <= Max.X &&
                    point.Y >= Min.Y && point.Y <= Max.Y);
        }

        /// <summary>
        /// Centre point of the box.
        /// </summary>
        public Vector2f Centre()
        {
            return (new Vector2f((Min.X + Max.X) * 0.5f, (Min.Y + Max.Y) * 0.5f));
        }
        #endregion // Public functions
    }

} // LORVIVIO.Base.Math namespace
