/*
 * Checks how an environment of named variables expands $(name) references, maps a full path back
 * to a variable reference, and layers variables with Push and Pop. Each test builds its own
 * environment from ConfigFactory, except the last, which reads a branch environment from the
 * shared ToolsRoot configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using Xunit;

namespace LORVIVIO.Tests.Configuration
{
    [Collection("RS_TOOLSROOT")]
    public class EnvironmentTests
    {
        [Fact]
        public void SubstExpandsNestedVariables()
        {
            IEnvironment env = ConfigFactory.CreateEnvironment();
            // "art" refers to "root" before "root" exists, so references are resolved when Subst
            // runs, not when Add stores them.
            env.Add("art", "$(root)/art");
            env.Add("root", "/game");

            Assert.Equal("/game/art/a.png", env.Subst("$(art)/a.png"));
            // An unknown name is left in the text as written.
            Assert.Equal("$(unknown)/b", env.Subst("$(unknown)/b"));
        }

        [Fact]
        public void SubstOfAVariableThatNamesItselfReturns()
        {
            IEnvironment env = ConfigFactory.CreateEnvironment();
            env.Add("root", "$(root)/game");
            // Run on a task with a 10-second wait, so a Subst that kept expanding $(root) inside
            // its own value fails the test instead of hanging it. The expected text shows a single
            // expansion.
            Task<string> subst = Task.Run(() => env.Subst("$(root)/a"));

            Assert.True(subst.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("$(root)/game/a", subst.Result);
        }

        [Fact]
        public void PushedVariablesAreDroppedOnPop()
        {
            IEnvironment env = ConfigFactory.CreateEnvironment();
            env.Add("name", "base");
            env.Push();
            env.Add("name", "pushed");
            Assert.Equal("pushed", env.Subst("$(name)"));

            Assert.True(env.Pop());
            Assert.Equal("base", env.Subst("$(name)"));
            // Pop returns false once only the base level is left.
            Assert.False(env.Pop());
        }

        [Fact]
        public void ReverseSubstPicksTheLongestDirectory()
        {
            string root = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "game"));
            IEnvironment env = ConfigFactory.CreateEnvironment();
            env.Add("root", root);
            env.Add("assets", Path.Combine(root, "assets"));

            string path = Path.Combine(root, "assets", "a.png");
            // Both variables are prefixes of the path, and the longer one, $(assets), wins.
            Assert.Equal(Path.Combine("$(assets)", "a.png"), env.ReverseSubst(path));
        }

        [Fact]
        public void BranchEnvironmentHoldsProjectAndCorePrefixedVariables()
        {
            IBranch branch = ToolsRoot.Config.Projects.Single().Branches["dev"];

            Assert.Equal(branch.Assets, Path.GetFullPath(branch.Environment.Subst("$(core_assets)")));
            Assert.Equal(branch.Export, Path.GetFullPath(branch.Environment.Subst("$(tu_or_core_export)")));
        }
    }
}
