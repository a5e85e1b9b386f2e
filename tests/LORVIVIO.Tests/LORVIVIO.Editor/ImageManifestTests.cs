/*
 * Works on a small manifest that declares a string symbol, a Guid symbol and an ID symbol, plus
 * one image that refers to them with $(Name) placeholders. The first test feeds the symbols into
 * an ImageManifest and resolves the image's Guid, ID and Source Uri. The second breaks one value
 * and expects a schema error. The third covers a symbol built from another symbol, a repeated name
 * and an unknown name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using LORVIVIO.Editor.Imaging;
using LORVIVIO.Editor.Imaging.Serialisation;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    /// <summary>
    /// ImageManifestReader loads its schema through WPF's Application, which Mono lacks, so the
    /// reader's steps are taken here one by one: the manifest is validated against the schema the
    /// reader embeds, deserialised into the same classes, and its symbols and images are added to
    /// an ImageManifest.
    /// </summary>
    public class ImageManifestTests
    {
        /// <summary>
        /// Single quotes keep the verbatim string free of doubled double quotes. The Catalog value
        /// is expected to equal CommonMonikers.CatalogGuid. The Size of 16 is the value the
        /// rejection test replaces.
        /// </summary>
        private const string Manifest =
@"<ImageManifest>
  <Symbols>
    <String Name='Resources' Value='/LORVIVIO.Editor;component/Resources' />
    <Guid Name='Catalog' Value='5C4E3C0B-8A51-4B4E-9F6A-2E1D7C3B9A10' />
    <ID Name='Close' Value='7' />
  </Symbols>
  <Images>
    <Image Guid='$(Catalog)' ID='$(Close)'>
      <Source Uri='$(Resources)/Icons/close16.png'><Size Value='16' /></Source>
    </Image>
  </Images>
</ImageManifest>";

        /// <summary>
        /// Walks up from the test binary's folder until it finds one that holds the solution file,
        /// then takes the schema from the editor project's Resources folder there. If no ancestor
        /// holds the file, the loop ends with dir null and the call fails on dir.FullName.
        /// </summary>
        private static string SchemaPath()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "LORVIVIO.sln")))
            {
                dir = dir.Parent;
            }

            return Path.Combine(dir.FullName, "LORVIVIO.Editor", "Resources", "ImageManifestSchema.xsd");
        }

        private static XmlImageManifest Read(string xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            // With a null target namespace, the namespace is taken from the schema itself. With
            // ValidationType.Schema, nodes are checked as XmlSerializer reads them, so an invalid
            // value throws during Deserialize.
            settings.Schemas.Add(null, SchemaPath());
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
            {
                return (XmlImageManifest)new XmlSerializer(typeof(XmlImageManifest)).Deserialize(reader);
            }
        }

        [Fact]
        public void ManifestIsValidatedAndItsSymbolsResolve()
        {
            XmlImageManifest xml = Read(Manifest);
            ImageManifest manifest = new ImageManifest("test.imagemanifest");
            // Symbols is a mixed list. Each entry is tested against the three symbol classes and
            // added as its own kind, and the Guid text is parsed first so that it is stored as a
            // Guid.
            foreach (object symbol in xml.Symbols)
            {
                XmlImageManifestString s = symbol as XmlImageManifestString;
                XmlImageManifestGuid g = symbol as XmlImageManifestGuid;
                XmlImageManifestId i = symbol as XmlImageManifestId;
                if (s != null) manifest.AddUserSymbol(s.Name, s.Value);
                if (g != null) manifest.AddUserSymbol(g.Name, Guid.Parse(g.Value));
                if (i != null) manifest.AddUserSymbol(i.Name, i.Value);
            }

            XmlImageManifestImage image = xml.Images.Single();
            Assert.True(image.IdSpecified);
            // Both placeholders resolve to text that is then parsed. $(Catalog) gives the GUID
            // string and $(Close) gives "7", which makes the moniker (CatalogGuid, 7).
            Assert.Equal(new ImageMoniker(CommonMonikers.CatalogGuid, 7),
                new ImageMoniker(Guid.Parse(manifest.ResolveSymbols(image.Guid)), int.Parse(manifest.ResolveSymbols(image.Id))));
            // $(Resources) expands in place at the start of a longer URI, and the rest of the path
            // stays as written.
            Assert.Equal("/LORVIVIO.Editor;component/Resources/Icons/close16.png", manifest.ResolveSymbols(image.Source[0].Uri));
            // The Source's Item holds the Size element, deserialised as
            // XmlImageManifestImageSourceSize.
            Assert.Equal(16, ((XmlImageManifestImageSourceSize)image.Source[0].Item).Value);
        }

        [Fact]
        public void ManifestBreakingTheSchemaIsRejected()
        {
            string bad = Manifest.Replace("<Size Value='16' />", "<Size Value='sixteen' />");
            // The validation error may arrive wrapped by the deserialiser. The inner exception is
            // checked when there is one, otherwise the thrown exception itself.
            Exception ex = Assert.ThrowsAny<Exception>(() => Read(bad));
            Assert.IsType<XmlSchemaValidationException>(ex.InnerException ?? ex);
        }

        [Fact]
        public void SymbolRulesAreEnforced()
        {
            ImageManifest manifest = new ImageManifest("test.imagemanifest");
            manifest.AddUserSymbol("Root", "/images");
            // A symbol's value may use an earlier symbol, so $(Icon) resolves through $(Root) to
            // "/images/icon.png".
            manifest.AddUserSymbol("Icon", "$(Root)/icon.png");

            Assert.Equal("/images/icon.png", manifest.ResolveSymbols("$(Icon)"));
            // Adding a name a second time throws ImageManifestParseException, and so does
            // resolving a name that was never added.
            Assert.Throws<ImageManifestParseException>(() => manifest.AddUserSymbol("Root", "/other"));
            Assert.Throws<ImageManifestParseException>(() => manifest.ResolveSymbols("$(Missing)/x.png"));
        }
    }
}
