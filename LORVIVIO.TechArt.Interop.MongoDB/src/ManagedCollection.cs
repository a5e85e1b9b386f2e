using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;

using MongoDB.Driver;

namespace LORVIVIO.TechArt.Interop.MongoDB
{
    /// <summary>
    /// Lock ownership is kept twice: the LockKey stored on each document, and the local dictionary.
    /// HaveLock only checks the dictionary, so the two can drift apart.
    /// </summary>
    public class ManagedCollection<T> where T : class, IManagedItem
    {
        #region Private Static Properties
        /// <summary>
        /// Key used to lock items
        /// </summary>
        private static string LockKey { get; }
        #endregion // Private Static Properties
        #region Private Properties
        /// <summary>
        /// Internal managed item list
        /// </summary>
        private IMongoCollection<T> ItemCollection { get; }
        /// <summary>
        /// Dictionary of all locked items we currently own
        /// </summary>
        private Dictionary<Guid, T> LockedItemDictionary { get; }
        #endregion // Private Properties                                               
        #region Public Static Methods
        /// <summary>
        /// Static Constructor
        /// </summary>
        static ManagedCollection()
        {
            // Store the current process and then generate a unique lock key we'll use to 
            // filter lock items to this user
            Process currentProcess = Process.GetCurrentProcess();
            // Host, user, process name and process id together make the key unique per running
            // process. Upper-casing means the same process always produces the same key string.
            LockKey = $"[{Dns.GetHostName()}][{Environment.UserName}][{currentProcess.ProcessName}.{currentProcess.Id}]".ToUpper();
        }
        #endregion // Public Methods

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public ManagedCollection(IMongoDatabase mongoDatabase, String name = null)
        {
            if (name == null)
            {
                name = typeof(T).Name;
            }

            LockedItemDictionary = new Dictionary<Guid, T>();
            ItemCollection = mongoDatabase.GetCollection<T>(name);
        }

        /// <summary>
        /// Add an item which returns the item after it has been added.
        /// </summary>
        /// <param name="item">Item to add</param>
        /// <param name="retainLock">Whether to renew the lock on the item after adding it.</param>
        /// <param name="cancellationToken">Token to cancel this operation</param>
        public T Add(T item, bool retainLock = false, CancellationToken cancellationToken = new CancellationToken())
        {
            // An empty Guid is replaced so every inserted document gets its own id; an id the
            // caller set is kept.
            if (item.Id == Guid.Empty)
            {
                item.Id = Guid.NewGuid();
            }

            // The item is inserted already holding our key, so no other process can lock it
            // between the insert and the update that follows.
            item.LockKey = LockKey;
            ItemCollection.InsertOne(item, cancellationToken: cancellationToken);

            // Update the time on the item we're creating
            FilterDefinition<T> filter = Builders<T>.Filter.Eq(x => x.Id, item.Id);
            // EditTime and CreationTime are set from the server clock, not the client's.
            UpdateDefinition<T> update = Builders<T>.Update
                .CurrentDate(x => x.EditTime)
                .CurrentDate(x => x.CreationTime);

            if (!retainLock)
            {
                // An empty LockKey is what Lock looks for when not forcing, so clearing it here
                // makes the item lockable by others.
                update = update.Set(x => x.LockKey, String.Empty);
            }
            FindOneAndUpdateOptions<T> options = new FindOneAndUpdateOptions<T>()
            {
                IsUpsert = false,
                ReturnDocument = ReturnDocument.After
            };
            // Returns the document as stored after the update. This is null if the item was
            // deleted between the insert and this call.
            T newItem = ItemCollection.FindOneAndUpdate(filter, update, options, cancellationToken);

            // Store in the dictionary of locked items if retainLock was true
            if (retainLock)
            {
                LockedItemDictionary[item.Id] = newItem;
            }
            return newItem;
        }

        /// <summary>
        /// Delete a specific item from the collection. 
        /// </summary>
        /// <param name="id">Id of the item to delete.</param>
        /// <param name="autoLock">Whether to automatically lock the item for deletion if we don't already have a lock.</param>
        /// <param name="cancellationToken">Toke to cancel this operation</param>
        public void Delete(Guid id, bool autoLock = true, CancellationToken cancellationToken = new CancellationToken())
        {
            // Lock item if required
            if (autoLock)
            {
                // If another process holds the lock, Lock returns null without recording it, so
                // the HaveLock check below throws.
                Lock(id);
            }

            // Make sure we have the lock still or we'll actually trying delete an item someone else owns
            if (!HaveLock(id))
            {
                throw new InvalidOperationException("Cannot delete item as we don't have a lock.");
            }

            // Construct filter
            FilterDefinition<T> filter = Builders<T>.Filter.Eq(x => x.Id, id)
                & Builders<T>.Filter.Eq(x => x.LockKey, LockKey);

            // The LockKey filter means nothing is deleted unless the stored key is ours, even when
            // the dictionary says we hold the lock. The dictionary entry is removed only when a
            // document was actually deleted.
            if (ItemCollection.DeleteOne(filter, cancellationToken).DeletedCount == 1)
            {
                LockedItemDictionary.Remove(id);
            }
        }

        /// <summary>
        /// Query if a specific item exists in this collection
        /// </summary>
        public bool Exists(Guid id, CancellationToken cancellationToken)
        {
            FilterDefinition<T> filter = Builders<T>.Filter.Eq(x => x.Id, id);
            // Counts every match just to test existence; any non-zero count means the item exists.
            return ItemCollection.Count(filter, default, cancellationToken) != 0;
        }

