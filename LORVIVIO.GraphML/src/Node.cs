using System;
using System.Xml;
using LORVIVIO.Base.Logging;
using LORVIVIO.GraphML.Util;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// GraphML node; may contain ports, data and a nested graph.
    /// </summary>
    public partial class Node : Element, IElement, IHasData, ISerialisable
    {
        #region Properties
        /// <summary>
        /// Nested graph (optional).
        /// </summary>
        public Graph NestedGraph
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor; for creation when encoding node graphs.
        /// </summary>
        /// <param name="owner">owning graph</param>
        /// <param name="id">node identifier</param>
        public Node(Graph owner, String id)
            : base(owner, id)
        {
        }

        /// <summary>
        /// Constructor; for node parsing.
        /// </summary>
        /// <param name="owner">owning graph</param>
        /// <param name="reader">XML reader</param>
        public Node(Graph owner, XmlReader reader)
            : base(owner)
        {
            Xml.ValidateXmlParse(ParseNode, reader);
        }
        #endregion // Constructors

        #region XmlReader Methods
        /// <summary>
        /// Parse XML node.
        /// </summary>
        /// <param name="reader">XML reader</param>
        private void ParseNode(XmlReader reader)
        {
            reader.Read();

            // The ID is read in both branches before ReadStartElement, because GetAttribute only
            // sees attributes while the reader is still on the node's own start tag.
            if (reader.IsEmptyElement)
            {
                ParseNodeAttributes(reader);
                return;
            }
            else
            {
                ParseNodeAttributes(reader);
                reader.ReadStartElement();

                // We descend through this loop until the reader returns the EndElement
                // node.
                while (XmlNodeType.Element == reader.MoveToContent() && !reader.EOF)
                {
                    if (0 == String.Compare(reader.Name, Xml.ELEMENT_NODE_PORT))
                    {
                        Port port = new Port(this.Owner, reader);
                        // For duplicate port names the first port wins; later ones are only
                        // logged.
                        if (!Ports.ContainsKey(port.Name))
                        {
                            Ports.Add(port.Name, port);
                        }
                        else
                        {
                            LORVIVIO.Base.Logging.Log.Log__Warning("Port '{0}' already added to Node '{1}'.  Ignoring.",
                                port.Name, ID);
                        }
                    }
                    else if (0 == String.Compare(reader.Name, Xml.ELEMENT_NODE_DATA))
                    {
                        Data data = new Data(this.Owner, reader);
                        // Data entries are kept in document order, duplicates included.
                        m_Data.Add(data);
                    }
                    else if (0 == String.Compare(reader.Name, Xml.ELEMENT_GRAPH))
                    {
                        // Create manually.
                        GraphCollection owner = this.Owner.Container;
                        // The nested graph joins the owning graph's collection with this node as
                        // its parent. A second nested graph element replaces the first.
                        Graph graph = new Graph(owner, this, reader);
                        this.NestedGraph = graph;
                    }
                    else
                    {
                        // Unknown child elements are skipped so the following siblings still
                        // parse.
                        Xml.ParseSkip(reader);
                    }

                    // Skip closing Element, e.g. on ports.
                    if (XmlNodeType.EndElement == reader.NodeType)
                        reader.ReadEndElement();
                } // while

                // Consumes the node's own end tag, so the caller continues at the next sibling.
                reader.ReadEndElement();
            } // if
        }

        /// <summary>
        /// Parse node attributes.
        /// </summary>
        /// <param name="reader">XML reader</param>
        private void ParseNodeAttributes(XmlReader reader)
        {
            SetID(reader.GetAttribute(Xml.ATTR_ELEMENT_ID));
        }
        #endregion // XmlReader Methods
    }

} // GraphML namespace
