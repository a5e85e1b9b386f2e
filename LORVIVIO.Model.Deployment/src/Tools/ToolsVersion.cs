/*
 * Records a tools release as a data contract: its own four-part version (major, minor, bug,
 * revision), a game major and minor version, a time value and free-text fields for tests, assets,
 * known issues and notes. Each of the twelve properties is serialized and carries a DisplayName
 * for property-grid style display.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Deployment.Tools
{
    [DataContract]
    public class ToolsVersion
    {
        #region Properties

        [DataMember, DisplayName("Timestamp")]
        public DateTime Timestamp { get; set; }

        [DataMember, DisplayName("Major Version")]
        public int MajorVersion { get; set; }

        [DataMember, DisplayName("Minor Version")]
        public int MinorVersion { get; set; }

        [DataMember, DisplayName("Bug")]
        public int Bug { get; set; }

        [DataMember, DisplayName("Revision")]
        public int Revision { get; set; }

        /// <summary>
        /// One string rather than a count or list, so any structure inside is up to whoever writes
        /// it.
        /// </summary>
        [DataMember, DisplayName("Tests")]
        public String Tests { get; set; }

        [DataMember, DisplayName("Game Major Version")]
        public int GameMajorVersion { get; set; }

        [DataMember, DisplayName("Game Minor Version")]
        public int GameMinorVersion { get; set; }

        /// <summary>
        /// A plain int with no unit stated here.
        /// </summary>
        [DataMember, DisplayName("Time")]
        public int Time { get; set; }

        [DataMember, DisplayName("Assets Used")]
        public String AssetsUsed { get; set; }

        [DataMember, DisplayName("Known Issues")]
        public String KnownIssues { get; set; }

        [DataMember, DisplayName("Notes")]
        public String Notes { get; set; }
        #endregion // Properties
    } // ToolsVersion
} // LORVIVIO.Model.Deployment.Tools namespace
