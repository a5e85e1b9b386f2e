/*
 * Models one grid region of a map: a named, coloured polygon of points with an active flag, parsed
 * from a grid element that Map.GetGridList supplies. Its Query nests the grid's id under the
 * parent map's Query, which in turn nests under the project. GetBugs appends the bugs command to
 * that path to list the bugs on this grid. Grids sort by Name through CompareTo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Xml;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Model.Bugstar.Common;
using LORVIVIO.Model.Bugstar.Organisation;

namespace LORVIVIO.Model.Bugstar.Game
{

    /// <summary>
    /// MapGrid class.
    /// </summary>
    public class MapGrid : BugstarObject, IComparable<MapGrid>
    {
        #region Properties
        /// <summary>
        /// REST query for this object.
        /// This is no stored because it forms a string each time and no GC is 
        /// normally wanted for that.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // This depends on Map.Query, and so on the map's Id and project. A grid is only
                // addressable once its parent map has been deserialised.
                BugstarQueryBuilder qb = 
                    new BugstarQueryBuilder(Connection.Config, Map.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", Commands.BUGSTAR_GRIDS, Id);
                return qb.ToQuery();
            }
        }
        /// <summary>
        /// Map this map region belongs to.
        /// </summary>
        public Map Map
        {
            get;
            protected set;
        }

        public String Name
        {
            get;
            protected set;
        }

        public Color Colour
        {
            get;
            protected set;
        }
        
        public bool Active
        {
            get;
            protected set;
        }

        /// <summary>
        /// Points of this map region.
        /// </summary>
        public List<Vector2f> Points
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        public MapGrid(Map map)
            : base(map.Connection)
        {
            this.Map = map;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Deserialise map grid data from XmlNode.
        /// </summary>
        public override void Deserialise(XmlNode node)
        {
            base.Deserialise(node);

            // Name is the only required element. Colour, active and points are optional: when they
            // are missing, Colour keeps the default Color, Active stays false and Points is empty.
            XmlNode nameNode = node.SelectSingleNode("name");
            if (nameNode == null)
                throw new ArgumentException(String.Format("Name node missing for map (id: {0}).", Id));
            this.Name = nameNode.InnerText;

            XmlNode colourNode = node.SelectSingleNode("colour");
            if (colourNode != null)
            {
                // The colour is a signed 32-bit ARGB integer with alpha in the top byte. For
                // example, -16776961 is 0xFF0000FF, giving A 255, R 0, G 0, B 255. The masks keep
                // each byte correct even though shifting a negative number fills with sign bits. A
                // value above Int32.MaxValue throws OverflowException, so opaque colours must be
                // written as negative numbers.
                int colourInt = int.Parse(colourNode.InnerText);
                Color colour = new Color();
                colour.A = (Byte)((colourInt >> 24) & 0xFF);
                colour.R = (Byte)((colourInt >> 16) & 0xFF);
                colour.G = (Byte)((colourInt >> 8) & 0xFF);
                colour.B = (Byte)((colourInt) & 0xFF);
                this.Colour = colour;
            }

            XmlNode activeNode = node.SelectSingleNode("active");
            if (activeNode != null)
            {
                this.Active = Boolean.Parse(activeNode.InnerText);
            }

            // Points is replaced, not appended to, so deserialising again starts fresh. Each
            // points element is one vertex, taken in document order. An entry missing x or y is
            // skipped without error, which only shortens the polygon.
            this.Points = new List<Vector2f>();
            XmlNodeList pointsNode = node.SelectNodes("points");
            foreach (XmlNode point in pointsNode)
            {
                XmlNode xNode = point.SelectSingleNode("x");
                XmlNode yNode = point.SelectSingleNode("y");
                if (xNode != null && yNode != null)
                {
                    this.Points.Add(new Vector2f(float.Parse(xNode.InnerText, System.Globalization.CultureInfo.InvariantCulture), float.Parse(yNode.InnerText, System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
        }

        /// <summary>
        /// Return all bugs assigned to this grid.
        /// </summary>
        public List<Bug> GetBugs()
        {
            // Fetches only the Id field of each bug; use the overload to request more fields.
            return GetBugs("Id");
        }

        /// <summary>
        /// Return all bugs assigned to this grid.
        /// </summary>
        /// <param name="fields">comma-separated list of field names</param>
        public List<Bug> GetBugs(String fields)
        {
            // Unlike Map.GetGridList, this method has no try block, so connection and XML errors
            // reach the caller. A null stream gives an empty list.
            List<Bug> bugs = new List<Bug>();
            BugstarQueryBuilder qb = 
                new BugstarQueryBuilder(Connection.Config, Query);
            qb.RelativeQuery = Commands.BUGSTAR_BUGS;
            qb.Parameters.Add("fields", fields);
            BugstarQuery query = qb.ToQuery();

            using (Stream httpStream = Connection.RunQuery(query))
            {
                if (null != httpStream)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(httpStream);

                    XmlNodeList bugNodes = doc.SelectNodes("/bugs/bug");
                    foreach (XmlNode bugNode in bugNodes)
                    {
                        // Bugs are created against the parent map's project, because a grid holds
                        // no project of its own.
                        Bug bug = new Bug(this.Map.Project);
                        bug.Deserialise(bugNode);
                        bugs.Add(bug);
                    }
                }
            }
            return bugs;
        }
        #endregion // Controller Methods

        #region IComparable implementation
        public int CompareTo(MapGrid other)
        {
            if (other == null)
                return (1);

            // Name is only set by Deserialise, so comparing a grid that was never deserialised
            // throws NullReferenceException. The comparison uses the culture-sensitive
            // String.CompareTo.
            return (this.Name.CompareTo(other.Name));
        }
        #endregion // IComparable implementation
    }

} // LORVIVIO.Model.Bugstar.Game
