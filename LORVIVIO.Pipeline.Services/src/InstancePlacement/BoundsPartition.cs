using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.Services.InstancePlacement
{
    /// <summary>
    /// Grid over a container's extents in X and Y; each cell lists the collision primitives whose
    /// footprint reaches it, so a placement sample only tests the primitives of its own cell.
    /// </summary>
    public class BoundsPartition
    {
        #region Constants
        /// <summary>World size of a grid cell.</summary>
        private static readonly float CELL_SIZE = 16.0f;
        #endregion // Constants

        #region Member Data
        private readonly BoundingBox3f m_Extents;
        private readonly int m_Columns;
        private readonly int m_Rows;
        private readonly List<OptimisedPrimitive>[] m_Cells;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// An empty grid over the extents; with accurate rounding the grid takes in the whole
        /// units the extents touch, otherwise the extents rounded to the nearest unit.
        /// </summary>
        public BoundsPartition(BoundingBox3f extents, bool accurateRounding)
        {
            float minX = Round(extents.Min.X, accurateRounding, false);
            float minY = Round(extents.Min.Y, accurateRounding, false);
            float maxX = Round(extents.Max.X, accurateRounding, true);
            float maxY = Round(extents.Max.Y, accurateRounding, true);
            if (extents.IsEmpty)
            {
                minX = minY = maxX = maxY = 0.0f;
            }

            m_Extents = new BoundingBox3f(new Vector3f(minX, minY, 0.0f), new Vector3f(maxX, maxY, 0.0f));
            m_Columns = System.Math.Max(1, (int)System.Math.Ceiling((maxX - minX) / CELL_SIZE));
            m_Rows = System.Math.Max(1, (int)System.Math.Ceiling((maxY - minY) / CELL_SIZE));
            m_Cells = new List<OptimisedPrimitive>[m_Columns * m_Rows];
            for (int i = 0; i < m_Cells.Length; ++i)
                m_Cells[i] = new List<OptimisedPrimitive>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Put the primitives of the bounds into every cell their footprint reaches; with
        /// accurate rounding footprints grow to whole units so a sample on an edge finds them.
        /// </summary>
        public void AddBoundPrimitives(IEnumerable<OptimisedBound> bounds, bool accurateRounding)
        {
            foreach (OptimisedPrimitive primitive in bounds.SelectMany(b => b.Primitives))
            {
                int minColumn = Column(Round(primitive.BoundingBox.Min.X, accurateRounding, false));
                int maxColumn = Column(Round(primitive.BoundingBox.Max.X, accurateRounding, true));
                int minRow = Row(Round(primitive.BoundingBox.Min.Y, accurateRounding, false));
                int maxRow = Row(Round(primitive.BoundingBox.Max.Y, accurateRounding, true));
                for (int column = minColumn; column <= maxColumn; ++column)
                {
                    for (int row = minRow; row <= maxRow; ++row)
                        m_Cells[row * m_Columns + column].Add(primitive);
                }
            }
        }

        /// <summary>
        /// Order each cell's primitives from the highest down, so the first hit is the top surface.
        /// </summary>
        public void SortPartitions()
        {
            for (int i = 0; i < m_Cells.Length; ++i)
                m_Cells[i] = m_Cells[i].OrderByDescending(p => p.BoundingBox.Max.Z).ToList();
        }

        /// <summary>
        /// Find the highest primitive under a position's X and Y; on a hit the position's Z is set
        /// on it. Walls (primitives without a height at X and Y) are passed over.
        /// </summary>
        public bool TestCollision(Vector3f position, out OptimisedPrimitive primitive)
        {
            primitive = null;
            if (position.X < m_Extents.Min.X || position.X > m_Extents.Max.X ||
                position.Y < m_Extents.Min.Y || position.Y > m_Extents.Max.Y)
            {
                return (false);
            }

            float bestZ = float.MinValue;
            foreach (OptimisedPrimitive candidate in m_Cells[Row(position.Y) * m_Columns + Column(position.X)])
            {
                if (candidate.BoundingBox.Max.Z < bestZ)
                    break;
                if (candidate.Plane.Z == 0.0f || !Inside(candidate.Vertices, position.X, position.Y))
                    continue;

                float z = candidate.Plane.GetZCoordinate(position.X, position.Y);
                if (z > bestZ)
                {
                    bestZ = z;
                    primitive = candidate;
                }
            }

            if (primitive == null)
                return (false);
            position.Z = bestZ;
            return (true);
        }

        /// <summary>
        /// True when the primitive is level enough: its slope, in degrees from level, is at most
        /// maxSlope.
        /// </summary>
        public bool TestForRejection(float maxSlope, OptimisedPrimitive primitive)
        {
            Vector3f normal = primitive.Plane.GetNormal();
            float length = normal.Magnitude();
            if (length == 0.0f)
                return (false);
            double slope = System.Math.Acos(System.Math.Min(1.0, System.Math.Abs(normal.Z) / length)) * 180.0 / System.Math.PI;
            return (slope <= maxSlope);
        }
        #endregion // Controller Methods

        #region Private Methods
        private int Column(float x)
        {
            int column = (int)System.Math.Floor((x - m_Extents.Min.X) / CELL_SIZE);
            return (System.Math.Max(0, System.Math.Min(m_Columns - 1, column)));
        }

        private int Row(float y)
        {
            int row = (int)System.Math.Floor((y - m_Extents.Min.Y) / CELL_SIZE);
            return (System.Math.Max(0, System.Math.Min(m_Rows - 1, row)));
        }

        private static float Round(float value, bool accurateRounding, bool up)
        {
            if (!accurateRounding)
                return (BoundsProcessing.RoundNearest(value));
            return ((float)(up ? System.Math.Ceiling(value) : System.Math.Floor(value)));
        }

        /// <summary>
        /// True when (x, y) lies in the triangle's footprint, edges included.
        /// </summary>
        private static bool Inside(Vector3f[] vertices, float x, float y)
        {
            float d0 = Side(vertices[0], vertices[1], x, y);
            float d1 = Side(vertices[1], vertices[2], x, y);
            float d2 = Side(vertices[2], vertices[0], x, y);
            bool negative = d0 < 0.0f || d1 < 0.0f || d2 < 0.0f;
            bool positive = d0 > 0.0f || d1 > 0.0f || d2 > 0.0f;
            return (!(negative && positive));
        }

        private static float Side(Vector3f a, Vector3f b, float x, float y)
        {
            return ((b.X - a.X) * (y - a.Y) - (b.Y - a.Y) * (x - a.X));
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Entry of a bounds manifest: a container's collision file and its world extents.
    /// </summary>
    public class BoundsEntry
    {
        #region Properties
        public String CollisionFilename { get; private set; }
        public BoundingBox3f BoundingBox { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public BoundsEntry(String collisionFilename, BoundingBox3f boundingBox)
        {
            this.CollisionFilename = collisionFilename;
            this.BoundingBox = boundingBox;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        public XElement ToXElement(String name)
        {
            return (new XElement(name, new XAttribute("collision", this.CollisionFilename),
                ToXElement("Min", this.BoundingBox.Min), ToXElement("Max", this.BoundingBox.Max)));
        }

        /// <summary>
        /// Entry from a bounds manifest element.
        /// </summary>
        public static BoundsEntry FromXElement(XElement element)
        {
            return (new BoundsEntry((String)element.Attribute("collision"),
                new BoundingBox3f(ReadVector(element.Element("Min")), ReadVector(element.Element("Max")))));
        }
        #endregion // Controller Methods

        #region Private Methods
        private static XElement ToXElement(String name, Vector3f v)
        {
            return (new XElement(name, new XAttribute("x", v.X.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("y", v.Y.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("z", v.Z.ToString(CultureInfo.InvariantCulture))));
        }

        private static Vector3f ReadVector(XElement element)
        {
            return (new Vector3f(Single.Parse((String)element.Attribute("x"), CultureInfo.InvariantCulture),
                Single.Parse((String)element.Attribute("y"), CultureInfo.InvariantCulture),
                Single.Parse((String)element.Attribute("z"), CultureInfo.InvariantCulture)));
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Services.InstancePlacement namespace
