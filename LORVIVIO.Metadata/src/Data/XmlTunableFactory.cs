using System;
using System.Xml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// Creates tunables from metadata (.meta) XML: each Create reads the element the reader is
    /// on and leaves the reader past it.
    /// </summary>
    public class XmlTunableFactory
    {
        #region Member Data
        /// <summary>
        /// Document that owns the elements read for single-value tunables.
        /// </summary>
        private readonly XmlDocument m_document = new XmlDocument();
        #endregion // Member Data

        #region Public Methods
        /// <summary>
        /// Create the tunable for a member from the element the reader is on. An element whose
        /// member has no tunable is skipped and gives null.
        /// </summary>
        public virtual ITunable Create(IModel parent, IMember definition, XmlReader reader)
        {
            if (definition is StructMember)
                return (new StructureTunable(definition as StructMember, parent, reader, this));
            if (definition is ArrayMember)
                return (new ArrayTunable(definition as ArrayMember, parent, reader, this));
            if (definition is MapMember)
                return (new MapTunable(definition as MapMember, parent, reader, this));
            if (definition is PointerMember)
                return (new PointerTunable(definition as PointerMember, parent, reader, this));

            XmlElement node = (m_document.ReadNode(reader) as XmlElement);
            return (null == node ? null : TunableFactory.CreateScalarMember(parent, definition, node));
        }
        #endregion // Public Methods
    } // XmlTunableFactory
}
