using System;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using Xunit;

namespace LORVIVIO.Tests.Configuration
{
    [Collection("RS_TOOLSROOT")]
    public class CommandOptionsTests
    {
        [Fact]
        public void StandardOptionsSelectBranchAndFlags()
        {
            CommandOptions options = new CommandOptions(ToolsRoot.Config,
                new[] { "--branch", "dev", "--nopopups", "input.xml" }, new LongOption[0]);

            Assert.Equal("sample", options.Project.Name);
            Assert.Equal("dev", options.Branch.Name);
            Assert.True(options.NoPopups);
            Assert.False(options.ShowHelp);
            Assert.Equal(new[] { "input.xml" }, options.TrailingArguments);
        }

        [Fact]
        public void UnknownBranchIsRejected()
        {
            Assert.Throws<NotSupportedException>(() => new CommandOptions(ToolsRoot.Config,
                new[] { "--branch", "nosuchbranch" }, new LongOption[0]));
        }
    }
}
