/*
 * Round-trips a cutscene master file through the metadata serializer. A two-scene concat list is
 * written as XML to a uniquely named temp file and deserialized into the object graph, and its
 * fields are checked. It is then written back over the same file and read again. The finally block
 * removes the temp file whether or not an assertion fails.
 */
using System;
using System.IO;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Metadata.Serialization;
using Xunit;

namespace LORVIVIO.Tests.TechArt
{
    /// <summary>
    /// A cutscene master file read into the metadata objects that list a part's shots.
    /// </summary>
    public class MetadataSerializerTests
    {
        [Fact]
        public void CutsceneMasterFileGivesScenesWithTheirRanges()
        {
            String path = Path.Combine(Path.GetTempPath(), "data_master-" + Guid.NewGuid().ToString("N") + ".cutxml");
            File.WriteAllText(path,
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<rage__cutfCutsceneFile2>
  <fTotalDuration value=""12.5""/>
  <concatDataList>
    <Item>
      <cSceneName>MCS_1_P1</cSceneName>
      <iRangeStart value=""0""/>
      <iRangeEnd value=""120""/>
    </Item>
    <Item>
      <cSceneName>MCS_1_P2</cSceneName>
      <iRangeStart value=""121""/>
      <iRangeEnd value=""300""/>
    </Item>
  </concatDataList>
</rage__cutfCutsceneFile2>");
            try
            {
                // The range values are stored in value attributes in the XML, so the objects
                // expose them through a Value member rather than as plain numbers.
                rage__cutfCutsceneFile2 file = Serializer.Deserialize<rage__cutfCutsceneFile2>(path);

                Assert.Equal(2, file.concatDataList.Count);
                Assert.Equal("MCS_1_P2", file.concatDataList[1].cSceneName);
                Assert.Equal(121, file.concatDataList[1].iRangeStart.Value);
                Assert.Equal(300, file.concatDataList[1].iRangeEnd.Value);

                // Serializing over the source path and reading the file back shows that a save
                // keeps the first scene's end frame, 120, unchanged.
                Serializer.Serialize(path, file);
                Assert.Equal(120, Serializer.Deserialize<rage__cutfCutsceneFile2>(path).concatDataList[0].iRangeEnd.Value);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
