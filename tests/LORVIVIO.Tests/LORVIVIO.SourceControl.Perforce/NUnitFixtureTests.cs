/*
 * Runs the Perforce library's NUnit-style fixtures inside xUnit facts. Every depot-backed fact
 * follows the same order: create a fresh StandInDepot, call SetToolsEnvironment so the fixture
 * uses that depot, call the fixture's Setup, run its test method, and call Teardown in a finally
 * block. Because of that finally block, a failing assertion still tears the fixture down before
 * the depot is disposed. Membership in the "Perforce depot" collection keeps xUnit from running
 * these facts in parallel with other classes in that collection.
 */
using System;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.SourceControl.Perforce.Test;
using Xunit;

namespace LORVIVIO.Tests.SourceControlPerforce
{
    /// <summary>
    /// Runs the first commit's NUnit fixtures of 006 against a stand-in depot (setup, test, teardown).
    /// </summary>
    [Collection("Perforce depot")]
    public class NUnitFixtureTests
    {
        [Fact]
        public void TestAsciiExpansion()
        {
            // This fixture needs no depot, so it runs directly without Setup or Teardown.
            new TestAsciiExpansion().Test1();
        }

        [Fact]
        public void TestFileMapping()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                TestFileMapping fixture = new TestFileMapping();
                fixture.Setup();
                try { fixture.TestFileMapping1(); }
                finally { fixture.Teardown(); }
            }
        }

        [Fact]
        public void TestFileState()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                TestFileState fixture = new TestFileState();
                fixture.Setup();
                try { fixture.TestFileState1(); }
                finally { fixture.Teardown(); }
            }
        }

        /// <summary>
        /// The fixture describes change 2629184: the change counter is set so that the test's submit gets it.
        /// </summary>
        [Fact]
        public void TestChangelist()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                using (P4 p4 = depot.Connect(StandInDepot.Client))
                {
                    p4.Run("counter", "change", "2629183");
                    // The edit, rewrite and submit of the config file all happen after the counter
                    // is set, so this submit is the change that takes the next number after
                    // 2629183.
                    p4.Run("edit", depot.ConfigFile);
                    System.IO.File.WriteAllText(depot.ConfigFile, "<config version=\"2\" />");
                    p4.Run("submit", "-d", "Tools config version 2.");
                }
                // The tools environment and Setup come only after the inner connection is
                // disposed, so the submitted change already exists when the fixture starts.
                depot.SetToolsEnvironment();
                TestChangelist fixture = new TestChangelist();
                fixture.Setup();
                try { fixture.TestChangelist1(); }
                finally { fixture.Teardown(); }
            }
        }
    }
}
