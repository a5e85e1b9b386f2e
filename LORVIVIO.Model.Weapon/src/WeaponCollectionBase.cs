namespace LORVIVIO.Model.Weapon
{
    using System;
    using System.Collections.Generic;
    using LORVIVIO.Base.Collections;
    using LORVIVIO.Model.Common;

    /// <summary>
    /// Base for weapon collections that wraps an observable list and exposes it through the
    /// collection interfaces.
    /// </summary>
    public abstract class WeaponCollectionBase : AssetBase, IWeaponCollection
    {
        public ObservableCollection<IWeapon> Weapons { get; protected set; }

        public WeaponCollectionBase()
            : base("Weapons")
        {
            this.Weapons = new ObservableCollection<IWeapon>();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        IEnumerator<IWeapon> IEnumerable<IWeapon>.GetEnumerator()
        {
            // The enumerator walks the live list, so changing Weapons during enumeration fails the
            // way the underlying collection does.
            foreach (IWeapon item in this.Weapons)
            {
                yield return item;
            }
        }

        public void LoadAllStats()
        {
            // Requests every stat that is assigned to a Weapon property.
            this.LoadStats(StreamableStatUtils.GetValuesAssignedToProperties(typeof(Weapon)));
        }

        public abstract void LoadStats(IEnumerable<StreamableStat> statsToLoad);

        #region ICollection<IWeapon> Interface Methods
        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get 
            {
                // Always writable, so callers may add or remove weapons at any time.
                return false;
            }
        }

        /// <summary>
        /// Gets the count of assets in the collection.
        /// </summary>
        public int Count
        {
            get { return this.Weapons.Count; }
        }

        /// <summary>
        /// Add an item to the collection
        /// </summary>
        public void Add(IWeapon item)
        {
            this.Weapons.Add(item);
        }

        /// <summary>
        /// Clear the contents of the collection
        /// </summary>
        public void Clear()
        {
            this.Weapons.Clear();
        }

        /// <summary>
        /// Return whether an item exists in the collection
        /// </summary>
        public bool Contains(IWeapon item)
        {
            return this.Weapons.Contains(item);
        }

        /// <summary>
        /// Copy the contents of the collection to an output array.
        /// </summary>
        public void CopyTo(IWeapon[] output, int index)
        {
            this.Weapons.CopyTo(output, index);
        }

        /// <summary>
        /// Removes a specific item from the collection.
        /// </summary>
        public bool Remove(IWeapon item)
        {
            return this.Weapons.Remove(item);
        }
        #endregion // ICollection<IWeapon> Interface Methods

        #region IEnumerable Interface Methods
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IWeapon>)this).GetEnumerator();
        }
        #endregion // IEnumerable Interface Methods

        #region IDisposable Interface Methods
        /// <summary>
        /// There is nothing to release here; subclasses override this to free what they own.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion // IDisposable Interface Methods
    } // WeaponCollectionBase
}
