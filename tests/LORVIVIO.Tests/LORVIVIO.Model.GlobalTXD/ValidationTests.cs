/*
 * Checks that validating a global texture model against an exported zip succeeds when a texture
 * name contains upper-case letters. The test builds a model with one promoted texture, Rock_D. It
 * then writes a nested zip that mirrors the export layout. Each test instance gets its own
 * temporary folder, made in the constructor and deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.GlobalTXD;
using Xunit;

namespace LORVIVIO.Tests.ModelGlobalTXD
{
    public class ValidationTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets a
        /// distinct folder.
        /// </summary>
        private readonly String m_Dir = Path.Combine(Path.GetTempPath(), "017-validation-" + Guid.NewGuid().ToString("N"));

        public ValidationTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        [Fact]
        public void AnExportedTextureNamedInUpperCaseMatchesItsModelTexture()
        {
            GlobalRoot root = new GlobalRoot(new Dictionary<string, List<ITexture>>(), "x:/textures");
            Assert.True(root.AddNewGlobalDictionary("gtxd_testbed"));
            GlobalTextureDictionary global = root.GlobalTextureDictionaries["gtxd_testbed"];
            TextureDictionary rocks = new TextureDictionary("rocks", "x:/txd/rocks.itd.zip",
                new IAsset[] { new Texture("x:/textures/Rock_D.tif") }, "testbed_01");
            Assert.True(global.AddNewSourceDictionary(rocks));
            Assert.True(global.PromoteTextureHere((SourceTexture)global.GetSourceDictionaryByName("rocks").Textures["Rock_D"]));

            // The archive holds one dictionary archive, which holds the texture's .tcl entry.
            String zipFilepath = Path.Combine(m_Dir, "gtxd.zip");
            // The inner dictionary archive is built only in memory; its bytes become one entry of
            // the outer zip.
            using (MemoryStream inner = new MemoryStream())
            {
                using (ZipFile txd = new ZipFile())
                {
                    txd.AddEntry("Rock_D.tcl", "tcl");
                    txd.Save(inner);
                }
                using (ZipFile zip = new ZipFile())
                {
                    // The inner archive is named after the global dictionary, with the ".itd.zip"
                    // suffix.
                    zip.AddEntry("gtxd_testbed.itd.zip", inner.ToArray());
                    zip.Save(zipFilepath);
                }
            }

            Log log = new Log("017-validation");
            // Both the return value and the log's error flag are checked, because validation could
            // report an error through the log and still return true.
            Assert.True(Validation.ValidateModelAgainstExportedZip(root, zipFilepath, log));
            Assert.False(log.HasErrors);
        }
    }
}
