// Stands in for the GeoAPI package (GeoAPI.Geometries), which is not served: only the geometry
// interfaces that the statistics entities and server use (points, linear rings, polygons).
namespace GeoAPI.Geometries
{
    /// <summary>
    /// A coordinate in two or three dimensions (Z is NaN when not set).
    /// </summary>
    public interface ICoordinate
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
    }

    /// <summary>
    /// A geometry made of coordinates.
    /// </summary>
    public interface IGeometry
    {
        /// <summary>
        /// The coordinates of the geometry, in order.
        /// </summary>
        ICoordinate[] Coordinates { get; }
    }

    /// <summary>
    /// A single point.
    /// </summary>
    public interface IPoint : IGeometry
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
    }

    /// <summary>
    /// A closed line string.
    /// </summary>
    public interface ILinearRing : IGeometry
    {
    }

    /// <summary>
    /// A polygon: its outer ring and any holes.
    /// </summary>
    public interface IPolygon : IGeometry
    {
        /// <summary>
        /// The outer ring.
        /// </summary>
        ILinearRing Shell { get; }

        /// <summary>
        /// The inner rings.
        /// </summary>
        ILinearRing[] Holes { get; }
    }
}
