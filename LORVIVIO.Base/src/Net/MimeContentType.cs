/*
 * Lists known content types as enum members, each tagged with a MimeContentType attribute holding
 * its type/subtype string, its MimeType category and a readable Description. The strings exist
 * only in those attributes. The enum numbers are implicit, counted from 0 in declaration order.
 * Two members share one string, so going from a string back to a member is not one-to-one.
 */
namespace LORVIVIO.Base.Net
{
    using LORVIVIO.Base.Attributes;

    /// <summary>
    /// RFC 1341 Mime Content Type.
    /// </summary>
    /// <remarks>
    /// This enumeration is supposed to reflect RFC 1341 values.  Most
    /// Mime Content Types are not defined using this enumeration and 
    /// are Type/Subtype pairs only.  Lookup other Content Types via
    /// a static Mime class provided by Type/Subtype.
    /// </remarks>
    /// <see cref="http://en.wikipedia.org/wiki/Internet_media_type#Text_.28text.29"/>
    /// <see cref="http://filext.com/"/>
    public enum MimeContentType
    {
        /// <summary>
        /// Declared first, so it is number 0. That makes it the value of default(MimeContentType)
        /// and of any uninitialised field of this type.
        /// </summary>
        [MimeContentType("application/octet-stream", MimeType.Application,
            Description = "Unknown binary.")]
        DefaultBinary,

        /// <summary>
        /// Number 1. Inserting a member above here shifts this and every later number, which
        /// matters wherever a numeric value has been stored or sent.
        /// </summary>
        [MimeContentType("text/plain", MimeType.Text,
            Description = "Unknown Text")]
        DefaultText,

        [MimeContentType("application/msword", MimeType.Application,
            Description = "Microsoft Word document")]
        MicrosoftWord,

        /// <summary>
        /// Same string and category as DefaultBinary; only the enum number (3 against 0) and the
        /// Description differ. A lookup by application/octet-stream therefore needs its own rule to
        /// choose between the two.
        /// </summary>
        [MimeContentType("application/octet-stream", MimeType.Application,
            Description = "Binary Stream")]
        BinaryStream,

        [MimeContentType("application/pdf", MimeType.Application,
            Description = "Adobe Portable Document Format.")]
        Pdf,

        [MimeContentType("application/pgp", MimeType.Application,
            Description = "OpenPGP Encrypted.")]
        OpenPgp,

        [MimeContentType("application/postscript", MimeType.Application,
            Description = "PostScript")]
        PostSript,

        /// <summary>
        /// The x- prefix marks an unregistered subtype, as MIME allows; several members below use
        /// the same form.
        /// </summary>
        [MimeContentType("application/x-123", MimeType.Application,
            Description = "Lotus 1-2-3.")]
        Lotus123,

        [MimeContentType("application/x-arj", MimeType.Application,
            Description = "ARJ Archive.")]
        ArjArchive,

        [MimeContentType("application/x-coredump", MimeType.Application,
            Description = "Core Dump.")]
        CoreDump,

        [MimeContentType("application/x-dosexec", MimeType.Application,
            Description = "DOS/Windows Executable.")]
        WindowsExecutable,

        [MimeContentType("application/x-executable", MimeType.Application,
            Description = "Exectuable.")]
        Executable,

        [MimeContentType("application/x-gzip", MimeType.Application,
            Description = "GZIP Compressed Archive.")]
        GzipArchive,

        [MimeContentType("application/x-rar", MimeType.Application,
            Description = "RAR Compressed Archive.")]
        RarArchive,

        [MimeContentType("application/x-shellscript", MimeType.Application,
            Description = "Shell Script.")]
        ShellScript,

        [MimeContentType("application/x-shockwave-flash", MimeType.Application,
            Description = "Adobe Flash.")]
        Flash,

        [MimeContentType("application/x-tex-tfm", MimeType.Application,
            Description = "TeX Font Metrics.")]
        Tfm,

        [MimeContentType("application/zip", MimeType.Application,
            Description = "ZIP archive.")]
        ZipArchive,

