/*
 * Exercises the Zip helpers and the AssetProcessorConfig file format inside a per-test temporary
 * folder that Dispose deletes. The archive test creates a zip from two text files, lists its
 * entries, and then extracts into a folder that already holds a newer copy of one of them. The
 * other tests check that a missing input makes creation fail, and that a rename task with its
 * inputs and output survives a save and load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using Xunit;

namespace LORVIVIO.Tests.PipelineServices
{
    [Collection("LogFactory")]
    public class ZipAndConfigTests : IDisposable
    {
        private readonly String m_dir;

        public ZipAndConfigTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void CreatedArchiveListsAndExtractsOnlyNewerFiles()
        {
            String a = Path.Combine(m_dir, "a.txt");
            String b = Path.Combine(m_dir, "b.txt");
            File.WriteAllText(a, "alpha");
            File.WriteAllText(b, "beta");
            String zip = Path.Combine(m_dir, "out", "pack.zip");

            // The "out" folder does not exist beforehand, so Create must make it. Entries are
            // stored under their bare file names, which is why the listing below shows "a.txt" and
            // "b.txt".
            Assert.True(Zip.Create(null, zip, new[] { a, b }));
            IEnumerable<String> entries;
            Assert.True(Zip.GetFileList(zip, out entries));
            // The listing order is not relied on, so the entries are sorted before being compared.
            Assert.Equal(new[] { "a.txt", "b.txt" }, entries.OrderBy(e => e).ToArray());

            // A newer file on disk is kept; a missing one is extracted.
            String dest = Path.Combine(m_dir, "dest");
            Directory.CreateDirectory(dest);
            File.WriteAllText(Path.Combine(dest, "a.txt"), "local");
            // Setting the local copy a day ahead makes it newer than the archived entry, so the
            // extraction must leave it alone.
            File.SetLastWriteTime(Path.Combine(dest, "a.txt"), DateTime.Now.AddDays(1));
            IEnumerable<String> extracted;
            Assert.True(Zip.ExtractNewer(zip, dest, null, out extracted));
            // The out list still counts both entries, even though a.txt keeps its local text.
            Assert.Equal(2, extracted.Count());
            Assert.Equal("local", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(dest, "b.txt")));
        }

        [Fact]
        public void CreateFailsWhenAnInputIsMissing()
        {
            // The single input does not exist, so Create returns false instead of throwing.
            Assert.False(Zip.Create(null, Path.Combine(m_dir, "x.zip"), new[] { Path.Combine(m_dir, "missing.txt") }));
        }

        [Fact]
        public void AssetProcessorConfigRoundTripsThroughItsFile()
        {
            Uri input = new Uri(Path.Combine(m_dir, "in.zip"));
            Uri output = new Uri(Path.Combine(m_dir, "out.zip"));
            AssetProcessorTask task = new AssetProcessorTask(Operation.Rename, new[] { input });
            String filename = Path.Combine(m_dir, "config.xml");

            // Save takes a sequence of configs and Load returns one; the single config round-trips
            // with its task, its input and its output.
            AssetProcessorConfig.Save(filename, new[] { new AssetProcessorConfig(new[] { task }, new[] { input }, output, null) });
            AssetProcessorConfig loaded = AssetProcessorConfig.Load(filename, LogFactory.CreateUniversalLog("test")).Single();

            Assert.Equal(output, loaded.Output);
            Assert.Equal(new[] { input }, loaded.Inputs.ToArray());
            Assert.Equal(Operation.Rename, loaded.Operations.Single().Operation);
            Assert.Equal(new[] { input }, loaded.Operations.Single().Elements.ToArray());
        }
    }
}
