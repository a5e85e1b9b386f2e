using System;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// LOD distance override for one entity.
    /// </summary>
    public class LODOverrideRecord : EntityRecordBase
    {
        #region Properties
        /// <summary>
        /// LOD distance; -1.0 in a batch update leaves the stored value as it is.
        /// </summary>
        public Single Distance { get; set; }

        /// <summary>
        /// Child LOD distance; -1.0 in a batch update leaves the stored value as it is.
        /// </summary>
        public Single ChildDistance { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public LODOverrideRecord(Int32 contentId, UInt32 hash, UInt32 guid, String modelName,
            Single posX, Single posY, Single posZ, Int32 userId, Single distance, Single childDistance,
            Int64 utcFileTimeSubmitted)
            : base(contentId, hash, guid, modelName, posX, posY, posZ, userId, utcFileTimeSubmitted)
        {
            this.Distance = distance;
            this.ChildDistance = childDistance;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
