/*
 * Checks that an empty content tree created for the default configuration's default branch holds
 * no processes.
 */
using System;
using System.Linq;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using NUnit.Framework;

namespace LORVIVIO.Pipeline.FunctionalTests
{
    using LORVIVIO.Configuration;
    
    [TestFixture]
    public class ContentTreeDynamic
    {
        /// <summary>
        /// Test the dynamic content tree creation.
        /// </summary>
        [Test]
        public void TestDynamicTree()
        {
            IConfig config = LORVIVIO.Configuration.ConfigFactory.CreateConfig();
            IBranch branch = config.Project.DefaultBranch;
            IContentTree tree = Factory.CreateEmptyTree(branch);
            // Count() walks the Processes sequence, so an empty tree must yield no items.
            Assert.AreEqual(0, tree.Processes.Count());
        }
    }
}
