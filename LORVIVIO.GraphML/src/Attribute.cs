/*
 * Represents a GraphML key declaration: its id, optional name, the kind of element it targets
 * (graph, node or edge), the value type and a default value. An instance is either built directly
 * from an id and type, or parsed from an XmlReader through Util.Xml.ValidateXmlParse with
 * ParseAttribute as the callback. ParseAttribute reads the tag's own attributes first; these set
 * ValueType and a zero-like default. It then reads any child default element, which replaces that
 * default. Data elements find an Attribute in their container's Attributes dictionary by key, and
 * use its ValueType and DefaultValue to convert their text or to fall back when conversion fails.
 */
using System;
using System.Linq;
using System.Xml;

using LORVIVIO.Base.Logging;
using LORVIVIO.GraphML.Util;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Attribute element representation.
    /// </summary>
    public class Attribute : Element, IElement, INamed, 
        IGraphOwner, IGraphCollectionContainer, ISerialisable
    {
        #region Properties
        /// <summary>
        /// Attribute name.  Useful for debugging.
        /// </summary>
        public String Name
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
            private set;
        }

        /// <summary>
        /// Attribute's value type.
        /// </summary>
        public Type ValueType
        {
            get;
            private set;
        }

        /// <summary>
        /// Attribute owner type (global graph, nodes, or edges).
        /// </summary>
        public AttributeTarget For
        {
            get;
            private set;
        }

        /// <summary>
        /// Default value.
        /// </summary>
        public Object DefaultValue
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="id"></param>
        public Attribute(GraphCollection container, String id, Type type)
            : base(null, id)
        {
            this.Container = container;
            this.ValueType = type;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="id"></param>
        public Attribute(GraphCollection container, String id, Type type, Object def)
            : base(null, id)
        {
            this.Container = container;
            this.ValueType = type;
            this.DefaultValue = def;
        }

        /// <summary>
        /// Constructor to parse from XmlReader.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="reader"></param>
        public Attribute(GraphCollection container, XmlReader reader)
            : base(null)
        {
            // Container is assigned before parsing so it is set even if parsing stops early; the
            // base receives a null owner, so Owner stays null for attributes.
            this.Container = container;
            Util.Xml.ValidateXmlParse(ParseAttribute, reader);
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Parse GraphML attribute.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseAttribute(XmlReader reader)
        {
            // 1. Move past the start-tag, Element.
            // <key id="key3_1" for="edge" attr.name="weight" attr.type="double">
            reader.Read();
            // An empty key element has no children, so only its attributes are read and
            // ReadStartElement/ReadEndElement are skipped.
            if (reader.IsEmptyElement)
            {
                // A data tag cannot be empty, but we'll allow it.
                this.ParseAttributes(reader);
                return;
            }
            // Attributes must be read here, while the reader is still on the start tag, because
            // ReadStartElement moves past it and they are no longer reachable.
            this.ParseAttributes(reader);

            // 2. Move past start-tag, move to element type, onto element content.
            //   <desc>edge weight</desc>
            //   <default>0.0</default>
            reader.ReadStartElement();
            // MoveToContent skips whitespace and comments; the loop ends at the first non-element
            // node, normally the closing key tag.
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                //     <desc>edge weight</desc>
                //     <default>0.0</default>
                if (String.Compare(reader.Name, Util.Xml.ELEMENT_ATTRIBUTE_DEFAULT) == 0)
                {
                    // ValueType was set by ParseAttributes, so for attr.type="double" the text 1.5
                    // becomes a double 1.5, replacing the 0.0 set earlier; ReadElementContentAs
                    // also advances past the default end tag.
                    this.DefaultValue = reader.ReadElementContentAs(this.ValueType, null);
                }
                else
                {
                    LogXmlInfo.Warning(Graph.Log, reader,
                        "Unknown GraphML attribute child node.");
                    Util.Xml.ParseSkip(reader);
                }
            }
            // Consumes the closing key tag so the caller's reader sits after this element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Parse GraphML attribute tag attributes.
        /// </summary>
        private void ParseAttributes(XmlReader reader)
        {
            //    <key id="key3_1" for="edge" attr.name="weight" attr.type="double">
            this.SetID(reader.GetAttribute(Util.Xml.ATTR_ELEMENT_ID));
            // GetAttribute returns null when attr.name is absent, so Name may be null.
            this.Name = reader.GetAttribute(Util.Xml.ATTR_ATTRIBUTE_NAME);
            String forValue = reader.GetAttribute(Util.Xml.ATTR_ATTRIBUTE_FOR);
            // A missing or unrecognised for value matches none of the branches and leaves For
            // unchanged.
            if (String.Compare(forValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_GRAPH)==0)
                this.For = AttributeTarget.Graph;
            else if (String.Compare(forValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_NODE)==0)
                this.For = AttributeTarget.Node;
            else if (String.Compare(forValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_EDGE)==0)
                this.For = AttributeTarget.Edge;

            // Each recognised type sets ValueType and a matching zero-like default (false, 0, 0L,
            // 0F, 0.0 or String.Empty) and returns; a later default child element overrides that
            // value.
            String typeValue = reader.GetAttribute(Util.Xml.ATTR_ATTRIBUTE_TYPE);
            if (String.Compare(typeValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_BOOL)==0)
            {
                this.ValueType = typeof(bool);
                this.DefaultValue = false;
                return;
            }
            if (String.Compare(typeValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_INT)==0)
            {
                this.ValueType = typeof(int);
                this.DefaultValue = 0;
                return;
            }
            if (String.Compare(typeValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_LONG)==0)
            {
                this.ValueType = typeof(long);
                this.DefaultValue = 0L;
                return;
            }
            if (String.Compare(typeValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_FLOAT)==0)
            {
                this.ValueType = typeof(float);
                this.DefaultValue = 0F;
                return;
            }
            if (String.Compare(typeValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_DOUBLE)==0)
            {
                this.ValueType = typeof(double);
                this.DefaultValue = 0.0;
                return;
            }
            if (String.Compare(typeValue,Util.Xml.ATTR_ATTRIBUTE_VALUE_STRING)==0)
            {
                this.ValueType = typeof(string);
                this.DefaultValue = String.Empty;
                return;
            }  
            else
            {
                // An unrecognised or missing attr.type leaves ValueType as it was, which is unset
                // for an attribute built from XML.
                LogXmlInfo.Warning(Graph.Log, reader,
                    "Unsupported attribute value type: '{0}'.  Ignoring.", typeValue);
                return;
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.GraphML namespace
