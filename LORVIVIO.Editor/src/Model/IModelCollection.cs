using System.Collections;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented represents a collection inside a model whose items can be reached
    /// without knowing the item type.
    /// </summary>
    public interface IModelCollection : IEnumerable
    {
        #region Properties
        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        int Count { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Adds the item to the end of the collection.
        /// </summary>
        void Add(object item);

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        object ElementAt(int index);

        /// <summary>
        /// Removes a range of items.
        /// </summary>
        void RemoveRange(int index, int count);

        /// <summary>
        /// Replaces the item at the specified index.
        /// </summary>
        void SetElementAt(int index, object value);
        #endregion
    } // LORVIVIO.Editor.Model.IModelCollection {Interface}

    /// <summary>
    /// When implemented represents a collection inside a model whose changes are recorded by the
    /// undo engine of its provider.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public interface IModelCollection<T> : ICollection<T>
    {
        #region Properties
        /// <summary>
        /// Gets the provider of the undo engine that records changes to this collection.
        /// </summary>
        IUndoEngineProvider UndoEngineProvider { get; }
        #endregion
    } // LORVIVIO.Editor.Model.IModelCollection{T} {Interface}

    /// <summary>
    /// When implemented represents a model collection of fixed size whose items can only be
    /// replaced or moved.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public interface IFixedSizedModelCollection<T> : IModelCollection<T>
    {
        #region Methods
        /// <summary>
        /// Moves the item at one index to another.
        /// </summary>
        void Move(int oldIndex, int newIndex);
        #endregion
    } // LORVIVIO.Editor.Model.IFixedSizedModelCollection{T} {Interface}

    /// <summary>
    /// When implemented represents a dictionary inside a model whose changes are recorded by the
    /// undo engine of its provider.
    /// </summary>
    public interface IModelDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        #region Properties
        /// <summary>
        /// Gets the provider of the undo engine that records changes to this dictionary.
        /// </summary>
        IUndoEngineProvider UndoEngineProvider { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Adds an entry, saying whether its index should be searched for.
        /// </summary>
        void Add(TKey key, TValue value, bool searchIndex);
        #endregion
    } // LORVIVIO.Editor.Model.IModelDictionary{TKey, TValue} {Interface}
} // LORVIVIO.Editor.Model {Namespace}
