/*
 * Loads material presets from XML against the dev branch of the shared toolsroot config, expands
 * them from their parent chain, and checks the variables and the written .sva file. The Preset
 * constant is a rock preset with one texture and one float at index 5, whose parent is
 * templates/default.mpt. The second test writes a stone variant to disk with index 4 and makes it
 * the rock preset's parent. Each test gets its own temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Model.MaterialPresets;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.MaterialPresets
{
    /// <summary>
    /// Presets read against toolsroot's material definitions, with the template
    /// materials/templates/default.mpt as parent.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MaterialPresetTests : IDisposable
    {
        /// <summary>
        /// Specular is given index 5 here so that the test can tell which ancestor's index wins.
        /// </summary>
        private const String Preset =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<MaterialPreset>
  <Parent>templates/default.mpt</Parent>
  <FriendlyName>rock</FriendlyName>
  <TexMaps>
    <Item><Name>Diffuse</Name><VariableName>DiffuseTex</VariableName><Index value=""0""/><Value>textures/rock_d.tif</Value><TextureTemplate></TextureTemplate></Item>
  </TexMaps>
  <Floats>
    <Item><Name>Specular</Name><VariableName>SpecularFactor</VariableName><Index value=""5""/><Value value=""0.75""/></Item>
  </Floats>
  <Ints/><Vec4s/><Vec3s/><Vec2s/>
  <Properties><Shader>default.sps</Shader></Properties>
</MaterialPreset>";

        private readonly String _folder = Path.Combine(Path.GetTempPath(), "068-presets-" + Path.GetRandomFileName());

        public MaterialPresetTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Cleanup failures from IO or access errors are swallowed, so a locked file cannot
            // fail a test that has already passed.
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void PresetTakesParentEntriesAndIndicesIntoItsSva()
        {
            IBranch branch = ToolsRoot.Config.Projects.Single().Branches["dev"];
            MaterialPreset preset;
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(Preset)))
                Assert.True(MaterialPreset.LoadPreset(branch, LogFactory.CreateUniversalLog("MaterialPresetTests"), stream, out preset, ToolsRoot.Config));

            // The parent's Tint is added and its index 1 replaces the preset's index 5 for Specular.
            Assert.True(preset.ExpandPreset());
            // Shader indices are fixed only after expansion, so that entries inherited from the
            // parent are included.
            Assert.True(preset.FixShaderIndices());
            // Three variables: DiffuseTex and SpecularFactor from the preset, and TintColour
            // inherited from the parent.
            Assert.Equal(3, preset.NumVariables);
            String sva = Path.Combine(_folder, "rock.sva");
            Assert.True(MaterialPreset.WriteSvaFile(sva, preset));
            String[] lines = File.ReadAllLines(sva).Select(l => l.Trim()).ToArray();
            // Lines are trimmed, so indentation is ignored while order matters; the texture is
            // written as its bare name, rock_d, without folder or extension.
            Assert.Equal(new[] { "DiffuseTex {", "texture rock_d", "}", "SpecularFactor {", "float 0.75", "}", "TintColour {", "Vector4 1 1 1 1", "}" }, lines);
        }

        [Fact]
        public void NearestAncestorGivesTheIndex()
        {
            // rock -> stone (Specular index 4) -> templates/default.mpt (Specular index 1).
            String stone = Path.Combine(_folder, "stone.mpt");
            // The stone file differs from the rock preset only in its friendly name and its
            // Specular index of 4, and keeps templates/default.mpt as its parent.
            File.WriteAllText(stone, Preset.Replace("<FriendlyName>rock", "<FriendlyName>stone").Replace("<Index value=\"5\"/>", "<Index value=\"4\"/>"));
            IBranch branch = ToolsRoot.Config.Projects.Single().Branches["dev"];
            MaterialPreset preset;
            // The rock preset's parent is replaced with the full path of stone.mpt, giving the
            // chain rock, then stone, then the template.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(Preset.Replace("templates/default.mpt", stone))))
                Assert.True(MaterialPreset.LoadPreset(branch, LogFactory.CreateUniversalLog("MaterialPresetTests"), stream, out preset, ToolsRoot.Config));

            Assert.True(preset.ExpandPreset());
            // The result is 4, from stone as the nearest ancestor, not 5 from rock itself or 1
            // from the template.
            Assert.Equal(4, ((Int32Tunable)((ITunableStructure)preset.GetFloat("Specular"))["Index"]).Value);
        }
    }
}
