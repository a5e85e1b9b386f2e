/*
 * Loads a small scene file through Scene, by both of its reading paths, and checks the object
 * tree, LOD links, attributes and materials it builds. The constructor writes the scene into a
 * fresh temporary directory for each test, and Dispose removes that directory. A test that
 * rewrites the file, like the sub-material test, therefore touches only its own copy. Every check
 * runs on what one Scene constructor call returned from the file name, with SceneType.Unknown and
 * LoadOptions.All.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.SceneXml;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.SceneXml
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, which matters because
    /// RS_TOOLSROOT is set process-wide in the constructor.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class SceneTests : IDisposable
    {
        /// <summary>
        /// LodGuid and HdGuid are named in each other's lod elements and OrphanGuid in none, while
        /// MaterialGuid links rock to rock_mat.
        /// </summary>
        private const String LodGuid = "11111111-0000-0000-0000-000000000001";
        private const String HdGuid = "11111111-0000-0000-0000-000000000002";
        private const String OrphanGuid = "11111111-0000-0000-0000-000000000003";
        private const String MaterialGuid = "22222222-0000-0000-0000-000000000001";

        /// <summary>
        /// xUnit builds a new instance for each test, and the random Guid in the name gives every
        /// instance a directory of its own.
        /// </summary>
        private readonly String m_dir;
        private readonly String m_filename;

        public SceneTests()
        {
            // Scene statistics read their limits from the tools configuration.
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            m_dir = Path.Combine(Path.GetTempPath(), "scenexml-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
            m_filename = Path.Combine(m_dir, "test_area.xml");
            // The container comes first, so its children must be fully read before the
            // materials element that follows the objects.
            File.WriteAllText(m_filename,
                "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\">\n" +
                " <objects>\n" +
                "  <object name=\"test_area\" class=\"Container\" guid=\"11111111-0000-0000-0000-0000000000ff\">\n" +
                "   <children>\n" +
                "    <object name=\"rock_lod\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"" + LodGuid + "\" attr_guid=\"33333333-0000-0000-0000-000000000001\">\n" +
                "     <lod><children><child guid=\"" + HdGuid + "\"/></children></lod>\n" +
                "    </object>\n" +
                "    <object name=\"rock\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"" + HdGuid + "\" material=\"" + MaterialGuid + "\">\n" +
                "     <attributes><attribute name=\"LOD distance\" type=\"float\" value=\"150.5\"/><attribute name=\"TXD\" type=\"string\" value=\"rocks\"/></attributes>\n" +
                "     <lod><parent guid=\"" + LodGuid + "\"/></lod>\n" +
                "    </object>\n" +
                "    <object name=\"bush\" class=\"Editable_Mesh\" attr_class=\"Gta Object\" guid=\"" + OrphanGuid + "\"/>\n" +
                "   </children>\n" +
                "  </object>\n" +
                " </objects>\n" +
                " <materials>\n" +
                "  <material name=\"rock_mat\" type=\"Rage Shader\" guid=\"" + MaterialGuid + "\" preset=\"default.sps\"/>\n" +
                " </materials>\n" +
                "</scene>\n");
        }

        public void Dispose()
        {
            // The delete is recursive, so the scene file and anything else a test wrote inside go
            // with the directory.
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// The flag picks the reading path, and both paths must build the same tree, so every
        /// assertion below runs twice.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadWalksObjectsResolvesLodLevelsAndFindsMaterial(bool useTextReader)
        {
            Scene scene = new Scene(SceneType.Unknown, m_filename, LoadOptions.All, useTextReader);

            // Depth-first means the container first, then its children in file order: test_area,
            // rock_lod, rock, bush.
            Assert.Equal(new[] { "test_area", "rock_lod", "rock", "bush" },
                scene.Walk(Scene.WalkMode.DepthFirst).Select(o => o.Name).ToArray());
            TargetObjectDef rock = scene.FindObject(new Guid(HdGuid));
            // rock names a LOD parent and rock_lod lists it as a LOD child, so rock is HD and
            // rock_lod is LOD; bush has no lod element at all and comes out ORPHANHD.
            Assert.Equal(ObjectDef.LodLevel.HD, rock.LODLevel);
            Assert.Equal(ObjectDef.LodLevel.LOD, scene.FindObject(new Guid(LodGuid)).LODLevel);
            Assert.Equal(ObjectDef.LodLevel.ORPHANHD, scene.FindObject(new Guid(OrphanGuid)).LODLevel);
            // Same rather than Equal: the parent link must point at the very object FindObject
            // returns, so guid references are resolved to shared instances.
            Assert.Same(scene.FindObject(new Guid(LodGuid)), rock.LOD.Parent);
            // The float attribute is parsed from its text value, so the comparison is with the
            // float 150.5.
            Assert.Equal(150.5f, rock.GetAttribute(AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE));
            Assert.Equal("rocks", rock.GetAttribute(AttrNames.OBJ_TXD, AttrDefaults.OBJ_TXD));
            Assert.True(rock.IsObject());
            Assert.True(scene.Objects[0].IsContainer());

            Assert.Single(scene.Materials);
            Assert.Equal("rock_mat", scene.Materials[0].Name);
            // The object keeps the guid from its material attribute, while the material element
            // itself comes after the whole object tree in the file.
            Assert.Equal(new Guid(MaterialGuid), rock.Material);
        }

        [Fact]
        public void ReaderKeepsTheTagsAroundASubMaterialAndATextureThatCloseTheirParent()
        {
            // No white space between the end tags, so each last child is followed at once by its
            // parent's end tag.
            File.WriteAllText(m_filename,
                "<scene version=\"1.3\" filename=\"\" timestamp=\"2020-01-01T00:00:00\" user=\"artist\">\n" +
                " <objects/>\n" +
                " <materials>\n" +
                "  <material name=\"multi\" type=\"Multi/Sub-Object\" guid=\"" + MaterialGuid + "\">" +
                "<submaterials><material name=\"sub\" type=\"Rage Shader\"><textures/></material></submaterials>" +
                "<textures><texture filename=\"rock.dds\" type=\"Diffuse Texture\"><map/></texture></textures></material>\n" +
                "  <material name=\"second\" type=\"Rage Shader\"/>\n" +
                " </materials>\n" +
                "</scene>\n");

            Scene scene = new Scene(SceneType.Unknown, m_filename, LoadOptions.All, true);

            // second must still be a separate top-level material. After the run of compact end
            // tags inside multi, the reader has to be back at the level of the materials element.
            Assert.Equal(new[] { "multi", "second" }, scene.Materials.Select(m => m.Name).ToArray());
            Assert.Equal("sub", scene.Materials[0].SubMaterials.Single().Name);
            Assert.Equal("rock.dds", scene.Materials[0].Textures.Single().FilePath);
        }

        [Fact]
        public void MissingFileLoadedWithTheDocumentMethodGivesAnEmptyScene()
        {
            // With false, a missing file yields an empty scene: construction does not throw, and
            // both the walk and the materials list come back empty.
            Scene scene = new Scene(SceneType.Unknown, Path.Combine(m_dir, "missing.xml"), LoadOptions.All, false);

            Assert.Empty(scene.Walk(Scene.WalkMode.DepthFirst));
            Assert.Empty(scene.Materials);
        }
    }
}
