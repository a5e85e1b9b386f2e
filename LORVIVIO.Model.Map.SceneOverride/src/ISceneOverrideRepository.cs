using System;
using System.Collections.Generic;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// Store of map scene overrides: processed content, LOD overrides, entity deletes, attribute
    /// overrides and the users that submitted them.
    /// </summary>
    public interface ISceneOverrideRepository
    {
        #region Query Methods
        /// <summary>
        /// Query a single processed content record by the unique id key; null if not found.
        /// </summary>
        ProcessedContentRecord GetProcessedContent(Int32 processedContentId);

        /// <summary>
        /// Query a single LOD override record by the unique entity-key; null if not found.
        /// </summary>
        LODOverrideRecord GetLODOverride(EntityKey entityKey);

        /// <summary>
        /// Query a single entity delete record by the unique entity-key; null if not found.
        /// </summary>
        EntityDeleteRecord GetEntityDelete(EntityKey entityKey);

        /// <summary>
        /// Query a single attribute override record by the unique entity-key; null if not found.
        /// </summary>
        AttributeOverrideRecord GetAttributeOverride(EntityKey entityKey);

        /// <summary>
        /// Query a single user record by the unique user id key; null if not found.
        /// </summary>
        UserRecord GetUser(Int32 userId);
        #endregion // Query Methods

        #region Create / Update Methods
        /// <summary>
        /// Create a new processed content record; returns its new unique id.
        /// </summary>
        Int32 CreateProcessedContent(ProcessedContentRecord processedContent);

        /// <summary>
        /// Create or replace a LOD override; returns its entity-key.
        /// </summary>
        EntityKey CreateOrUpdateLODOverride(LODOverrideRecord record);

        /// <summary>
        /// Create or update a list of LOD overrides; returns their entity-keys in input order.
        /// </summary>
        IEnumerable<EntityKey> CreateOrUpdateLODOverrides(IEnumerable<LODOverrideRecord> recordsToUpdate);

        /// <summary>
        /// Create or replace an entity delete; returns its entity-key.
        /// </summary>
        EntityKey CreateOrUpdateEntityDelete(EntityDeleteRecord record);

        /// <summary>
        /// Create or update a list of entity deletes; returns their entity-keys in input order.
        /// </summary>
        IEnumerable<EntityKey> CreateOrUpdateEntityDeletes(IEnumerable<EntityDeleteRecord> recordsToUpdate);

        /// <summary>
        /// Create or replace an attribute override; returns its entity-key.
        /// </summary>
        EntityKey CreateOrUpdateAttributeOverride(AttributeOverrideRecord record);

        /// <summary>
        /// Create or update a list of attribute overrides; returns their entity-keys in input order.
        /// </summary>
        IEnumerable<EntityKey> CreateOrUpdateAttributeOverrides(IEnumerable<AttributeOverrideRecord> recordsToUpdate);

        /// <summary>
        /// Create a new user record; returns its new unique id.
        /// </summary>
        Int32 CreateUser(UserRecord user);
        #endregion // Create / Update Methods

        #region Find Methods
        /// <summary>
        /// Processed content key for an internal game name; -1 if not found.
        /// </summary>
        Int32 FindProcessedContentKey(String processedContentName);

        /// <summary>
        /// User key for a user/login name; -1 if not found.
        /// </summary>
        Int32 FindUserKey(String userName);

        /// <summary>
        /// All LOD override records for a processed content key.
        /// </summary>
        LODOverrideRecord[] GetLODOverridesForProcessedContent(Int32 processedContentId);

        /// <summary>
        /// All entity delete records for a processed content key.
        /// </summary>
        EntityDeleteRecord[] GetEntityDeletesForProcessedContent(Int32 processedContentId);

        /// <summary>
        /// All attribute override records for a processed content key.
        /// </summary>
        AttributeOverrideRecord[] GetAttributeOverridesForProcessedContent(Int32 processedContentId);
        #endregion // Find Methods
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
