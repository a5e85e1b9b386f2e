using System;
using System.Collections.Generic;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// Unique key of an overridden entity: the processed content it belongs to, its Guid and its
    /// name hash.
    /// </summary>
    public class EntityKey
    {
        #region Properties
        /// <summary>
        /// Processed content key the entity belongs to.
        /// </summary>
        public Int32 ContentId { get; private set; }

        /// <summary>
        /// Entity Guid.
        /// </summary>
        public UInt32 Guid { get; private set; }

        /// <summary>
        /// Entity name hash.
        /// </summary>
        public UInt32 Hash { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public EntityKey(Int32 contentId, UInt32 guid, UInt32 hash)
        {
            this.ContentId = contentId;
            this.Guid = guid;
            this.Hash = hash;
        }
        #endregion // Constructor(s)

        #region Comparer
        /// <summary>
        /// Compares keys by value: two keys with the same ContentId, Guid and Hash are equal.
        /// </summary>
        public class EntityKeyComparer : IEqualityComparer<EntityKey>
        {
            public bool Equals(EntityKey x, EntityKey y)
            {
                if (ReferenceEquals(x, y))
                    return (true);
                if (null == x || null == y)
                    return (false);
                return (x.ContentId == y.ContentId && x.Guid == y.Guid && x.Hash == y.Hash);
            }

            public int GetHashCode(EntityKey key)
            {
                unchecked
                {
                    return ((key.ContentId * 397) ^ (Int32)key.Guid ^ ((Int32)key.Hash * 31));
                }
            }
        }
        #endregion // Comparer
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
