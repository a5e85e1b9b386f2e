/*
 * Writes GraphML files into a scratch folder, loads them with GraphCollection and checks the
 * graphs, nodes, edges and data it builds. Some files are stitched together with XInclude,
 * including a nested include resolved against the including file's folder. Other tests cover
 * nested graphs, an edge declared before its nodes, a path relative to the current directory,
 * culture-independent number parsing, graph-level data and a missing include.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.GraphML;
using LORVIVIO.GraphML.Algorithm;
using Xunit;

namespace LORVIVIO.Tests.GraphML
{
    /// <summary>
    /// GraphML files that use xi:include, loaded by GraphCollection (through the XIncludingReader
    /// stand-in, stubs/Mvp.Xml) and searched with Algorithm.Search.
    /// </summary>
    [Collection("LogFactory")]
    public class GraphCollectionTests : IDisposable
    {
        /// <summary>
        /// Every written file opens with an XML declaration and a graphml root that declares the
        /// GraphML namespace and the xi prefix; Write adds the closing tag.
        /// </summary>
        private const String Header =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<graphml xmlns=\"http://graphml.graphdrawing.org/xmlns\" xmlns:xi=\"http://www.w3.org/2001/XInclude\">\n";

        private readonly String _dir;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder with an
        /// empty parts/ subfolder, which Dispose deletes with all its contents.
        /// </summary>
        public GraphCollectionTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "058-scratch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_dir, "parts"));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// name may include a subfolder such as parts/, which must already exist. The full path is
        /// returned so it can be passed to GraphCollection.
        /// </summary>
        private String Write(String name, String body)
        {
            String file = Path.Combine(_dir, name);
            File.WriteAllText(file, Header + body + "\n</graphml>\n");
            return (file);
        }

        [Fact]
        public void IncludedGraphsLoadAndAreSearched()
        {
            // content.graphml includes parts/keys.graphml and parts/graph.graphml; the graph
            // includes a node from a file beside it (nested, relative to parts/).
            String main = Write("content.graphml",
                "  <xi:include href=\"parts/keys.graphml\" parse=\"xml\"/>\n" +
                "  <xi:include href=\"parts/graph.graphml\"/>");
            // Keys come from their own file; processor defaults to copy, and the edge overrides it
            // with zip.
            Write("parts/keys.graphml",
                "  <key id=\"path\" for=\"node\" attr.name=\"path\" attr.type=\"string\"/>\n" +
                "  <key id=\"processor\" for=\"edge\" attr.name=\"processor\" attr.type=\"string\">\n" +
                "    <default>copy</default>\n" +
                "  </key>");
            Write("parts/graph.graphml",
                "  <graph id=\"content\" edgedefault=\"directed\">\n" +
                "    <node id=\"src\">\n" +
                "      <data key=\"path\">a.txt</data>\n" +
                "    </node>\n" +
                "    <xi:include href=\"out.xml\"/>\n" +
                "    <edge id=\"e0\" source=\"src\" target=\"out\">\n" +
                "      <data key=\"processor\">zip</data>\n" +
                "    </edge>\n" +
                "  </graph>");
            // Written without Write, so it has no header or graphml root, and the include inserts
            // the bare node element straight into the graph.
            File.WriteAllText(Path.Combine(_dir, "parts", "out.xml"),
                "<node id=\"out\">\n  <data key=\"path\">a.zip</data>\n</node>\n");

            GraphCollection graphs = new GraphCollection(main);

            Assert.Equal(1, graphs.Count);
            Assert.True(graphs.HasAttribute("processor"));
            Graph graph = graphs["content"];
            Assert.Equal(EdgeDefaultType.Directed, graph.EdgeType);
            // Single requires exactly one match, here the node brought in by the nested include.
            Node found = (Node)graph.Find((Node n) => n.Data.Any(d => "a.zip".Equals(d.Value))).Single();
            Assert.Equal("out", found.ID);
            Edge edge = (Edge)graph.Find((Edge e) => e.Data.Any(d => "zip".Equals(d.Value))).Single();
            // Edge ends are the same node objects the graph holds.
            Assert.Same(graph.GetNode("src"), edge.Source);
            Assert.Same(found, edge.Target);
        }

        [Fact]
        public void EdgeJoinsANodeOfANestedGraphDeclaredAfterIt()
        {
            // The edge comes before every node, and its source lives in the graph nested inside
            // n0, so the edge's ends have to be found across the whole file.
            String main = Write("nested.graphml",
                "  <graph id=\"g\" edgedefault=\"undirected\">\n" +
                "    <edge source=\"n0::n1\" target=\"n2\"/>\n" +
                "    <node id=\"n0\">\n" +
                "      <port name=\"west\"/>\n" +
                "      <graph id=\"n0:\" edgedefault=\"undirected\">\n" +
                "        <node id=\"n0::n1\"/>\n" +
                "      </graph>\n" +
                "    </node>\n" +
                "    <node id=\"n2\"/>\n" +
                "  </graph>");

            Graph graph = new GraphCollection(main)["g"];

            // Nodes counts only n0 and n2 at the top level; AllNodes adds the nested n1.
            Assert.Equal(2, graph.Nodes().Count());
            Assert.Equal(3, graph.AllNodes().Count());
            Assert.True(graph.GetNode("n0").Ports.ContainsKey("west"));
            Edge edge = graph.Edges().Single();
            // The source's ID drops the n0:: prefix of its XML id, and its Owner is the nested
            // graph.
            Assert.Equal("n1", edge.Source.ID);
            Assert.Same(graph.GetNode("n0").NestedGraph, edge.Source.Owner);
            Assert.Equal("n2", edge.Target.QualifiedID);
        }

        [Fact]
        public void EdgeTwoGraphsDownIsFoundOnce()
        {
            String main = Write("deep.graphml",
                "  <graph id=\"g\" edgedefault=\"directed\">\n" +
                "    <node id=\"n0\">\n" +
                "      <graph id=\"n0:\" edgedefault=\"directed\">\n" +
                "        <node id=\"n0::n1\">\n" +
                "          <graph id=\"n0::n1:\" edgedefault=\"directed\">\n" +
                "            <node id=\"n0::n1::a\"/>\n" +
                "            <node id=\"n0::n1::b\"/>\n" +
                "            <edge id=\"deep\" source=\"n0::n1::a\" target=\"n0::n1::b\"/>\n" +
                "          </graph>\n" +
                "        </node>\n" +
                "      </graph>\n" +
                "    </node>\n" +
                "  </graph>");

            Graph graph = new GraphCollection(main)["g"];

            // The edge sits two graphs below g. AllEdges yields it once, not once per enclosing
            // level, and GetAnyEdge finds it by id from the top graph.
            Assert.Single(graph.AllEdges());
            Assert.NotNull(graph.GetAnyEdge("deep"));
        }

        [Fact]
        public void FileGivenByBareNameLoads()
        {
            Write("bare.graphml", "  <graph id=\"g\" edgedefault=\"directed\"/>");

            // The current directory is process-wide, so it is restored in finally even if loading
            // throws.
            String saved = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(_dir);
            GraphCollection graphs;
            try
            {
                graphs = new GraphCollection("bare.graphml");
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
            }

            Assert.Equal(1, graphs.Count);
        }

        [Fact]
        public void DecimalDataReadsTheSameUnderACommaCulture()
        {
            String main = Write("weights.graphml",
                "  <key id=\"w\" for=\"node\" attr.name=\"weight\" attr.type=\"double\"/>\n" +
                "  <graph id=\"g\" edgedefault=\"directed\">\n" +
                "    <node id=\"n0\"><data key=\"w\">1.5</data></node>\n" +
                "  </graph>");

            System.Globalization.CultureInfo saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a decimal comma, but the text 1.5 must still read as one and a half.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            GraphCollection graphs;
            try
            {
                graphs = new GraphCollection(main);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }

            // The expected value is a boxed double, so the data must be stored as a double from
            // the key's attr.type, not as text.
            Assert.Equal(1.5, graphs["g"].GetNode("n0").Data.Single().Value);
        }

        [Fact]
        public void GraphLevelDataIsKept()
        {
            String main = Write("described.graphml",
                "  <key id=\"title\" for=\"graph\" attr.name=\"title\" attr.type=\"string\"/>\n" +
                "  <graph id=\"g\" edgedefault=\"directed\">\n" +
                "    <data key=\"title\">levels</data>\n" +
                "    <node id=\"n0\"/>\n" +
                "  </graph>");

            Graph graph = new GraphCollection(main)["g"];

            // A data element placed directly in graph, before any node, belongs to the graph and
            // is its only entry.
            Assert.Equal("levels", Assert.Single(graph.Data).Value);
            Assert.NotNull(graph.GetNode("n0"));
        }

        [Fact]
        public void MissingIncludedFileLoadsNoGraphs()
        {
            String main = Write("broken.graphml", "  <xi:include href=\"parts/missing.graphml\"/>");

            GraphCollection graphs = new GraphCollection(main);

            // A missing included file gives an empty collection, and the constructor is expected
            // not to throw.
            Assert.Equal(0, graphs.Count);
        }
    }
}
