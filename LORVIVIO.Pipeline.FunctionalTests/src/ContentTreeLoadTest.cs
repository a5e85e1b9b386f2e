/*
 * Builds a content tree for the default branch from the content graph file in the tools
 * configuration directory, asserting at each stage that the file exists, that graphs and
 * attributes were read, and that processes resulted.
 */
using System;
using System.Diagnostics;
using System.Linq;
using NUnit.Framework;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.FunctionalTests
{
    using LORVIVIO.Configuration;

    [TestFixture]
    public class ContentTreeLoadTest
    {
        #region Test Setup
        [SetUp]
        public void Setup()
        {
            // Removes every Debug listener, including the default one, before each test.
            Debug.Listeners.Clear();
            new LORVIVIO.Base.Logging.ThreadedConsoleLog();
        }
        #endregion // Test Setup

        [Test]
        public void TestContentTreeLoadAsGraph()
        {
            IConfig config = ConfigFactory.CreateConfig();
            IBranch branch = config.Project.DefaultBranch;
            // Resolves to ToolsConfigDirectory/content/content.xml, and checking that it exists
            // first keeps a missing file apart from later failures.
            String processListPath = System.IO.Path.Combine(config.ToolsConfigDirectory, "content", "content.xml");
            Assert.That(System.IO.File.Exists(processListPath));

            LORVIVIO.GraphML.GraphCollection graphs = new LORVIVIO.GraphML.GraphCollection(processListPath);
            Assert.That((graphs.Count > 0));
            Assert.That((graphs.Attributes.Count > 0));

            IProcessorCollection processors = new ProcessorCollection(config);
            IContentTree tree = Factory.CreateTree(branch, graphs, processors);
            Assert.That(tree.Processes.Count() > 0);
        }
    }
}
