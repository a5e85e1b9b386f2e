using System;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// IMAP version 101-108, container flags.
    /// </summary>
    [Flags]
    internal enum IMAP_eFlags
    {
        /// <summary>
        /// The enum is a bit set. Unused bit positions are kept so that AdoptMe stays at bit 8
        /// (256) and ComputePerVertexTints stays at bit 11 (2048).
        /// </summary>
        Unknown = 0,

        Unused0 = (1 << 0),
        Unused1 = (1 << 1),
        Unused2 = (1 << 2),
        Unused3 = (1 << 3),
        Unused4 = (1 << 4),
        Unused5 = (1 << 5),
        Unused6 = (1 << 6),
        Unused7 = (1 << 7),

        AdoptMe = (1 << 8),
        Unused9 = (1 << 9),
        Unused10 = (1 << 10),

        ComputePerVertexTints = (1 << 11)
    }

    /// <summary>
    /// IMAP version 101-108, content flags.
    /// </summary>
    [Flags]
    internal enum IMAP_eContentFlags
    {
        None = 0,
        /// <summary>
        /// Content flags combine. Streamable plus HighPriority is 3.
        /// </summary>
        Streamable = 1,
        HighPriority = (1 << 1),
    }

    /// <summary>
    /// IMAP Definition instance extension methods.
    /// </summary>
    internal static class IMAP_Flags
    {
        /// <summary>
        /// Converts an IMAP_eFlags enum value to an XmlElement instance.
        /// </summary>
        /// <param name="doc">Destination XML document.</param>
        /// <returns>An XmlElement instance with a 'value' attribute.</returns>
        internal static XmlElement AsXml(this IMAP_eFlags flags, XmlDocument doc)
        {
            // Unlike the entity flags, these are written by name through Flags formatting. For
            // example, AdoptMe | ComputePerVertexTints gives "AdoptMe, ComputePerVertexTints", and
            // zero gives "Unknown".
            return (Xml.CreateElementWithValueAttribute<string>(doc, null, "flags", flags.ToString()));
        }
    }

    /// <summary>
    /// IMAP Definition instance extension methods.
    /// </summary>
    internal static class IMAP_ContentFlags
    {
        /// <summary>
        /// Converts an IMAP_eContentFlags enum value to an XmlElement instance.
        /// </summary>
        /// <param name="doc">Destination XML document.</param>
        /// <returns>An XmlElement instance with a 'value' attribute.</returns>
        internal static XmlElement AsXml(this IMAP_eContentFlags flags, XmlDocument doc)
        {
            // Written by name. Zero gives "None", and both bits give "Streamable, HighPriority".
            return (Xml.CreateElementWithValueAttribute<string>(doc, null, "contentFlags", flags.ToString()));
        }
    }

} // LORVIVIO.SceneXml.MapExport.Framework namespace
