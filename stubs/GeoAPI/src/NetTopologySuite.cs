// Stands in for NetTopologySuite 1.x (GisSharpBlog.NetTopologySuite), which is not served: the geometry
// classes the statistics server builds (coordinates, points, linear rings, polygons) hand on to
// NetTopologySuite 2 and carry the GeoAPI interfaces that the statistics entities hold.
using System.Linq;
using GeoAPI.Geometries;

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    /// <summary>
    /// A coordinate in two or three dimensions (Z is NaN when not set).
    /// </summary>
    public class Coordinate : global::NetTopologySuite.Geometries.CoordinateZ, ICoordinate
    {
        public Coordinate(double x, double y)
            : base(x, y, double.NaN)
        {
        }

        public Coordinate(double x, double y, double z)
            : base(x, y, z)
        {
        }

        double ICoordinate.X { get { return this.X; } set { this.X = value; } }
        double ICoordinate.Y { get { return this.Y; } set { this.Y = value; } }
        double ICoordinate.Z { get { return this.Z; } set { this.Z = value; } }

        /// <summary>
        /// A sequence that keeps the Z of the coordinates.
        /// </summary>
        internal static global::NetTopologySuite.Geometries.CoordinateSequence Sequence(params Coordinate[] coordinates)
        {
            return new global::NetTopologySuite.Geometries.Implementation.CoordinateArraySequence(coordinates, 3);
        }

        /// <summary>
        /// The coordinates of a geometry as GeoAPI coordinates.
        /// </summary>
        internal static ICoordinate[] Of(global::NetTopologySuite.Geometries.Geometry geometry)
        {
            return geometry.Coordinates.Select(c => c as ICoordinate ?? new Coordinate(c.X, c.Y, c.Z)).ToArray();
        }
    }

    /// <summary>
    /// A single point.
    /// </summary>
    public class Point : global::NetTopologySuite.Geometries.Point, IPoint
    {
        public Point(Coordinate coordinate)
            : base(Geometries.Coordinate.Sequence(coordinate), global::NetTopologySuite.Geometries.GeometryFactory.Default)
        {
        }

        ICoordinate[] IGeometry.Coordinates { get { return Geometries.Coordinate.Of(this); } }
    }

    /// <summary>
    /// A closed line string.
    /// </summary>
    public class LinearRing : global::NetTopologySuite.Geometries.LinearRing, ILinearRing
    {
        public LinearRing(Coordinate[] coordinates)
            : base(Geometries.Coordinate.Sequence(coordinates), global::NetTopologySuite.Geometries.GeometryFactory.Default)
        {
        }

        ICoordinate[] IGeometry.Coordinates { get { return Geometries.Coordinate.Of(this); } }
    }

    /// <summary>
    /// A polygon: its outer ring and any holes.
    /// </summary>
    public class Polygon : global::NetTopologySuite.Geometries.Polygon, IPolygon
    {
        public Polygon(LinearRing shell)
            : base(shell, global::NetTopologySuite.Geometries.GeometryFactory.Default)
        {
        }

        ICoordinate[] IGeometry.Coordinates { get { return Geometries.Coordinate.Of(this); } }

        ILinearRing IPolygon.Shell { get { return (ILinearRing)this.Shell; } }

        ILinearRing[] IPolygon.Holes { get { return this.Holes.Cast<ILinearRing>().ToArray(); } }
    }
}
