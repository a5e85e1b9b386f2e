using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Mvp.Xml.XInclude;
using LORVIVIO.Base.Logging;
using LORVIVIO.GraphML.Util;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// Collection of GraphML XML graphs
    /// </summary>
    public sealed partial class GraphCollection : IEnumerable<Graph>, IHasAttributes, ISerialisable
    {
        #region Properties
        /// <summary>
        /// Graph indexer.
        /// </summary>
        public Graph this[String id]
        {
            get
            {
                // A missing ID gives null rather than KeyNotFoundException; GetAttribute below
                // does throw.
                if (m_graphs.ContainsKey(id))
                    return (m_graphs[id]);

                return (null);
            }
        }

        /// <summary>
        /// Number of graphs in this collection.
        /// </summary>
        public int Count
        {
            get { return (m_graphs.Count); }
        }

        /// <summary>
        /// Dictionary of attributes (this graph collection).
        /// </summary>
        public IDictionary<String, Attribute> Attributes
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// Private dictionary of graphs within this collection.
        /// </summary>
        private Dictionary<String, Graph> m_graphs;
        #endregion // Member Data

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public GraphCollection()
        {
            Reset();
        }

        /// <summary>
        /// Constructor; loads a GraphML file into this collection. 
        /// </summary>
        /// <param name="filename">filename</param>
        /// <remarks>
        /// If this LoadGraphs fails an exception is not raised, however, you should
        /// check the Count to see whether any graphs were actually loaded.
        /// </remarks>
        public GraphCollection(String filename)
        {
            Reset();
            LoadGraphs(filename);
        }

        /// <summary>
        /// Constructor; loads one or more GraphML files into this collection.
        /// </summary>
        /// <param name="filenames">list of filenames</param>
        /// <remarks>
        /// If a LoadGraphs fails an exception is not raised, however, you should
        /// check the Count to see whether any graphs were actually loaded.
        /// </remarks>
        public GraphCollection(IEnumerable<String> filenames)
        {
            Reset();
            LoadGraphs(filenames);
        }
        #endregion // Constructors

        #region Controller Methods
        /// <summary>
        /// Load graph file onto this collection.
        /// </summary>
        /// <param name="filename">filename</param>
        /// <param name="settings">XmlReaderSettings (optional)</param>
        /// <remarks>
        /// This completely replaces existing Graphs.
        /// 
        /// If a LoadGraphs fails an exception is not raised, however, you should
        /// check the Count to see whether any graphs were actually loaded.
        /// </remarks>
        public void LoadGraphs(String filename, XmlReaderSettings settings = null)
        {
            // Everything inside the profile context, including the logged failures, counts toward
            // the reported load time.
            using (ProfileContext c = new ProfileContext(Graph.Log, "Content", "GraphML load: {0}.", filename))
            {
                String dir = Directory.GetCurrentDirectory();
                try
                {
                    // The working directory is switched to the file's folder for the whole load,
                    // so relative paths taken against it point beside the file. It is
                    // process-wide, so loads must not run concurrently.
                    String fileDir = System.IO.Path.GetDirectoryName(filename);
                    if (!String.IsNullOrEmpty(fileDir))
                        Directory.SetCurrentDirectory(fileDir);
                    using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        LoadGraphs(stream, settings);
                }
                catch (FileNotFoundException e)
                {
                    Graph.Log.Exception(e, "GraphML file '{0}' not found.", filename);
                }
                catch (IOException e)
                {
                    Graph.Log.Exception(e, "IO exception accessing '{0}'.", filename);
                }
                catch (Exception e)
                {
                    Graph.Log.Exception(e, "Exception during LoadGraphs.");
                }
                finally
                {
                    // Restores the caller's working directory whether the load succeeded or
                    // failed.
                    Directory.SetCurrentDirectory(dir);
                }
            }
        }

        /// <summary>
        /// Load graph files onto this collection.
        /// </summary>
        /// <param name="filenames">list of filenames</param>
        /// <param name="settings">XmlReaderSettings (optional)</param>
        /// <remarks>
        /// If a LoadGraphs fails an exception is not raised, however, you should
        /// check the Count to see whether any graphs were actually loaded.
        /// </remarks>
        public void LoadGraphs(IEnumerable<String> filenames, XmlReaderSettings settings = null)
        {
            // Each file loads independently and adds onto the existing contents. One failing file
            // does not stop the rest.
            foreach (String filename in filenames)
                LoadGraphs(filename, settings);
        }

        /// <summary>
        /// Load graphs from an input stream (e.g. file or embedded resource).
        /// </summary>
        /// <param name="stream">input stream</param>
        /// <param name="settings">XmlReaderSettings (optional)</param>
        public void LoadGraphs(Stream stream, XmlReaderSettings settings = null)
        {
            // Unlike the filename overload, this one has no catch. Exceptions from parsing, or
            // from Length on a stream that cannot seek, reach the caller.
            using (ProfileContext c = new ProfileContext(
                Graph.Log, "Content", "GraphML stream load: {0} bytes.", stream.Length))
            {
                // create default settings; or check existing settings to warn user.
                if (null == settings)
                {
                    settings = new XmlReaderSettings();
                    settings.ValidationType = ValidationType.None;
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.CloseInput = true;
                }
                else
                {
                    // A caller-supplied settings object is left as it is; only a warning is
                    // issued.
                    if (!settings.CloseInput)
                    {
                        Graph.Log.Warning("XmlReaderSettings is recommended that CloseInput is set.");
                    }
                }

                settings.ValidationEventHandler += XmlValidationCallback;
                using (XIncludingReader reader = new XIncludingReader(XmlReader.Create(stream, settings)))
                {
                    // We allow URL resolution, but only to the local filesystem.
                    reader.XmlResolver = new LocalFileXmlResolver();
                    Parse(reader);

                    // Remove validation
                    settings.ValidationEventHandler -= XmlValidationCallback;
                }
                
            }
        }

        /// <summary>
        /// Load graphs from input streams (e.g. file or embedded resource).
        /// </summary>
        /// <param name="streams">input streams</param>
        /// <param name="settings">XmlReaderSettings (optional)</param>
        public void LoadGraphs(IEnumerable<Stream> streams, XmlReaderSettings settings = null)
        {
            // Streams load in order and add onto the collection. An exception from one stream
            // stops the remaining ones.
            foreach (Stream stream in streams)
                LoadGraphs(stream, settings);
        }
        #endregion // Controller Methods

        #region Query Methods
        /// <summary>
        /// Returns whether this collection contains a named graph.
        /// </summary>
        public bool ContainsGraph(String id)
        {
            return m_graphs.ContainsKey(id);
        }

        /// <summary>
        /// Returns whether this collection contains the specified attribute.
        /// </summary>
        /// <param name="id">attribute identifier</param>
        /// <returns>true if the attribute is present</returns>
        public bool HasAttribute(String id)
        {
            return Attributes.ContainsKey(id);
        }

        /// <summary>
        /// Get an attribute from the collection.
        /// </summary>
        public Attribute GetAttribute(String id)
        {
            // Throws KeyNotFoundException for an unknown ID; call HasAttribute first when unsure.
            return Attributes[id];
        }
        #endregion // Query Methods

        #region IEnumerable<Graph> Interface Methods
        /// <summary>
        /// Enumerate all Graph instances.
        /// </summary>
        /// <returns>graph enumerator</returns>
        public IEnumerator<Graph> GetEnumerator()
        {
            // Lazy iterator over the live dictionary. Loading more graphs while enumerating throws
            // InvalidOperationException, and the order is not defined.
            foreach (Graph graph in m_graphs.Values)
                yield return (graph);
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }
        #endregion // IEnumerable<Graph> Interface Methods

        #region System.Xml.Reader Methods
        /// <summary>
        /// Parse the GraphML document header and its top-level elements.
        /// </summary>
        /// <param name="reader">XML reader</param>
        private void Parse(XmlReader reader)
        {
            reader.MoveToContent();

            while (reader.Read())
            {
                // Ignore everything not an element (e.g. attributes, whitespace).
                if (!reader.IsStartElement())
                    continue;

                // The outer portion of this while loop covers the XML header
                // which doesnt contain Graphs.  We're only interested in those
                // elements.  We should see elements such as <key> and <graph>.
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ParseElement(reader);
                        break;
                    case XmlNodeType.EndElement:
                        reader.ReadEndElement();
                        break;
                    default:
                        Xml.ParseSkip(reader);
                        break;
                }
            }
        }

        /// <summary>
        /// Parse an element of the XML document; and it's child elements.
        /// </summary>
        /// <param name="reader">XML reader</param>
        private void ParseElement(XmlReader reader)
        {
            if (0 == String.Compare(Xml.ELEMENT_KEY, reader.Name))
            {
                Attribute attr = new Attribute(this, reader);
                // For duplicate keys the first definition wins; later ones are logged and dropped.
                if (!this.Attributes.ContainsKey(attr.ID))
                    this.Attributes.Add(attr.ID, attr);
                else
                    LogXmlInfo.Warning(Graph.Log, reader,
                        "Attribute '{0}' already added to attribute collection.  Ignoring.", attr.ID);
            }
            else if (0 == String.Compare(Xml.ELEMENT_GRAPH, reader.Name))
            {
                Graph graph = new Graph(this, reader);
                // Keyed by QualifiedID. A later graph with the same ID, from this file or any
                // later one, silently replaces the earlier one.
                m_graphs[graph.QualifiedID] = graph;
            }
            else if (0 == String.Compare(Xml.ELEMENT_GRAPHML, reader.Name))
            {
            }
            else
            {
                // An unknown top-level element is logged and skipped, so the rest of the document
                // is still read.
                LogXmlInfo.Error(Graph.Log, reader, "Unexpected XML element <{0}>.", reader.Name);
                Xml.ParseSkip(reader);
            }
        }
        #endregion // System.Xml.Reader Methods
        
        #region Private Methods
        /// <summary>
        /// Reset internal data structures.
        /// </summary>
        private void Reset()
        {
            // Called by every constructor before any load. Loading alone never clears earlier
            // graphs or keys.
            Attributes = new Dictionary<String, Attribute>();
            m_graphs = new Dictionary<String, Graph>();
        }

        /// <summary>
        /// Parse XML validation error.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">validation event arguments</param>
        private void XmlValidationCallback(Object sender, ValidationEventArgs e)
        {
            // Errors are reported as a missing schema; everything else is logged as a warning.
            if (XmlSeverityType.Error == e.Severity)
            {
                Graph.Log.Error("Matching XML schema not found.  No validation occurred.  {0}.", e.Message);
            }
            else
            {
                Graph.Log.Warning("Validation error: {0}.", e.Message);
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.GraphML namespace
