/*
 * Tests the configuration loaded from the shared test tools root: projects, studio, branch paths,
 * labels, level configuration and the mapping of files to branches. Most tests read
 * ToolsRoot.Config and compare paths built with ToolsRoot.FullPath; the last builds a writable
 * config from an empty folder.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using Xunit;

namespace LORVIVIO.Tests.Configuration
{
    [Collection("RS_TOOLSROOT")]
    public class ConfigFactoryTests
    {
        [Fact]
        public void CreateConfigLoadsProjectBranchAndPaths()
        {
            IConfig config = ToolsRoot.Config;

            IProjectCore project = config.Projects.Single();
            Assert.Equal("sample", project.Name);
            // RootDirectory is made a full path before comparing, so a relative value still
            // matches.
            Assert.Equal(ToolsRoot.FullPath("project"), Path.GetFullPath(project.RootDirectory));
            Assert.Equal("northwind", config.CurrentStudio.Name);
            Assert.Equal(1u, config.Version.ExpectedToolsVersion.Major);

            IBranch branch = project.Branches["dev"];
            // Export and Common are compared as returned, so the config must give them as full
            // paths.
            Assert.Equal(ToolsRoot.FullPath("project", "assets", "export"), branch.Export);
            Assert.Equal(ToolsRoot.FullPath("project", "build", "dev", "common"), branch.Common);
            ITarget target = branch.Targets[LORVIVIO.Platform.Platform.Win64];
            Assert.Equal(ToolsRoot.FullPath("project", "build", "dev", "x64"), Path.GetFullPath(target.ResourcePath));
        }

        [Fact]
        public void ProjectLabelIsReadByItsConfigurationName()
        {
            IProject project = ToolsRoot.Config.Projects.Single();
            // Label.ToolsVersion is looked up under its configuration name and is expected to give
            // "TOOLS_CURRENT".
            Assert.Equal("TOOLS_CURRENT", project.Labels[Label.ToolsVersion]);
        }

        [Fact]
        public void CreateLevelConfigExpandsLevelPathsThroughTheBranch()
        {
            IBranch branch = ToolsRoot.Config.Projects.Single().Branches["dev"];

            // Level paths are expanded through the branch: "testbed" exports to the branch export
            // folder plus levels/testbed.
            ILevelCollection levels = ConfigFactory.CreateLevelConfig(NullLog.Default, branch);

            ILevel level = levels.Single();
            Assert.Equal("testbed", level.Name);
            Assert.Equal(ToolsRoot.FullPath("project", "assets", "export", "levels", "testbed"), level.ExportDirectory);
        }

        [Fact]
        public void DetermineBranchForFilenamesMatchesOnlyFilesUnderABranch()
        {
            string inside = ToolsRoot.FullPath("project", "assets", "export", "a.xml");
            string outside = ToolsRoot.FullPath("etc", "levels.meta");

            // Every input file gets an entry, and a file under no branch maps to null rather than
            // being left out.
            var branches = ToolsRoot.Config.DetermineBranchForFilenames(new[] { inside, outside });

            Assert.Equal("dev", branches[inside].Name);
            Assert.Null(branches[outside]);
        }

        /// <summary>
        /// Matching goes by whole folder: a path that merely starts with the same characters as
        /// project/assets must give false from IsRootedPath and null from
        /// DetermineBranchForFilenames.
        /// </summary>
        [Fact]
        public void DetermineBranchForFilenamesLeavesOutASiblingFolderNamedLikeABranchFolder()
        {
            // The branch's assets folder is project/assets; project/assets_old is another folder.
            string sibling = ToolsRoot.FullPath("project", "assets_old", "a.xml");

            string prefix;
            Assert.False(ToolsRoot.Config.Projects.Single().Branches["dev"].IsRootedPath(sibling, out prefix));
            Assert.Null(ToolsRoot.Config.DetermineBranchForFilenames(new[] { sibling })[sibling]);
        }

        [Fact]
        public void MissingConfigurationFileIsAConfigurationError()
        {
            string empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(empty);
            try
            {
                // An empty folder holds no configuration file, which CreateWritableConfig reports
                // as a ConfigurationException.
                Assert.Throws<ConfigurationException>(() => ConfigFactory.CreateWritableConfig(NullLog.Default, empty));
            }
            finally
            {
                // A non-recursive delete succeeds only because nothing was written into the
                // folder.
                Directory.Delete(empty);
            }
        }
    }
}
