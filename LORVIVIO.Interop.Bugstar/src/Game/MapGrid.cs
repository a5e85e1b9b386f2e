using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Attributes;
using LORVIVIO.Interop.Bugstar.Common;

namespace LORVIVIO.Interop.Bugstar.Game
{
    /// <summary>
    /// Represents a single world grid; a mission space for map area, 
    /// i.e. an area where it makes sense to have a cut-scene that teleports
    /// the player and streams in the set of peds/cars/props for that area
    /// </summary>
    public class MapGrid : LORVIVIO.Interop.Bugstar.Common.BugstarObject, IComparable<MapGrid>, IEquatable<MapGrid>
    {

        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        public MapGrid(Map map)
            : base(map.Connection)
        {
            // Map supplies the parent query for Query and the project passed to every Bug built
            // from this grid.
            this.Map = map;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElement"></param>
        public MapGrid(Map map, XElement xmlElement)
            : this(map)
        {
            // The chained constructor runs first, so Connection and Map are set before any XML is
            // read.
            this.Deserialise(xmlElement);
        }

        #endregion

        #region Properties

        /// <summary>
        /// 
        /// </summary>
        public bool Active { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public Color Colour { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public Map Map { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public List<Vector2f> Points { get; protected set; }

        /// <summary>
        /// 
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // Grid queries are built relative to the owning map's query, adding "Grids/{Id}"
                // under it.
                BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Map.Query);
                qb.RelativeQuery = String.Format("{0}/{1}", "Grids", this.Id);
                return (qb.ToQuery());
            }
        }

        /// <summary>
        /// Store the centre of the grid; calculated when the grid is deserialised
        /// </summary>
        public Point Centre { get; private set; }

        #endregion

        #region IComparable<G,E> Interface Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(MapGrid other)
        {
            // A null grid sorts before any grid. Name is set only by Deserialise, so a grid made
            // with the map-only constructor has a null Name and comparing it throws.
            if (null == other)
                return (1);
            return (this.Name.CompareTo(other.Name));
        }

        #endregion // IComparable<G,E> Interface Methods

        #region IEquatable<G> Interface Methods

        /// <summary>
        /// See http://msdn.microsoft.com/en-gb/library/ms131187.aspx
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(MapGrid other)
        {
            // Equality is whatever BugstarObject defines; Name, Points and Colour take no part
            // here.
            return (base.Equals(other));
        }

        #endregion // IEquatable<MapGrid> Interface Methods

        #region Retrieveal Methods

        /// <summary>
        /// Retrieves bugs which are found within the bounds of this grid. (Some assets eg cars/props/vfx/peds
        /// can be flagged up as belonging to a grid sometimes - this isn't taken into account).  
        /// Note that there will be a lot of data required for this so retrieve as few fields as possible.
        /// The fields of interest can be passed in using the optional parameter.
        /// If no parameter is used then only the Id is returned. (which results in a much shorter query)
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public List<Bug> GetBugs()
        {
            // Asking for Id alone keeps the response as short as possible.
            return GetBugs("Id");
        }
        public List<Bug> GetBugs(string fields)
        {
            List<Bug> bugs = new List<Bug>();

            BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Query);
            qb.RelativeQuery = "Bugs";
            // The fields string is sent as given, as a comma-separated list of field names.
            qb.Parameters.Add("fields", fields);

            BugstarQuery query = qb.ToQuery();
            XDocument doc = this.Connection.RunQueryWithXmlResult(query);
            // Only bug elements directly under the root bugs element are read.
            foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
            {
                Bug bug = new Bug(this.Map.Project, element);
                bugs.Add(bug);
            }

            return bugs;
        }
        public List<Bug> GetBugs(IEnumerable<BugField> fields)
        {
            // Each field goes through its BugstarData attribute; a field without one adds an empty
            // entry, e.g. ",Id".
            String fieldsString = String.Join(",", fields.Select(item => item.GetBugstarData()));
            return GetBugs(fieldsString);
        }

