/*
 * Tests the parsing of capture test sessions and the collation of per-platform resource stat
 * files. Parse wraps result items in a TestSession document with a fixed platform and build, and
 * reads it from a memory stream with a fixed date. Stat builds a named element holding min, max,
 * average and std values. The tests cover a full parse, items dropped for bad values, culture
 * independence, and ResourceStatFactory merging buckets across files and subfolders. The
 * LogFactory collection keeps these tests from running in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LORVIVIO.Model.Statistics.Captures;
using LORVIVIO.Model.Statistics.Platform;
using Xunit;

namespace LORVIVIO.Tests.ModelStatistics
{
    [Collection("LogFactory")]
    public class CaptureAndResourceStatTests
    {
        private static TestSession Parse(string results)
        {
            string xml = "<?xml version=\"1.0\"?><TestSession><platform>PS4</platform><buildversion>412.3</buildversion>" +
                "<results>" + results + "</results></TestSession>";
            return new TestSession(new MemoryStream(Encoding.UTF8.GetBytes(xml)), new DateTime(2014, 3, 1));
        }

        /// <summary>
        /// The name is used for both the opening and the closing tag, so a placeholder name can be
        /// stripped to leave bare value elements.
        /// </summary>
        private static string Stat(string name, string min, string max, string avg, string std)
        {
            return String.Format("<{0}><min value=\"{1}\"/><max value=\"{2}\"/><average value=\"{3}\"/><std value=\"{4}\"/></{0}>",
                name, min, max, avg, std);
        }

        [Fact]
        public void CaptureResultsAreParsedFromTheTestSession()
        {
            TestSession session = Parse("<Item><name>downtown</name>" +
                Stat("fpsResult", "24.5", "31", "29.75", "1.5") +
                Stat("msPFResult", "32", "41", "33.6", "0.8") +
                "<cpuResults><Item><name>anim_update</name><set>Main</set>" + Stat("x", "1", "3", "2.5", "0.25").Replace("<x>", "").Replace("</x>", "") + "</Item></cpuResults>" +
                "<gpuResults><Item><name>DL_GBUF</name><time value=\"4.25\"/></Item><Item><name>TOTALS</name><time value=\"9\"/></Item></gpuResults>" +
                "<memoryResults><Item><name>Game</name>" + Stat("gameVirtual", "100", "300", "200", "12.5") + "</Item></memoryResults>" +
                "<pedAndVehicleResults>" + Stat("numPeds", "10", "40", "25", "0").Replace("<std value=\"0\"/>", "") + "</pedAndVehicleResults>" +
                "</Item>");

            Assert.Equal("PS4", session.Platform);
            Assert.Equal("412.3", session.Build);
            TestResults test = session.TestResults.Single();
            Assert.Equal("downtown", test.Name);
            Assert.Equal(29.75f, test.FpsResult.Average);
            Assert.Equal(41f, test.FrametimeResult.Max);
            CpuResult cpu = test.CpuResults.Single();
            Assert.Equal("Main", cpu.Set);
            Assert.Equal(2.5f, cpu.Average);
            Assert.Equal("DL_GBUF", test.GpuResults.Single().Name);
            MemoryResult memory = test.MemoryResults.Single();
            // Memory values are parsed as unsigned integers, while the standard deviation stays a
            // float (12.5).
            Assert.Equal(200u, memory.GameVirtual.Average);
            Assert.Equal(12.5f, memory.GameVirtual.StandardDeviation);
            // A memory block that is absent from the XML gives null, not a zeroed result.
            Assert.Null(memory.GamePhysical);
            Assert.Equal(40u, test.PedAndVehicleResult.NumPeds.Max);
            Assert.Null(test.PedAndVehicleResult.NumVehicles);
        }

        [Fact]
        public void BadValueDropsOnlyItsOwnResult()
        {
            // CPU item a has the non-numeric min "fast"; fpsResult has only a min value.
            TestSession session = Parse("<Item><name>docks</name>" +
                "<cpuResults><Item><name>a</name><min value=\"fast\"/></Item><Item><name>b</name><min value=\"2\"/></Item></cpuResults>" +
                "<fpsResult><min value=\"1\"/></fpsResult>" +
                "<streamingMemoryResults><Item><moduleName>txd</moduleName><categories>" +
                "<Item><categoryName>map</categoryName><virtualMemory value=\"64\"/><physicalMemory value=\"128\"/></Item>" +
                "</categories></Item></streamingMemoryResults></Item>");

            TestResults test = session.TestResults.Single();
            // Only the CPU item with the bad value is dropped; its sibling b is kept.
            Assert.Equal("b", test.CpuResults.Single().Name);
            // An fpsResult with nothing but a min gives null rather than a partly filled result.
            Assert.Null(test.FpsResult);
            // Streaming memory categories are keyed by their categoryName.
            StreamingMemoryStat map = test.StreamingMemoryResults.Single().Categories["map"];
            Assert.Equal(64u, map.Virtual);
            Assert.Equal(128u, map.Physical);
        }

        [Fact]
        public void CaptureValuesReadTheSameOnACommaDecimalMachine()
        {
            CultureInfo original = Thread.CurrentThread.CurrentCulture;
            // Under de-DE a comma is the decimal separator, so "29.75" read with the current
            // culture would not give 29.75.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                TestResults test = Parse("<Item><name>docks</name>" + Stat("fpsResult", "24.5", "31", "29.75", "1.5") +
                    "<cpuResults><Item><name>a</name><average value=\"2.5\"/></Item></cpuResults></Item>").TestResults.Single();
                Assert.Equal(2.5f, test.CpuResults.Single().Average);
                Assert.Equal(29.75f, test.FpsResult.Average);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = original;
            }
        }

        /// <summary>
        /// FileType is always Drawable; the source and destination filenames are derived from the
        /// resource name.
        /// </summary>
        private static string Bucket(string platform, string name, string type, uint id, uint size, uint capacity)
        {
            return String.Format("<Bucket><Platform>{0}</Platform><FileType>{1}</FileType><ResourceName>{2}</ResourceName>" +
                "<SourceFilename>{2}.idr.zip</SourceFilename><DestinationFilename>{2}.ydr</DestinationFilename>" +
                "<ID>{3}</ID><Type>{4}</Type><Size>{5}</Size><Capacity>{6}</Capacity></Bucket>",
                platform, "Drawable", name, id, type, size, capacity);
        }

        [Fact]
        public void ResourceStatsAreCollatedFromPerPlatformFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "resstats-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "ps4"));
            try
            {
                // The Win64 file has bench virtual 1000 and physical 3000, lamp virtual 10, and
                // one bucket with only a platform.
                File.WriteAllText(Path.Combine(dir, "win64_stats.xml"), "<Stats>" +
                    Bucket("Win64", "bench", "Virtual", 0, 1000, 4096) + Bucket("Win64", "bench", "Physical", 1, 3000, 8192) +
                    Bucket("Win64", "lamp", "Virtual", 0, 10, 4096) + "<Bucket><Platform>Win64</Platform></Bucket></Stats>");
                // This file sits in a subfolder and holds a PS4 bench bucket plus a Win64 bench
                // virtual bucket of 24.
                File.WriteAllText(Path.Combine(dir, "ps4", "ps4_stats.xml"), "<Stats>" +
                    Bucket("PS4", "bench", "Virtual", 0, 500, 4096) + Bucket("Win64", "bench", "Virtual", 2, 24, 4096) + "</Stats>");

                // The PS4 stat is expected even though its file is in a subfolder, so the wildcard
                // search must reach subfolders.
                List<ResourceStat> stats = ResourceStatFactory.CreateResourceStats(Path.Combine(dir, "*.xml"));

                // Three stats remain: Win64 bench, Win64 lamp and PS4 bench; the bucket with only
                // a platform adds nothing.
                Assert.Equal(3, stats.Count);
                ResourceStat winBench = stats.Single(s => s.Platform == LORVIVIO.Platform.Platform.Win64 && s.ResourceName == "bench");
                // Win64 bench buckets are summed across files: virtual size 1000 + 24 = 1024, and
                // capacity 4096 + 4096 = 8192.
                Assert.Equal(1024L, winBench.VirtualSize);
                Assert.Equal(8192L, winBench.VirtualCapacity);
                Assert.Equal(3000L, winBench.PhysicalSize);
                Assert.Equal(500L, stats.Single(s => s.Platform == LORVIVIO.Platform.Platform.PS4).VirtualSize);
            }
            finally
            {
                // The folder is removed in finally, so written files are cleaned up even when an
                // assert fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
