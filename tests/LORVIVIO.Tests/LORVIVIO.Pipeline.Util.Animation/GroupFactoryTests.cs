/*
 * Checks GroupFactory.ExtractAndCreateClipGroups on a zip and on a folder of clip files, each test
 * working in its own temporary folder. Clip builds minimal clip XML carrying a compression file
 * property and, optionally, an additive property. Run always passes "/skel/player.skel" as the
 * skeleton. Cliplists are named compression@skeleton@additive, so here that becomes
 * "Default@player@0" and "Default@player@1". A clip that cannot be parsed must make the whole run
 * return false.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Util.Animation;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    /// <summary>
    /// GroupFactory.ExtractAndCreateClipGroups: extracts clips and writes one cliplist per
    /// compression template, skeleton and additive flag.
    /// </summary>
    [Collection("LogFactory")]
    public class GroupFactoryTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "032-tests-" + Guid.NewGuid().ToString("N"));

        public GroupFactoryTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Dir, "in"));
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// The same property template is used for both attributes; passing additive as null leaves
        /// out the additive property altogether.
        /// </summary>
        private static string Clip(string compression, string additive)
        {
            string prop = "<property name=\"{0}\"><attribute name=\"{0}\" type=\"string\">{1}</attribute></property>";
            return "<clip duration=\"1\">" + String.Format(prop, "Compressionfile_DO_NOT_RESOURCE", compression) +
                (additive == null ? "" : String.Format(prop, "Additive_DO_NOT_RESOURCE", additive)) + "</clip>";
        }

        private bool Run(string input, string outDir)
        {
            IUniversalLog log = LogFactory.CreateUniversalLog("group_factory");
            // The log comes from the shared log factory, which is why the class is in the
            // "LogFactory" collection.
            return GroupFactory.ExtractAndCreateClipGroups(log, input, outDir, null, null, null, null, "/skel/player.skel", String.Empty, false);
        }

        [Fact]
        public void ZipClipsAreGroupedIntoCliplistsWithTheDefaultSkeleton()
        {
            string input = Path.Combine(m_Dir, "in");
            File.WriteAllText(Path.Combine(input, "a.clip"), Clip("Default.txt", null));
            File.WriteAllText(Path.Combine(input, "b.clip"), Clip("Default.txt", null));
            File.WriteAllText(Path.Combine(input, "c.clip"), Clip("Default.txt", "1"));
            File.WriteAllText(Path.Combine(input, "a.anim"), "anim");
            string zipFile = Path.Combine(m_Dir, "in.zip");
            using (ZipFile zip = new ZipFile())
            {
                // AddDirectory puts the folder's files at the root of the zip, so they extract
                // straight into outDir.
                zip.AddDirectory(input);
                zip.Save(zipFile);
            }
            string outDir = Path.Combine(m_Dir, "out");

            Assert.True(Run(zipFile, outDir));

            Assert.True(File.Exists(Path.Combine(outDir, "a.anim")));
            // The cliplist lines hold full paths, so only the file names are compared; a and b
            // share the non-additive group.
            Assert.Equal(new[] { "a.clip", "b.clip" },
                File.ReadAllLines(Path.Combine(outDir, "Default@player@0.cliplist")).Select(Path.GetFileName));
            // c.clip's additive value "1" puts it alone in the "@1" list, written as its full path
            // in outDir.
            Assert.Equal(new[] { Path.Combine(outDir, "c.clip") }, File.ReadAllLines(Path.Combine(outDir, "Default@player@1.cliplist")));
            // The extracted clip is rewritten to name the skeleton that was passed in.
            Assert.Contains("player.skel", File.ReadAllText(Path.Combine(outDir, "c.clip")));
        }

        [Fact]
        public void AClipThatFailsToLoadFailsTheRun()
        {
            string input = Path.Combine(m_Dir, "in");
            File.WriteAllText(Path.Combine(input, "bad.clip"), "not a clip");

            // Here the input is a plain folder rather than a zip, and its only clip fails to load.
            Assert.False(Run(input, Path.Combine(m_Dir, "out")));
        }
    }
}
