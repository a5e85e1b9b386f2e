/*
 * Tests how CommandOptions parses the standard options, against the shared ToolsRoot configuration
 * and against a copy of it with a second project. The test that changes RS_TOOLSROOT restores it
 * in finally.
 */
using System;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using Xunit;

namespace LORVIVIO.Tests.Configuration
{
    /// <summary>
    /// Shares a collection with ConfigFactoryTests, which also reads RS_TOOLSROOT, so xUnit does
    /// not run them in parallel.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class CommandOptionsTests
    {
        [Fact]
        public void StandardOptionsSelectBranchAndFlags()
        {
            // --branch dev picks the branch and --nopopups sets NoPopups; input.xml is not an
            // option and ends up in TrailingArguments, while the empty LongOption array adds no
            // extra options.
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
            // A branch name the project does not have makes the constructor throw
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new CommandOptions(ToolsRoot.Config,
                new[] { "--branch", "nosuchbranch" }, new LongOption[0]));
        }

        /// <summary>
        /// --project without --branch takes the chosen project's default branch.
        /// </summary>
        [Fact]
        public void ProjectOptionTakesTheDefaultBranchOfTheChosenProject()
        {
            // A copy of toolsroot/ with a second project, "second", whose only (default) branch
            // is "release".
            string root = Path.Combine(Path.GetTempPath(), "048-projects-" + Guid.NewGuid().ToString("N"));
            string saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            try
            {
                ToolsRoot.CopyWithSecondProject(root);

                Environment.SetEnvironmentVariable("RS_TOOLSROOT", root);
                // The config is built after RS_TOOLSROOT is set, so it reads the copy.
                IConfig config = ConfigFactory.CreateConfig(NullLog.Default);
                CommandOptions options = new CommandOptions(config, new[] { "--project", "second" }, new LongOption[0]);

                Assert.Equal("second", options.Project.Name);
                Assert.Equal("release", options.Branch.Name);
            }
            finally
            {
                // Restores the variable for the rest of the collection even on failure; a failed
                // delete is ignored.
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }
    }
}
