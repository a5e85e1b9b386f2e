using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar.Search
{
    /// <summary>
    /// This class represents a Graph that we have access to on the Bugstar web service.
    /// </summary>
    public class Graph : BugstarObject
    {
        #region Members
        private static readonly string LOG_CTX = "Bugstar:Graph";
        #endregion  // Members

        #region Properties
        /// <summary>
        /// Bugstar REST query for this graph.
        /// </summary>
        public override IRestQuery Query
        {
            get
            {
                // Gives "<user query>/Graphs/<id>".
                return new BugstarQueryBuilder(User.Query)
                {
                    RelativeQuery = String.Format("{0}/{1}", Commands.BugstarGraphs, this.Id)
                }.ToQuery();
            }
        }

        /// <summary>
        /// Gets the user this graph belongs to
        /// </summary>
        public User User
        {
            get;
            protected set;
        }

        /// <summary>
        /// This properties stores the name of the graph
        /// </summary>
        public string Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// This properties stores the description of the graph
        /// </summary>
        public string Description
        {
            get;
            protected set;
        }

        /// <summary>
        /// Graph X axis title
        /// </summary>
        public string XAxisTitle
        {
            get;
            protected set;
        }

        /// <summary>
        /// Graph Y axis title
        /// </summary>
        public string YAxisTitle
        {
            get;
            protected set;
        }

        /// <summary>
        /// Graph type
        /// </summary>
        public GraphType GraphType
        {
            get;
            protected set;
        }

        /// <summary>
        /// Grouped field
        /// </summary>
        public string GroupedField
        {
            get;
            protected set;
        }

        /// <summary>
        /// Data points the graph possesses
        /// </summary>
        public List<KeyValuePair<string, int>> DataPoints
        {
            // Each read runs a fresh REST query and builds a new list. Cache the result when it is
            // used more than once.
            get
            {
                return GetDataPointsList();
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="user"></param>
        public Graph(User user)
            : base(user.Connection)
        {
            this.User = user;
        }
        #endregion // Constructor(s)

        #region Methods
        public override void Deserialise(XmlNode node)
        {
            // Parse the basic properties via the base class
            base.Deserialise(node);

            XmlNode nameNode = node.SelectSingleNode("name");
            if (null == nameNode)
            {
                // A graph without a name fails the whole parse.
                throw (new ArgumentException("Name node missing for search."));
            }
            Name = nameNode.InnerText;

            XmlNode descriptionNode = node.SelectSingleNode("description");
            if (null != descriptionNode)
            {
                Description = descriptionNode.InnerText;
            }

            XmlNode xAxisTitleNode = node.SelectSingleNode("xAxisTitle");
            if (null != xAxisTitleNode)
            {
                XAxisTitle = xAxisTitleNode.InnerText;
            }

            XmlNode yAxisTitleNode = node.SelectSingleNode("yAxisTitle");
            if (null != yAxisTitleNode)
            {
                YAxisTitle = yAxisTitleNode.InnerText;
            }

            XmlNode graphTypeNode = node.SelectSingleNode("graphType");
            if (null != graphTypeNode)
            {
                // Maps the service's graph type text to GraphType. When the node is absent, the
                // default value is kept.
                switch (graphTypeNode.InnerText)
                {
                    case "pieGraph":
                        this.GraphType = GraphType.Pie;
                        break;

                    case "barGraph":
                        this.GraphType = GraphType.Bar;
                        break;

                    case "columnGraph":
                        this.GraphType = GraphType.Column;
                        break;

                    case "dataScreen":
                        this.GraphType = GraphType.DataScreen;
                        break;

                    default:
                        // An unknown type stops deserialisation here, so groupField is not read.
                        throw (new ArgumentException("Unsupported search type encountered."));
                }
            }

            XmlNode groupedFieldNode = node.SelectSingleNode("groupField");
            if (null != groupedFieldNode)
            {
                GroupedField = groupedFieldNode.InnerText;
            }
        }
        #endregion // Methods

        #region Static methods
        /// <summary>
        /// Gets graph using a id and user
        /// </summary>
        /// <param name="id">Graph id</param>
        /// <param name="user">User that the id is related to</param>
        /// <returns></returns>
        public static Graph GetGraphById(User user, uint id)
        {
            // Returns null when nothing comes back, the root is not "graph", or an exception is
            // logged.
            Graph graph = null;

            try
            {
                // Build the query
                BugstarQueryBuilder bqb = new BugstarQueryBuilder(user.Query);
                bqb.RelativeQuery = String.Format("{0}/{1}", Common.Commands.BugstarGraphs, id);
                BugstarQuery bq = bqb.ToQuery();

                // Run the query
                using (Stream s = user.Connection.RunQuery(bq))
                {
                    if (null != s)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(s);
                        XmlNode graphNode = xmlDoc.SelectSingleNode("/graph");
                        if (null != graphNode)
                        {
                            graph = new Graph(user);
                            graph.Deserialise(graphNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The id in this message is the graph id.
                BugstarConnection.Log.ExceptionCtx(
                    LOG_CTX, ex, "Unhandled exception while getting information for user id: {0}.", id);
            }

            return graph;
        }
        #endregion  // Static methods

        #region Private methods
        /// <summary>
        /// Reworks the returned graph data points from the webservice into something more usable.
        /// </summary>
        /// <returns>A list containing the data points with keys representing the name of the data point and the values being their count</returns>
        private List<KeyValuePair<string, int>> GetDataPointsList()
        {
            // On failure the list holds only the points parsed before the error, possibly none.
            List<KeyValuePair<string, int>> data = new List<KeyValuePair<string, int>>();

            try
            {
                // Build the query
                BugstarQueryBuilder bqb = new BugstarQueryBuilder(Query);
                // Relative to this graph's own query: "<user query>/Graphs/<id>/DataPoints".
                bqb.RelativeQuery = String.Format("{0}", Common.Commands.BugstarDatapoints);
                BugstarQuery bq = bqb.ToQuery();

                // Run the query
                using (Stream s = Connection.RunQuery(bq))
                {
                    if (null != s)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(s);

                        // The relative path only matches when the reply's root element is
                        // "dataPoints". Any other root gives an empty list.
                        XmlNodeList dataPoints = xmlDoc.SelectNodes("dataPoints/dataPoint");
                        foreach (XmlNode point in dataPoints)
                        {
                            XmlNode keyNode = point.SelectSingleNode("key");
                            // A point without a key is listed as "N/A" instead of being skipped.
                            string key = (null == keyNode) ? "N/A" : keyNode.InnerText;

                            XmlNode countNode = point.SelectSingleNode("count");
                            // A missing count is 0. A non-numeric count throws and ends the loop
                            // through the catch below.
                            int count = (null == countNode) ? 0 : int.Parse(countNode.InnerText);

                            data.Add(new KeyValuePair<string, int>(key, count));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex,
                    "Unhandled exception while getting the list of data points for graph '{0}' (id: {1}).",
                    this.Name, this.Id);
            }

            return (data);
        }
	#endregion // Private methods
    }
}