        /// <summary>
        /// Retrieves bugs which are found within the bounds of this grid asynchronously (See GetBugs above).
        /// This method hides all of the pagination logic which is against bugstars session because it
        /// returns a maximum of 2000 items per session.
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<Bug>> GetBugsAsync(String fields)
        {
            List<Bug> bugs = new List<Bug>();
            // Pages are zero-based: page 0 is requested first, then 1, 2 and so on.
            int currentPage = 0;

            BugstarQueryBuilder qb = new BugstarQueryBuilder(this.Query);
            qb.RelativeQuery = "Bugs";
            qb.Parameters.Add("fields", fields);
            qb.Parameters.Add("page", currentPage.ToString());
            // Each request asks for at most 1000 bugs.
            qb.Parameters.Add("pageSize", 1000.ToString());

            bool keepProcessing = true;
            while (keepProcessing)
            {
                BugstarQuery query = qb.ToQuery();
                // The loop stops unless the response shows more pages; a response with no
                // totalPages attribute ends it after one request.
                keepProcessing = false;

                // With ConfigureAwait(false) the rest of the loop may run on a thread-pool thread,
                // not the caller's.
                XDocument doc = await this.Connection.RunQueryWithXmlResultAsync(query).ConfigureAwait(false);
                foreach (XElement element in doc.XPathSelectElements("bugs/bug"))
                {
                    Bug bug = new Bug(this.Map.Project, element);
                    bugs.Add(bug);
                }

                // The root must be named bugs; without it Element returns null and reading the
                // attribute throws.
                XAttribute totalPagesAttr = doc.Element("bugs").Attribute("totalPages");
                if (totalPagesAttr != null)
                {
                    int totalPages = int.Parse(totalPagesAttr.Value);
                    // Example: totalPages 3 gives requests for pages 0, 1 and 2, then the loop
                    // stops.
                    if ((currentPage + 1) < totalPages)
                    {
                        currentPage++;
                        // Only the page parameter changes between requests; fields and pageSize
                        // stay the same.
                        qb.Parameters["page"] = currentPage.ToString();
                        keepProcessing = true;
                    }
                }
            }
            return (bugs);
        }
        public System.Threading.Tasks.Task<List<Bug>> GetBugsAsync(IEnumerable<BugField> fields)
        {
            String fieldsString = String.Join(",", fields.Select(item => item.GetBugstarData()));
            return GetBugsAsync(fieldsString);
        }

        /// <summary>
        /// Returns the Point that best denotes the centre of the grid which
        /// could be passed as a teleport to a position on a mission. The bugstar
        /// query doesn't return this information so it needs to be calculated.
        /// </summary>
        /// <returns></returns>
        public Point GridCentre()
        {
            // (0,0) is read as "not yet calculated", so a grid whose centre really is the origin,
            // or that has no points, is recalculated on every call.
            if ((this.Centre.X == 0.0) && (this.Centre.Y == 0.0))
                this.CalculateGridCenter();

            return (this.Centre);
        }

        #endregion // Retrieveal Methods

        #region BugstarObject Virtual Method Overrides

        /// <summary>
        /// 
        /// </summary>
        /// <param name="node"></param>
        protected override void Deserialise(System.Xml.Linq.XElement node)
        {
            // The base fields come first so Id is available for the error message below.
            base.Deserialise(node);

            // Deserialise the map grid information
            XElement mapGridNameElem = node.Element("name");
            // Name is the only required element; colour, active and points are optional and keep
            // their defaults when absent.
            if (null == mapGridNameElem)
                throw new ArgumentException(String.Format("Name node missing for map (id: {0}).", this.Id));
            this.Name = mapGridNameElem.Value;

            XElement coloursElem = node.Element("colour");
            if (null != coloursElem)
            {
                // The colour is one packed ARGB integer, e.g. -16776961 (0xFF0000FF) gives A 255,
                // R 0, G 0, B 255.
                int colourInt = int.Parse(coloursElem.Value);
                Color colour = new Color
                {
                    A = (byte)(colourInt >> 24 & 255),
                    R = (byte)(colourInt >> 16 & 255),
                    G = (byte)(colourInt >> 8 & 255),
                    B = (byte)(colourInt & 255)
                };
                this.Colour = colour;
            }

            XElement activeElem = node.Element("active");
            if (null != activeElem)
            {
                this.Active = Boolean.Parse(activeElem.Value);
            }

            // Points is replaced on every deserialisation. Each points element holds one x/y pair;
            // entries missing either coordinate are skipped.
            this.Points = new List<Vector2f>();
            IEnumerable<XElement> pointHolderElems = node.Elements("points");
            foreach (XElement pointHolderElem in pointHolderElems)
            {
                XElement xElem = pointHolderElem.Element("x");
                XElement yElem = pointHolderElem.Element("y");
                if ((null != xElem) && (null != yElem))
                {
                    Vector2f p = new Vector2f(float.Parse(xElem.Value, CultureInfo.InvariantCulture), float.Parse(yElem.Value, CultureInfo.InvariantCulture));
                    this.Points.Add(p);
                }
            }

            // Calculate the grid centre
            CalculateGridCenter();
        }

        #endregion // BugstarObject Virtual Method Overrides

        #region Private methods

        /// <summary>
        /// Calculates the mid point of the bounding rectangle of the grid
        /// taking into account any points out side of the main region.
        /// </summary>
        private void CalculateGridCenter()
        {
            // Union of Rect.Empty with the first point gives a zero-size rect at that point, and
            // later points grow it.
            Rect gridBounds = Rect.Empty;
            if (Points.Any())
            {
                foreach (Vector2f point in Points)
                {
                    gridBounds.Union(new Point(point.X, point.Y));
                }

                // Example: points (0,0), (10,4) and (2,8) give bounds X 0, Y 0, width 10, height
                // 8, so the centre is (5,4).
                Centre = new Point(gridBounds.X + (gridBounds.Width / 2),
                    gridBounds.Y + (gridBounds.Height / 2));
            }
            else
            {
                // With no points the centre falls back to the origin.
                Centre = new Point(0, 0);
            }
        }

        #endregion // Private methods
    }

} // LORVIVIO.Interop.Bugstar.Game namespace