        /// <summary>
        /// Returns the set of ids for the items within this collection.
        /// </summary>
        public IReadOnlyCollection<Guid> GetIds(CancellationToken cancellationToken = new CancellationToken())
        {
            // Every document is read, projected to its id only.
            return ItemCollection
                .Find(Builders<T>.Filter.Empty)
                .Project(c => c.Id)
                .ToList(cancellationToken);
        }

        /// <summary>
        /// Query if we own the lock on a specific item.
        /// </summary>
        public bool HaveLock(Guid id)
        {
            return LockedItemDictionary.ContainsKey(id);
        }

        /// <summary>
        /// Loads all items based on the passed in filter.
        /// </summary>
        public IReadOnlyCollection<T> Load(FilterDefinition<T> filter = null, CancellationToken cancellationToken = new CancellationToken())
        {
            if (filter == null)
            {
                filter = FilterDefinition<T>.Empty;
            }
            return ItemCollection.FindSync(filter, cancellationToken: cancellationToken).ToList();
        }

        /// <summary>
        /// Obtain a lock on a specific item.
        /// </summary>
        public T Lock(Guid id, bool force = false, CancellationToken cancellationToken = new CancellationToken())
        {
            // If the lock is already recorded locally, the cached copy is returned and the
            // database is not queried.
            if (!HaveLock(id))
            {
                FilterDefinition<T> filter = Builders<T>.Filter.Eq(x => x.Id, id);
                if (!force)
                {
                    // Without force, only an unlocked item (empty LockKey) matches. With force,
                    // the lock is taken even if another process holds it.
                    filter &= Builders<T>.Filter.Eq(x => x.LockKey, String.Empty);
                }

                UpdateDefinition<T> update = Builders<T>.Update
                    .Set(x => x.LockKey, LockKey)
                    .CurrentDate(x => x.EditTime);
                FindOneAndUpdateOptions<T> options = new FindOneAndUpdateOptions<T>()
                {
                    IsUpsert = false,
                    ReturnDocument = ReturnDocument.After
                };

                T newItem = ItemCollection.FindOneAndUpdate(filter, update, options, cancellationToken);
                if (newItem == null)
                {
                    // A null result means no item was found, or without force another process owns
                    // it; nothing is recorded in that case.
                    return default;
                }
                LockedItemDictionary[id] = newItem;
            }
            return LockedItemDictionary[id];
        }

        /// <summary>
        /// Saves the changes an item
        /// </summary>
        public T Save(T item, bool releaseLock = false, CancellationToken cancellationToken = new CancellationToken())
        {
            // Make sure we have the lock before we attempt any kind of save
            if (!LockedItemDictionary.ContainsKey(item.Id))
            {
                throw new InvalidOperationException("Item is not locked so cannot save edits.");
            }

            // Define the filter and new
            FilterDefinition<T> filter = Builders<T>.Filter.Eq(x => x.Id, item.Id)
                & Builders<T>.Filter.Eq(x => x.LockKey, LockKey);
            FindOneAndUpdateOptions<T> options = new FindOneAndUpdateOptions<T>()
            {
                IsUpsert = false,
                ReturnDocument = ReturnDocument.After
            };

            // Save editable fields
            item.EditTime = DateTime.MinValue;
            // The filter matches on id and our lock key, so a document whose lock was force-taken
            // by another process is not overwritten. A replace that changes no field also gives a
            // count of 0 and throws.
            if (ItemCollection.ReplaceOne(filter, item).ModifiedCount != 1)
            {
                throw new InvalidOperationException("Failed to save update on passed item. Item may not be locked for edits or deleted.");
            }

            UpdateDefinition<T> update = Builders<T>.Update
                .CurrentDate(x => x.EditTime);
            if (releaseLock)
            {
                update = update.Set(x => x.LockKey, String.Empty);
                // The entry is removed before the database update runs, so if that update fails
                // the item is still locked in the database but no longer known locally.
                LockedItemDictionary.Remove(item.Id);
            }

            return ItemCollection.FindOneAndUpdate(filter, update, options, cancellationToken);
        }

        /// <summary>
        /// Unlock a specific item so someone else can take edits to it.
        /// </summary>
        public T Unlock(Guid id, bool force = false, CancellationToken cancellationToken = new CancellationToken())
        {
            // Don't do anything if we don't believe we have a lock on it or we're not forcefully taking the lock
            if (!force && !HaveLock(id))
            {
                throw new InvalidOperationException($"Don't have a lock on the item so can't unlock it.");
            }

            FilterDefinition<T> filter = Builders<T>.Filter.Eq(x => x.Id, id);
            if (!force)
            {
                // Without force, the item is only cleared if the stored key is still ours. With
                // force, any holder's lock is cleared.
                filter &= Builders<T>.Filter.Eq(x => x.LockKey, LockKey);
            }

            UpdateDefinition<T> update = Builders<T>.Update
                .Set(x => x.LockKey, String.Empty)
                .CurrentDate(x => x.EditTime);
            FindOneAndUpdateOptions<T> options = new FindOneAndUpdateOptions<T>()
            {
                IsUpsert = false,
                ReturnDocument = ReturnDocument.After
            };

            // Clear it from the unlocked dictionary
            T newItem = ItemCollection.FindOneAndUpdate(filter, update, options, cancellationToken);
            // The local entry is always removed, even when nothing matched and newItem is null.
            LockedItemDictionary.Remove(id);
            return newItem;
        }
        #endregion // Public Methods
    }
} // LORVIVIO.TechArt.Interop.MongoDB namespace
