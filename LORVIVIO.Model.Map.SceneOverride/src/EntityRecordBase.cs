using System;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// What every per-entity override record holds: the entity (content, hash, Guid, model name and
    /// position), who submitted it and when.
    /// </summary>
    public abstract class EntityRecordBase
    {
        #region Properties
        public Int32 ContentId { get; private set; }
        public UInt32 Hash { get; private set; }
        public UInt32 Guid { get; private set; }
        public String ModelName { get; private set; }
        public Single PosX { get; private set; }
        public Single PosY { get; private set; }
        public Single PosZ { get; private set; }
        public Int32 UserId { get; private set; }

        /// <summary>
        /// Submission time as a UTC Windows file time (DateTime.ToFileTimeUtc).
        /// </summary>
        public Int64 UtcFileTimeSubmitted { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        protected EntityRecordBase(Int32 contentId, UInt32 hash, UInt32 guid, String modelName,
            Single posX, Single posY, Single posZ, Int32 userId, Int64 utcFileTimeSubmitted)
        {
            this.ContentId = contentId;
            this.Hash = hash;
            this.Guid = guid;
            this.ModelName = modelName;
            this.PosX = posX;
            this.PosY = posY;
            this.PosZ = posZ;
            this.UserId = userId;
            this.UtcFileTimeSubmitted = utcFileTimeSubmitted;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
