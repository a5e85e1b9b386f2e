using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;


using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.GraphML.Util;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Graph element representation.
    /// </summary>
    public class Graph : IGraph, IGraphCollectionContainer, IElement,
        INodeOwner, IHasData, ISerialisable
    {
        #region Member Data
        /// <summary>
        /// The Data property returns a copy, so this list can only be changed inside the class.
        /// </summary>
        protected List<Data> m_Data;
        /// <summary>
        /// Nodes are keyed by QualifiedID, so a duplicate qualified id in one graph keeps only the
        /// first node.
        /// </summary>
        private Dictionary<String, Node> m_nodes;
        /// <summary>
        /// Edges are a list, so duplicate ids or repeated source and target pairs are all kept.
        /// </summary>
        private List<Edge> m_edges;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Unique id.
        /// </summary>
        public String ID
        {
            get;
            private set;
        }

        /// <summary>
        /// Qualified unique id.
        /// </summary>
        public String QualifiedID
        {
            get;
            private set;
        }

        public EdgeDefaultType EdgeType
        {
            get;
            private set;
        }

        /// <summary>
        /// Parent graph collection.
        /// </summary>
        public GraphCollection Container
        {
            get;
            protected set;
        }

        /// <summary>
        /// Parent owner node.
        /// </summary>
        public Node Owner
        {
            get;
            protected set;
        }

        public bool IsNested
        {
            get
            {
                // A graph is nested exactly when it was built with an owning node.
                return (null != this.Owner);
            }
        }

        /// <summary>
        /// Data instances.
        /// </summary>
        public Data[] Data
        {
            get { return m_Data.ToArray(); }
        }

        /// <summary>
        /// Shared by every graph and by Data and Attribute parsing; created once in the static
        /// constructor.
        /// </summary>
        internal static IUniversalLog Log
        {
            get;
            private set;
        }

        private static IUniversalLogTarget LogFile
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id"></param>
        public Graph(GraphCollection container, String id, EdgeDefaultType edgeDefault)
            : this(container, null, id, edgeDefault)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id"></param>
        public Graph(GraphCollection container, Node owner, String id, EdgeDefaultType edgeDefault)
        {
            // Top-level graph ID keeps the first id token, unlike Element, which keeps the last.
            this.Reset();
            String[] idTokens = Util.GraphML.SplitId(id);
            Debug.Assert(idTokens.Length >= 1,
                "Unexpected qualified ID.");
            this.ID = idTokens[0];
            this.Container = container;
            this.QualifiedID = Util.GraphML.TrimId(id);
            this.Owner = owner;
            this.EdgeType = edgeDefault;
        }

        /// <summary>
        /// Constructor to parse from an XmlReader.
        /// </summary>
        /// <param name="reader"></param>
        public Graph(GraphCollection container, XmlReader reader)
            : this(container, null, reader)
        {
        }

        /// <summary>
        /// Constructor to parse from an XmlReader.
        /// </summary>
        /// <param name="reader"></param>
        public Graph(GraphCollection container, Node owner, XmlReader reader)
        {
            // Container must be set before parsing, since child Data parsing resolves keys through
            // it.
            this.Reset();
            this.Container = container;
            this.Owner = owner;
            Util.Xml.ValidateXmlParse(this.ParseGraph, reader);
            // Nested validation runs after the parse so it sees the finished ID and contents.
            Util.GraphML.ValidateNestedGraph(this);
        }

        /// <summary>
        /// Hook up the library/tool log.
        /// </summary>
        static Graph()
        {
            Graph.Log = LogFactory.CreateUniversalLog("GraphML");
            Graph.LogFile = LogFactory.CreateUniversalLogFile(Graph.Log);
        }
        #endregion // Constructor(s)

        #region Queries
        /// <summary>
        /// Return list of nodes in this graph.
        /// </summary>
        /// <param name="graph"></param>
        /// <returns></returns>
        public IEnumerable<Node> Nodes()
        {
            List<Node> nodes = new List<Node>();
            nodes.AddRange(this.m_nodes.Values);

            // Returns a snapshot array, so callers may iterate while the graph changes.
            return (nodes.ToArray());
        }

        /// <summary>
        /// Return list of nodes within this graph, including nested graphs nodes.
        /// </summary>
        public IEnumerable<Node> AllNodes()
        {
            List<Node> nodes = new List<Node>();
            // Depth-first: each node is followed at once by all nodes of its nested graph, at any
            // depth.
            foreach (Node n in this.m_nodes.Values)
            {
                nodes.Add(n);

                if (null != n.NestedGraph)
                {
                    nodes.AddRange(n.NestedGraph.AllNodes());
                }
            }

            return (nodes.ToArray());
        }

        /// <summary>
        /// Return whether this graph has a particular node, by unique ID (no nested graphs).
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool HasNode(String id)
        {
            IEnumerable<Node> nodes = this.Nodes();
            // Matches on the qualified id through AreIDsEqual, not on the short ID.
            return (nodes.Where(n =>
                Util.GraphML.AreIDsEqual(n.QualifiedID, id)).Count() > 0);
        }

        public bool HasAnyNode(String id)
        {
            IEnumerable<Node> nodes = this.AllNodes();
            return (nodes.Where(n =>
                Util.GraphML.AreIDsEqual(n.QualifiedID, id)).Count() > 0);
        }

        /// <summary>
        /// Return a node from this graph, by ID (no nested graphs).
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public Node GetNode(String id)
        {
            IEnumerable<Node> nodes = this.Nodes();
            IEnumerable<Node> foundNodes =
                nodes.Where(n => Util.GraphML.AreIDsEqual(n.QualifiedID, id));
            // Returns null both when nothing matches and when more than one node matches.
            if (1 == foundNodes.Count())
            {
                return (foundNodes.First());
            }
            
            return (null);
        }

        /// <summary>
        /// Return list of edges in this graph, excluding nested graphs edges.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Edge> Edges()
        {
            return (this.m_edges.ToArray());
        }

        /// <summary>
        /// Return list of edges in this graph, including nested graphs edges.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Edge> AllEdges()
        {
            List<Edge> edges = new List<Edge>();
            IEnumerable<Node> nodes = this.Nodes();
            // Direct edges come first, then edges of each nested graph.
            foreach (Edge e in this.m_edges)
            {
                edges.Add(e);
            }

            // Only direct nodes are visited; each nested AllEdges recurses into deeper graphs,
            // so every edge is added once.
            foreach (Node n in nodes)
            {
                if (null != n.NestedGraph)
                {
                    edges.AddRange(n.NestedGraph.AllEdges());
                }
            }
            return (edges.ToArray());
        }

        /// <summary>
        /// Return whether a particular Edge is in this graph.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool HasEdge(String id)
        {
            IEnumerable<Edge> edges = this.Edges();
            return (edges.Where(e =>
                Util.GraphML.AreIDsEqual(e.ID, id)).Count() > 0);
        }

        /// <summary>
        /// Return whether a particular Edge is in this graph.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool HasEdge(String source, String target)
        {
            IEnumerable<Edge> edges = this.Edges();
            // Compares qualified ids with ==, unlike the id lookups that use AreIDsEqual, and
            // assumes every edge has non-null Source and Target.
            return (edges.Where(e =>
                e.Source.QualifiedID == source && e.Target.QualifiedID == target).Count() > 0);
        }

        /// <summary>
        /// Return whether a particular Edge is in this graph.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool HasEdge(Node source, Node target)
        {
            IEnumerable<Edge> edges = this.Edges();
            // Compares node references, not ids.
            return (edges.Where(e =>
                e.Source == source && e.Target == target).Count() > 0);
        }

        /// <summary>
        /// Return whether a particular Edge is in this graph, including nested graphs.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool HasAnyEdge(String id)
        {
            IEnumerable<Edge> edges = this.AllEdges();
            return (edges.Where(e =>
                Util.GraphML.AreIDsEqual(e.ID, id)).Count() > 0);
        }

        /// <summary>
        /// Return whether a particular Edge is in this graph, including nested graphs.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool HasAnyEdge(String source, String target)
        {
            IEnumerable<Edge> edges = this.AllEdges();
            return (edges.Where(e =>
                e.Source.QualifiedID == source && e.Target.QualifiedID == target).Count() > 0);
        }

        /// <summary>
        /// Return whether a particular Edge is in this graph, including nested graphs.
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool HasAnyEdge(Node source, Node target)
        {
            IEnumerable<Edge> edges = this.AllEdges();
            return (edges.Where(e =>
                e.Source == source && e.Target == target).Count() > 0);
        }

        /// <summary>
        /// Return an edge within this graph by ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Edge GetEdge(String id)
        {
            IEnumerable<Edge> edges = this.Edges();
            IEnumerable<Edge> foundEdges =
                edges.Where(e => Util.GraphML.AreIDsEqual(e.ID, id));
            // An ambiguous id, matching several edges, yields null just like no match.
            if (1 == foundEdges.Count())
            {
                return (foundEdges.First());
            }

            return (null);
        }

        /// <summary>
        /// Return an edge within this graph by source and target ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Edge GetEdge(String source, String target)
        {
            IEnumerable<Edge> edges = this.Edges();
            IEnumerable<Edge> foundEdges =
                edges.Where(e => Util.GraphML.AreIDsEqual(e.Source.QualifiedID, source) &&
                    Util.GraphML.AreIDsEqual(e.Target.QualifiedID, target));
            // Parallel edges between the same source and target make this return null.
            if (1 == foundEdges.Count())
            {
                return (foundEdges.First());
            }

            return (null);
        }

        /// <summary>
        /// Return an edge within this graph by source and target.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Edge GetEdge(Node source, Node target)
        {
            IEnumerable<Edge> edges = this.Edges();
            IEnumerable<Edge> foundEdges = 
                edges.Where(e => e.Source == source && e.Target == target);
            if (1 == foundEdges.Count())
            {
                return (foundEdges.First());
            }

            return (null);
        }

        /// <summary>
        /// Return an edge within this graph or any nested graph by ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Edge GetAnyEdge(String id)
        {
            IEnumerable<Edge> edges = this.AllEdges();
            IEnumerable<Edge> foundEdges = 
                edges.Where(e => Util.GraphML.AreIDsEqual(e.ID, id));
            // An ambiguous id, matching several edges at any depth, yields null just like no
            // match.
            if (1 == foundEdges.Count())
            {
                return (foundEdges.First());
            }

            return (null);
        }

        /// <summary>
        /// Return an edge within this graph or any nested graph by source and target ID.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Edge GetAnyEdge(String source, String target)
        {
            IEnumerable<Edge> edges = this.AllEdges();
            IEnumerable<Edge> foundEdges =
                edges.Where(e => Util.GraphML.AreIDsEqual(e.Source.QualifiedID, source) &&
                    Util.GraphML.AreIDsEqual(e.Target.QualifiedID, target));
            if (1 == foundEdges.Count())
            {
                return (foundEdges.First());
            }

            return (null);
        }

        /// <summary>
        /// Return an edge within this graph or any nested graph by source and target.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Edge GetAnyEdge(Node source, Node target)
        {
            IEnumerable<Edge> edges = this.AllEdges();
            IEnumerable<Edge> foundEdges =
                edges.Where(e => e.Source == source && e.Target == target);
            if (1 == foundEdges.Count())
            {
                return (foundEdges.First());
            }

            return (null);
        }
        #endregion // Queries

        #region Protected Methods
        /// <summary>
        /// Construct internal state.
        /// </summary>
        protected void Reset()
        {
            // Called first by every constructor so queries never see null collections.
            this.m_nodes = new Dictionary<String, Node>();
            this.m_edges = new List<Edge>();
            this.m_Data = new List<Data>();
        }
        #endregion // Protected Methods

        #region Private Methods
        /// <summary>
        /// Parse Graph element from XML reader.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseGraph(XmlReader reader)
        {
            // 1. Move into the start-tag, Element.
            // <graph id="g" edgedefault="undirected">
            reader.Read();

            // The reader is expected to sit on a graph start tag after Read; otherwise the graph
            // stays empty with null ids.
            Debug.Assert(0 == String.Compare(Util.Xml.ELEMENT_GRAPH, reader.Name),
                "Unexpected XML node.");
            if (0 != String.Compare(Util.Xml.ELEMENT_GRAPH, reader.Name))
            {
                LogXmlInfo.Error(Graph.Log, reader,
                    "Unexpected XML node <{0}>.", reader.Name);
                return;
            }
            // An empty graph tag has no children, so only its attributes are read.
            if (reader.IsEmptyElement)
            {
                this.ParseGraphAttributes(reader);
                return;
            }
            // Attributes must be read before ReadStartElement leaves the start tag.
            this.ParseGraphAttributes(reader);

            // 2. Move past start tag and read Graph element type, e.g. nodes,
            //    edges, data, etc.
            reader.ReadStartElement();
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                if (String.Compare(reader.Name, Util.Xml.ELEMENT_GRAPH_NODE) == 0)
                {
                    // The Node constructor consumes its whole element, so the loop can continue at
                    // the next sibling.
                    Node n = new Node(this, reader);
                    // The duplicate is still built and parsed, so its nested content is read, but
                    // it is then dropped.
                    if (!this.m_nodes.ContainsKey(n.QualifiedID))
                    {
                        this.m_nodes.Add(n.QualifiedID, n);
                    }
                    else
                    {
                        LogXmlInfo.Warning(Graph.Log, reader,
                            "Node '{0}' already added to node collection.  Ignoring.",
                            n.ID);
                    }
                    continue;
                }
                if (String.Compare(reader.Name, Util.Xml.ELEMENT_GRAPH_EDGE) == 0)
                {
                    Edge e = new Edge(this, reader);
                    this.m_edges.Add(e);
                    continue;
                }
                if (String.Compare(reader.Name, Util.Xml.ELEMENT_GRAPH_HYPEREDGE) == 0)
                {
                    // GraphML supports hyperedges, however we aren't going to.
                    LogXmlInfo.Warning(Graph.Log, reader,
                        "Graph has hyperedges.  Hyperedges are not supported.");
                    // Hyperedges are skipped whole so the reader lands on the next sibling.
                    Util.Xml.ParseSkip(reader);
                    continue;
                }
                if (String.Compare(reader.Name, Util.Xml.ELEMENT_NODE_DATA) == 0)
                {
                    this.m_Data.Add(new Data(this, reader));
                    continue;
                }
                    
                // Any other child, such as desc, is skipped without warning.
                Util.Xml.ParseSkip(reader);
            }

            // 3. Read end tag.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Parse graph ID and edge type.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseGraphAttributes(XmlReader reader)
        {
            String id = reader.GetAttribute(Util.Xml.ATTR_ELEMENT_ID);
            // For a graph with no id attribute, SplitId receives null.
            String[] idTokens = Util.GraphML.SplitId(id);
            Debug.Assert(idTokens.Length >= 1,
                "Unexpected qualified ID.");
            this.ID = idTokens[0];
            this.QualifiedID = Util.GraphML.TrimId(id);

            String edgeDefault = reader.GetAttribute(Util.Xml.ATTR_GRAPH_EDGEDEFAULT);
            // A missing or unrecognised edgedefault leaves EdgeType at the enum's default value.
            if (0 == String.Compare(edgeDefault, Util.Xml.ATTR_GRAPH_VALUE_UNDIRECTED))
            {
                this.EdgeType = EdgeDefaultType.Undirected;
                return;
            }
            if (0 == String.Compare(edgeDefault, Util.Xml.ATTR_GRAPH_VALUE_DIRECTED))
            {
                this.EdgeType = EdgeDefaultType.Directed;
                return;
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.GraphML namespace
