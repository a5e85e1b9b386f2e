/*
 * Builds a three-node chaining graph with two edges leaving node 0. It checks that ChainingGraph
 * turns the graph into one path per branch, each path starting at the shared node.
 */
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Model.Asset;
using Xunit;

namespace LORVIVIO.Tests.ModelAsset
{
    public class ChainingGraphTests
    {
        private static XElement Edge(int from, int to)
        {
            return new XElement("Item", new XElement("NodeIndexFrom", new XAttribute("value", from)),
                new XElement("NodeIndexTo", new XAttribute("value", to)));
        }

        [Fact]
        public void ABranchOpensAPathOfItsOwn()
        {
            // The nodes are Items with ScenarioType node0 to node2. The edges 0 to 1 and 0 to 2
            // refer to nodes by their position in Nodes.
            XElement graph = new XElement("ChainingGraph",
                new XElement("Nodes", Enumerable.Range(0, 3).Select(i => new XElement("Item",
                    new XElement("ScenarioType", "node" + i)))),
                new XElement("Edges", Edge(0, 1), Edge(0, 2)));

            ChainingGraph chaining = new ChainingGraph(graph, "points.xml");

            // Each path is flattened to its node names joined by spaces, so the two branches read
            // "node0 node1" and "node0 node2".
            Assert.Equal(new[] { "node0 node1", "node0 node2" },
                chaining.ChainedPaths.Select(p => string.Join(" ", p.Select(n => n.ScenarioType))).ToArray());
        }
    }
}
