/*
 * Live document for one versioned item: its current value, Guid id, creation and last edit times,
 * ordered snapshot summaries and lock key. Setters and the constructor are internal, so outside
 * this assembly these values can only be read.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;

namespace LORVIVIO.TechArt.Interop.MongoDB
{
    public class VersionedItem<T>
    {
        public VersionedCollectionClient LockClient
        {
            get
            {
                // Parsed again on each access. It is null when LockClientKey is empty, that is,
                // when the item is unlocked.
                return VersionedCollectionClient.Parse(this.LockClientKey);
            }
        }

        public DateTime CreationTime
        {
            get;
            internal set;
        }

        public List<VersionedItemEditRecordSummary> EditRecordSummaries
        {
            get;
            internal set;
        }

        public Guid Id
        {
            get;
            internal set;
        }

        public T Item
        {
            get;
            internal set;
        }

        public DateTime LastEditTime
        {
            get;
            internal set;
        }

        public string LockClientKey
        {
            get;
            internal set;
        }

        internal VersionedItem()
        {
        }
    }
}
