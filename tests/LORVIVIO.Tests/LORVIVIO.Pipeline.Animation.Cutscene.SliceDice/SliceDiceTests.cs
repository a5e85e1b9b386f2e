/*
 * Tests the slice-and-dice program end to end and its metadata parser on its own. The first test
 * writes a cutpart of two shots, a master cut file with one object, per-shot cut files and body,
 * clip and face anims, runs the program for a named scene and mission, and checks that slices are
 * written per shot and range, joined back together, and that the shot cut files are rebuilt and
 * joined. The second reaches SliceAndDice.ParseMetaFile through reflection and checks how source
 * time codes become a range in seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class SliceDiceTests
    {
        [Fact]
        public void SceneAnimsAreSlicedPerShotAndJoinedAgain()
        {
            // The EST metadata of scene "sdscene" (mission "sdmission") ships in toolsroot/: shot_1 has one range, shot_2 two.
            string root = AnimationProgram.NewFolder("slicedice");
            AnimationProgram.Write(root, "in/data.cutpart", "<RexRageCutscenePartFile><parts><Item><name>shot_1</name></Item>" +
                "<Item><name>shot_2</name></Item></parts></RexRageCutscenePartFile>");
            AnimationProgram.Write(root, "in/data_master.cutxml", "<rage__cutfCutsceneFile2><pCutsceneObjects><Item><cName>hero</cName></Item>" +
                "</pCutsceneObjects></rage__cutfCutsceneFile2>");
            // Each shot's cut file lasts 2 and has one event named after its shot, so the joined
            // data.cutxml should list both events in shot order with a total of 2 + 2 = 4.
            foreach (string shot in new[] { "shot_1", "shot_2" })
                AnimationProgram.Write(root, "in/" + shot + ".cutxml", "<rage__cutfCutsceneFile2><fTotalDuration value=\"2\"/><pCutsceneEventList>" +
                    "<Item><cName>" + shot + "_camera</cName></Item></pCutsceneEventList></rage__cutfCutsceneFile2>");
            AnimationProgram.Write(root, "in/hero.anim", "hero");
            AnimationProgram.Write(root, "in/hero.clip", "hero");
            AnimationProgram.Write(root, "in/faces/hero_face.anim", "face");
            string output = Path.Combine(root, "out");

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.SliceDice", "LORVIVIO.Pipeline.Animation.Cutscene.SliceDice",
                "--inputdir", Path.Combine(root, "in"), "--outputdir", output,
                "--animedit", AnimationProgram.Tool("animedit"), "--clipedit", AnimationProgram.Tool("clipedit"),
                "--clipconcat", AnimationProgram.Tool("clipconcat"), "--animconcat", AnimationProgram.Tool("animconcat"),
                "--cutfconcat", AnimationProgram.Tool("cutfconcat"), "--cutfrebuild", AnimationProgram.Tool("cutfrebuild"),
                "--scenename", "sdscene", "--missionname", "sdmission");

            Assert.Equal(0, exit);
            // The slice file hero_1 appears only in shot_2, which has two ranges; shot_1, with a
            // single range, gets none.
            Assert.True(File.Exists(Path.Combine(output, "shot_2", "hero", "hero_1.anim")));
            Assert.False(File.Exists(Path.Combine(output, "shot_1", "hero", "hero_1.anim")));
            // The shots' slices (one range of shot_1, two of shot_2) joined again.
            Assert.Equal("heroherohero", File.ReadAllText(Path.Combine(output, "hero.anim")));
            // The face anim is sliced and joined the same way, one copy per range, under faces/.
            Assert.Equal("facefaceface", File.ReadAllText(Path.Combine(output, "faces", "hero_face.anim")));
            // Each shot's cut file was rebuilt with the master's objects, and the shots' stream files joined.
            Assert.Contains("hero", File.ReadAllText(Path.Combine(output, "shot_2", "data_stream.cutxml")));
            XDocument cut = XDocument.Load(Path.Combine(output, "data.cutxml"));
            Assert.Equal(new[] { "shot_1_camera", "shot_2_camera" }, cut.Root.Element("pCutsceneEventList").Elements("Item").Select(i => (string)i.Element("cName")));
            Assert.Equal("4", (string)cut.Root.Element("fTotalDuration").Attribute("value"));
        }

        [Fact]
        public void SourceTimeCodesPastTheFirstMinuteGiveTheirRangeInSeconds()
        {
            string root = AnimationProgram.NewFolder("timecode");
            string meta = AnimationProgram.Write(root, "sdscene.xml", "<ShotDef><ReelList><Item><EditName>sdscene.avi</EditName><ShotName>shot_1.cutxml</ShotName>" +
                "<SourceTimeCode><Item><Hour value=\"1\"/><Minute value=\"0\"/><Second value=\"0\"/><Frame value=\"0\"/></Item>" +
                "<Item><Hour value=\"1\"/><Minute value=\"1\"/><Second value=\"2\"/><Frame value=\"15\"/></Item></SourceTimeCode></Item></ReelList></ShotDef>");
            // The type is loaded by its assembly-qualified name with throwOnError true, so a
            // renamed type fails at once; GetMethod by name alone finds only a public method, and
            // Invoke with a null target needs it to be static.
            MethodInfo parse = Type.GetType("LORVIVIO.Pipeline.Animation.Cutscene.SliceDice.SliceAndDice, LORVIVIO.Pipeline.Animation.Cutscene.SliceDice", true)
                .GetMethod("ParseMetaFile");

            // The result is treated as an IDictionary keyed by scene name, each value a list whose
            // items expose a public Ranges field of start and end pairs.
            IDictionary items = (IDictionary)parse.Invoke(null, new object[] { meta, "sdscene" });

            object item = ((IList)items["sdscene"])[0];
            List<KeyValuePair<float, float>> ranges = (List<KeyValuePair<float, float>>)item.GetType().GetField("Ranges").GetValue(item);
            // Start 1:00:00 frame 0 is 3600 seconds; end 1:01:02 frame 15 is 3600 + 60 + 2 = 3662
            // seconds, plus 15 frames counted as 0.5, giving 3662.5. One reel item with its two
            // time codes yields a single range.
            Assert.Equal(new KeyValuePair<float, float>(3600f, 3662.5f), Assert.Single(ranges));
        }
    }
}
