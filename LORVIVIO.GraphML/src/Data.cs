using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;

using LORVIVIO.Base.Logging;
using LORVIVIO.GraphML.Util;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Data element representation.
    /// </summary>
    public class Data : IKeyed, IGraphOwner, ISerialisable
    {
        #region Enumerations
        /// <summary>
        /// GraphML Data For type.
        /// </summary>
        public enum ForType
        {
            Node,
            Edge,
        };
        #endregion // Enumerations

        #region Properties
        /// <summary>
        /// Owner graph.
        /// </summary>
        public Graph Owner
        {
            get;
            protected set;
        }

        /// <summary>
        /// Data-key reference.
        /// </summary>
        public String Key
        {
            get;
            private set;
        }

        /// <summary>
        /// Data-key (or attribute) reference.
        /// </summary>
        public Attribute Attribute
        {
            get;
            internal set;
        }

        /// <summary>
        /// Data value.
        /// </summary>
        public Object Value
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public Data(Graph owner, Attribute attr)
        {
            this.Owner = owner;
            this.Attribute = attr;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public Data(Graph owner, Attribute attr, Object value)
        {
            this.Owner = owner;
            this.Attribute = attr;
            this.Value = value;
        }

        /// <summary>
        /// Constructor to parse from XML.
        /// </summary>
        /// <param name="reader"></param>
        public Data(Graph owner, XmlReader reader)
        {
            // The owner is needed before parsing, because key lookup goes through
            // Owner.Container.Attributes.
            Debug.Assert(null != owner, "Graph owner must be non-null");
            this.Owner = owner;

            Util.Xml.ValidateXmlParse(ParseData, reader);
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Parse GraphML Data tag.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseData(XmlReader reader)
        {
            // 1. Move past the start-tag, Data.
            // <data key="key2">1</data> 
            reader.Read();
            // An empty data tag has no value to read, so Value stays null.
            if (reader.IsEmptyElement)
            {
                // A data tag cannot be empty, but we'll allow it.
                this.ParseDataAttributes(reader);
                return;
            }
            // The key must be resolved before ReadStartElement leaves the start tag, and before
            // ParseChildNodes uses Attribute.
            this.ParseDataAttributes(reader);

            // 2. Move past the start-tag, move to the content.
            // <data key="key1">This is a GraphML Document</data> 
            reader.ReadStartElement();
            this.ParseChildNodes(reader);

            // Now move past the end-tag.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Parse a data element's tag name and parameters.
        /// </summary>
        /// <param name="reader"></param>
        private void ParseDataAttributes(XmlReader reader)
        {
            String key = reader.GetAttribute(Util.Xml.ATTR_DATA_KEY);
            // A missing key logs an error and leaves both Key and Attribute null; the child parse
            // then skips the content.
            if (String.IsNullOrEmpty(key))
            {
                LogXmlInfo.Error(Graph.Log, reader,
                    "Attribute key is empty.");
                return;
            }

            this.Key = key;
            // The key is kept even when unresolved so the later error can name it.
            if (this.Owner.Container.Attributes.ContainsKey(key) == false)
            {
                LogXmlInfo.Error(Graph.Log, reader,
                    "Failed to find Attribute with key: {0}.", key);
                return;
            }

            // Found our attribute.
            this.Attribute = this.Owner.Container.Attributes[key];
        }

        /// <summary>
        /// Parses elements within the GraphML Data tag.
        /// 
        /// For simple GraphML Data tags, there will be one string node
        /// containing the value (usually string).
        /// </summary>
        /// <param name="reader"></param>
        private void ParseChildNodes(XmlReader reader)
        {
            // Without a resolved attribute the value type is unknown, so the content is skipped
            // and Value stays null.
            if (null == this.Attribute)
            {
                LogXmlInfo.Error(Graph.Log, reader, 
                    "No attribute found '{0}'.", this.Key);
                reader.Skip(); // Ignore and skip.
                return;
            }

            // Reads successive text nodes; if there are several, the last one decides Value. Child
            // elements end the loop.
            while (XmlNodeType.Text == reader.MoveToContent())
            {
                //<data key="key2">1</data> 
                String value = reader.ReadString();

                // Convert String value to the appropriate type.
                if (typeof(bool) == this.Attribute.ValueType)
                {
                    bool boolValue = false;
                    // A failed parse falls back to the attribute's default, for example "yes" for
                    // a bool key gives false.
                    if (!Boolean.TryParse(value, out boolValue))
                    {
                        this.Value = this.Attribute.DefaultValue;
                        LogXmlInfo.Warning(Graph.Log, reader, 
                            "Failed to parse boolean value.");
                    }
                    else
                    {
                        this.Value = boolValue;
                    }
                    continue;
                }
                if (typeof(int) == this.Attribute.ValueType)
                {
                    int intValue = 0;
                    // Int32.TryParse fails for values outside the int range, for example
                    // "3000000000", which then takes the default.
                    if (!Int32.TryParse(value, out intValue))
                    {
                        this.Value = this.Attribute.DefaultValue;
                        LogXmlInfo.Warning(Graph.Log, reader, 
                            "Failed to parse integer value.");
                    }
                    else
                    {
                        this.Value = intValue;
                    }
                    continue;
                }
                    if (typeof(long) == this.Attribute.ValueType)
                {
                    long longValue = 0;
                    if (!Int64.TryParse(value, out longValue))
                    {
                        this.Value = this.Attribute.DefaultValue;
                        LogXmlInfo.Warning(Graph.Log, reader, 
                            "Failed to parse long value.");
                    }
                    else
                    {
                        this.Value = longValue;
                    }
                    continue;
                }
                if (typeof(float) == this.Attribute.ValueType)
                {
                    float floatValue = 0.0f;
                    // Parsing uses the invariant culture, so a decimal separator other than '.'
                    // may fail and take the default.
                    if (!Single.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands,
                        CultureInfo.InvariantCulture, out floatValue))
                    {
                        this.Value = this.Attribute.DefaultValue;
                        LogXmlInfo.Warning(Graph.Log, reader, 
                            "Failed to parse float value.");
                    }
                    else
                    {
                        this.Value = floatValue;
                    }
                    continue;
                }
                if (typeof(double) == this.Attribute.ValueType)
                {
                    double doubleValue = 0.0;
                    if (!Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands,
                        CultureInfo.InvariantCulture, out doubleValue))
                    {
                        this.Value = this.Attribute.DefaultValue;
                        LogXmlInfo.Warning(Graph.Log, reader, 
                            "Failed to parse double value.");
                    }
                    else
                    {
                        this.Value = doubleValue;
                    }
                    continue;
                }
                // String values are stored as read, with no trimming.
                if (typeof(String) == this.Attribute.ValueType)
                {
                    this.Value = value;
                    continue;
                }

                else
                {
                    // Reached only for a value type outside the six above; Value keeps any earlier
                    // assignment.
                    LogXmlInfo.Warning(Graph.Log, reader,
                        "Unsupported attribute value type: '{0}'.  Ignoring.",
                        this.Attribute.ValueType);
                    continue;
                }
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.GraphML namespace
