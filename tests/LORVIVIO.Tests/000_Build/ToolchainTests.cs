using Xunit;

namespace LORVIVIO.Tests
{
    public class ToolchainTests
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal(4, 2 + 2);
        }
    }
}
