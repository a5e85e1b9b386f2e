using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORVIVIO.Editor.Model;
using LORVIVIO.Editor.View;

namespace LORVIVIO.Editor.Extensions
{
    /// <summary>
    /// Provides a set of extension methods for the <see cref="IEnumerable{T}"/> interface.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Adds new <see cref="TSource"/> item to the source collection.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="enumerable">Collection for the new <see cref="TSource"/> item to be added.</param>
        /// <returns>An instance <see cref="TSource"/> added to the collection.</returns>
        public static TSource AddNewItem<TSource>(this ICollection<TSource> enumerable)
            where TSource : new()
        {
            // The new() constraint lets Activator build the item with its parameterless
            // constructor, so the item is added before the caller can set it up.
            TSource newItem = Activator.CreateInstance<TSource>();
            enumerable.Add(newItem);
            return newItem;
        }

        /// <summary>
        /// Adds new <see cref="TSource"/> item to the source collection.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="enumerable">Collection for the new <see cref="TSource"/> item to be added.</param>
        /// <returns>An instance <see cref="TSource"/> added to the collection.</returns>
        public static TSource AddNewItem<TSource>(this IModelCollection<TSource> enumerable)
            where TSource : new()
        {
            // The cast picks the ICollection Add, because IModelCollection itself may hide or
            // overload Add.
            TSource newItem = Activator.CreateInstance<TSource>();
            ((ICollection<TSource>)enumerable).Add(newItem);
            return newItem;
        }

        /// <summary>
        /// Adds existing <see cref="TSource"/> item to the source collection.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source">Collection for the existing <see cref="TSource"/> item to be added.</param>
        /// <param name="value">A <see cref="TSource"/> to be added to the collection.</param>
        public static void AddExistingItem<TSource>(this ICollection<TSource> source, Object value)
        {
            // The value arrives as Object and is cast, so a value of the wrong type throws
            // InvalidCastException before the collection is touched.
            source.Add((TSource)value);
        }

        /// <summary>
        /// Adds existing <see cref="TSource"/> item to the source collection.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source">Collection for the existing <see cref="TSource"/> item to be added.</param>
        /// <param name="value">A <see cref="TSource"/> to be added to the collection.</param>
        public static void AddExistingItem<TSource>(this Collection<TSource> source, Object value)
        {
            source.Add((TSource)value);
        }

        /// <summary>
        /// Enqueue a <see cref="TSource"/> item to the queue.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source">Collection for the existing <see cref="TSource"/> item to be added.</param>
        /// <param name="value">A <see cref="TSource"/> to be added to the collection.</param>
        public static void AddExistingItem<TSource>(this Queue<TSource> source, Object value)
        {
            source.Enqueue((TSource)value);
        }

        /// <summary>
        /// Push a <see cref="TSource"/> item onto the stack.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source">Collection for the existing <see cref="TSource"/> item to be added.</param>
        /// <param name="value">A <see cref="TSource"/> to be added to the collection.</param>
        public static void AddExistingItem<TSource>(this Stack<TSource> source, Object value)
        {
            source.Push((TSource)value);
        }

