namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Axis-aligned 3D bounding box given by its Min and Max corners.
    /// </summary>
    /// <remarks>
    /// A new box is empty (Min above Max) until it is expanded with a point or another box.
    /// </remarks>
    public class BoundingBox3f
    {
        #region Fields
        /// <summary>
        /// Minimum corner.
        /// </summary>
        public Vector3f Min;

        /// <summary>
        /// Maximum corner.
        /// </summary>
        public Vector3f Max;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// True when the box holds no point (Min is above Max on some axis).
        /// </summary>
        public bool IsEmpty
        {
            get { return (Min.X > Max.X || Min.Y > Max.Y || Min.Z > Max.Z); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructs an empty box.
        /// </summary>
        public BoundingBox3f()
        {
            Min = new Vector3f(float.MaxValue, float.MaxValue, float.MaxValue);
            Max = new Vector3f(float.MinValue, float.MinValue, float.MinValue);
        }

        /// <summary>
        /// Constructs a box from copies of its corners.
        /// </summary>
        public BoundingBox3f(Vector3f min, Vector3f max)
        {
            Min = new Vector3f(min);
            Max = new Vector3f(max);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public BoundingBox3f(BoundingBox3f box)
            : this(box.Min, box.Max)
        {
        }
        #endregion // Constructor(s)

        #region Public functions
        /// <summary>
        /// Grows the box to hold a point.
        /// </summary>
        public void Expand(Vector3f point)
        {
            Min.X = System.Math.Min(Min.X, point.X);
            Min.Y = System.Math.Min(Min.Y, point.Y);
            Min.Z = System.Math.Min(Min.Z, point.Z);
            Max.X = System.Math.Max(Max.X, point.X);
            Max.Y = System.Math.Max(Max.Y, point.Y);
            Max.Z = System.Math.Max(Max.Z, point.Z);
        }

        /// <summary>
        /// Grows the box to hold another box; an empty box adds nothing.
        /// </summary>
        public void Expand(BoundingBox3f box)
        {
            if (box.IsEmpty)
                return;
            Expand(box.Min);
            Expand(box.Max);
        }

        /// <summary>
        /// True when the boxes overlap; touching faces count. An empty box meets nothing.
        /// </summary>
        public bool Intersects(BoundingBox3f box)
        {
            if (IsEmpty || box.IsEmpty)
                return (false);
            return (Min.X <= box.Max.X && box.Min.X <= Max.X &&
                    Min.Y <= box.Max.Y && box.Min.Y <= Max.Y &&
                    Min.Z <= box.Max.Z && box.Min.Z <= Max.Z);
        }

        /// <summary>
        /// True when the point lies in the box.
        /// </summary>
        /// <param name="point">Point to test</param>
        /// <param name="inclusive">Whether a point on a face counts as inside.</param>
        public bool Contains(Vector3f point, bool inclusive)
        {
            if (inclusive)
            {
                return (point.X >= Min.X && point.X <= Max.X &&
                        point.Y >= Min.Y && point.Y <= Max.Y &&
                        point.Z >= Min.Z && point.Z <= Max.Z);
            }
            return (point.X > Min.X && point.X < Max.X &&
                    point.Y > Min.Y && point.Y < Max.Y &&
                    point.Z > Min.Z && point.Z < Max.Z);
        }

        /// <summary>
        /// Centre point of the box.
        /// </summary>
        public Vector3f Centre()
        {
            return ((Min + Max) * 0.5f);
        }

        /// <summary>
        /// Volume of the box; an empty box has none.
        /// </summary>
        public float Volume()
        {
            if (IsEmpty)
                return (0.0f);
            Vector3f size = Max - Min;
            return (size.X * size.Y * size.Z);
        }

        /// <summary>
        /// Replaces the box in place with the axis-aligned box around its eight corners after
        /// transforming them by a matrix. An empty box stays empty.
        /// </summary>
        public void Transform(Matrix34f m)
        {
            if (IsEmpty)
                return;
            Vector3f min = Min;
            Vector3f max = Max;
            Min = new Vector3f(float.MaxValue, float.MaxValue, float.MaxValue);
            Max = new Vector3f(float.MinValue, float.MinValue, float.MinValue);
            for (int corner = 0; corner < 8; ++corner)
            {
                Vector3f p = new Vector3f(
                    (corner & 1) == 0 ? min.X : max.X,
                    (corner & 2) == 0 ? min.Y : max.Y,
                    (corner & 4) == 0 ? min.Z : max.Z);
                Expand(m * p);
            }
        }
        #endregion // Public functions
    }

} // LORVIVIO.Base.Math namespace
