/*
 * Round-trips a clip file. It loads hand-written clip XML, edits the end time of the only tag and
 * adds a property, saves back to the same file, then loads it again to check the changes and the
 * untouched values. A second test checks that loading a file that does not exist returns false,
 * leaves the clip unloaded and still records the requested name. MClip.Init is called before any
 * clip is created in both tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.ManagedRage.ClipAnimation;
using Xunit;

namespace LORVIVIO.Tests.ManagedRage
{
    public class MClipTests
    {
        [Fact]
        public void ClipPropertyChangesAreSavedAndLoadedBack()
        {
            string filename = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".clip");
            // The clip lasts 2.5 and has one tag running from 0.25 to 0.5. The tag carries an int
            // attribute, and the clip has a string Compression property.
            File.WriteAllText(filename,
                "<clip duration=\"2.5\">" +
                "<tag start=\"0.25\" end=\"0.5\"><property name=\"Audio\"><attribute name=\"Id\" type=\"int\">7</attribute></property></tag>" +
                "<property name=\"Compression\"><attribute name=\"Compression\" type=\"string\">Default</attribute></property>" +
                "</clip>");
            try
            {
                MClip.Init();
                using (MClip clip = new MClip())
                {
                    Assert.True((bool)clip.Load(filename));
                    Assert.Equal(2.5f, (float)clip.GetDuration());
                    MTag tag = clip.GetTags().Single();
                    // The end moves from 0.5 to 0.75; the reload below expects exactly 0.75.
                    tag.SetEnd(0.75f);
                    clip.GetProperties().Add(new MProperty("SkeletonFile", new List<MPropertyAttribute>
                    {
                        new MPropertyAttributeString("SkeletonFile", "biped.skel")
                    }));
                    // Save is given no filename, and the reload of the same path shows the edits,
                    // so it writes back to the file that Load read.
                    Assert.True((bool)clip.Save());
                }
                using (MClip clip = new MClip())
                {
                    Assert.True((bool)clip.Load(filename));
                    MTag tag = clip.GetTags().Single();
                    Assert.Equal("Audio", tag.GetName());
                    Assert.Equal(0.75f, (float)tag.GetEnd());
                    // An attribute kind with no managed class is written back unchanged.
                    Assert.Equal("Id", tag.GetProperty().GetPropertyAttributes().Single().GetName());
                    Assert.Equal("Default", ((MPropertyAttributeString)clip.FindProperty("Compression").GetPropertyAttributes().Single()).GetString());
                    Assert.Equal("biped.skel", ((MPropertyAttributeString)clip.FindProperty("SkeletonFile").GetPropertyAttributes().Single()).GetString());
                }
            }
            finally
            {
                File.Delete(filename);
            }
        }

        [Fact]
        public void FailedLoadReportsFalseAndKeepsFilename()
        {
            MClip.Init();
            using (MClip clip = new MClip())
            {
                // A random name under the temp folder gives a path that does not exist.
                string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".clip");
                Assert.False((bool)clip.Load(missing));
                Assert.False((bool)clip.GetHasLoaded());
                // Even after the failed load, the clip reports the name it was asked to load.
                Assert.Equal(missing, clip.GetFilename());
            }
        }
    }
}
