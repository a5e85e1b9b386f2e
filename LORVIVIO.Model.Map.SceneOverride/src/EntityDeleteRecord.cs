/*
 * Carries only the identity, position, user and submission-time fields passed to EntityRecordBase;
 * the manager treats the mere presence of such a record for an entity key as marking that entity
 * for deletion.
 */
using System;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// Marks one entity for deletion.
    /// </summary>
    public class EntityDeleteRecord : EntityRecordBase
    {
        #region Constructor(s)
        public EntityDeleteRecord(Int32 contentId, UInt32 hash, UInt32 guid, String modelName,
            Single posX, Single posY, Single posZ, Int32 userId, Int64 utcFileTimeSubmitted)
            : base(contentId, hash, guid, modelName, posX, posY, posZ, userId, utcFileTimeSubmitted)
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
