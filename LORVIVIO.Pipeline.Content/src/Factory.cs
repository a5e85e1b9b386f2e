/*
 * Builds content trees from GraphML content files and lists the files a content file pulls in
 * through XInclude. CreateTree(branch) loads the branch's content file into a graph collection.
 * For a DLC project it also builds a tree from the core branch's file and merges that tree into
 * the branch tree. Each graph that has nodes and edges goes to Create(tree, edges, processors),
 * which first creates every content node and then one process per group of edges. GetFilenames
 * reads the content XML with an XInclude reader whose LocalFileResolver appends each requested
 * path to a list it shares with the caller, while the process current directory briefly points at
 * the content file's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Mvp.Xml.XInclude;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.GraphML;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Factory style class that produces fully initialised (and validated) Content-Tree Nodes.
    /// </summary>
    /// 
    public static class Factory
    {
        #region Constants
        /// <summary>
        /// The parameters that we don't include in any parameters collections as we 
        /// explicitly handle them.
        /// </summary>
        private static readonly String[] IgnoredParameters = 
        {
            "path",
            "content_type",
            "wildcard",
            "recursive",
            "processor"
        };
        #endregion // Constants

        #region Factory Public Methods
        /// <summary>
        /// Create an empty ContentTree.
        /// </summary>
        /// <param name="branch"></param>
        /// <returns></returns>
        public static IContentTree CreateEmptyTree(IBranch branch)
        {
            return (new ContentTree(branch));
        }

        /// <summary>
        /// Create a ContentTree from a content-tree XML file.
        /// </summary>
        /// <param name="branch">Branch the ContentTree will be operating on.</param>
        /// <returns></returns>
        public static IContentTree CreateTree(IBranch branch)
        {
            // Kept apart from contentGraphs so the core tree is built only from the core branch's
            // own content file.
            GraphCollection graphs = new GraphCollection();
            IContentTree coreTree = null;

            // Only DLC projects get a core tree; for any other project coreTree stays null and no
            // merge happens.
            if ((branch.Project is IProjectDLC))
            {
                IConfig config = branch.Project.Config;
                IBranch coreBranch = null;

                // The core branch is the project-config branch with the same name, else the
                // default branch; e.g. a DLC branch "dev" maps to the core "dev" branch when the
                // config has one.
                if (config.Project.Branches.ContainsKey(branch.Name))
                {
                    coreBranch = config.Project.Branches[branch.Name];
                }
                else
                {
                    coreBranch = config.Project.DefaultBranch;
                }

                string coreContentFilename = coreBranch.Content;

                // A core content file that is unset or absent on disk is not an error, and the
                // core tree is then built from an empty collection. LoadGraphs runs only when the
                // file exists, because && stops at the first false test.
                if (!String.IsNullOrEmpty(coreContentFilename) && System.IO.File.Exists(coreContentFilename) && (false == LoadGraphs(graphs, coreContentFilename)))
                {
                    throw new ContentException("GraphML load failed; see log for details.  Aborting Content-XML transform.");
                }

                // The two-argument overload passes null processors, so any processor name is
                // accepted for the core tree.
                coreTree = CreateTree(coreBranch, graphs);
            }

            GraphCollection contentGraphs = new GraphCollection();
            String contentFilename = branch.Content;

            // There are three cases: an existing file is loaded, a named but absent file throws
            // with a FileNotFoundException inside, and an unset name yields an empty tree.
            if (!String.IsNullOrEmpty(contentFilename) && System.IO.File.Exists(contentFilename))
            {
                if (false == LoadGraphs(contentGraphs, contentFilename))
                {
                    throw new ContentException("GraphML load failed; see log for details.  Aborting Content-XML transform.");
                }
            }
            else if (!String.IsNullOrEmpty(contentFilename))
            {
                throw new ContentException("GraphML load failed; see log for details.  Aborting Content-XML transform.",
                    new FileNotFoundException("Requested content-tree XML does not exist.", contentFilename));
            }

            IContentTree tree = CreateTree(branch, contentGraphs);

            if (coreTree != null)
            {
                // The core tree is merged into the branch tree only after both trees are fully
                // built.
                tree.Merge(coreTree);
            }

            return (tree);
        }

        /// <summary>
        /// Create a ContentTree from a collection of loaded GraphML graphs.
        /// </summary>
        /// <param name="branch">Branch the ContentTree will be operating on.</param>
        /// <param name="graphs">GraphML graphs of the content-tree specification.</param>
        /// <returns></returns>
        public static IContentTree CreateTree(IBranch branch, GraphCollection graphs)
        {
            // A null collection means processes are created for any processor name without
            // checking it.
            return (CreateTree(branch, graphs, null));
        }

        /// <summary>
        /// Create a ContentTree from a collection of loaded GraphML graphs; processes are only
        /// created for processors of the collection (others are logged as errors).
        /// </summary>
        /// <param name="branch">Branch the ContentTree will be operating on.</param>
        /// <param name="graphs">GraphML graphs of the content-tree specification.</param>
        /// <param name="processors">Processors available (null: any processor name).</param>
        /// <returns></returns>
        public static IContentTree CreateTree(IBranch branch, GraphCollection graphs, IProcessorCollection processors)
        {
            // The Profile call here and ProfileEnd after the loop bracket all graphs. A graph with
            // no nodes or no edges is logged and skipped, so the tree is empty when every graph is
            // skipped.
            ContentTree.Log.Profile("Processing GraphML into Content-Tree");
            IContentTree tree = CreateEmptyTree(branch);
            foreach (Graph graph in graphs)
            {
                if (!graph.AllNodes().Any())
                {
                    ContentTree.Log.Error("The content tree for this file is broken and doesn't seem to contain nodes!");
                    continue;
                }

                if (!graph.AllEdges().Any())
                {
                    ContentTree.Log.Error("The content tree for this file is broken and doesn't seem to contain edges!");
                    continue;
                }

                // Only the edges are passed on; Create finds the graph's nodes through the first
                // edge's owner.
                Create(tree, graph.AllEdges(), processors);
            }
            ContentTree.Log.ProfileEnd();

            return (tree);
        }

        /// <summary>
        /// Get a collection of filenamed referenced by a content-tree XML file.
        /// </summary>
        /// <param name="branch">Branch whose content-tree XML file is read.</param>
        /// <returns>Collection of filename strings.</returns>
        /// 
        public static IEnumerable<String> GetFilenames(IBranch branch)
        {
            // Collects the main content file and every path the XInclude resolver is asked to
            // open.
            ICollection<String> filenameCollection = new List<String>();

            // treat as an xinclude xml reader to check if this file includes other files

            string contentFilename = branch.Environment.Subst(branch.Content);

            // The main file is added before the existence check, so the result holds at least this
            // one entry even when the file is missing.
            filenameCollection.Add(contentFilename);

            if (System.IO.File.Exists(contentFilename))
            {
                using (FileStream fs = new FileStream(contentFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // ResolveUri resolves relative include paths against the process current
                    // directory, so it is pointed at the content file's folder while reading. The
                    // finally block restores it even after an exception, since the change affects
                    // the whole process.
                    String originalCurrent = System.IO.Directory.GetCurrentDirectory();
                    try
                    {
                        System.IO.Directory.SetCurrentDirectory(Path.GetDirectoryName(contentFilename));
                        using (XIncludingReader reader = new XIncludingReader(fs))
                        {
                            // The resolver appends to the same list that this method returns.
                            reader.XmlResolver = new LocalFileResolver(filenameCollection, branch);
                            reader.MoveToContent();
                            // The reads only drive XInclude expansion so the resolver gets called;
                            // ParseSkip consumes each element subtree and its content is
                            // discarded.
                            while (reader.Read())
                            {
                                if (reader.IsStartElement())
                                {
                                    ParseSkip(reader);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // we can just silently fail as all we are looking for are the included XML filenames
                    }
                    finally
                    {
                        System.IO.Directory.SetCurrentDirectory(originalCurrent);
                    }
                }
            }

            return filenameCollection;
        }
        #endregion // Factory Methods

        #region GraphML Internal Conversion Methods
        /// <summary>
        /// Load a GraphML file into the collection; false when no graph was loaded (the
        /// collection logs the failure).
        /// </summary>
        private static bool LoadGraphs(GraphCollection graphs, String filename)
        {
            graphs.LoadGraphs(filename);
            // Reports whether the collection holds any graph after the load; here the collection
            // is always new, so this means the file gave at least one graph.
            return (graphs.Count > 0);
        }

        /// <summary>
        /// Create a node based on a GraphML node.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        private static IContentNode Create(IContentTree owner, Node node)
        {
            // Create File/Directory node
            GraphCollection container = node.Owner.Container;

            // path may be null when the node has no "path" data and the collection declares no
            // default for it.
            String path = ReadAttributeData(container, node, "path") as String;
            IContentNode result = null;
            String content_type = ReadAttributeData(container, node, "content_type") as String;
            // Without a content type no node is made; the null result is still stored in the
            // caller's node cache.
            if (String.IsNullOrEmpty(content_type))
            {
                ContentTree.Log.ErrorCtx(node.ID, "Misconfigured node: '{0}' ('{1}'): missing 'content_type' data.",
                    node.ID, node.QualifiedID);
                return (null); // We can't do anything here as we don't know the content type.
            }

            // String.Equals compares ordinally, so "File" with a capital letter is not recognised.
            if (String.Equals(content_type, "file"))
            {
                result = owner.CreateFile(path);
            }
            else if (String.Equals(content_type, "asset"))
            {
                result = owner.CreateAsset(path, LORVIVIO.Platform.Platform.Independent);
            }
            else if (String.Equals(content_type, Directory.XML_CONTENT))
            {
                // Here and in the regex branch, "recursive" must resolve to a bool through node
                // data or a declared default, because unboxing null to bool throws.
                String wildcard = (String)ReadAttributeData(container, node, "wildcard");
                bool recursive = (bool)ReadAttributeData(container, node, "recursive");
                result = owner.CreateDirectory(path, wildcard, recursive);
            }
            else if (String.Equals(content_type, "regex_directory"))
            {
                String wildcard = (String)ReadAttributeData(container, node, "wildcard");
                String expression = (String)ReadAttributeData(container, node, "expression");
                bool recursive = (bool)ReadAttributeData(container, node, "recursive");
                result = owner.CreateRegexDirectory(path, wildcard, expression, recursive);
            }
            else if (String.Equals(content_type, "dummy"))
            {
                // Dummy nodes are created as plain file nodes from their path.
                result = owner.CreateFile(path);
            }
            else
            {
                // result stays null, so no parameters are read and the caller caches null.
                ContentTree.Log.Error("Unrecognised content node type: '{0}'.  Node will be ignored.", content_type);
            }

            // Read all parameter data for this node.
            if (null != result)
                ReadAllAttributeData(node, result.Parameters);

            return (result);
        }

        /// <summary>
        /// Create a Process node based on GraphML.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="edges"></param>
        private static void Create(IContentTree owner, IEnumerable<LORVIVIO.GraphML.Edge> edges, IProcessorCollection processors)
        {
            // CreateTree already skips graphs without edges; this guards against direct calls with
            // no edges.
            if (!edges.Any())
                throw (new ArgumentException("No edges specified.", "edges"));

            // sourceLookups groups the edges by Source node and targetLookups by Target node, and
            // each edge lands in exactly one list of each.
            IDictionary<LORVIVIO.GraphML.Node, ICollection<Edge>> sourceLookups = new Dictionary<LORVIVIO.GraphML.Node, ICollection<Edge>>();
            IDictionary<LORVIVIO.GraphML.Node, ICollection<Edge>> targetLookups = new Dictionary<LORVIVIO.GraphML.Node, ICollection<Edge>>();
            
            foreach (LORVIVIO.GraphML.Edge edge in edges)
            {
                GraphCollection container = edge.Owner.Container;
                String processor = (String)ReadAttributeData(container, edge, "processor");

                if (!sourceLookups.ContainsKey(edge.Source))
                    sourceLookups.Add(edge.Source, new List<Edge>());

                if (!targetLookups.ContainsKey(edge.Target))
                    targetLookups.Add(edge.Target, new List<Edge>());

                sourceLookups[edge.Source].Add(edge);
                targetLookups[edge.Target].Add(edge);
            }

            // Every node of the first edge's graph is created once, including nodes no edge
            // touches; Add throws if a node appears twice.
            IDictionary<Node, IContentNode> nodeCache = new Dictionary<LORVIVIO.GraphML.Node, IContentNode>();
            foreach (LORVIVIO.GraphML.Node node in edges.First().Owner.AllNodes())
            {
                nodeCache.Add(node, Create(owner, node));
            }

            // Records edges already folded into a process, so that each group yields a single
            // process.
            List<LORVIVIO.GraphML.Edge> parsedEdges = new List<LORVIVIO.GraphML.Edge>();

            foreach (Edge edge in edges)
            {
                GraphCollection container = edge.Owner.Container;
                String processor = (String)ReadAttributeData(container, edge, "processor");
                // sourceEdges holds the edges that share this edge's Source and processor name,
                // and targetEdges those that share its Target. Both are lazy, so each enumeration
                // rereads the data.
                IEnumerable<Edge> sourceEdges = sourceLookups[edge.Source].Where(e => processor.Equals((String)ReadAttributeData(container, e, "processor")));
                IEnumerable<Edge> targetEdges = targetLookups[edge.Target].Where(e => processor.Equals((String)ReadAttributeData(container, e, "processor")));
                
                // An edge that is already grouped is skipped after its lazy queries are defined,
                // and nothing is evaluated for it.
                if (parsedEdges.Contains(edge))
                {
                    continue;
                }

                // "allow_remote" and "rebuild" must resolve to bool values; a true rebuild value
                // means Always, and false means IfModified.
                bool allowRemote = (bool)ReadAttributeData(container, edge, "allow_remote");
                AllowRemoteType allowRemoteType = (allowRemote ? AllowRemoteType.True : AllowRemoteType.False);
                bool rebuild = (bool)ReadAttributeData(container, edge, "rebuild");
                RebuildType rebuildType = (rebuild ? RebuildType.Always : RebuildType.IfModified);
                // Inputs are the targets and outputs the sources of the grouped edges. For
                // example, edges A→X and A→Y with processor P give, for A→X, inputs {X, Y} and
                // outputs {A}. Both edges are then marked, so A→Y makes no second process.
                IEnumerable<IContentNode> inputs = sourceEdges.Select(e => nodeCache[e.Target]);
                IEnumerable<IContentNode> outputs = targetEdges.Select(e => nodeCache[e.Source]);
                // Note that outputs come before inputs in the argument order. No additional
                // dependent content is passed, and with a processor collection the chosen overload
                // validates the name.
                IProcess process = (null == processors) ?
                    owner.CreateProcess(processor, outputs, inputs, new IContentNode[0], allowRemoteType, rebuildType) :
                    owner.CreateProcess(processor, processors, outputs, inputs, new IContentNode[0], allowRemoteType, rebuildType);

                // Read all parameter data for this node; a process of the content tree starts Created.
                if (null != process)
                {
                    // Edge data minus the explicitly handled keys becomes process parameters, and
                    // only then is the state set.
                    ReadAllAttributeData(edge, process.Parameters);
                    process.State = ProcessState.Created;
                }

                // Marks the whole group, so every other edge of it hits the parsedEdges check and
                // is skipped.
                parsedEdges.AddRange(sourceEdges);
                parsedEdges.AddRange(targetEdges);
            }
        }

        /// <summary>
        /// Helper method for reading GraphML graph data.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static Object ReadAttributeData(GraphCollection container, IHasData element, String key)
        {
            // The element's own data for the key wins, with the first match taken if there are
            // duplicates. Otherwise the collection's declared default for the key is used, and
            // failing both the result is null.
            Data d = element.Data.FirstOrDefault<Data>(data => data.Key == key);
            if (null == d)
            {
                return (container.Attributes.ContainsKey(key) ? container.Attributes[key].DefaultValue : null);
            }
            else
            {
                return (d.Value);
            }
        }

        /// <summary>
        /// Read all attribute data for the GraphML Graph Element specified.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameters"></param>
        private static void ReadAllAttributeData(IHasData element, IDictionary<String, Object> parameters)
        {
            foreach (Data d in element.Data)
            {
                // Keys already present keep their value, and keys in IgnoredParameters are left
                // out because Create reads them itself. For example, data path, content_type and
                // platform copy only platform.
                if (!parameters.ContainsKey(d.Key) && !IgnoredParameters.Contains(d.Key))
                    parameters.Add(d.Key, d.Value);
            }
        }
        #endregion // GraphML Internal Conversion Methods

        #region Private Methods
        /// <summary>
        /// Skip over the current element and all of its children.
        /// </summary>
        /// <param name="reader"></param>
        private static void ParseSkip(XmlReader reader)
        {
            // An empty element has no end tag, so consuming its start tag is enough.
            if (true == reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            // Child elements are skipped by recursion, then any text and the end tag are consumed,
            // which leaves the reader just past this element.
            reader.ReadStartElement();

            while (XmlNodeType.Element == reader.MoveToContent())
            {
                ParseSkip(reader);
            }

            if (XmlNodeType.Text == reader.NodeType)
            {
                reader.ReadString();
            }

            if (XmlNodeType.EndElement == reader.NodeType)
            {
                reader.ReadEndElement();
            }
        }
        #endregion // Private Methods
    } // Factory Class

    /// <summary>
    /// Local file resolver for XInclude/XMLReader
    /// </summary>
    internal class LocalFileResolver : XmlResolver
    {
        /// <summary>
        /// This list is shared with GetFilenames, which returns it.
        /// </summary>
        private ICollection<String> _filenameCollection;
        private IBranch _branch;

        public LocalFileResolver(ICollection<String> filenameCollection, IBranch branch)
        {
            this._filenameCollection = filenameCollection;
            this._branch = branch;
        }

        /// <summary>
        /// Any credentials that are set are discarded, since only local files are opened.
        /// </summary>
        public override System.Net.ICredentials Credentials
        {
            set { }
        }

        public override Object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            try
            {
                String uri = absoluteUri.LocalPath;
                
                // When the path holds "$(", everything before the token is dropped and the rest is
                // substituted by the branch environment. For example, "C:\dir\$(root)\a.xml"
                // becomes "$(root)\a.xml" before substitution; the prefix comes from ResolveUri
                // joining an unrooted token path to the current directory.
                int tokenIndex = uri.IndexOf("$(", StringComparison.Ordinal);
                if (tokenIndex != -1)
                {
                    uri = uri.Substring(tokenIndex);
                    if (this._branch != null)
                    {
                        uri = this._branch.Environment.Subst(uri);
                    }
                    else
                    {
                        // The catch blocks below absorb this, so GetEntity returns null.
                        throw new NullReferenceException("You're trying to resolve a path containing $(env-based) arguments without having the Branch initialized. There's something wrong here.");
                    }
                }

                lock (this._filenameCollection)
                {
                    // The path is recorded before the existence check, so missing includes still
                    // appear in the GetFilenames result.
                    this._filenameCollection.Add(uri);
                }

                if (System.IO.File.Exists(uri))
                {
                    // FileShare.ReadWrite still allows other processes to open the file for
                    // writing while it is read.
                    return (new FileStream(uri, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                }
                else
                {
                    // graphml files from plugins can point to non-existent graphml files.  load empty ones instead
                    MemoryStream stream = new MemoryStream(4096);
                    // An empty graphml root stands in for a missing include, so the including
                    // document still parses.
                    XDocument doc = new XDocument(
                        new XDeclaration("1.0", "UTF-8", "yes"),
                            new XElement("graphml"));
                    doc.Save(stream);
                    // The stream is rewound so the reader starts at the XML declaration rather
                    // than at the end of what was written.
                    stream.Seek(0, SeekOrigin.Begin);
                    return (stream);
                }
            }
            catch (FileNotFoundException)
            {}
            catch (Exception)
            {}

            // Any failure above leads here, and a null entity is handed back to the reader.
            return (null);
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            // Rooted paths are used unchanged.
            if (Path.IsPathRooted(relativeUri))
                return (new Uri(relativeUri, UriKind.Absolute));

            // %VAR% expansion is kept only if it yields a rooted path; otherwise the unexpanded
            // relative path is joined to the current directory.
            String expanded = System.Environment.ExpandEnvironmentVariables(relativeUri);
            if (Path.IsPathRooted(expanded))
                return (new Uri(expanded, UriKind.Absolute));

            // Relative URI, relative to process current directory.
            String current = System.IO.Directory.GetCurrentDirectory();
            // For example, "inc\a.xml" with the current directory "D:\content" (set by
            // GetFilenames) becomes "D:\content\inc\a.xml".
            String filename = Path.Combine(current, relativeUri);
            return (new Uri(filename, UriKind.Absolute));
        }
    }
} // LORVIVIO.Pipeline.Content namespace
