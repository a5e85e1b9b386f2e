using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Linq;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Base class of every data object: it can be locked, copied, hashed to 128 bits, compared
    /// with its default state, written to and read from metadata XML, and raises property-changed
    /// events. Derived classes add their properties and chain each virtual member to the base.
    /// </summary>
    public abstract class DataObject :
        IDataObject,
        ILockable,
        INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Block size used when a hash is asked for without one.
        /// </summary>
        private const int DEFAULT_HASH_BLOCK_SIZE = 1024 * 512;
        #endregion // Constants

        #region Static Fields
        /// <summary>
        /// The flags of each hash being computed, keyed by the hash controller that the hash's
        /// streams (and their child streams) share.
        /// </summary>
        private static readonly ConditionalWeakTable<HashController, object> HashFlagTable = new ConditionalWeakTable<HashController, object>();
        #endregion // Static Fields

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Whether the object has been locked; a locked object refuses every change.
        /// </summary>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// Whether property setters raise <see cref="PropertyChanged"/>; true by default.
        /// </summary>
        public bool RaisingPropertyChangedEvent { get; set; } = true;

        /// <summary>
        /// The name under which this object's type is written to metadata: its full type name
        /// with "." replaced by "__".
        /// </summary>
        protected string TypeDiscriminator
        {
            get { return this.GetType().FullName.Replace(".", "__"); }
        }
        #endregion // Properties

        #region Locking
        /// <summary>
        /// Makes this object read-only. Derived classes also lock their property values.
        /// </summary>
        public virtual void Lock()
        {
            this.IsLocked = true;
        }
        #endregion // Locking

        #region Copying
        protected virtual void ShallowCopyFromInternal(DataObject other)
        {
        }

        protected virtual void DeepCopyFromInternal(DataObject other)
        {
        }

        protected abstract DataObject ShallowCopyInternal();

        protected abstract DataObject DeepCopyInternal();
        #endregion // Copying

        #region Default State
        /// <summary>
        /// Whether every property holds its default value.
        /// </summary>
        public virtual bool InDefaultState()
        {
            return true;
        }
        #endregion // Default State

        #region Meta Serialization
        /// <summary>
        /// Reads this object's properties from the element; properties without an element keep
        /// their value.
        /// </summary>
        public virtual void MetaDeserialize(XElement unparsed)
        {
        }

        /// <summary>
        /// An element named after this object's type, with the same name in its "type" attribute;
        /// derived classes add their properties to it.
        /// </summary>
        public virtual XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement element = new XElement(this.TypeDiscriminator);
            element.SetAttributeValue("type", this.TypeDiscriminator);
            return element;
        }

        /// <summary>
        /// Writes this object to a file. Metadata is the XML that the static Create methods read
        /// back.
        /// </summary>
        public void Save(string filePath, FileFormat fileFormat, bool serializeDefaultValues = false)
        {
            if (fileFormat != FileFormat.Metadata)
            {
                throw new NotSupportedException(String.Format("Saving data objects as {0} is not supported; use {1}.", fileFormat, FileFormat.Metadata));
            }
            XDocument document = new XDocument(this.MetaSerialize(serializeDefaultValues));
            document.Save(filePath);
        }
        #endregion // Meta Serialization

        #region Read Only
        protected abstract ReadOnlyDataObject ToReadOnlyInternal();
        #endregion // Read Only

        #region Hashing
        /// <summary>
        /// Adds this object to the hash: its type and, unless the hash ignores read-only flags,
        /// whether it is locked. Derived classes add their properties after calling this.
        /// </summary>
        public virtual void Hash(HashStream hashStream)
        {
            hashStream.Digest(System.Text.Encoding.UTF8.GetBytes(this.TypeDiscriminator));

            object flags;
            bool ignoreReadOnly = HashFlagTable.TryGetValue(hashStream.HashController, out flags) &&
                ((CustomHashFlags)flags).HasFlag(CustomHashFlags.IgnoreReadOnly);
            if (!ignoreReadOnly)
            {
                hashStream.Digest(BitConverter.GetBytes(this.IsLocked));
            }
        }

        public Hash128 GetHashCode128Bit(int blockSize = DEFAULT_HASH_BLOCK_SIZE)
        {
            return this.GetHashCode128Bit(CustomHashFlags.None, blockSize);
        }

        /// <summary>
        /// The 128-bit (MD5) hash of this object, taken as the flags say.
        /// </summary>
        public Hash128 GetHashCode128Bit(CustomHashFlags flags, int blockSize = DEFAULT_HASH_BLOCK_SIZE)
        {
            HashController hashController = new HashController(MD5.Create);
            HashFlagTable.Add(hashController, flags);

            HashStream hashStream = new HashStream(hashController, blockSize);
            this.Hash(hashStream);
            hashStream.Close();
            return new Hash128(hashStream.ComputedValue);
        }
        #endregion // Hashing

        #region Property Changed
        protected void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // Property Changed
    }
}
