using System;
using System.IO;
using LORVIVIO.Base.ConfigParser;
using Xunit;

namespace LORVIVIO.Tests.ConfigParser
{
    [Collection("RS_TOOLSROOT")]
    public class ConfigCoreViewTests
    {
        public ConfigCoreViewTests()
        {
            // Runs and CI set RS_TOOLSROOT; a bare test run uses the repository's toolsroot.
            if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("RS_TOOLSROOT")))
                Environment.SetEnvironmentVariable("RS_TOOLSROOT",
                    Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "toolsroot")));
        }

        [Fact]
        public void OwnedViewsCanBeDisposedTwice()
        {
            ConfigCoreView coreView = new ConfigCoreView();
            coreView.Dispose();
            coreView.Dispose();

            ConfigExportView exportView = new ConfigExportView();
            exportView.Dispose();
            exportView.Dispose();
        }
    }
}
