using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ionic.Zip;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.MaterialPresetConverter
{
    /// <summary>
    /// Runs the program's entry point on a preset folder the test makes; the parent template
    /// and the definitions come from toolsroot.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MaterialPresetConverterTests : IDisposable
    {
        private readonly String _folder = Path.Combine(Path.GetTempPath(), "102-presetconv-" + Path.GetRandomFileName());

        public MaterialPresetConverterTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "in"));
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static int Run(params String[] args)
        {
            String saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            try
            {
                MethodInfo main = Type.GetType("LORVIVIO.Pipeline.MaterialPresetConverter.Program, LORVIVIO.Pipeline.MaterialPresetConverter", true)
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                return ((int)main.Invoke(null, new object[] { args }));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
            }
        }

        [Fact]
        public void PresetsAreConvertedToSvaAndPackedWithoutTheirSources()
        {
            String input = Path.Combine(_folder, "in");
            File.WriteAllText(Path.Combine(input, "plain.mpo"),
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<MaterialPreset>
  <Parent>templates/default.mpt</Parent>
  <FriendlyName>plain</FriendlyName>
  <TexMaps/><Floats/><Ints/><Vec4s/><Vec3s/><Vec2s/>
  <Properties><Shader>default.sps</Shader></Properties>
</MaterialPreset>");
            String output = Path.Combine(_folder, "presets.zip");

            Assert.Equal(0, Run("--input", input, "--output", output));

            Assert.Equal(new[] { "plain.sva" }, Directory.GetFiles(input).Select(Path.GetFileName));
            using (ZipFile zip = ZipFile.Read(output))
                Assert.Equal(new[] { "plain.sva" }, zip.Entries.Select(e => e.FileName));
        }
    }
}
