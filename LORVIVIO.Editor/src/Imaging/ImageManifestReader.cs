/*
 * Turns an image manifest file into an ImageManifest by validating the XML against an embedded
 * schema, deserialising it, and then converting symbols and images. Symbols are processed first so
 * that image GUIDs, ids and URIs can refer to them. Each image and each source inside an image is
 * converted inside its own try block. Exceptions counted as catchable are recorded on the manifest
 * so that reading can continue, and any other exception propagates to the caller. Parse helpers
 * rethrow catchable exceptions unchanged and wrap all other exceptions in an
 * XmlSchemaValidationException, so the enclosing loop can record them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LORVIVIO.Editor.Imaging
{
    public class ImageManifestReader
    {
        #region Fields
        /// <summary>
        /// URI for the schema used to load the image manifest files.
        /// </summary>
        private static readonly Uri SchemaUri =
            new Uri("/LORVIVIO.Editor;Component/Resources/ImageManifestSchema.xsd", UriKind.Relative);

        /// <summary>
        /// Built once in the constructor and reused by every Read call; it carries the validation
        /// schema.
        /// </summary>
        private readonly XmlReaderSettings _readerSettings;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageManifestReader"/> class.
        /// </summary>
        public ImageManifestReader()
        {
            _readerSettings = new XmlReaderSettings();
            // With no resolver, the reader does not fetch external resources that the XML refers
            // to.
            _readerSettings.XmlResolver = null;
            // No validation event handler is attached, so a schema violation surfaces as an
            // exception during deserialisation instead of being skipped.
            _readerSettings.ValidationType = ValidationType.Schema;

            StreamResourceInfo schemaStream = Application.GetResourceStream(SchemaUri);
            if (schemaStream == null)
            {
                schemaStream = new StreamResourceInfo();
            }

            // The schema is parsed fully before its stream is closed below.
            XmlSchema schema = XmlSchema.Read(XmlReader.Create(schemaStream.Stream), null);
            if (schemaStream.Stream != null)
            {
                schemaStream.Stream.Close();
            }

            _readerSettings.Schemas.Add(schema);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the xml data from the specified file.
        /// </summary>
        public ImageManifest Read(String path)
        {
            ImageManifest manifest;
            // The file is opened outside Read's try block, so a missing or inaccessible file
            // throws to the caller instead of being recorded on the manifest.
            using (StreamReader reader = new StreamReader(path))
            {
                manifest = Read(reader, path);
            }

            return manifest;
        }

        /// <summary>
        /// Reads the xml data from the specified stream reader.
        /// </summary>
        public ImageManifest Read(StreamReader reader, String path)
        {
            // The manifest is created before parsing so that, after a failure, the caller still
            // gets the errors and any symbols or images added up to that point.
            ImageManifest manifest = new ImageManifest(path);
            try
            {
                using (XmlReader r = XmlReader.Create(reader, _readerSettings))
                {
                    // The type-only constructor is used so that the framework caches the generated
                    // serializer assembly instead of building a new one on each read.
                    XmlSerializer serializer = new XmlSerializer(typeof(Serialisation.XmlImageManifest));

                    Serialisation.XmlImageManifest xml = (Serialisation.XmlImageManifest)serializer.Deserialize(r);
                    // Symbols must come before images; an image that refers to $(name) would
                    // otherwise fail with "Symbol is not defined".
                    ProcessSymbols(manifest, xml.Symbols);
                    ProcessImages(manifest, xml.Images);
                }
            }
            catch (Exception ex)
            {
                // A catchable exception at this level stops the rest of the file from being
                // processed; it is recorded, and the partial manifest is returned.
                if (IsCatchableException(ex) == false)
                {
                    throw;
                }
                manifest.AddException(ex);
            }

            return manifest;
        }

        private static void AddUserSymbol(ImageManifest manifest, KeyValuePair<String, Object> entry)
        {
            manifest.AddUserSymbol(entry.Key, entry.Value);
        }

        /// <summary>
        /// Creates a new image moniker structure using the specified xml image object.
        /// </summary>
        private static ImageMoniker CreateImageMoniker(Serialisation.XmlImageManifestImage image, ImageManifest manifest)
        {
            // An image without an id attribute gets local id 0.
            String id = image.IdSpecified ? image.Id : "0";
            return CreateImageMoniker(image.Guid, id, manifest);
        }

        /// <summary>
        /// Creates a new image moniker structure using the specified xml image object.
        /// </summary>
        private static ImageMoniker CreateImageMoniker(String guid, String id, ImageManifest manifest)
        {
            // Both the GUID and the id text are symbol-resolved before parsing, so either can be
            // written as $(name); the id is parsed before the empty-GUID check, so a bad id is
            // reported first.
            String g = manifest.ResolveSymbols(guid);
            Guid uniqueId = Guid.Parse(g);

            String i = manifest.ResolveSymbols(id);
            Int32 localId = Int32.Parse(i);

            if (uniqueId == Guid.Empty)
            {
                throw new ImageManifestParseException("A moniker with a empty GUID cannot be used for an image.");
            }

            return new ImageMoniker(uniqueId, localId);
        }

        /// <summary>
        /// Creates a new XmlSchemaValidationException using the specified inner exception.
        /// </summary>
        private static XmlSchemaValidationException CreateSchemaValidationException(Object obj, Exception ex)
        {
            // The message uses the XML object's ToString, so how informative it is depends on that
            // type.
            String value = obj.ToString();
            String message = "The object doesn't conform to the schema: " + value;
            return new XmlSchemaValidationException(message, ex);
        }

        private static ImageSourceBackground GetBackground(Serialisation.XmlImageManifestImageSource source)
        {
            // An unspecified background, or a value other than Light or Dark, maps to Any.
            if (source.BackgroundSpecified == true)
            {
                if (source.Background == Serialisation.XmlImageSourceBackgroundType.Light)
                {
                    return ImageSourceBackground.Light;
                }
                else if (source.Background == Serialisation.XmlImageSourceBackgroundType.Dark)
                {
                    return ImageSourceBackground.Dark;
                }
            }
            return ImageSourceBackground.Any;
        }

        /// <summary>
        /// Determines whether the exception instance specified can be caught and added to the
        /// current validation error collection.
        /// </summary>
        private static Boolean IsCatchableException(Exception ex)
        {
            // A null exception counts as catchable; in effect, an InvalidOperationException with
            // no inner exception is accepted as catchable too.
            if (ex == null)
            {
                return true;
            }

            Type type = ex.GetType();
            Boolean isInnerExceptionCatchable = false;

            // The InvalidOperationException might be thrown by the XmlSerializer repeatedly
            // therefore, we need to check the inner exception instead.
            if (type.IsAssignableFrom(typeof(InvalidOperationException)))
            {
                isInnerExceptionCatchable = IsCatchableException(ex.InnerException);
            }

            // Each listed type is tested with IsAssignableFrom against the exception's runtime
            // type; an InvalidOperationException can also pass through its inner exception,
            // checked recursively.
            return type.IsAssignableFrom(typeof(ImageManifestParseException))
                || type.IsAssignableFrom(typeof(XmlException))
                || type.IsAssignableFrom(typeof(XmlSchemaValidationException))
                || type.IsAssignableFrom(typeof(FileNotFoundException))
                || type.IsAssignableFrom(typeof(UnauthorizedAccessException))
                || isInnerExceptionCatchable;
        }

        /// <summary>
        /// Creates a new image source pack using the specified xml element.
        /// </summary>
        private static ImageSourcePack ProcessImage(ImageManifest manifest, Serialisation.XmlImageManifestImage image)
        {
            try
            {
                ImageMoniker moniker = CreateImageMoniker(image, manifest);
                ICollection<ImageSourceDefinition> sources = ProcessSources(manifest, image.Source);
                // Colour inversion is allowed unless the attribute is present and set to false.
                Boolean allowColourInversion =
                    image.AllowColourInversionSpecified == false || image.AllowColourInversion;

                return new SingleImageSourcePack(moniker, sources, allowColourInversion);
            }
            catch (Exception ex)
            {
                // Catchable exceptions pass through unchanged; any other exception is wrapped with
                // the image object in the message, which makes it catchable for ProcessImages.
                if (IsCatchableException(ex))
                {
                    throw;
                }
                throw CreateSchemaValidationException(image, ex);
            }
        }

        private static void ProcessImages(ImageManifest manifest,
            IReadOnlyList<Serialisation.XmlImageManifestImage> images)
        {
            // A manifest with no image list simply adds no packs.
            if (images == null)
            {
                return;
            }

            List<ImageSourcePack> packs = new List<ImageSourcePack>(images.Count);
            for (int i = 0; i < images.Count; i++)
            {
                Serialisation.XmlImageManifestImage image = images[i];
                try
                {
                    ImageSourcePack pack = ProcessImage(manifest, image);
                    packs.Add(pack);
                }
                catch (Exception ex)
                {
                    if (IsCatchableException(ex) == false)
                    {
                        throw;
                    }
                    // A failed image is recorded and skipped; later images are still processed.
                    manifest.AddException(ex);
                }
            }

            // All successful packs are added in one call, so duplicates are detected across the
            // whole file.
            manifest.AddImagePacks(packs);
        }

        private static ImageSourceDefinition ProcessSource(ImageManifest manifest,
            Serialisation.XmlImageManifestImageSource source)
        {
            try
            {
                // The URI is resolved first, so an undefined symbol in it fails the source before
                // its size is looked at.
                String uri = manifest.ResolveSymbols(source.Uri);
                ImageSourceBackground background = GetBackground(source);

                // A source with no size element matches any size (NeutralSize for both bounds).
                if (source.Item == null)
                {
                    return new ImageUriSource(uri, DeviceSize.NeutralSize, background);
                }

                Serialisation.XmlImageManifestImageSourceSize sizeElement;
                Serialisation.XmlImageManifestImageSourceSizeRange rangeElement;
                if ((sizeElement = source.Item as Serialisation.XmlImageManifestImageSourceSize) != null)
                {
                    // A single size gives a square range with equal minimum and maximum, e.g. 16
                    // becomes 16×16 to 16×16.
                    DeviceSize size = new DeviceSize(sizeElement.Value, sizeElement.Value);
                    return new ImageUriSource(uri, size, background);
                }
                else if ((rangeElement = source.Item as Serialisation.XmlImageManifestImageSourceSizeRange) != null)
                {
                    // A range is also treated as square at both ends, e.g. 16 to 32 becomes 16×16
                    // to 32×32.
                    DeviceSize minSize = new DeviceSize(rangeElement.MinSize, rangeElement.MinSize);
                    DeviceSize maxSize = new DeviceSize(rangeElement.MaxSize, rangeElement.MaxSize);

                    return new ImageUriSource(uri, minSize, maxSize, background);
                }

                // An Item of any other type does not match the schema; this exception is catchable
                // and is rethrown by the catch below.
                throw CreateSchemaValidationException(source.Item, null);
            }
            catch (Exception ex)
            {
                if (IsCatchableException(ex))
                {
                    throw;
                }
                throw CreateSchemaValidationException(source, ex);
            }
        }

        private static ICollection<ImageSourceDefinition> ProcessSources(ImageManifest manifest,
            IReadOnlyList<Serialisation.XmlImageManifestImageSource> sources)
        {
            // A missing source list yields an empty collection, not null, so the image pack is
            // still created with no sources.
            if (sources == null)
            {
                return new List<ImageSourceDefinition>();
            }

            List<ImageSourceDefinition> definitions = new List<ImageSourceDefinition>(sources.Count);
            for (int i = 0; i < sources.Count; i++)
            {
                Serialisation.XmlImageManifestImageSource source = sources[i];
                try
                {
                    ImageSourceDefinition definition = ProcessSource(manifest, source);
                    definitions.Add(definition);
                }
                catch (Exception ex)
                {
                    if (IsCatchableException(ex) == false)
                    {
                        throw;
                    }
                    // A failed source is recorded and dropped, and the image keeps its remaining
                    // sources.
                    manifest.AddException(ex);
                }
            }

            return definitions;
        }

        /// <summary>
        /// Reads the symbol values from the specified xml object.
        /// </summary>
        private static KeyValuePair<String, Object> CreateSymbolValues(Object symbol)
        {
            Serialisation.XmlImageManifestId idValue;
            Serialisation.XmlImageManifestGuid guidValue;
            Serialisation.XmlImageManifestString stringValue;

            try
            {
                // Id and string symbols keep their raw values; the string is resolved later, in
                // ImageManifest.AddUserSymbol.
                if ((idValue = symbol as Serialisation.XmlImageManifestId) != null)
                {
                    return new KeyValuePair<String, Object>(idValue.Name, idValue.Value);
                }
                else if ((guidValue = symbol as Serialisation.XmlImageManifestGuid) != null)
                {
                    Guid guid;
                    // A GUID that fails to parse falls through to the schema exception below.
                    if (Guid.TryParse(guidValue.Value, out guid))
                    {
                        return new KeyValuePair<String, Object>(guidValue.Name, guid);
                    }
                }
                else if ((stringValue = symbol as Serialisation.XmlImageManifestString) != null)
                {
                    return new KeyValuePair<String, Object>(stringValue.Name, stringValue.Value);
                }

                throw CreateSchemaValidationException(symbol, null);
            }
            catch (XmlSchemaValidationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                CreateSchemaValidationException(symbol, ex);
            }

            return new KeyValuePair<String, Object>();
        }

        private static void ProcessSymbols(ImageManifest manifest,
            IReadOnlyList<Object> symbols)
        {
            if (symbols == null)
            {
                return;
            }

            for (int i = 0; i < symbols.Count; i++)
            {
                Object item = symbols[i];
                try
                {
                    KeyValuePair<String, Object> entry = CreateSymbolValues(item);
                    // A pair with a null name or a null value, such as the default pair returned
                    // at the end of CreateSymbolValues, is skipped without adding a symbol or an
                    // error.
                    if (
                        (entry.Key != null) &&
                        (entry.Value != null))
                    {
                        AddUserSymbol(manifest, entry);
                    }
                }
                catch (Exception ex)
                {
                    // Duplicate or undefined symbol errors from AddUserSymbol are recorded here,
                    // and later symbols are still processed.
                    if (IsCatchableException(ex) == false)
                    {
                        throw;
                    }
                    manifest.AddException(ex);
                }
            }
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.ImageManifestReader
}
