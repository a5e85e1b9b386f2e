/*
 * Keeps versioned objects of type T in a MongoDB collection and stores every major save as a full
 * snapshot in a companion ".EditRecords" collection. Each item holds summaries that point at its
 * snapshots in the order they were added, plus a lock key naming the client process allowed to
 * write it; an empty key means unlocked. Writes follow the sequence Lock, then SaveMinor or
 * SaveMajor, then Unlock or a SaveMajor that releases the lock. The save filters match only when
 * the stored key equals this process's key. Revert copies the newest snapshot back over the live
 * item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Driver;

namespace LORVIVIO.TechArt.Interop.MongoDB
{

    public class VersionedCollection<T> where T : class
    {

        /// <summary>
        /// Every FindOneAndUpdate here shares these options. With no upsert, an unknown id yields
        /// null and no new document is created. With ReturnDocument.After, callers see the state
        /// after the update.
        /// </summary>
        private static readonly FindOneAndUpdateOptions<VersionedItem<T>> _findOneAndUpdateOptions;

        private readonly IMongoCollection<VersionedItemEditRecord<T>> _versionedItemEditRecords;

        private readonly IMongoCollection<VersionedItem<T>> _versionedItems;

        private static FilterDefinitionBuilder<VersionedItemEditRecord<T>> VersionedItemEditRecordFilter
        {
            get
            {
                return Builders<VersionedItemEditRecord<T>>.Filter;
            }
        }

        private static FilterDefinitionBuilder<VersionedItem<T>> VersionedItemFilter
        {
            get
            {
                return Builders<VersionedItem<T>>.Filter;
            }
        }

        private static UpdateDefinitionBuilder<VersionedItem<T>> VersionedItemUpdate
        {
            get
            {
                return Builders<VersionedItem<T>>.Update;
            }
        }

        static VersionedCollection()
        {
            VersionedCollection<T>._findOneAndUpdateOptions = new FindOneAndUpdateOptions<VersionedItem<T>>()
            {
                IsUpsert = false,
                ReturnDocument = ReturnDocument.After
            };
        }

        /// <summary>
        /// The collection name defaults to T's type name. Snapshots go to that name plus
        /// ".EditRecords", the same pairing DropVersionedCollection removes.
        /// </summary>
        public VersionedCollection(IMongoDatabase mongoDatabase, string name = null)
        {
            if (name == null)
            {
                name = typeof(T).Name;
            }
            this._versionedItems = mongoDatabase.GetCollection<VersionedItem<T>>(name, null);
            this._versionedItemEditRecords = mongoDatabase.GetCollection<VersionedItemEditRecord<T>>(name + ".EditRecords", null);
        }

        public VersionedItem<T> Add(Guid id, T item, string description = "Created", bool retainLock = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The snapshot is inserted first because the driver assigns its ObjectId during
            // InsertOne. That Id's timestamp then becomes both CreationTime and LastEditTime of
            // the new item.
            VersionedItemEditRecord<T> versionedItemEditRecord = VersionedCollection<T>.CreateEditRecord(item, description);
            this._versionedItemEditRecords.InsertOne(versionedItemEditRecord, null, cancellationToken);
            VersionedItem<T> versionedItem = new VersionedItem<T>()
            {
                Id = id,
                Item = item,
                LastEditTime = versionedItemEditRecord.Id.CreationTime,
                CreationTime = versionedItemEditRecord.Id.CreationTime,
                EditRecordSummaries = new List<VersionedItemEditRecordSummary>()
                {
                    VersionedCollection<T>.CreateEditRecordSummary(versionedItemEditRecord.Id, description)
                },
                LockClientKey = VersionedCollectionClient.Key
            };
            // The lock key starts as this client's key and is cleared unless retainLock is set. By
            // default the item is therefore stored unlocked and must be locked before SaveMinor or
            // SaveMajor will match it.
            if (!retainLock)
            {
                versionedItem.LockClientKey = string.Empty;
            }
            this._versionedItems.InsertOne(versionedItem, null, cancellationToken);
            return versionedItem;
        }

        public IReadOnlyCollection<VersionedItemEditRecord<T>> GetEditRecords(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returns the snapshots of every item in the collection, not of a single item.
            return this._versionedItemEditRecords.FindSync<VersionedItemEditRecord<T>>(VersionedCollection<T>.VersionedItemEditRecordFilter.Empty, null, cancellationToken).ToList<VersionedItemEditRecord<T>>();
        }

        public IReadOnlyCollection<VersionedItemEditRecord<T>> GetEditRecords(Guid id, int max, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The summaries are taken in stored order, so max keeps the oldest first. With five
            // saves and max 2, only the creation snapshot and the first major save are fetched.
            // Single throws when no item has this id.
            IEnumerable<ObjectId> objectIds = 
                from x in this._versionedItems.FindSync<VersionedItem<T>>(VersionedCollection<T>.VersionedItemFilter.Eq<Guid>((VersionedItem<T> x) => x.Id, id), null, cancellationToken).Single<VersionedItem<T>>().EditRecordSummaries.Take<VersionedItemEditRecordSummary>(max)
                select x.Id;
            // An In over an empty set matches nothing, so the ORed Eq terms alone decide the
            // result. No ids, or max 0, gives an empty list.
            FilterDefinition<VersionedItemEditRecord<T>> filter = VersionedCollection<T>.VersionedItemEditRecordFilter.In<ObjectId>((VersionedItemEditRecord<T> x) => x.Id, new ObjectId[0]);
            foreach (ObjectId objectId in objectIds)
            {
                filter = filter | VersionedCollection<T>.VersionedItemEditRecordFilter.Eq<ObjectId>((VersionedItemEditRecord<T> x) => x.Id, objectId);
            }
            // Records come back in the server's order, which need not follow the summary order.
            return this._versionedItemEditRecords.FindSync<VersionedItemEditRecord<T>>(filter, null, cancellationToken).ToList<VersionedItemEditRecord<T>>();
        }

        public bool HaveLock(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            // True only when the item exists and its stored key equals this process's key. An item
            // locked by another process, or not locked at all, gives false.
            FilterDefinition<VersionedItem<T>> expr = VersionedCollection<T>.VersionedItemFilter.Eq<Guid>((VersionedItem<T> x) => x.Id, id) & VersionedCollection<T>.VersionedItemFilter.Eq<string>((VersionedItem<T> x) => x.LockClientKey, VersionedCollectionClient.Key);
            return this._versionedItems.FindSync<VersionedItem<T>>(expr, null, cancellationToken).Any<VersionedItem<T>>(cancellationToken);
        }

        public IReadOnlyCollection<VersionedItem<T>> Load(FilterDefinition<VersionedItem<T>> filter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (filter == null)
            {
                // A null filter becomes the empty filter, which loads every item.
                filter = FilterDefinition<VersionedItem<T>>.Empty;
            }
            return this._versionedItems.FindSync<VersionedItem<T>>(filter, null, cancellationToken).ToList<VersionedItem<T>>();
        }

        public VersionedItem<T> Load(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Single throws when no item has this id, and also when more than one does.
            return this._versionedItems.FindSync<VersionedItem<T>>(Builders<VersionedItem<T>>.Filter.Eq<Guid>((VersionedItem<T> x) => x.Id, id), null, cancellationToken).Single<VersionedItem<T>>();
        }

        public VersionedItem<T> Lock(Guid id, bool force = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            FilterDefinition<VersionedItem<T>> filterDefinition = VersionedCollection<T>.VersionedItemFilter.Eq<Guid>((VersionedItem<T> x) => x.Id, id);
            if (!force)
            {
                // Without force the item must be unlocked. Locking an item already held by anyone,
                // this process included, returns null. With force the lock is taken from any
                // holder.
                filterDefinition = filterDefinition & VersionedCollection<T>.VersionedItemFilter.Eq<string>((VersionedItem<T> x) => x.LockClientKey, string.Empty);
            }
            // LastEditTime is set to the server's current date, whether or not force is used.
            UpdateDefinition<VersionedItem<T>> updateDefinition = VersionedCollection<T>.VersionedItemUpdate.Set<string>((VersionedItem<T> x) => x.LockClientKey, VersionedCollectionClient.Key).CurrentDate<VersionedItem<T>>((VersionedItem<T> x) => x.LastEditTime, null);
            return this._versionedItems.FindOneAndUpdate<VersionedItem<T>>(filterDefinition, updateDefinition, VersionedCollection<T>._findOneAndUpdateOptions, cancellationToken);
        }

        public VersionedItem<T> Revert(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Revert filters by id only, so it works whoever holds the lock.
            VersionedItem<T> versionedItem = this._versionedItems.FindSync<VersionedItem<T>>(VersionedCollection<T>.VersionedItemFilter.Eq<Guid>((VersionedItem<T> x) => x.Id, id), null, cancellationToken).FirstOrDefault<VersionedItem<T>>();
            if (versionedItem == null)
            {
                throw new InvalidDataException(string.Format("Failed to find item in collection with id [{0}].", id));
            }
            // The last summary is the newest snapshot, because Add and SaveMajor append summaries.
            // SaveMinor writes no snapshot, so reverting discards any minor saves made since the
            // latest major save. The summary list itself is left unchanged.
            ObjectId lastEditRecordId = versionedItem.EditRecordSummaries.Last<VersionedItemEditRecordSummary>().Id;
            // First throws if the referenced snapshot is no longer in the edit record collection.
            VersionedItemEditRecord<T> versionedItemEditRecord = this._versionedItemEditRecords.FindSync<VersionedItemEditRecord<T>>(VersionedCollection<T>.VersionedItemEditRecordFilter.Eq<ObjectId>((VersionedItemEditRecord<T> x) => x.Id, lastEditRecordId), null, cancellationToken).First<VersionedItemEditRecord<T>>();
            UpdateDefinition<VersionedItem<T>> updateDefinition = VersionedCollection<T>.VersionedItemUpdate.CurrentDate((VersionedItem<T> x) => x.LastEditTime, null).Set<VersionedItem<T>, T>((VersionedItem<T> x) => x.Item, versionedItemEditRecord.Item);
            return this._versionedItems.FindOneAndUpdate<VersionedItem<T>>(VersionedCollection<T>.VersionedItemFilter.Eq<Guid>((VersionedItem<T> x) => x.Id, id), updateDefinition, VersionedCollection<T>._findOneAndUpdateOptions, cancellationToken);
        }

        public VersionedItem<T> SaveMajor(Guid id, T item, string description, bool releaseLock = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The snapshot is inserted before the item is updated. Its generated Id is needed both
            // for the pushed summary and for LastEditTime.
            VersionedItemEditRecord<T> versionedItemEditRecord = VersionedCollection<T>.CreateEditRecord(item, description);
            this._versionedItemEditRecords.InsertOne(versionedItemEditRecord, null, cancellationToken);
            // Matches only when this process holds the lock on the item.
            FilterDefinition<VersionedItem<T>> expr = VersionedCollection<T>.VersionedItemFilter.Eq<Guid>((VersionedItem<T> x) => x.Id, id) & VersionedCollection<T>.VersionedItemFilter.Eq<string>((VersionedItem<T> x) => x.LockClientKey, VersionedCollectionClient.Key);
            UpdateDefinition<VersionedItem<T>> updateDefinition = VersionedCollection<T>.VersionedItemUpdate.Set<DateTime>((VersionedItem<T> x) => x.LastEditTime, versionedItemEditRecord.Id.CreationTime).Set<VersionedItem<T>, T>((VersionedItem<T> x) => x.Item, item).Push<VersionedItem<T>, VersionedItemEditRecordSummary>((VersionedItem<T> x) => x.EditRecordSummaries, VersionedCollection<T>.CreateEditRecordSummary(versionedItemEditRecord.Id, description));
            if (releaseLock)
            {
                // Clearing the key here releases the lock in the same atomic update that saves the
                // item.
                updateDefinition = updateDefinition.Set<VersionedItem<T>, string>((VersionedItem<T> x) => x.LockClientKey, string.Empty);
            }
            VersionedItem<T> versionedItem;
            try
            {
                versionedItem = this._versionedItems.FindOneAndUpdate<VersionedItem<T>>(expr, updateDefinition, VersionedCollection<T>._findOneAndUpdateOptions, cancellationToken);
                // A null result means the filter missed: the id is absent or this client does not
                // hold the lock.
                if (versionedItem == null)
                {
                    throw new InvalidOperationException("Item is either not locked or doesn't exist in the collection.");
                }
            }
            catch
            {
                // Any failure, including the exception thrown just above, deletes the snapshot
                // that was just inserted before rethrowing. A fresh token is used so a cancelled
                // caller token cannot skip this cleanup.
                this._versionedItemEditRecords.DeleteOne(VersionedCollection<T>.VersionedItemEditRecordFilter.Eq<ObjectId>((VersionedItemEditRecord<T> x) => x.Id, versionedItemEditRecord.Id), new CancellationToken());
                throw;
            }
            return versionedItem;
        }

        /// <summary>
        /// Replaces Item and stamps the server time without adding a snapshot or summary. It
        /// returns null instead of throwing when the item is missing or not locked by this client.
        /// </summary>
        public VersionedItem<T> SaveMinor(Guid id, T item, CancellationToken cancellationToken = default(CancellationToken))
        {
            FilterDefinition<VersionedItem<T>> expr = VersionedCollection<T>.VersionedItemFilter.Eq<Guid>((VersionedItem<T> x) => x.Id, id) & VersionedCollection<T>.VersionedItemFilter.Eq<string>((VersionedItem<T> x) => x.LockClientKey, VersionedCollectionClient.Key);
            UpdateDefinition<VersionedItem<T>> updateDefinition = VersionedCollection<T>.VersionedItemUpdate.CurrentDate((VersionedItem<T> x) => x.LastEditTime, null).Set<VersionedItem<T>, T>((VersionedItem<T> x) => x.Item, item);
            return this._versionedItems.FindOneAndUpdate<VersionedItem<T>>(expr, updateDefinition, VersionedCollection<T>._findOneAndUpdateOptions, cancellationToken);
        }

        public VersionedItem<T> Unlock(Guid id, bool force = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Without force, a separate HaveLock query must succeed first or the call throws. That
            // check uses a fresh token rather than the caller's.
            if (!force && !this.HaveLock(id, new CancellationToken()))
            {
                throw new InvalidOperationException("Don't have a lock on the item so can't unlock it.");
            }
            FilterDefinition<VersionedItem<T>> filterDefinition = VersionedCollection<T>.VersionedItemFilter.Eq<Guid>((VersionedItem<T> x) => x.Id, id);
            if (!force)
            {
                // The key check is repeated here, so a lock lost between the two queries makes the
                // update return null. With force, the lock is cleared no matter who holds it.
                filterDefinition = filterDefinition & VersionedCollection<T>.VersionedItemFilter.Eq<string>((VersionedItem<T> x) => x.LockClientKey, VersionedCollectionClient.Key);
            }
            UpdateDefinition<VersionedItem<T>> updateDefinition = VersionedCollection<T>.VersionedItemUpdate.Set<string>((VersionedItem<T> x) => x.LockClientKey, string.Empty).CurrentDate<VersionedItem<T>>((VersionedItem<T> x) => x.LastEditTime, null);
            return this._versionedItems.FindOneAndUpdate<VersionedItem<T>>(filterDefinition, updateDefinition, VersionedCollection<T>._findOneAndUpdateOptions, cancellationToken);
        }

        private static VersionedItemEditRecord<T> CreateEditRecord(T item, string description)
        {
            // Id is left unset so that InsertOne generates it. ClientKey records which process
            // wrote the snapshot.
            return new VersionedItemEditRecord<T>()
            {
                Item = item,
                ClientKey = VersionedCollectionClient.Key,
                Description = description
            };
        }

        private static VersionedItemEditRecordSummary CreateEditRecordSummary(ObjectId id, string description)
        {
            // The summary copies the snapshot's Id and description, so an item can list its
            // history without loading the full snapshots.
            return new VersionedItemEditRecordSummary()
            {
                Id = id,
                ClientKey = VersionedCollectionClient.Key,
                Description = description
            };
        }
    }
}