        /// <summary>
        /// Adds an existing key and value to the source dictionary.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary for the existing item to be added to.</param>
        /// <param name="key">The key of the item to be added.</param>
        /// <param name="value">A <see cref="TValue"/> to be added to the dictionary.</param>
        public static void AddExistingItem<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Object key, Object value)
        {
            // IDictionary.Add throws on a duplicate key rather than overwriting it.
            dictionary.Add((TKey)key, (TValue)value);
        }

        /// <summary>
        /// Adds an existing key and value to the source dictionary.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary for the existing item to be added to.</param>
        /// <param name="key">The key of the item to be added.</param>
        /// <param name="value">A <see cref="TValue"/> to be added to the dictionary.</param>
        /// <param name="searchIndex">Unused for this dictionary type.</param>
        public static void AddExistingItemWithIndexSearch<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Object key, Object value, bool searchIndex)
        {
            // The searchIndex flag is ignored here; it only matters for the model dictionary
            // overload.
            dictionary.Add((TKey)key, (TValue)value);
        }

        /// <summary>
        /// Adds an existing key and value to the source model dictionary.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary for the existing item to be added to.</param>
        /// <param name="key">The key of the item to be added.</param>
        /// <param name="value">A <see cref="TValue"/> to be added to the dictionary.</param>
        /// <param name="searchIndex">Whether the dictionary should search for the index of the item.</param>
        public static void AddExistingItemWithIndexSearch<TKey, TValue>(this IModelDictionary<TKey, TValue> dictionary, Object key, Object value, bool searchIndex)
        {
            // The model dictionary takes the flag and decides itself whether to search for the
            // item's index.
            dictionary.Add((TKey)key, (TValue)value, searchIndex);
        }

        /// <summary>
        /// Deletes <see cref="TSource"/> item from the source collection.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="collection">Collection a <see cref="TSource"/> item should be deleted from.</param>
        /// <param name="value">A <see cref="TSource"/> to be deleted from the collection.</param>
        public static void DeleteItem<TSource>(this ICollection<TSource> collection, Object value)
        {
            // Remove drops only the first equal item and does nothing when no item matches.
            collection.Remove((TSource)value);
        }

        /// <summary>
        /// Deletes <see cref="TSource"/> item from the source queue.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="queue">Queue a <see cref="TSource"/> item should be deleted from.</param>
        /// <param name="unused">A <see cref="TSource"/> to be deleted from the collection (NOTE : Will be unused).</param>
        public static void DeleteItem<TSource>(this Queue<TSource> queue, Object unused)
        {
            // A queue cannot remove an arbitrary item, so the front item is dequeued whatever
            // value is passed; an empty queue throws.
            queue.Dequeue();
        }

        /// <summary>
        /// Deletes <see cref="TSource"/> item from the source stack.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="stack">Stack a <see cref="TSource"/> item should be deleted from.</param>
        /// <param name="unused">A <see cref="TSource"/> to be deleted from the collection (NOTE : Will be unused).</param>
        public static void DeleteItem<TSource>(this Stack<TSource> stack, Object unused)
        {
            // Likewise the top of the stack is popped regardless of the value; an empty stack
            // throws.
            stack.Pop();
        }

        /// <summary>
        /// Deletes <see cref="TValue"/> item from the source collection.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">Dictionary a <see cref="TValue"/> item should be deleted from.</param>
        /// <param name="key">The key of the item to be deleted from the dictionary.</param>
        public static void DeleteItem<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Object key)
        {
            // Removing an absent key returns false and throws nothing.
            dictionary.Remove((TKey)key);
        }

        /// <summary>
        /// Deletes <see cref="TSource"/> item from the source collection.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="list">IList a <see cref="TSource"/> item should be deleted from.</param>
        /// <param name="index">The index of the item to delete in the list</param>
        public static void RemoveAt<TSource>(this IList<TSource> list, Int32 index)
        {
            list.RemoveAt(index);
        }

        /// <summary>
        /// Deletes <see cref="Object"/> item from the source collection.
        /// </summary>
        /// <param name="list">IList a <see cref="Object"/> item should be deleted from.</param>
        /// <param name="index">The index of the item to delete in the list</param>
        public static void RemoveAt(this IList list, Int32 index)
        {
            list.RemoveAt(index);
        }

        /// <summary>
        /// Replaces the item at the specified index in an <see cref="IEnumerable{TSource}"/> with
        /// a new version.
        /// </summary>
        /// <typeparam name="TSource">
        /// The type of element in the source enumerable.
        /// </typeparam>
        /// <param name="enumerable">
        /// The collection that will have an item replaced.
        /// </param>
        /// <param name="newValue">
        /// The modified version of the item that is to be put in the collection.
        /// </param>
        /// <param name="indexInCollection">
        /// The index of the item to remove in the supplied collection.
        /// </param>
        public static void ReplaceItem<TSource>(
            this IEnumerable<TSource> enumerable, Object newValue, Int32 indexInCollection)
        {
            // The order matters: generic lists are tried first, then non-generic lists, and plain
            // collections last, because only lists support assignment by index.
            if (enumerable is IList<TSource>)
            {
                ReplaceItem(enumerable as IList<TSource>, newValue, indexInCollection);
            }
            else if (enumerable is IList)
            {
                ReplaceItem(enumerable as IList, newValue, indexInCollection);
            }
            else if (enumerable is ICollection<TSource>)
            {
                ICollection<TSource> collection = enumerable as ICollection<TSource>;
                // A plain collection has no indexer, so the old item is found by walking to the
                // index, which costs O(n) and throws if the index is out of range.
                TSource oldValue = enumerable.ElementAt(indexInCollection);
                ReplaceItem(collection, oldValue, newValue, indexInCollection);
            }
            else
            {
                // Enumerables that are not collections cannot be changed, so they are rejected.
                throw new NotSupportedException(
                    String.Format("ReplaceItem - {0} type is not supported", enumerable.GetType()));
            }
        }

        /// <summary>
        /// Replaces the item in the specified <see cref="IList{TSource}"/> at the specified index
        /// by assigning the new value to the appropriate index.
        /// </summary>
        /// <typeparam name="TSource">
        /// The type of the element to replace.
        /// </typeparam>
        /// <param name="list">
        /// The list that will have its item replaced.
        /// </param>
        /// <param name="newValue">
        /// The modified version of the item that is to be placed in the supplied list.
        /// </param>
        /// <param name="indexInCollection">
        /// The index of the item that is to be replaced with the new value.
        /// </param>
        public static void ReplaceItem<TSource>(
            this IList<TSource> list, Object newValue, Int32 indexInCollection)
        {
            // A negative index is ignored and nothing is replaced; an index past the end still
            // throws from the indexer.
            if (indexInCollection >= 0)
            {
                list[indexInCollection] = (TSource)newValue;
            }
        }

        /// <summary>
        /// Replaces the item in the specified <see cref="IList"/> at the specified index by
        /// assigning the new value to the appropriate index.
        /// </summary>
        /// <param name="list">
        /// The list that will have its item replaced.
        /// </param>
        /// <param name="newValue">
        /// The modified version of the item that is to be placed in the supplied list.
        /// </param>
        /// <param name="indexInCollection">
        /// The index of the item that is to be replaced with the new value.
        /// </param>
        public static void ReplaceItem(this IList list, Object newValue, Int32 indexInCollection)
        {
            if (indexInCollection >= 0)
            {
                list[indexInCollection] = newValue;
            }
        }

        /// <summary>
        /// Replaces the given item with the new item at the specified index.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="collection">
        /// The collection to have the item replaced.
        /// </param>
        /// <param name="oldValue">
        /// The value that is being replaced.
        /// </param>
        /// <param name="newValue">
        /// The replacement value.
        /// </param>
        /// <param name="indexInEnumerable">
        /// The index of the items which appears in IEnumerable.
        /// </param>
        public static void ReplaceItem<TSource>(
            this ICollection<TSource> collection, Object oldValue, Object newValue, Int32 indexInEnumerable)
        {
            // Without positions, the old value is removed and the new one added, so in an ordered
            // collection the item may move to the end; the index is unused.
            collection.Remove((TSource)oldValue);
            collection.Add((TSource)newValue);
        }

        /// <summary>
        /// Replaces the given item with the new item at the specified index.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="list">
        /// The list to have the item replaced.
        /// </param>
        /// <param name="oldValue">
        /// The value that is being replaced.
        /// </param>
        /// <param name="newValue">
        /// The replacement value.
        /// </param>
        /// <param name="indexInEnumerable">
        /// The index of the items which appears in IEnumerable.
        /// </param>
        public static void ReplaceItem<TSource>(
            this IList<TSource> list, Object oldValue, Object newValue, Int32 indexInEnumerable)
        {
            if (indexInEnumerable >= 0)
            {
                list[indexInEnumerable] = (TSource)newValue;
            }
        }

        /// <summary>
        /// Replaces the given item with the new item at the specified index.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="modelCollection">
        /// The collection to have the item replaced.
        /// </param>
        /// <param name="oldValue">
        /// The value that is being replaced.
        /// </param>
        /// <param name="newValue">
        /// The replacement value.
        /// </param>
        /// <param name="indexInEnumerable">
        /// The index of the items which appears in IEnumerable.
        /// </param>
        public static void ReplaceItem<TSource>(
            this IModelCollection<TSource> modelCollection, Object oldValue, Object newValue, Int32 indexInEnumerable)
        {
            // The cast uses the list indexer, so the model collection must also implement IList<T>
            // or the cast throws.
            if (indexInEnumerable >= 0)
            {
                ((IList<TSource>)modelCollection)[indexInEnumerable] = (TSource)newValue;
            }
        }

        /// <summary>
        /// Replaces the given item with the new item at the specified index.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="obsCollection">
        /// The collection to have the item replaced.
        /// </param>
        /// <param name="oldValue">
        /// The value that is being replaced.
        /// </param>
        /// <param name="newValue">
        /// The replacement value.
        /// </param>
        /// <param name="indexInEnumerable">
        /// The index of the items which appears in IEnumerable.
        /// </param>
        public static void ReplaceItem<TSource>(
            this ObservableCollection<TSource> obsCollection, Object oldValue, Object newValue, Int32 indexInEnumerable)
        {
            if (indexInEnumerable >= 0)
            {
                obsCollection[indexInEnumerable] = (TSource)newValue;
            }
        }

        /// <summary>
        /// Replaces the given item with the new item at the specified index.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="sortedObsCollection">
        /// The collection to have the item replaced.
        /// </param>
        /// <param name="oldValue">
        /// The value that is being replaced.
        /// </param>
        /// <param name="newValue">
        /// The replacement value.
        /// </param>
        /// <param name="indexInEnumerable">
        /// The index of the items which appears in IEnumerable.
        /// </param>
        public static void ReplaceItem<TSource>(
            this SortedObservableCollection<TSource> sortedObsCollection, Object oldValue, Object newValue, Int32 indexInEnumerable)
        {
            if (indexInEnumerable >= 0)
            {
                // A sorted collection keeps its order, so the item is removed and re-added to take
                // its sorted place rather than being assigned in place.
                sortedObsCollection.RemoveAt(indexInEnumerable);
                sortedObsCollection.Add((TSource)newValue);
            }
        }

        /// <summary>
        /// Replaces the given item with the new item at the specified index.
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="fixedModelCollection">
        /// The collection to have the item replaced.
        /// </param>
        /// <param name="oldValue">
        /// The value that is being replaced.
        /// </param>
        /// <param name="newValue">
        /// The replacement value.
        /// </param>
        /// <param name="indexInEnumerable">
        /// The index of the items which appears in IEnumerable.
        /// </param>
        public static void ReplaceItem<TSource>(
            this IFixedSizedModelCollection<TSource> fixedModelCollection, Object oldValue, Object newValue, Int32 indexInEnumerable)
        {
            // The non-generic IList indexer is used, so replacing an item in place never changes
            // the fixed size.
            if (indexInEnumerable >= 0)
            {
                ((IList)fixedModelCollection)[indexInEnumerable] = (TSource)newValue;
            }
        }

        /// <summary>
        /// Replaces the given key with the new key at the specified index.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">
        /// The collection to have the item replaced.
        /// </param>
        /// <param name="oldKey">
        /// The value that is being replaced.
        /// </param>
        /// <param name="newKey">
        /// The replacement value.
        /// </param>
        public static void ReplaceKey<TKey, TValue>(
            this IDictionary<TKey, TValue> dictionary, Object oldKey, Object newKey)
        {
            // Reading the value first makes a missing old key throw before anything is removed.
            TValue value = dictionary[(TKey)oldKey];

            dictionary.Remove((TKey)oldKey);
            // When the new key already exists, Add throws after the old entry has been removed,
            // so that entry is put back before the exception is rethrown.
            try
            {
                dictionary.Add((TKey)newKey, value);
            }
            catch
            {
                dictionary.Add((TKey)oldKey, value);
                throw;
            }
        }

        /// <summary>
        /// Replaces the given key with the new key at the specified index.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="modelDictionary">
        /// The collection to have the item replaced.
        /// </param>
        /// <param name="oldKey">
        /// The value that is being replaced.
        /// </param>
        /// <param name="newKey">
        /// The replacement value.
        /// </param>
        public static void ReplaceKey<TKey, TValue>(
            this IModelDictionary<TKey, TValue> modelDictionary, Object oldKey, Object newKey)
        {
            // The batch groups the remove and the add into one undo step; without an undo engine
            // it is created with null.
            using (new UndoRedoBatch(modelDictionary.UndoEngineProvider?.UndoEngine, string.Empty))
            {
                TValue value = modelDictionary[(TKey)oldKey];

                ((IDictionary<TKey, TValue>)modelDictionary).Remove((TKey)oldKey);
                // When the new key already exists, Add throws after the old entry has been
                // removed, so that entry is put back before the exception is rethrown.
                try
                {
                    modelDictionary.Add((TKey)newKey, value);
                }
                catch
                {
                    modelDictionary.Add((TKey)oldKey, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces the given value with the new value at the specified index.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary">
        /// The collection to have the item replaced.
        /// </param>
        /// <param name="key">
        /// The key that is being replaced.
        /// </param>
        /// <param name="newValue">
        /// The replacement value.
        /// </param>
        public static void ReplaceValue<TKey, TValue>(
            this IDictionary<TKey, TValue> dictionary, Object key, Object newValue)
        {
            // The indexer adds the key when it is absent, so this never throws for a missing key.
            dictionary[(TKey)key] = (TValue)newValue;
        }

        /// <summary>
        /// Swaps the items in an <see cref="IList{TSource}"/> around at two specified indexes.
        /// </summary>
        /// <typeparam name="TSource">
        /// The type of element to have its items swapped.
        /// </typeparam>
        /// <param name="list">
        /// The list to have items swapped within.
        /// </param>
        /// <param name="indexA">
        /// The index of the first item to change.
        /// </param>
        /// <param name="indexB">
        /// The index of the second item to change.
        /// </param>
        public static void SwapItemsAtIndex<TSource>(this IList<TSource> list, Int32 indexA, Int32 indexB)
        {
            // When indexA equals indexB the list is left unchanged.
            TSource temp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = temp;
        }

        /// <summary>
        /// Determines whether the specified <see cref="ReadOnlyDictionary{TKey, TValue}"/> contains
        /// an element with the specified value.
        /// </summary>
        /// <param name="readonlyDictionary"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ContainsValue<TKey, TValue>(this ReadOnlyDictionary<TKey, TValue> readonlyDictionary, TValue value)
        {
            // Values are searched linearly with the default equality for the value type.
            return ((ICollection<TValue>)readonlyDictionary.Values).Contains(value);
        }

        /// <summary>
        /// Searches and returns the first key in the dictionary with the given value.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary"></param>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <returns>Whether the corresponding key was found or not.</returns>
        public static bool GetsFirstKeyThatMatchesValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value, out TKey key)
        {
            // When no value matches, key stays at its default and the method returns false.
            key = default(TKey);

            foreach (var kvp in dictionary)
            {
                // Object.Equals handles null values on either side; "first" follows the
                // dictionary's own enumeration order.
                if (Object.Equals(kvp.Value, value))
                {
                    key = kvp.Key;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether a given <see cref="IEnumerable"/> has a fixed size.
        /// </summary>
        /// <param name="enumerable">
        /// The enumerable that needs to be checked.
        /// </param>
        /// <returns>
        /// True if the <see cref="IEnumerable"/> has a fixed size; otherwise, false.
        /// </returns>
        public static bool IsEnumerableFixedSize(this IEnumerable enumerable)
        {
            // Only IList reports a fixed size; any other enumerable, or null, gives false.
            return (enumerable as IList)?.IsFixedSize ?? false;
        }
    }
}
