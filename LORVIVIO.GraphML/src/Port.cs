using System;
using System.Collections.Generic;
using System.Xml;
using LORVIVIO.GraphML.Util;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// GraphML node port: a named connection point of a node; may contain data.
    /// </summary>
    public class Port : IGraphOwner, INamed, IHasData, ISerialisable
    {
        #region Member Data
        /// <summary>
        /// Data in document order.
        /// </summary>
        private List<Data> m_Data;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Owner graph.
        /// </summary>
        public Graph Owner
        {
            get;
            private set;
        }

        /// <summary>
        /// Port name (unique within its node).
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Data instances.
        /// </summary>
        public Data[] Data
        {
            get { return m_Data.ToArray(); }
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor; for port parsing.
        /// </summary>
        /// <param name="owner">owning graph</param>
        /// <param name="reader">XML reader</param>
        public Port(Graph owner, XmlReader reader)
        {
            this.Owner = owner;
            this.m_Data = new List<Data>();
            Xml.ValidateXmlParse(ParsePort, reader);
        }
        #endregion // Constructors

        #region Private Methods
        /// <summary>
        /// Parse XML port; nested ports are skipped.
        /// </summary>
        /// <param name="reader">XML reader</param>
        private void ParsePort(XmlReader reader)
        {
            // <port name="North">
            reader.Read();
            this.Name = reader.GetAttribute(Xml.ATTR_PORT_NAME) ?? String.Empty;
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
