using System;
using System.Collections.Generic;
using System.Xml;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Enumeration definition: one enumdef element of a PSC file. A value without a value
    /// attribute is one more than the value before it.
    /// </summary>
    public class Enumeration
    {
        #region Properties
        /// <summary>
        /// Full data type name, e.g. "rage::eFoo".
        /// </summary>
        public String DataType { get; private set; }

        /// <summary>
        /// Value names and values, in definition order.
        /// </summary>
        public Dictionary<String, long> Values { get; private set; }

        /// <summary>
        /// Source filename of this enumeration definition.
        /// </summary>
        public String Filename { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public Enumeration(String dataType)
        {
            this.DataType = Namespace.ConvertDataTypeToFriendlyName(dataType);
            this.Values = new Dictionary<String, long>();
            this.Filename = String.Empty;
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Create an enumeration from the enumdef element the reader is on; the reader is left
        /// past the element.
        /// </summary>
        public static Enumeration Create(StructureDictionary dictionary, String filename, XmlTextReader reader)
        {
            String type = reader.GetAttribute("type");
            Enumeration enumeration = new Enumeration(String.IsNullOrWhiteSpace(type) ? "NULL" : type);
            enumeration.Filename = filename;

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return (enumeration);
            }

            reader.ReadStartElement();
            long next = 0;
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                if ("enumval" == reader.Name)
                {
                    String name = reader.GetAttribute("name");
                    String valueAttr = reader.GetAttribute("value");
                    long value = next;
                    if (null != valueAttr && !Util.Parser.TryParseInteger(valueAttr, out value))
                    {
                        dictionary.AddError(String.Format(SR.ValueInvalid, valueAttr, filename, reader.LineNumber));
                        value = next;
                    }
                    if (!String.IsNullOrEmpty(name))
                        enumeration.Values[name] = value;
                    next = value + 1;
                }
                reader.Skip();
            }
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
            return (enumeration);
        }
        #endregion // Static Methods

        #region Public Methods
        /// <summary>
        /// Name of a value (the first with that value), or null.
        /// </summary>
        public String GetName(long value)
        {
            foreach (KeyValuePair<String, long> kvp in this.Values)
            {
                if (kvp.Value == value)
                    return (kvp.Key);
            }
            return (null);
        }
        #endregion // Public Methods
    } // Enumeration

} // LORVIVIO.Metadata.Parser namespace
