using LORVIVIO.Pipeline.FunctionalTests;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.PipelineFunctionalTests
{
    /// <summary>
    /// Runs the first commit's NUnit pipeline fixtures of 096 on toolsroot/ (setup, then the test): the branch's
    /// content tree loaded as GraphML and as a content tree, and a tree built in code.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class FunctionalTestFixtures
    {
        [Fact]
        public void TestContentTreeLoadAsGraph()
        {
            System.Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            ContentTreeLoadTest fixture = new ContentTreeLoadTest();
            fixture.Setup();
            fixture.TestContentTreeLoadAsGraph();
        }

        [Fact]
        public void TestDynamicTree()
        {
            System.Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            new ContentTreeDynamic().TestDynamicTree();
        }
    }
}
