/*
 * Implements IMission as a data-contract asset whose properties are all DataMembers, including a
 * Checkpoints list of IMissionCheckpoint and a Category. The public constructor names the asset
 * and sets the defaults that the private one leaves out.
 */
namespace LORVIVIO.Model.Common.Mission
{
    /// <summary>
    /// KnownType(MissionCheckpoint) is needed because Checkpoints is declared with the interface
    /// type, so the serializer must be told which concrete class its items may be.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    [System.Runtime.Serialization.KnownType(typeof(MissionCheckpoint))]
    public class Mission : AssetBase, IMission
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public string Description { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string MissionId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ScriptName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float ProjectedAttempts { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float ProjectedAttemptsMin { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float ProjectedAttemptsMax { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool Singleplayer { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool Active { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool InBugstar { get; set; }

        [System.Runtime.Serialization.DataMember]
        public System.Collections.Generic.IList<IMissionCheckpoint> Checkpoints { get; set; }

        [System.Runtime.Serialization.DataMember]
        public MissionCategory Category { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Leaves Checkpoints null and Category at its enum's zero value. Only code inside this
        /// class can call it.
        /// </summary>
        private Mission()
            : base()
        {
        }

        public Mission(string name)
            : base(name)
        {
            // An empty list, not null, lets callers add checkpoints to a new mission straight
            // away.
            this.Checkpoints = new System.Collections.Generic.List<IMissionCheckpoint>();
            this.Category = MissionCategory.Other;
        }
        #endregion // Constructor(s)
    } // Mission Class
} // LORVIVIO.Model.Common.Mission namespace
