/*
 * Tests ManagedSyncOperation, which runs p4 in the background and reports an estimate and then
 * each synced file. The first test puts the built p4 program from bin/ at the front of PATH and
 * syncs from a StandInDepot. The second puts a shell script named p4 at the front of PATH, so its
 * printed output is what the operation parses. Both start the sync, wait up to 30 seconds for
 * Completed, then check the counts and sizes. PATH and the other changed variables are restored in
 * finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LORVIVIO.TechArt.SourceControl.PerforceUtility;
using LORVIVIO.Tests.SourceControlPerforce;
using Xunit;

namespace LORVIVIO.Tests.TechArtSourceControl
{
    /// <summary>
    /// A background sync through the p4 command-line stand-in (bin/ put on PATH), against a
    /// stand-in depot: the estimate first, then each synced file with its action and size.
    /// </summary>
    [Collection("Perforce depot")]
    public class ManagedSyncOperationTests
    {
        [Fact]
        public void SyncReportsEstimateAndEachSyncedFile()
        {
            // The stand-in is built to bin/ beside LORVIVIO.sln as p4.exe and, off Windows, as "p4".
            DirectoryInfo repo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder until it finds the folder that holds
            // LORVIVIO.sln.
            while (!File.Exists(Path.Combine(repo.FullName, "LORVIVIO.sln")))
                repo = repo.Parent;
            String binDir = Path.Combine(repo.FullName, "bin");
            String[] names = { "PATH", "P4PASSWD" };
            // Keeps the old values of PATH and P4PASSWD so the finally block can put both back.
            String[] saved = names.Select(Environment.GetEnvironmentVariable).ToArray();
            using (StandInDepot depot = new StandInDepot())
            {
                try
                {
                    String root = depot.CreateWorkspace("other_ws");
                    depot.SetToolsEnvironment();
                    Environment.SetEnvironmentVariable("P4CLIENT", "other_ws");
                    Environment.SetEnvironmentVariable("P4PASSWD", StandInDepot.Password);
                    // bin/ goes first on PATH, so it is searched before any other p4 on the
                    // machine.
                    Environment.SetEnvironmentVariable("PATH", binDir + Path.PathSeparator + saved[0]);

                    ManagedSyncOperation sync = new ManagedSyncOperation("//depot/...", root);
                    using (ManualResetEvent completed = new ManualResetEvent(false))
                    {
                        // Completed is raised on the operation's own thread; the event lets this
                        // thread wait for it.
                        sync.Completed += (sender, e) => completed.Set();
                        sync.Start();
                        Assert.True(completed.WaitOne(TimeSpan.FromSeconds(30)));
                    }

                    Assert.Equal(1u, sync.TotalFileAddCount);
                    // Ten bytes is the length of the synced file's text, "<config />", which is
                    // checked below.
                    Assert.Equal(10ul, sync.TotalFileAddSizeInBytes);
                    // Single checks that syncing the depot ran exactly one command, for its one
                    // file.
                    ExecutedCommand command = sync.ExecutedCommands.Single();
                    Assert.Equal("//depot/config.xml", command.DepotFilePath);
                    Assert.Equal(ExecutedCommandAction.Add, command.Action);
                    Assert.Equal(ExecutedCommandStatus.Completed, command.Status);
                    Assert.Equal(10u, sync.CurrentFileAddSizeInBytes);
                    Assert.Equal("<config />", File.ReadAllText(Path.Combine(root, "config.xml")));
                }
                finally
                {
                    // Restores every saved variable in order, so later tests get the PATH and
                    // P4PASSWD they had before.
                    for (int n = 0; n < names.Length; n++)
                        Environment.SetEnvironmentVariable(names[n], saved[n]);
                }
            }
        }

        [Fact]
        public void SyncOfAFileOf5GiBCountsItsSize()
        {
            // The depot stand-in keeps no file that big, so a p4 script first on PATH gives the output p4 gives
            // for it: the estimate, then the tagged lines of the one added file.
            String dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            String savedPath = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // A POSIX shell script: any call whose arguments contain -N gets the estimate
                // line, and any other call gets the tagged lines of one added file.
                String script = Path.Combine(dir, "p4");
                File.WriteAllText(script, "#!/bin/sh\ncase \"$*\" in\n" +
                    "*-N*) echo 'Server network estimates: files added/updated/deleted=1/0/0, bytes added/updated=5368709120/0' ;;\n" +
                    "*) printf 'info1: depotFile //depot/big.bin\\ninfo1: clientFile %s/big.bin\\ninfo1: rev 1\\n" +
                    "info1: action added\\ninfo1: fileSize 5368709120\\nexit: 0\\n' \"$PWD\" ;;\nesac\n");
                // The script has to be executable to be found as p4 on PATH, so the test relies on
                // chmod being available.
                System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
                // The script's folder goes first on PATH, so it is found before any real p4.
                Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + savedPath);

                ManagedSyncOperation sync = new ManagedSyncOperation("//depot/...", dir);
                using (ManualResetEvent completed = new ManualResetEvent(false))
                {
                    sync.Completed += (sender, e) => completed.Set();
                    sync.Start();
                    Assert.True(completed.WaitOne(TimeSpan.FromSeconds(30)));
                }

                // 5368709120 bytes is 5 GiB, more than UInt32.MaxValue (4294967295), so the check
                // only passes if the size is kept as a 64-bit value.
                Assert.Equal(5368709120ul, sync.CurrentFileAddSizeInBytes);
                Assert.Equal(ExecutedCommandStatus.Completed, sync.ExecutedCommands.Single().Status);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", savedPath);
                Directory.Delete(dir, true);
            }
        }
    }
}
