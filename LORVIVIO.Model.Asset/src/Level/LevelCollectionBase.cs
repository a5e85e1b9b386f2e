using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Asset.Level
{
    /// <summary>
    /// Base class for all level collection implementations.
    /// </summary>
    public abstract class LevelCollectionBase : AssetContainerBase, ILevelCollection
    {
        #region Properties
        /// <summary>
        /// A collection of levels.
        /// </summary>
        public ObservableCollection<ILevel> Levels
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LevelCollectionBase"/> class.
        /// </summary>
        public LevelCollectionBase()
            : base("Levels")
        {
            this.Levels = new ObservableCollection<ILevel>();
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Loads every stat that is assigned to a property of Level, so a stat added to Level is
        /// picked up here without further changes.
        /// </summary>
        public void LoadAllStats()
        {
            this.LoadStats(StreamableStatUtils.GetValuesAssignedToProperties(typeof(Level)));
        }

        /// <summary>
        /// Each collection decides where its stats come from: the local collection passes them to
        /// each level, and the single-build collection fetches them from the database in one call.
        /// </summary>
        public abstract void LoadStats(IEnumerable<StreamableStat> statsToLoad);
        #endregion // Methods

        #region IEnumerable<[Base] Implementation
        /// <summary>
        /// Gets the enumerator that is used to enumerator the items in the collection.
        /// </summary>
        IEnumerator<ILevel> IEnumerable<ILevel>.GetEnumerator()
        {
            // Iterates the live ObservableCollection, so adding or removing levels while
            // enumerating throws an InvalidOperationException.
            foreach (ILevel item in this.Levels)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Gets the enumerator that is used to enumerator the items in the collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<ILevel>)this).GetEnumerator();
        }
        #endregion // IEnumerable<[Base] Implementation
        
        #region ICollection<[Base] Implementation
        /// <summary>
        /// Gets a value indicating whether the collection is read-only; otherwise, false.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            // Count, Add, Remove and the other members forward to Levels, so change notifications
            // fire for every change made through the ICollection interface.
            get { return this.Levels.Count; }
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        public void Add(ILevel item)
        {
            this.Levels.Add(item);
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            this.Levels.Clear();
        }

        /// <summary>
        /// Determines whether the collection contains a specific value.
        /// </summary>
        public bool Contains(ILevel item)
        {
            return this.Levels.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the System.Collections.Generic.ICollection{T} to
        /// an System.Array, starting at a particular System.Array index.
        /// </summary>
        public void CopyTo(ILevel[] output, int index)
        {
            this.Levels.CopyTo(output, index);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the collection.
        /// </summary>
        public bool Remove(ILevel item)
        {
            return this.Levels.Remove(item);
        }
        #endregion // ICollection<[Base] Implementation

        #region IDisposable Implementation
        /// <summary>
        /// Disposes each level but leaves them in Levels; the collection should not be used after
        /// this call.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (ILevel level in this.Levels)
            {
                level.Dispose();
            }
        }
        #endregion // IDisposable Implementation

    } // LevelCollectionBase
}
