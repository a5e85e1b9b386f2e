using System;
using System.IO;
using LORVIVIO.TechArt.Applications;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.TechArtApplications
{
    /// <summary>
    /// The registered tools resolve to their programs under the tools root of the configuration:
    /// tech art tools under techart/bin, the others under bin.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ApplicationsDirectoryTests
    {
        [Fact]
        public void ToolsResolveUnderTheirRootFolders()
        {
            ApplicationDefinition managedSync = ApplicationsDirectory.ManagedSync;
            ApplicationDefinition pythonLauncher = ApplicationsDirectory.PythonLauncher;

            Assert.Equal(ToolsRoot.FullPath("techart", "bin", managedSync.Name, managedSync.Name + ".exe"),
                Path.GetFullPath(managedSync.GetExecutableFilePath(ToolsRoot.Config)));
            Assert.Equal(ToolsRoot.FullPath("bin", "PythonLauncher", "PythonLauncher.exe"),
                Path.GetFullPath(pythonLauncher.GetExecutableFilePath(ToolsRoot.Config)));
            Assert.Equal(@"$(tools_root_path)\bin\MetadataEditor",
                ApplicationsDirectory.MetaDataEditor.TokenizedDirectoryPath);
            Assert.Equal(@"$(tools_root_path)\techart\bin\LORVIVIO.TechArt.Tool.ManagedSync\LORVIVIO.TechArt.Tool.ManagedSync.exe",
                managedSync.TokenizedExecutableFilePath);
        }
    }
}
