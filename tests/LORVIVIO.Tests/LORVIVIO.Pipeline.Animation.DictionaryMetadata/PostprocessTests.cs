/*
 * Runs the dictionary metadata Postprocess program over a source folder of two dictionary files
 * and a processed folder holding only one of them, then reads the metadata it writes. The platform
 * name is expected to come from the processed folder's last segment. Each dictionary, keyed by
 * file name, gets its size before and after, with 0 after when no processed file exists.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class PostprocessTests
    {
        [Fact]
        public void MetadataGivesEachDictionarysSizeBeforeAndAfter()
        {
            string root = AnimationProgram.NewFolder("postprocess");
            AnimationProgram.Write(root, "src/clip_a.rpf", new string('a', 100));
            AnimationProgram.Write(root, "src/clip_b.rpf", new string('b', 70));
            AnimationProgram.Write(root, "proc/ps3/clip_a.rpf", new string('a', 40));
            string output = Path.Combine(root, "meta.xml");

            // The processed path ends in a separator, and the expected name ps3 shows the last
            // segment is still read past it.
            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.DictionaryMetadata", "LORVIVIO.Pipeline.Animation.Postprocess",
                "--sourcedir", Path.Combine(root, "src"), "--processeddir", Path.Combine(root, "proc", "ps3") + Path.DirectorySeparatorChar,
                "--outputfile", output);

            Assert.Equal(0, exit);
            XElement meta = XElement.Load(output);
            Assert.Equal("ps3", (string)meta.Element("name"));
            XElement a = null, b = null;
            foreach (XElement item in meta.Element("dictionaries").Elements("Item"))
            {
                if ((string)item.Attribute("key") == "clip_a.rpf") a = item;
                if ((string)item.Attribute("key") == "clip_b.rpf") b = item;
            }
            // Sizes match the lengths written: clip_a has 100 in src and 40 in proc/ps3, and
            // clip_b, with no processed file, gets 0 after.
            Assert.Equal("100", (string)a.Element("sizeBefore").Attribute("value"));
            Assert.Equal("40", (string)a.Element("sizeAfter").Attribute("value"));
            Assert.Equal("0", (string)b.Element("sizeAfter").Attribute("value"));
        }
    }
}
