using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Interop.Incredibuild.XGE;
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
                root.Write(Path.Combine(root.Branch.Common, "shaders", "db", "merged.sps"), "shader default\n__diffuse_alpha_merged 1\n");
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

                IEnumerable<IContentNode> sync;
                IEnumerable<IProcess> resultant;
                Assert.True(processor.Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));

                IProcess export = resultant.Single();
                Assert.Equal(new[] { diffuse, alpha }, export.Inputs.Cast<File>().Select(f => f.AbsolutePath));
                Assert.Equal(Path.Combine(outputDir, "rockrock_a.tif"), ((File)export.Outputs.Single()).AbsolutePath);

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(processor.Prepare(root.Param, new[] { export }, out tools, out tasks));
                Assert.Contains("-input \"" + diffuse + "+" + alpha + "\"", ((ITaskJob)tasks.Single()).Parameters);
            }
        }
    }
}
