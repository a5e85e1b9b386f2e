namespace LORVIVIO.Base.Collections
{
    using LORVIVIO.Base.Math;

    /// <summary>
    /// Represents an interface for an object that has a bound which
    /// is represented as a bounding box.
    /// </summary>
    public interface IHasBoundingBox2f
    {
        /// <summary>
        /// Gets the bounding box associated with this object.
        /// </summary>
        BoundingBox2f Bound
        {
            // Implementers expose a read-only bound; callers cannot assign a new box through this
            // interface.
            get;
        }
    } // IHasBoundingBox2f
} // LORVIVIO.Base.Collections
