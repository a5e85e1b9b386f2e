using System;
using System.Xml.Serialization;

namespace LORVIVIO.Editor.Imaging.Serialisation
{
    /// <summary>
    /// The root of an image manifest file (Resources/ImageManifestSchema.xsd): symbols, then
    /// images.
    /// </summary>
    [XmlRoot("ImageManifest")]
    public class XmlImageManifest
    {
        /// <summary>
        /// Gets or sets the symbols (Guid, ID and String elements) usable as $(Name) in the
        /// images' attributes.
        /// </summary>
        [XmlArray("Symbols")]
        [XmlArrayItem("Guid", typeof(XmlImageManifestGuid))]
        [XmlArrayItem("ID", typeof(XmlImageManifestId))]
        [XmlArrayItem("String", typeof(XmlImageManifestString))]
        public Object[] Symbols { get; set; }

        /// <summary>
        /// Gets or sets the images.
        /// </summary>
        [XmlArray("Images")]
        [XmlArrayItem("Image")]
        public XmlImageManifestImage[] Images { get; set; }
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageManifest {Class}

    /// <summary>
    /// A GUID symbol.
    /// </summary>
    public class XmlImageManifestGuid
    {
        [XmlAttribute("Name")]
        public String Name { get; set; }

        [XmlAttribute("Value")]
        public String Value { get; set; }
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageManifestGuid {Class}

    /// <summary>
    /// An id symbol.
    /// </summary>
    public class XmlImageManifestId
    {
        [XmlAttribute("Name")]
        public String Name { get; set; }

        [XmlAttribute("Value")]
        public Int32 Value { get; set; }
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageManifestId {Class}

    /// <summary>
    /// A string symbol.
    /// </summary>
    public class XmlImageManifestString
    {
        [XmlAttribute("Name")]
        public String Name { get; set; }

        [XmlAttribute("Value")]
        public String Value { get; set; }
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageManifestString {Class}

    /// <summary>
    /// An image: its moniker (Guid and ID) and its sources.
    /// </summary>
    public class XmlImageManifestImage
    {
        [XmlAttribute("Guid")]
        public String Guid { get; set; }

        [XmlAttribute("ID")]
        public String Id { get; set; }

        [XmlIgnore]
        public Boolean IdSpecified
        {
            get { return this.Id != null; }
            set { }
        }

        [XmlAttribute("AllowColourInversion")]
        public Boolean AllowColourInversion { get; set; }

        [XmlIgnore]
        public Boolean AllowColourInversionSpecified { get; set; }

        [XmlElement("Source")]
        public XmlImageManifestImageSource[] Source { get; set; }

        public override String ToString()
        {
            return String.Format("Image {0}:{1}", this.Guid, this.Id);
        }
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageManifestImage {Class}

    /// <summary>
    /// A source of an image: its URI, the background it is drawn for and the size(s) it fits.
    /// </summary>
    public class XmlImageManifestImageSource
    {
        [XmlAttribute("Uri")]
        public String Uri { get; set; }

        [XmlAttribute("Background")]
        public XmlImageSourceBackgroundType Background { get; set; }

        [XmlIgnore]
        public Boolean BackgroundSpecified { get; set; }

        [XmlElement("Size", typeof(XmlImageManifestImageSourceSize))]
        [XmlElement("SizeRange", typeof(XmlImageManifestImageSourceSizeRange))]
        public Object Item { get; set; }

        public override String ToString()
        {
            return String.Format("Source {0}", this.Uri);
        }
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageManifestImageSource {Class}

    /// <summary>
    /// The single (square) size a source fits.
    /// </summary>
    public class XmlImageManifestImageSourceSize
    {
        [XmlAttribute("Value")]
        public Int32 Value { get; set; }
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageManifestImageSourceSize {Class}

    /// <summary>
    /// The range of (square) sizes a source fits.
    /// </summary>
    public class XmlImageManifestImageSourceSizeRange
    {
        [XmlAttribute("MinSize")]
        public Int32 MinSize { get; set; }

        [XmlAttribute("MaxSize")]
        public Int32 MaxSize { get; set; }
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageManifestImageSourceSizeRange {Class}

    /// <summary>
    /// The backgrounds a source can be drawn for.
    /// </summary>
    public enum XmlImageSourceBackgroundType
    {
        Light,
        Dark,
    } // LORVIVIO.Editor.Imaging.Serialisation.XmlImageSourceBackgroundType {Enum}
} // LORVIVIO.Editor.Imaging.Serialisation {Namespace}
