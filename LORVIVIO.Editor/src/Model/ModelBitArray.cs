using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Model 
{

	/// <summary>
	/// A data model for a bitarry object. Provides support for undo/redo operations
	/// and notifies similar to ObservableCollection.
	/// </summary>
	[DataContract]
	public class ModelBitArray : 
		NotifyPropertyChangedBase,
		INotifyCollectionChanged,
		ICollection,
		IEnumerable,
		ICloneable
	{
		#region Private Fields

		/// <summary>
		/// Only the bits are serialized. The data contract serializer runs no constructor, so a
		/// deserialized instance has no undo provider until SetUndoEngineProvider is called.
		/// </summary>
		[DataMember]
		private BitArray _bitArray;
		/// <summary>
		/// When null, changes still raise notifications but record no undo steps.
		/// </summary>
		private IUndoEngineProvider _undoEngineProvider;
		#endregion // Private Fields

		#region Constructor[s]

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(BitArray bitArray)
		{
			this._undoEngineProvider = null;
			// Wraps the given BitArray without copying it, so the caller and this model share the
			// same bits.
			this._bitArray = bitArray;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(IUndoEngineProvider undoEngineProvider, BitArray bitArray)
		{
			this._undoEngineProvider = undoEngineProvider;
			this._bitArray = bitArray;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(int length)
		{
			this._undoEngineProvider = null;
			this._bitArray = new BitArray(length);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(int length, bool defaultValue)
		{
			this._undoEngineProvider = null;
			this._bitArray = new BitArray(length, defaultValue);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(IUndoEngineProvider undoEngineProvider, int length)
		{
			this._undoEngineProvider = undoEngineProvider;
			this._bitArray = new BitArray(length);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(IUndoEngineProvider undoEngineProvider, int length, bool defaultValue)
		{
			this._undoEngineProvider = undoEngineProvider;
			this._bitArray = new BitArray(length, defaultValue);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(byte[] bytes)
		{
			this._undoEngineProvider = null;
			this._bitArray = new BitArray(bytes);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(IUndoEngineProvider undoEngineProvider, byte[] bytes)
		{
			this._undoEngineProvider = undoEngineProvider;
			this._bitArray = new BitArray(bytes);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(bool[] values)
		{
			this._undoEngineProvider = null;
			this._bitArray = new BitArray(values);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(IUndoEngineProvider undoEngineProvider, bool[] values)
		{
			this._undoEngineProvider = undoEngineProvider;
			this._bitArray = new BitArray(values);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(int[] values)
		{
			this._undoEngineProvider = null;
			this._bitArray = new BitArray(values);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(IUndoEngineProvider undoEngineProvider, int[] values)
		{
			this._undoEngineProvider = undoEngineProvider;
			this._bitArray = new BitArray(values);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(ModelBitArray other)
		{
			this._undoEngineProvider = null;
			// Copies the bits into a new BitArray but does not take over the other instance's undo
			// provider.
			this._bitArray = new BitArray(other._bitArray);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelBitArray"/> class.
		/// </summary>
		public ModelBitArray(IUndoEngineProvider undoEngineProvider, ModelBitArray other)
		{
			this._undoEngineProvider = undoEngineProvider;
			this._bitArray = new BitArray(other._bitArray);
		}
		#endregion // Constructor[s]

		#region Events

		/// <summary>
		/// Occurs when the collection has been changed
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		#endregion // Events

		#region Properties

		/// <summary>
		/// Gets the number of elements in the <see cref="ModelBitArray"/>.
		/// </summary>
		public int Length
		{
			get
			{
				return this._bitArray.Length;
			}
		}

		/// <summary>
		/// Gets the number of elements that are actually stored in the System.Collections.BitArray.
		/// The number of bit values actually stored in the System.Collections.BitArray.
		/// This property is automatically updated whenever the System.Collections.BitArray
		/// is resized.
		/// </summary>
		public int Count
		{
			get
			{
				return this._bitArray.Count;
			}
		}

		/// <summary>
		/// Gets the <see cref="IUndoEngineProvider"/> that provides access to the <see cref="UndoEngine"/>
		/// that the undo/redo actions are applied to.
		/// </summary>
		public IUndoEngineProvider UndoEngineProvider
		{
			get { return this._undoEngineProvider; }
		}

		/// <summary>
		/// Gets a value indicating whether access to this instance is synchronized (thread safe).
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return this._bitArray.IsSynchronized;
			}
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to this instance.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				// The wrapped BitArray serves as the lock object, so locking on it or on SyncRoot
				// is equivalent.
				return this._bitArray;
			}
		}

		/// <summary>
		/// Indexer for boolean values of a particular bit.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>True or false.</returns>
		public bool this[long index]
		{
			get
			{
				return this.Get(index);
			}
			set
			{
				// A long index binds to Set(object, bool), which converts it with Convert.ToInt32
				// before the range-checked Set(int, bool). A long outside the int range throws
				// OverflowException there.
				this.Set(index, value);
			}
		}
		#endregion // Properties

		#region Conversion Operator[s]
		/// <summary>
		/// Defines an implicit conversion of a <see cref="BitArray"/> to a <see cref="ModelBitArray"/>.
		/// </summary>
		/// <param name="bitArray">The <see cref="BitArray"/> to convert.</param>
		/// <returns>The created <see cref="ModelBitArray"/>.</returns>
		public static implicit operator ModelBitArray(BitArray bitArray)
		{
			if (bitArray == null)
			{
				return null;
			}

			// Wraps the same BitArray instance and has no undo provider.
			return new ModelBitArray(bitArray);
		}

		/// <summary>
		/// Defines an implicit conversion of a <see cref="ModelBitArray"/> to a <see cref="BitArray"/>.
		/// </summary>
		/// <param name="modelBitArray">The <see cref="ModelBitArray"/> to convert.</param>
		/// <returns>The created <see cref="BitArray"/>.</returns>
		public static implicit operator BitArray(ModelBitArray modelBitArray)
		{
			if (modelBitArray == null)
			{
				return null;
			}

			// Returns the wrapped instance itself. Changes made through it skip notifications and
			// undo.
			return modelBitArray._bitArray;
		}
		#endregion

		#region Override[s]
		/// <summary>
		/// Determines whether the specified object is equal to this instance.
		/// </summary>
		/// <param name="obj">The object to compare with this instance.</param>
		/// <returns>
		///     <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			ModelBitArray other = obj as ModelBitArray;
			if (other == null)
			{
				return false;
			}

			if (other.Count != this.Count)
			{
				return false;
			}

			// Compares bit by bit. The undo provider plays no part in equality.
			int count = this.Count;
			for (int i = 0; i < count; i++)
			{
				if (other[i] != this[i])
				{
					return false;
				}
			}

			// If we get here we know it's equal.
			return true;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="ModelBitArray"/>.
		/// </returns>
		public override int GetHashCode()
		{
			int hash = this.Count;
			for (int i = 0; i < this.Count; i++)
			{
				if (this._bitArray[i])
				{
					hash = unchecked(hash * 31 + i);
				}
			}

			return hash;
		}
		#endregion // Override[s]

		#region Methods
		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="ModelBitArray"/>.
		/// </summary>
		/// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through the collection.</returns>
		public IEnumerator GetEnumerator()
		{
			return this._bitArray.GetEnumerator();
		}

		/// <summary>
		/// Copies the <see cref="ModelBitArray"/> elements to the specified one-dimensional
		/// <see cref="Array"/>, starting at the specified destination <see cref="Array"/> index.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional <see cref="Array"/> that is the destination of the elements copied
		/// from the current <see cref="ModelBitArray"/>. The <see cref="Array"/> must have
		/// zero-based indexing.
		/// </param>
		/// <param name="index">
		/// A 32-bit integer that represents the index in array at which copying begins.
		/// </param>
		public void CopyTo(Array array, int index)
		{
			this._bitArray.CopyTo(array, index);
		}

		/// <summary>
		/// Associates this model instance with the provided undo engine provider.
		/// </summary>
		/// <param name="undoProvider"></param>
		public void SetUndoEngineProvider(IUndoEngineProvider undoProvider)
		{
			// Only later changes are recorded with the new provider. Steps already recorded keep
			// the old one.
			this._undoEngineProvider = undoProvider;
		}

		/// <summary>
		/// Gets the bit value at the specified index.
		/// </summary>
		/// <param name="index">
		/// The zero-based index of the value to get.
		/// </param>
		/// <returns>
		/// The bit value at the specified position.
		/// </returns>
		public bool Get(long index)
		{
			return this._bitArray.Get((int)index);
		}

		/// <summary>
		/// Sets the bit value at the specified index to the specified value.
		/// </summary>
		/// <param name="index">
		/// The zero-based index of the value to set.
		/// </param>
		/// <param name="value">
		/// The Boolean value to assign to the bit.
		/// </param>
		public void Set(int index, bool value)
		{
			if (index < 0 || !(index < Length))
			{
				throw new ArgumentOutOfRangeException("index");
			}

			// Every public mutator gathers all flips into one list, so one call yields one
			// notification and one undo step.
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>(1);
			InternalSet(index, value, changes);
			OnChanged(changes);
		}

		/// <summary>
		/// Sets all of the bit values in this array to the provided values.
		/// </summary>
		/// <param name="value">
		/// The value to set every bit of this bit array to.
		/// </param>
		public void SetAll(bool value)
		{
			// Only bits that differ from value are recorded. Calling this with the current uniform
			// value raises nothing.
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>(1);
			InternalSetAll(value, changes);
			OnChanged(changes);
		}

		/// <summary>
		/// Copies the other bit array into this bit array
		/// </summary>
		/// <param name="other">
		/// The new value for this bit array.
		/// </param>
		public void Copy(ModelBitArray other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("value");
			}

			if (this.Length != other.Length)
			{
				throw new ArgumentException("BitArrays length differ.");
			}

			// Both arrays have equal length at this point, so every index is valid in each.
			int length = this.Length;
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>(1);
			for (int i = 0; i < length; i++)
			{
				InternalSet(i, other.Get(i), changes);
			}

			OnChanged(changes);
		}

		/// <summary>
		/// Performs the bitwise AND operation on the elements in the current
		/// <see cref="ModelBitArray"/> against the corresponding elements in the specified
		/// <see cref="ModelBitArray"/>.
		/// </summary>
		/// <param name="value">
		/// The <see cref="ModelBitArray"/> object with which to perform the bitwise AND operation.
		/// </param>
		/// <returns>
		/// An <see cref="ModelBitArray"/> object containing the result of the bitwise AND
		/// operation, which is a <see cref="ModelBitArray"/> object whose elements represent
		/// the elements in the current <see cref="ModelBitArray"/> that are in the same position
		/// as the corresponding elements in the specified <see cref="ModelBitArray"/> if they
		/// are both true.
		/// </returns>
		public ModelBitArray And(ModelBitArray value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (this.Length != value.Length)
			{
				throw new ArgumentException("BitArrays length differ.");
			}

			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>(1);
			int count = this._bitArray.Count;
			for (int i = 0; i < count; ++i)
			{
				// Bit i of this array is read before it is written, and later iterations read only
				// higher indices. This keeps the in-place result correct even when value is this
				// instance.
				bool newValue = this.Get(i) && value.Get(i);
				InternalSet(i, newValue, changes);
			}

			OnChanged(changes);
			return this;
		}

		/// <summary>
		/// Performs the bitwise OR operation on the elements in the current
		/// <see cref="ModelBitArray"/> against the corresponding elements in the specified
		/// <see cref="ModelBitArray"/>.
		/// </summary>
		/// <param name="value">
		/// The <see cref="ModelBitArray"/> object with which to perform the bitwise OR
		/// operation.
		/// </param>
		/// <returns>
		/// An <see cref="ModelBitArray"/> object containing the result of the bitwise OR
		/// operation, which is an <see cref="ModelBitArray"/> object whose elements represent
		/// the elements in the current <see cref="ModelBitArray"/> that are in the same
		/// position as the corresponding elements in the specified <see cref="ModelBitArray"/>
		/// if they are either true or both.
		/// </returns>
		public ModelBitArray Or(ModelBitArray value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (this.Length != value.Length)
			{
				throw new ArgumentException("BitArrays length differ.");
			}

			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>(1);
			int count = this._bitArray.Count;
			for (int i = 0; i < count; ++i)
			{
				bool newValue = this.Get(i) || value.Get(i);
				InternalSet(i, newValue, changes);
			}

			OnChanged(changes);
			return this;
		}

		/// <summary>
		/// Performs the bitwise XOR operation on the elements in the current
		/// <see cref="ModelBitArray"/> against the corresponding elements in the specified
		/// <see cref="ModelBitArray"/>.
		/// </summary>
		/// <param name="value">
		/// The <see cref="ModelBitArray"/> object with which to perform the bitwise XOR
		/// operation.
		/// </param>
		/// <returns>
		/// An <see cref="ModelBitArray"/> object containing the result of the bitwise XOR
		/// operation, which is an <see cref="ModelBitArray"/> object whose elements represent
		/// the elements in the current <see cref="ModelBitArray"/> that are in the same
		/// position as the corresponding elements in the specified <see cref="ModelBitArray"/>
		/// if exactly one of them is true.
		/// </returns>
		public ModelBitArray Xor(ModelBitArray value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (this.Length != value.Length)
			{
				throw new ArgumentException("BitArrays length differ.");
			}

			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>(1);
			int count = this._bitArray.Count;
			for (int i = 0; i < count; ++i)
			{
				bool newValue = this.Get(i) ^ value.Get(i);
				InternalSet(i, newValue, changes);
			}

			OnChanged(changes);
			return this;
		}

		/// <summary>
		/// Inverts all the bit values in the current <see cref="ModelBitArray"/>, so that
		/// elements set to true are changed to false, and elements set to false are changed
		/// to true.
		/// </summary>
		/// <returns>
		/// An <see cref="ModelBitArray"/> object containing the inverted values in the current
		/// <see cref="ModelBitArray"/>.
		/// </returns>
		public ModelBitArray Not()
		{
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>(1);
				
			int count = this._bitArray.Count;
			for (int i = 0; i < count; ++i)
			{
				// All bits flip, so a non-empty array always yields one change per bit.
				bool newValue = !this.Get(i);
				InternalSet(i, newValue, changes);
			}

			OnChanged(changes);
			return this;
		}

		/// <summary>
		/// Creates a shallow copy of the <see cref="ModelBitArray"/>.
		/// </summary>
		/// <returns>
		/// A shallow copy of the <see cref="ModelBitArray"/>.
		/// </returns>
		public object Clone()
		{
			// The new instance has independent bits and no undo provider.
			BitArray cloned = new BitArray(this._bitArray);
			return new ModelBitArray(cloned);
		}

		/// <summary>
		/// Determines whether all of the flags in the specified enumeration are set.
		/// </summary>
		/// <param name="enumValue">The flags to search for.</param>
		/// <returns>
		///   <c>true</c> if all the flags are set on the bit array; otherwise, <c>false</c>.
		/// </returns>
		public bool HasOnlyFlag(Enum enumValue)
		{
			return this._bitArray.HasOnlyFlag(enumValue);
		}

		/// <summary>
		/// Determines whether all of the flags in the specified enumeration are set.
		/// </summary>
		/// <param name="enumValue">The flags to search for.</param>
		/// <returns>
		///   <c>true</c> if all the flags are set on the bit array; otherwise, <c>false</c>.
		/// </returns>
		public bool HasFlag(Enum enumValue)
		{
			// The enum value is used directly as a bit index, not as a mask as in HasFlag(long).
			return this._bitArray[Convert.ToInt32(enumValue)];
		}

		/// <summary>
		/// Determines whether all of the flags in the specified enumeration are set.
		/// </summary>
		/// <param name="flag">The flags to search for.</param>
		/// <returns>
		///   <c>true</c> if all the flags are set on the bit array; otherwise, <c>false</c>.
		/// </returns>
		public bool HasFlag(long flag)
		{
			// Get the index of the flag. i.e the position of the bit that is set.
			int flagIndex = this.GetIndexFromFlag(flag);
			// A mask with several bits set tests only its highest bit. For example, 0b1010 tests
			// bit 3.
			return this._bitArray[flagIndex];
		}

		/// <summary>
		/// Determines whether all of the flags in the specified enumeration are set.
		/// </summary>
		/// <param name="enumList">The flags to search for.</param>
		/// <returns>
		///   <c>true</c> if all the flags are set on the bit array; otherwise, <c>false</c>.
		/// </returns>
		public bool HasFlags<T>(IEnumerable<T> enumList)
		{
			// An empty list returns true. There is no early exit, so every item is evaluated.
			bool result = true;
			foreach (var enumValue in enumList)
			{
				result &= this.HasFlag(enumValue as Enum);
			}

			return result;
		}

		/// <summary>
		/// Only bits set in otherBitArray are checked, over this array's length. If none are set,
		/// the result is true.
		/// </summary>
		public bool HasFlags(BitArray otherBitArray)
		{
			bool result = true;
			for (int i = 0; i < this._bitArray.Length; i++)
			{
				if (otherBitArray[i])
				{
					result &= this._bitArray[i];
				}
			}

			return result;
		}

		/// <summary>
		/// Items are bit indices here, while Set(IEnumerable&lt;int&gt;) treats its items as masks.
		/// An empty list returns true.
		/// </summary>
		public bool HasFlags(IEnumerable<int> intList)
		{
			bool result = true;
			foreach (var intValue in intList)
			{
				result &= this._bitArray[intValue];
			}

			return result;
		}
		/// <summary>
		/// Sets the bit flag at the specified enumeration index to the specified value.
		/// </summary>
		/// <param name="enumValue">
		/// The enumeration value to set.
		/// </param>
		/// <param name="value">
		/// The Boolean value to assign to the bit. The default is true.
		/// </param>
		public void Set(object enumValue, bool value = true)
		{
			int index = Convert.ToInt32(enumValue);
			this.Set(index, value);
		}

		public void Unset(object enumValue)
		{
			int index = Convert.ToInt32(enumValue);
			this.Set(index, false);
		}

		/// <summary>
		/// Sets the bit flag with the specified value to the true value.
		/// </summary>
		/// <param name="flag"></param>
		public void Set(int flag)
		{
			// A lone int is read as a flag mask, so Set(4) sets bit 2. Set(4, true) binds the
			// index overload and sets bit 4 instead.
			int indexToSet = GetIndexFromFlag(flag);
			this.Set(indexToSet, true);
		}

		/// <summary>
		/// Sets the bit flag with the specified value to the false value.
		/// </summary>
		/// <param name="flag"></param>
		public void Unset(int flag)
		{
			int indexToSet = GetIndexFromFlag(flag);
			this.Set(indexToSet, false);
		}

		/// <summary>
		/// Sets a series of bit values as a flag.
		/// </summary>
		/// <param name="enumValues">
		/// The enumeration values to set.
		/// </param>
		/// <param name="value">
		/// The Boolean value to assign to the bit flags. The default is true.
		/// </param>
		public void Set<T>(IEnumerable<T> enumValues, bool value = true)
		{
			foreach (var enumValue in enumValues)
			{
				// The cast to object binds Set(object, bool), so each value is a bit index. Each
				// item also raises its own notification and undo step, unlike the numeric
				// overloads below, which batch everything into one.
				this.Set((object)enumValue, value);
			}
		}

		public void Set(IEnumerable<sbyte> sbyteValues, bool value = true)
		{
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>();
			foreach (var @sbyte in sbyteValues)
			{
				// Each item is a flag mask turned into an index, so a negative value maps to bit
				// 0. All flips share one list, giving a single notification and undo step.
				var intValue = this.GetIndexFromFlag(@sbyte);
				this.InternalSet(intValue, value, changes);
			}

			OnChanged(changes);
		}

		public void Set(IEnumerable<short> shortValues, bool value = true)
		{
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>();
			foreach (var @short in shortValues)
			{
				var intValue = this.GetIndexFromFlag(@short);
				this.InternalSet(intValue, value, changes);
			}

			OnChanged(changes);
		}

		public void Set(IEnumerable<int> intValues, bool value = true)
		{
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>();
			foreach (var @int in intValues)
			{
				var intValue = this.GetIndexFromFlag(@int);
				this.InternalSet(intValue, value, changes);
			}

			OnChanged(changes);
		}

		public void Set(IEnumerable<long> longValues, bool value = true)
		{
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>();
			foreach (var @long in longValues)
			{
				var intValue = this.GetIndexFromFlag(@long);
				this.InternalSet(intValue, value, changes);
			}

			OnChanged(changes);
		}

		public void ResetAsEnumFlag<T>(T flags)
		{
			BitArray bits = new BitArray(this.Length);
			// The new BitArray is built from this.Length, so Copy below never meets a length
			// mismatch. The whole rewrite becomes one undo step.
			bits.SetAll(false);
			bits.SetAsEnumFlag(flags);
			this.Copy(bits);
		}

		public void SetAsEnumFlag<T>(T flags)
		{
			// Starting from a new all-false array means bits not present in flags end up cleared,
			// not kept.
			BitArray bits = new BitArray(this.Length);
			bits.SetAsEnumFlag(flags);
			this.Copy(bits);
		}

		public T GetAsEnumFlag<T>()
		{
			return this._bitArray.GetAsEnumFlag<T>();
		}

		public int GetAsInt()
		{
			return this._bitArray.GetAsInt();
		}

		public void SetFromInt(int bits) 
        {
			// Bits not present in the integer end up cleared, in one undo step.
			BitArray others = new BitArray(this.Length);
			others.SetFromInt(bits);
			this.Copy(others);
        }

		public void Reset(Enum[] flags)
		{
			// Every listed flag is set and every other bit is cleared, as a single undo step.
			BitArray bits = new BitArray(this.Length);
			bits.Set(flags, true);
			this.Copy(bits);
		}

		public void Reset(Enum flags)
		{
			BitArray bits = new BitArray(this.Length);
			bits.Set(flags);
			this.Copy(bits);
		}

		/// <summary>
		/// Sets all the bits within this bit array  to those that 
		/// are taken from the other bit array.
		/// </summary>
		public void Reset(BitArray otherBitArray)
		{
			List<BitArrayReplaceChange.Change> changes = new List<BitArrayReplaceChange.Change>(1);

			// Only the overlapping range is copied. For example, with this length 8 and other
			// length 5, bits 0 to 4 are copied and bits 5 to 7 are cleared, while extra bits in a
			// longer other array are ignored.
			int length = Math.Min(this.Length, otherBitArray.Length);
			for (int i = 0; i < length; i++)
			{
				InternalSet(i, otherBitArray[i], changes);
			}

			for (int i = length; i < this.Length; i++)
			{
				InternalSet(i, false, changes);
			}

			OnChanged(changes);
		}

		public string ConvertToString()
		{
			string value = string.Empty;

			// if bit array count is < 256, with hex - size should be 02
			// if bit array count is > 65536, with hex - size should be 08
			int hexSize = this.Length <= 256 ? 2 : (this.Length > 65536 ? 8 : 4);
			// The width grows with Length so all indices line up. For example, with Length 16 and
			// bits 1 and 10 set, the result is "0x01 0x0A".
			string hex = "0x{0:X" + hexSize + "} ";
			for (int i = 0; i < this.Length; i++)
			{
				if (this[i])
				{
					value += string.Format(hex, i);
				}
			}

			// Trim drops the trailing space. If no bit is set, the result is an empty string.
			return value.Trim();
		}

		/// <summary>
		/// Returns the position of the highest set bit. For example, 8 gives 3, 12 (binary 1100)
		/// also gives 3, and 1, 0 or any negative value gives 0.
		/// </summary>
		private int GetIndexFromFlag(long value)
		{
			int count = 0;
			while (value > 1)
			{
				value = value >> 1;
				count++;
			}

			return count;
		}

		/// <summary>
		/// Unchanged bits are left out of the list, so a change entry always means a real flip.
		/// This keeps OnChanged silent when nothing differs.
		/// </summary>
		private void InternalSet(int bitIndex, bool value, List<BitArrayReplaceChange.Change> changes)
		{
			bool oldValue = this._bitArray.Get(bitIndex);
			
			// skip bits that havn't changed value.
			if (oldValue == value)
			{
				return;
			}

			// set the values
			this._bitArray.Set(bitIndex, value);

			BitArrayReplaceChange.Change change = new BitArrayReplaceChange.Change(bitIndex, value);
			changes.Add(change);
		}

		/// <summary>
		/// Sets all the values in the bit array to true or false
		/// </summary>
		/// <param name="value"></param>
		/// <param name="changes"></param>
		private void InternalSetAll(bool value, List<BitArrayReplaceChange.Change> changes)
		{
			int count = this._bitArray.Count;
			for (int i = 0; i < count; i++)
			{
				this.InternalSet(i, value, changes);
			}
		}

		/// <summary>
		/// A call that flipped no bit returns here. That means no property change, no collection
		/// change and no undo step for no-op edits.
		/// </summary>
		private void OnChanged(IEnumerable<BitArrayReplaceChange.Change> changes)
		{
			if (changes.None())
			{
				return;
			}

			// WPF refreshes indexer bindings on the "Item[]" property name.
			this.NotifyPropertyChanged("Item[]");

			NotifyCollectionChangedEventHandler h = this.CollectionChanged;
			NotifyCollectionChangedEventArgs e = 
				new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			if (h != null)
			{
				h(this, e);
			}

			if (this._undoEngineProvider != null)
			{
				UndoEngine engine = this._undoEngineProvider.UndoEngine;
				// Changes made while the engine is replaying an undo or redo must not record a new
				// step, or the history would grow on every replay.
				if (engine != null && !engine.PerformingEvent)
				{
					BitArrayReplaceChange undoEvent =
						new BitArrayReplaceChange(this._undoEngineProvider, this, changes);
					engine.CreateUndoEvent(undoEvent);
				}
			}
		}
		#endregion // Methods
	} // LORVIVIO.Editor.Model.ModelBitArray {Class}
} // LORVIVIO.Editor.Model {Namespace}