        /// <summary>
        /// The subtype keeps upper case, unlike the other members, so an exact case-sensitive
        /// string match would miss a lower-case audio/mp4a-latm.
        /// </summary>
        [MimeContentType("audio/MP4A-LATM", MimeType.Audio,
            Description = "MPEG-4 standard.")]
        Mpeg4,

        [MimeContentType("audio/mpeg", MimeType.Audio,
            Description = "MPEG-1 standard.")]
        Mpeg,

        [MimeContentType("audio/x-aiff", MimeType.Audio,
            Description = "Audio Interchange File Format.")]
        Aiff,

        [MimeContentType("audio/x-wav", MimeType.Audio,
            Description = "Waveform Audio.")]
        Wav,

        /// <summary>
        /// From here to Netpbm every string starts with image/ under MimeType.Image. Throughout
        /// this enum the attribute's category agrees with the part before the slash.
        /// </summary>
        [MimeContentType("image/gif", MimeType.Image,
            Description = "Graphics Interchange Format.")]
        Gif,

        [MimeContentType("image/jp2", MimeType.Image,
            Description = "JPEG 2000 standard.")]
        Jp2,

        [MimeContentType("image/jpeg", MimeType.Image,
            Description = "JPEG standard.")]
        Jpeg,

        [MimeContentType("image/png", MimeType.Image,
            Description = "Portable network graphics format.")]
        Png,

        [MimeContentType("image/tiff", MimeType.Image,
            Description = "Tagged Image File Format.")]
        Tiff,

        [MimeContentType("image/vnd.adobe.photoshop", MimeType.Image,
            Description = "Photoshop Image.")]
        Psd,

        [MimeContentType("image/x-ms-bmp", MimeType.Image,
             Description = "Bitmap Format")]
        Bmp,

        [MimeContentType("image/x-portable-bitmap", MimeType.Image,
             Description = "Portable Bitmap")]
        Netpbm,

        /// <summary>
        /// The only member in the Message category; rfc822 names the Internet message format
        /// standard.
        /// </summary>
        [MimeContentType("message/rfc822", MimeType.Message,
            Description = "Internet message format.")]
        InternetMessageFormat,

        [MimeContentType("text/html", MimeType.Text,
            Description = "HyperText Markup Language.")]
        Html,

        [MimeContentType("text/rtf", MimeType.Text,
            Description = "Rich Text Format.")]
        Rtf,

        /// <summary>
        /// Filed as text/xml, so XML falls under MimeType.Text rather than Application here.
        /// </summary>
        [MimeContentType("text/xml", MimeType.Text,
            Description = "Extensible Markup Language.")]
        Xml,

        [MimeContentType("video/3gpp", MimeType.Video,
            Description = "3GP Audio/Video.")]
        ThreeGpp,

        [MimeContentType("video/mp2t", MimeType.Video,
            Description = "MPEG-2 encoding.")]
        Mp2,

        /// <summary>
        /// Differs from Mpeg4 above, which is an audio entry; this is video/mp4 under
        /// MimeType.Video.
        /// </summary>
        [MimeContentType("video/mp4", MimeType.Video,
            Description = "MPEG-4 encoding.")]
        Mp4,

        [MimeContentType("video/quicktime", MimeType.Video,
            Description = "Quicktime File Format.")]
        Mov,

        [MimeContentType("video/x-flv", MimeType.Video,
            Description = "Macromedia Flash FLV File Format.")]
        Flv,

        [MimeContentType("video/x-msvideo", MimeType.Video,
            Description = "Audio Video Interleave File.")]
        Avi,

        [MimeContentType("video/x-sgi-movie", MimeType.Video,
            Description = "Silicon Graphics Image.")]
        Sgi,

        /// <summary>
        /// Last of 42 members, number 41. Appending new members after it leaves every existing
        /// number unchanged, and the trailing comma lets a line be added without editing this one.
        /// </summary>
        [MimeContentType("video/x-unknown", MimeType.Video,
            Description = "Unknown Video Format.")]
        UnkownVideo,
    }

}
