/*
 * Builds a texture export process through the engine from a scene whose material uses a shader
 * preset that turns on merged diffuse and alpha. The material lists one Diffuse Texture and one
 * Diffuse Texture Alpha. The export must be a single file whose name joins the two source names
 * and whose content is the diffuse data followed by the alpha data.
 */
using System.IO;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;
using File = LORVIVIO.Pipeline.Content.File;

namespace LORVIVIO.Tests.PipelineProcessorTexture
{
    [Collection("RS_TOOLSROOT")]
    public class TextureExporterProcessorTests
    {
        [Fact]
        public void MergedDiffuseAndAlphaOfASceneMaterialAreExportedTogether()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                string tex = Path.Combine(root.Branch.Export, "tex");
                string diffuse = root.Write(Path.Combine(tex, "rock.tif"), "d");
                string alpha = root.Write(Path.Combine(tex, "rock_a.tif"), "a");
                // The preset line __diffuse_alpha_merged 1 sets merging on; the material names
                // this preset by file name only, merged.sps.
                root.Write(Path.Combine(root.Branch.Common, "shaders", "db", "merged.sps"), "shader default\n__diffuse_alpha_merged 1\n");
                // The texture filenames are absolute paths, written straight into the scene xml.
                string scene = root.Write(Path.Combine(root.Branch.Export, "levels", "area.xml"),
                    "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\">\n" +
                    " <objects/>\n" +
                    " <materials>\n" +
                    "  <material name=\"rock_mat\" type=\"Rage Shader\" guid=\"22222222-0000-0000-0000-000000000001\" preset=\"merged.sps\">\n" +
                    "   <textures><texture filename=\"" + diffuse + "\" type=\"Diffuse Texture\"/>" +
                    "<texture filename=\"" + alpha + "\" type=\"Diffuse Texture Alpha\"/></textures>\n" +
                    "  </material>\n" +
                    " </materials>\n" +
                    "</scene>\n");
                string outputDir = Path.Combine(root.Branch.Export, "textures");
                ProcessorBase processor = (ProcessorBase)root.Processor("LORVIVIO.Pipeline.Processor.Texture.TextureExporterProcessor");
                IProcess process = root.Tree.CreateProcess(processor, new[] { root.Tree.CreateFile(scene) },
                    new[] { root.Tree.CreateDirectory(outputDir, "*.*", false) });
                process.State = ProcessState.Created; // as the content tree gives it

                // The export process the prebuild made is built: the stand-in writes the sources' data, merged.
                Assert.Equal(true, root.Build(process));
                // The name rock followed by rock_a gives rockrock_a.tif, and the content d
                // followed by a gives da, so the diffuse comes first.
                Assert.Equal("da", System.IO.File.ReadAllText(Path.Combine(outputDir, "rockrock_a.tif")));
            }
        }
    }
}
