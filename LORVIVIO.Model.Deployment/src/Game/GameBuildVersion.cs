/*
 * Describes one game build version as a plain data contract: each property carries DataMember, so
 * DataContractSerializer writes all nine, and a DisplayName that TypeDescriptor-based UI such as a
 * property grid shows in place of the property name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Deployment.Game
{

    /// <summary>
    /// Game build version.
    /// </summary>
    [DataContract]
    public class GameBuildVersion
    {
        #region Properties
        [DataMember, DisplayName("Major Version")]
        public int MajorVersion { get; set; }
        
        [DataMember, DisplayName("Minor Version")]
        public int MinorVersion { get; set; }
        
        [DataMember, DisplayName("Timestamp")]
        public DateTime Timestamp { get; set; }
        
        [DataMember, DisplayName("Label")]
        public String Label { get; set; }
        
        [DataMember, DisplayName("Notes")]
        public String Notes { get; set; }
        
        /// <summary>
        /// Plain bool, so a value absent from serialized input stays false.
        /// </summary>
        [DataMember, DisplayName("Deployed")]
        public bool Deployed { get; set; }
        
        /// <summary>
        /// Nullable, so it has a third state: null is distinct from false and serializes as nil.
        /// </summary>
        [DataMember, DisplayName("Automated")]
        public Nullable<bool> Automated { get; set; }

        [DataMember, DisplayName("Archived")]
        public bool Archived { get; set; }

        [DataMember, DisplayName("Archive Path")]
        public String ArchivePath { get; set; }

        #endregion // Properties
    } // GameBuildVersion
} // LORVIVIO.Model.Deployment.Game namespace
