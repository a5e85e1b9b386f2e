using System;
using System.Xml;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.GraphML.Util
{
    /// <summary>
    /// GraphML XML names and reader helpers.
    /// </summary>
    public static class Xml
    {
        #region Constants
        public const String ELEMENT_GRAPHML = "graphml";
        public const String ELEMENT_KEY = "key";
        public const String ELEMENT_GRAPH = "graph";
        public const String ELEMENT_GRAPH_NODE = "node";
        public const String ELEMENT_GRAPH_EDGE = "edge";
        public const String ELEMENT_GRAPH_HYPEREDGE = "hyperedge";
        public const String ELEMENT_NODE_PORT = "port";
        public const String ELEMENT_NODE_DATA = "data";
        public const String ELEMENT_ATTRIBUTE_DEFAULT = "default";

        public const String ATTR_ELEMENT_ID = "id";
        public const String ATTR_GRAPH_EDGEDEFAULT = "edgedefault";
        public const String ATTR_GRAPH_VALUE_DIRECTED = "directed";
        public const String ATTR_GRAPH_VALUE_UNDIRECTED = "undirected";
        public const String ATTR_EDGE_SOURCE = "source";
        public const String ATTR_EDGE_TARGET = "target";
        public const String ATTR_EDGE_DIRECTED = "directed";
        public const String ATTR_PORT_NAME = "name";
        public const String ATTR_DATA_KEY = "key";
        public const String ATTR_ATTRIBUTE_NAME = "attr.name";
        public const String ATTR_ATTRIBUTE_TYPE = "attr.type";
        public const String ATTR_ATTRIBUTE_FOR = "for";
        public const String ATTR_ATTRIBUTE_VALUE_GRAPH = "graph";
        public const String ATTR_ATTRIBUTE_VALUE_NODE = "node";
        public const String ATTR_ATTRIBUTE_VALUE_EDGE = "edge";
        public const String ATTR_ATTRIBUTE_VALUE_BOOL = "boolean";
        public const String ATTR_ATTRIBUTE_VALUE_INT = "int";
        public const String ATTR_ATTRIBUTE_VALUE_LONG = "long";
        public const String ATTR_ATTRIBUTE_VALUE_FLOAT = "float";
        public const String ATTR_ATTRIBUTE_VALUE_DOUBLE = "double";
        public const String ATTR_ATTRIBUTE_VALUE_STRING = "string";
        #endregion // Constants

        #region Static Methods
        /// <summary>
        /// Parse the element the reader is on with a parse method that starts before the element
        /// (it reads a sub-tree reader from its start); the reader then stands after the element.
        /// XML errors are logged with their line, not thrown.
        /// </summary>
        /// <param name="parse">parse method</param>
        /// <param name="reader">XML reader on an element</param>
        public static void ValidateXmlParse(Action<XmlReader> parse, XmlReader reader)
        {
            try
            {
                using (XmlReader subtree = reader.ReadSubtree())
                    parse(subtree);
                // The sub-tree leaves the reader on the element's end tag (or the empty element).
                reader.Read();
            }
            catch (XmlException e)
            {
                LogXmlInfo.Error(Graph.Log, reader, "XML parse error: {0}", e.Message);
            }
        }

        /// <summary>
        /// Skip the element the reader is on (with its content); the reader then stands after it.
        /// </summary>
        /// <param name="reader">XML reader</param>
        public static void ParseSkip(XmlReader reader)
        {
            reader.Skip();
        }
        #endregion // Static Methods
    }

} // LORVIVIO.GraphML.Util namespace
