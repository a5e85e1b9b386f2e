/*
 * Lets NHibernate keep a point or polygon property in one text clob column. On save the value is
 * written as three-dimensional well-known text, and on load the text is parsed and rebuilt as the
 * GisSharpBlog Point or Polygon classes. The type reports itself immutable, so the copy, replace,
 * assemble and disassemble hooks hand back the same instance. Equality and hashing both compare
 * the written text.
 */
using System;
using System.Data.Common;
using System.Linq;
using NHibernate;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;
using GeoAPI.Geometries;
using NetTopologySuite.IO;
using Coordinate = GisSharpBlog.NetTopologySuite.Geometries.Coordinate;
using LinearRing = GisSharpBlog.NetTopologySuite.Geometries.LinearRing;
using Point = GisSharpBlog.NetTopologySuite.Geometries.Point;
using Polygon = GisSharpBlog.NetTopologySuite.Geometries.Polygon;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    /// <summary>
    /// Stores a point or polygon of the statistics entities as well-known text in one column, three
    /// dimensional where the geometry has a Z.
    /// </summary>
    public class GeometryType<T> : IUserType
        where T : class, IGeometry
    {
        #region IUserType Implementation
        /// <summary>
        /// One column only: NullSafeGet reads names[0] and NullSafeSet binds a single parameter, so
        /// this array must keep length one.
        /// </summary>
        public SqlType[] SqlTypes
        {
            get { return new SqlType[] { new StringClobSqlType() }; }
        }

        public Type ReturnedType
        {
            get { return typeof(T); }
        }

        public bool IsMutable
        {
            get { return false; }
        }

        /// <summary>
        /// The new modifier hides the inherited static Object.Equals(object, object), which is why
        /// the body qualifies the call. Two values are equal when they write the same text, so two
        /// nulls, or two values that are not geometries, compare equal.
        /// </summary>
        public new bool Equals(object x, object y)
        {
            return Object.Equals(Write(x), Write(y));
        }

        /// <summary>
        /// Hashes the same text Equals compares, so the two stay consistent; a null or non-geometry
        /// value hashes to 0.
        /// </summary>
        public int GetHashCode(object x)
        {
            string text = Write(x);
            return text == null ? 0 : text.GetHashCode();
        }

        public object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            return Read(NHibernateUtil.StringClob.NullSafeGet(rs, names[0], session) as string);
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            NHibernateUtil.StringClob.NullSafeSet(cmd, Write(value), index, session);
        }

        public object DeepCopy(object value)
        {
            return value;
        }

        public object Replace(object original, object target, object owner)
        {
            return original;
        }

        public object Assemble(object cached, object owner)
        {
            return cached;
        }

        public object Disassemble(object value)
        {
            return value;
        }
        #endregion // IUserType Implementation

        #region Private Methods
        /// <summary>
        /// Anything that is not a NetTopologySuite geometry, null included, becomes null, and
        /// NullSafeSet stores that as a database null; the 3 asks the writer for X, Y and Z.
        /// </summary>
        private static string Write(object value)
        {
            global::NetTopologySuite.Geometries.Geometry geometry = value as global::NetTopologySuite.Geometries.Geometry;
            return geometry == null ? null : new WKTWriter(3).Write(geometry);
        }

        /// <summary>
        /// Reads the text back into the geometry classes the entities are given.
        /// </summary>
        private static object Read(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return null;
            }

            global::NetTopologySuite.Geometries.Geometry geometry = new WKTReader().Read(text);
            // A polygon is rebuilt from its outer shell only, so interior rings are not carried
            // over; any other geometry becomes a Point at its first coordinate, e.g. POINT (1 2 3)
            // gives X 1, Y 2, Z 3.
            global::NetTopologySuite.Geometries.Polygon polygon = geometry as global::NetTopologySuite.Geometries.Polygon;
            if (polygon != null)
            {
                return new Polygon(new LinearRing(polygon.Shell.Coordinates.Select(ToCoordinate).ToArray()));
            }
            return new Point(ToCoordinate(geometry.Coordinate));
        }

        private static Coordinate ToCoordinate(global::NetTopologySuite.Geometries.Coordinate coordinate)
        {
            return new Coordinate(coordinate.X, coordinate.Y, coordinate.Z);
        }
        #endregion // Private Methods
    } // GeometryType<T>
} // LORVIVIO.Statistics.Domain.NHibernate namespace
