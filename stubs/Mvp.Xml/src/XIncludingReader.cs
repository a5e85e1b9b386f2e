// Stands in for Mvp.Xml's XIncludingReader (Mvp.Xml.XInclude), which is not served as a package:
// an XmlReader that replaces each xi:include element (parse="xml") with the document it names,
// read through the reader's XmlResolver, including nested includes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Mvp.Xml.XInclude
{
    /// <summary>
    /// XmlReader that resolves XInclude 1.0 include elements of XML documents.
    /// </summary>
    public class XIncludingReader : XmlReader
    {
        /// <summary>
        /// XInclude namespaces (1.0 and the older draft one).
        /// </summary>
        private const String XIncludeNamespace = "http://www.w3.org/2001/XInclude";
        private const String XIncludeDraftNamespace = "http://www.w3.org/2003/XInclude";

        /// <summary>
        /// One document being read: its reader, where it sits in the result and its location.
        /// </summary>
        private class Level
        {
            public XmlReader Reader;
            public int DepthOffset;
            public String Uri;
            /// <summary>
            /// The reader already stands on the next node (it was moved past an include element).
            /// </summary>
            public bool Advanced;
        }

        private readonly Stack<Level> m_levels = new Stack<Level>();
        private bool m_finished;

        /// <summary>
        /// Resolver used to find and open included documents.
        /// </summary>
        public XmlResolver XmlResolver { get; set; }

        /// <summary>
        /// Reads the document in the stream.
        /// </summary>
        public XIncludingReader(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            m_levels.Push(new Level() { Reader = XmlReader.Create(stream, settings), Uri = String.Empty });
            this.XmlResolver = new XmlUrlResolver();
        }

        /// <summary>
        /// Reads the document that the given reader reads.
        /// </summary>
        public XIncludingReader(XmlReader reader)
        {
            m_levels.Push(new Level() { Reader = reader, Uri = String.Empty });
            this.XmlResolver = new XmlUrlResolver();
        }

        private XmlReader Top
        {
            get { return (m_levels.Peek().Reader); }
        }

        #region Reading
        /// <summary>
        /// Read the next node; an include element gives way to the included document's nodes.
        /// </summary>
        public override bool Read()
        {
            while (true)
            {
                Level level = m_levels.Peek();
                bool read;
                if (level.Advanced)
                {
                    level.Advanced = false;
                    read = !level.Reader.EOF && ReadState.Interactive == level.Reader.ReadState;
                }
                else
                {
                    read = level.Reader.Read();
                }

                if (!read)
                {
                    if (m_levels.Count > 1)
                    {
                        m_levels.Pop().Reader.Close();
                        continue;
                    }
                    m_finished = true;
                    return (false);
                }

                XmlReader reader = level.Reader;
                if (XmlNodeType.Element == reader.NodeType && "include" == reader.LocalName &&
                    (XIncludeNamespace == reader.NamespaceURI || XIncludeDraftNamespace == reader.NamespaceURI))
                {
                    this.Include(level);
                    continue;
                }
                // The declaration and doctype of an included document are not part of the result.
                if (m_levels.Count > 1 && (XmlNodeType.XmlDeclaration == reader.NodeType ||
                    XmlNodeType.DocumentType == reader.NodeType))
                    continue;
                return (true);
            }
        }

        /// <summary>
        /// Open the document an include element names, to be read in its place.
        /// </summary>
        private void Include(Level level)
        {
            XmlReader reader = level.Reader;
            String href = reader.GetAttribute("href");
            String parse = reader.GetAttribute("parse") ?? "xml";
            if (String.IsNullOrEmpty(href))
                throw new XmlException("xi:include without href is not supported.");
            if ("xml" != parse)
                throw new XmlException(String.Format("xi:include parse=\"{0}\" is not supported.", parse));

            Uri baseUri = String.IsNullOrEmpty(level.Uri) ? null : new Uri(level.Uri);
            XmlResolver resolver = this.XmlResolver ?? new XmlUrlResolver();
            Uri uri = resolver.ResolveUri(baseUri, href);
            foreach (Level open in m_levels)
            {
                if (String.Equals(open.Uri, uri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
                    throw new XmlException(String.Format("Circular inclusion of '{0}'.", uri.AbsoluteUri));
            }
            Stream stream = resolver.GetEntity(uri, null, typeof(Stream)) as Stream;
            if (null == stream)
                throw new XmlException(String.Format("Cannot resolve included document '{0}'.", href));

            int offset = level.DepthOffset + reader.Depth;
            // Fallback content of the include element is not used: move past it now.
            if (!reader.IsEmptyElement)
            {
                reader.Skip();
                level.Advanced = true;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            settings.NameTable = reader.NameTable;
            settings.CloseInput = true;
            m_levels.Push(new Level()
            {
                Reader = XmlReader.Create(stream, settings, uri.AbsoluteUri),
                DepthOffset = offset,
                Uri = uri.AbsoluteUri,
            });
        }

        public override void Close()
        {
            while (m_levels.Count > 1)
                m_levels.Pop().Reader.Close();
            this.Top.Close();
        }
        #endregion // Reading

        #region Node Properties
        public override int AttributeCount { get { return (this.Top.AttributeCount); } }
        public override String BaseURI { get { return (this.Top.BaseURI); } }
        public override int Depth { get { return (m_levels.Peek().DepthOffset + this.Top.Depth); } }
        public override bool EOF { get { return (m_finished || (1 == m_levels.Count && this.Top.EOF)); } }
        public override bool IsEmptyElement { get { return (this.Top.IsEmptyElement); } }
        public override String LocalName { get { return (this.Top.LocalName); } }
        public override String Name { get { return (this.Top.Name); } }
        public override String NamespaceURI { get { return (this.Top.NamespaceURI); } }
        public override XmlNameTable NameTable { get { return (this.Top.NameTable); } }
        public override XmlNodeType NodeType { get { return (this.Top.NodeType); } }
        public override String Prefix { get { return (this.Top.Prefix); } }
        public override String Value { get { return (this.Top.Value); } }
        public override ReadState ReadState
        {
            get { return (m_finished ? ReadState.EndOfFile : this.Top.ReadState); }
        }
        #endregion // Node Properties

        #region Attributes
        public override String GetAttribute(int i) { return (this.Top.GetAttribute(i)); }
        public override String GetAttribute(String name) { return (this.Top.GetAttribute(name)); }
        public override String GetAttribute(String name, String namespaceURI) { return (this.Top.GetAttribute(name, namespaceURI)); }
        public override String LookupNamespace(String prefix) { return (this.Top.LookupNamespace(prefix)); }
        public override bool MoveToAttribute(String name) { return (this.Top.MoveToAttribute(name)); }
        public override bool MoveToAttribute(String name, String ns) { return (this.Top.MoveToAttribute(name, ns)); }
        public override void MoveToAttribute(int i) { this.Top.MoveToAttribute(i); }
        public override bool MoveToElement() { return (this.Top.MoveToElement()); }
        public override bool MoveToFirstAttribute() { return (this.Top.MoveToFirstAttribute()); }
        public override bool MoveToNextAttribute() { return (this.Top.MoveToNextAttribute()); }
        public override bool ReadAttributeValue() { return (this.Top.ReadAttributeValue()); }
        public override void ResolveEntity() { this.Top.ResolveEntity(); }
        #endregion // Attributes
    }

} // Mvp.Xml.XInclude namespace
