/*
 * Implements IMissionCheckpoint as a data-contract asset whose five properties are all serialized.
 * The public constructor only passes the name to AssetBase, so the attempt figures start at zero,
 * InBugstar at false and Index at null until they are set.
 */
namespace LORVIVIO.Model.Common.Mission
{

    [System.Runtime.Serialization.DataContract]
    public class MissionCheckpoint : AssetBase, IMissionCheckpoint
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public float ProjectedAttempts { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float ProjectedAttemptsMin { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float ProjectedAttemptsMax { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool InBugstar { get; set; }

        [System.Runtime.Serialization.DataMember]
        public uint? Index { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Only code inside this class can call this parameterless constructor.
        /// </summary>
        private MissionCheckpoint()
            : base()
        {
        }

        public MissionCheckpoint(string name)
            : base(name)
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Model.Common.Mission namespace
