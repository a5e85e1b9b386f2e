/*
 * Covers three groups of helpers. A TopologicalComparer is built from a transitive dependency walk
 * (Flatten), and the test checks that sorting with it puts every task after all of its direct and
 * indirect dependencies. Flatten must also stop on cycles. The remaining tests cover the
 * reflection helpers that spot collection and dictionary types and read their element types, and
 * SafeSplit on separated lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Comparer;
using LORVIVIO.Base.Extensions;
using Xunit;

namespace LORVIVIO.Tests.Base.Extensions
{
    /// <summary>
    /// Dependency ordering of build tasks, and the type and string helpers the models use.
    /// </summary>
    public class CollectionHelpersTests
    {
        /// <summary>
        /// A minimal graph node, so that Flatten and the comparer are exercised only through the
        /// dependency selector passed to them.
        /// </summary>
        private sealed class Node
        {
            public Node(String name, params Node[] dependencies)
            {
                Name = name;
                Dependencies = new List<Node>(dependencies);
            }

            public String Name { get; private set; }
            public List<Node> Dependencies { get; private set; }
        }

        [Fact]
        public void TasksSortAfterEverythingTheyDependOn()
        {
            Node compile = new Node("compile");
            Node link = new Node("link", compile);
            Node package = new Node("package", link);
            Node test = new Node("test", compile);
            Node docs = new Node("docs");
            List<Node> tasks = new List<Node> { package, docs, test, link, compile };

            // Each node's key is the full set of nodes it depends on, reached through Flatten over
            // its direct dependencies, so indirect links such as package to compile count too.
            tasks.Sort(new TopologicalComparer<Node>(s => s.Dependencies.Flatten(f => f.Dependencies)));

            // Flatten yields each item before the ones it leads to: package's only direct
            // dependency, link, comes first, then link's dependency, compile.
            Assert.Equal(new[] { "link", "compile" }, package.Dependencies.Flatten(f => f.Dependencies).Select(n => n.Name).ToArray());
            // Every transitive dependency must sit at a lower index. docs has no dependencies and
            // no dependents, so any position satisfies the check.
            foreach (Node task in tasks)
                Assert.All(task.Dependencies.Flatten(f => f.Dependencies), dependency => Assert.True(tasks.IndexOf(dependency) < tasks.IndexOf(task)));
        }

        [Fact]
        public void FlattenEndsOnCycles()
        {
            Node a = new Node("a");
            Node b = new Node("b", a);
            // Closing the loop makes a depend on b and b depend on a.
            a.Dependencies.Add(b);

            // The walk goes a, then b, and skips a when it is reached again, so it ends with two
            // items instead of looping.
            Assert.Equal(new[] { "a", "b" }, new[] { a }.Flatten(f => f.Dependencies).Select(n => n.Name).ToArray());
            // Two nodes with no dependencies between them compare as equal.
            Assert.Equal(0, new TopologicalComparer<Node>(n => n.Dependencies).Compare(new Node("x"), new Node("y")));
        }

        [Fact]
        public void CollectionTypesAreRecognised()
        {
            // String implements IEnumerable<char>, yet the helper must not treat it as a
            // collection.
            Assert.False(typeof(String).IsEnumerableType());
            Assert.True(typeof(int[]).IsEnumerableType());
            Assert.False(typeof(List<int>).IsDictionaryType());
            Assert.True(typeof(Dictionary<String, int>).IsDictionaryType());
            Assert.Equal(typeof(int), typeof(int[]).GetEnumerableParameterType());
            // The element type is also read from a generic collection interface, not just from
            // arrays.
            Assert.Equal(typeof(String), typeof(IList<String>).GetEnumerableParameterType());

            Type key, value;
            typeof(SortedDictionary<String, double>).GetDictionaryParametersType(out key, out value);
            Assert.Equal(typeof(String), key);
            Assert.Equal(typeof(double), value);
        }

        [Fact]
        public void SafeSplitTrimsAndDropsEmptyParts()
        {
            // Spaces around each part are removed. The blank middle part and the empty part after
            // the trailing separator are both dropped.
            Assert.Equal(new[] { "a@x.com", "b@x.com" }, " a@x.com ; ;b@x.com;".SafeSplit(';', true));
            // With false, the blank part stays in place but still comes back trimmed to an empty
            // string. The flag therefore only decides whether empty parts are dropped.
            Assert.Equal(new[] { "a", "", "b" }, "a; ;b".SafeSplit(';', false));
            // A null input gives an empty result rather than an exception.
            Assert.Empty(((String)null).SafeSplit(';', true));
        }
    }
}
