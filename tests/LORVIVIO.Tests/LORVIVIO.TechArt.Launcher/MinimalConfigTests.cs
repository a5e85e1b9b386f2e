/*
 * Tests the launcher's minimal configuration provider on a tools root built in a temporary folder.
 * The constructor writes the .tools file that names the root, the top-level configuration with one
 * project, a studios file, the user's local file, and a project file whose default branch is
 * "dev"; Dispose deletes it all. One test adds a project-level local file and checks the branch
 * choice; the other checks that Subst of a self-referring variable returns.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Launcher.MinimalConfig;
using Xunit;

namespace LORVIVIO.Tests.TechArtLauncher
{
    /// <summary>
    /// The minimal tools configuration the launcher falls back to, loaded from a tools root made
    /// here and found through its .tools file.
    /// </summary>
    public class MinimalConfigTests : IDisposable
    {
        private readonly String _dir;

        public MinimalConfigTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "151-scratch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_dir, "etc", "globals"));
            Directory.CreateDirectory(Path.Combine(_dir, "project"));
            // The .tools file sets RS_TOOLSROOT to this folder, so $(toolsroot) in the project
            // entry resolves to the folder.
            File.WriteAllText(Path.Combine(_dir, ".tools"), "RS_TOOLSROOT=" + _dir);
            File.WriteAllText(Path.Combine(_dir, "Configuration.meta"),
                "<ConfigurationFile><Project><Key>sample</Key><FriendlyName>Sample</FriendlyName>" +
                "<RootDirectory>$(toolsroot)/project</RootDirectory><ConfigurationFilename>$(root)/project.xml</ConfigurationFilename>" +
                "<LocalConfigurationFilename>$(root)/local.xml</LocalConfigurationFilename></Project></ConfigurationFile>");
            File.WriteAllText(Path.Combine(_dir, "etc", "globals", "studios.meta"),
                "<StudioFile><Studios><Item><Key>northwind</Key><FriendlyName>Northwind</FriendlyName></Item></Studios></StudioFile>");
            File.WriteAllText(Path.Combine(_dir, "local.xml"), "<local><User><Studio>northwind</Studio></User></local>");
            // Two branches are listed, and the default attribute picks "dev".
            File.WriteAllText(Path.Combine(_dir, "project", "project.xml"),
                "<project><branches default=\"dev\"><branch><Name>dev</Name></branch><branch><Name>release</Name></branch></branches></project>");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void LocalProjectFileWithoutBranchesKeepsTheDefaultBranch()
        {
            // This project-level local file sets only a cache directory and lists no branches.
            File.WriteAllText(Path.Combine(_dir, "project", "local.xml"),
                "<local><Directories><CacheDirectory>$(root)/localcache</CacheDirectory></Directories></local>");

            IConfigProvider provider = MinimalConfigUtilities.GetMinimalConfigProvider(NullLog.Default, new ToolsConfig(_dir));

            // The local file has no branch settings, so the default branch from project.xml,
            // "dev", stays in effect.
            Assert.Equal("dev", provider.Branch.Name);
        }

        [Fact]
        public void SubstOfAVariableThatNamesItselfReturns()
        {
            IEnvironment env = MinimalConfigUtilities.GetMinimalConfigProvider(NullLog.Default, new ToolsConfig(_dir)).Branch.Environment;
            // The variable's value refers to the variable itself, so every expansion contains
            // $(loop) again.
            env.Add("loop", "$(loop)/x");
            // Subst runs on a pool thread so that an endless expansion fails the timed Wait below
            // and does not hang the test.
            Task<String> subst = Task.Run(() => env.Subst("$(loop)"));

            Assert.True(subst.Wait(TimeSpan.FromSeconds(10)));
        }
    }
}
