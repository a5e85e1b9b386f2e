using System;
using System.IO;
using System.Threading;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Configuration.Bootstrap;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Tests.SourceControlPerforce;
using Xunit;

namespace LORVIVIO.Tests.BaseConfiguration
{
    /// <summary>
    /// LORVIVIO.Base.Configuration's Perforce jobs against a stand-in depot: the auto updater noticing
    /// a newer revision of the executable it watches, and the tools label state against the configured
    /// version.
    /// </summary>
    [Collection("Perforce depot")]
    public class PerforceJobTests
    {
        /// <summary>
        /// PerforceAutoUpdater is marked obsolete as an error, so it is made through reflection.
        /// </summary>
        [Fact]
        public void AutoUpdater_NewerRevisionOfExe_RequestsRestart()
        {
            using (StandInDepot depot = new StandInDepot())
            {
                depot.SetToolsEnvironment();
                String otherRoot = depot.CreateWorkspace("other_ws");
                Type type = typeof(BaseAutoUpdater).Assembly.GetType("LORVIVIO.Base.Configuration.Bootstrap.PerforceAutoUpdater");
                BaseAutoUpdater updater = (BaseAutoUpdater)Activator.CreateInstance(type, depot.ConfigFile, false, new String[0], 1);
                using (ManualResetEvent requested = new ManualResetEvent(false))
                {
                    updater.RestartRequested += (sender, e) => requested.Set();
                    updater.Init();
                    Assert.False(requested.WaitOne(1500));

                    using (P4 p4 = depot.Connect("other_ws"))
                    {
                        p4.Run("sync");
                        String otherFile = Path.Combine(otherRoot, "config.xml");
                        p4.Run("edit", otherFile);
                        File.WriteAllText(otherFile, "<config version=\"2\" />");
                        p4.Run("submit", "-d", "New tools.");
                    }
                    Assert.True(requested.WaitOne(10000));
                }
            }
        }

        /// <summary>
        /// Tags config.xml at a revision into a label.
        /// </summary>
        private static void Tag(P4 p4, String label, int rev)
        {
            p4.Run("tag", "-l", label, "//depot/config.xml#" + rev);
        }

        [Fact]
        public void LabelState_ComparesConfiguredVersionWithMatchingLabel()
        {
            using (StandInDepot depot = new StandInDepot())
            using (P4 p4 = depot.Connect(StandInDepot.Client))
            {
                p4.Run("edit", depot.ConfigFile);
                File.WriteAllText(depot.ConfigFile, "<config version=\"2\" />");
                p4.Run("submit", "-d", "Second revision.");
                Tag(p4, "TOOLS_CURRENT", 1);
                Tag(p4, "TOOLS_1.2", 1);
                Tag(p4, "TOOLS_1.3", 2);

                // TOOLS_1.3 is newer but tags other revisions than TOOLS_CURRENT, so 1.2 is the tools label.
                Assert.Equal(PerforceLabelState.Labelled, PerforceLabelStateUtils.GetQuickLabelStatus(p4, 1, 2, "TOOLS_", "TOOLS_CURRENT"));
                Assert.Equal(PerforceLabelState.Behind, PerforceLabelStateUtils.GetQuickLabelStatus(p4, 1, 1, "TOOLS_", "TOOLS_CURRENT"));
            }
        }

        [Fact]
        public void LabelState_NoVersionedLabelMatches_IsUnknown()
        {
            using (StandInDepot depot = new StandInDepot())
            using (P4 p4 = depot.Connect(StandInDepot.Client))
            {
                Tag(p4, "TOOLS_CURRENT", 1);
                Assert.Equal(PerforceLabelState.Unknown, PerforceLabelStateUtils.GetQuickLabelStatus(p4, 1, 0, "TOOLS_", "TOOLS_CURRENT"));
            }
        }
    }
}
