using System;
using System.Linq;
using System.Xml;
using LORVIVIO.GraphML.Util;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// GraphML edge between a source and a target node; may contain data.
    /// </summary>
    public class Edge : Element, IElement, IHasData, ISerialisable
    {
        #region Member Data
        /// <summary>
        /// Resolved source and target nodes (found on first use, as nodes may follow the edge).
        /// </summary>
        private Node m_source;
        private Node m_target;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Qualified id of the source node.
        /// </summary>
        public String SourceID
        {
            get;
            private set;
        }

        /// <summary>
        /// Qualified id of the target node.
        /// </summary>
        public String TargetID
        {
            get;
            private set;
        }

        /// <summary>
        /// Source node (null if the graph has no such node).
        /// </summary>
        public Node Source
        {
            get { return (m_source ?? (m_source = FindNode(this.SourceID))); }
        }

        /// <summary>
        /// Target node (null if the graph has no such node).
        /// </summary>
        public Node Target
        {
            get { return (m_target ?? (m_target = FindNode(this.TargetID))); }
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor; for edge parsing.
        /// </summary>
        /// <param name="owner">owning graph</param>
        /// <param name="reader">XML reader</param>
        public Edge(Graph owner, XmlReader reader)
            : base(owner)
        {
            Xml.ValidateXmlParse(ParseEdge, reader);
        }
        #endregion // Constructors

        #region Private Methods
        /// <summary>
        /// Find a node by qualified id in the top-level graph, nested graphs included; an edge may
        /// join nodes of different nesting levels.
        /// </summary>
        private Node FindNode(String id)
        {
            if (null == this.Owner || String.IsNullOrEmpty(id))
                return (null);
            Graph graph = this.Owner;
            while (graph.IsNested && null != graph.Owner.Owner)
                graph = graph.Owner.Owner;
            return (graph.AllNodes().FirstOrDefault(n => Util.GraphML.AreIDsEqual(n.QualifiedID, id)));
        }

        /// <summary>
        /// Parse XML edge.
        /// </summary>
        /// <param name="reader">XML reader</param>
        private void ParseEdge(XmlReader reader)
        {
            // <edge id="e0" source="n0" target="n1">
            reader.Read();
            SetID(reader.GetAttribute(Xml.ATTR_ELEMENT_ID));
            this.SourceID = reader.GetAttribute(Xml.ATTR_EDGE_SOURCE);
            this.TargetID = reader.GetAttribute(Xml.ATTR_EDGE_TARGET);
            if (reader.IsEmptyElement)
                return;

            reader.ReadStartElement();
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                if (0 == String.Compare(reader.Name, Xml.ELEMENT_NODE_DATA))
                    m_Data.Add(new Data(this.Owner, reader));
                else
                    Xml.ParseSkip(reader);
            }
            reader.ReadEndElement();
        }
        #endregion // Private Methods
    }

} // LORVIVIO.GraphML namespace
