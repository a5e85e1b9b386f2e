/*
 * Abstract base that each value-type controller extends to hash, size, copy, lock and read or
 * write one type as XML. Subclasses supply the single-value members. The defaults here count a
 * value as one byte, copy a value by returning the same instance, and reject the string form. The
 * collection methods build a list form out of the single-value methods. Container controllers call
 * those collection methods on their item controller, so each item type picks its own list layout.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Utilities;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TechArt.Data.Exceptions;
using LORVIVIO.Math;

namespace LORVIVIO.TechArt.Data
{
	/// <summary>
	/// Base class that controls hashing, copying, locking and serialization of a data value.
	/// </summary>
	public abstract partial class DataController<T, TReadOnly>
	{
		/// <summary>
		/// The default value of this data controller.
		/// </summary>
		public T DefaultValue { get; }

		protected DataController(T defaultValue)
		{
			this.DefaultValue = defaultValue;
		}

		/// <inheritdoc/>
		public abstract void Hash(T value, HashStream hashStream);

		/// <inheritdoc/>
		public virtual long GetByteSize(T value) => 1;

		/// <inheritdoc/>
		public abstract TReadOnly AsReadOnly(T value);

		/// <inheritdoc/>
		public virtual T DeepCopy(T value) => value;

		/// <inheritdoc/>
		public abstract void Lock(T value);

		/// <inheritdoc/>
		public virtual T GetDefaultValue() => DefaultValue;

		/// <inheritdoc/>
		public abstract T MetaDeserialize(XElement unparsed);

		/// <inheritdoc/>
		public abstract XElement MetaSerialize(T value, bool serializeDefaultValues, uint indentation);

		protected virtual string MetaSerializeString(T value) => throw new NotImplementedException("DataController type doesn't support being represented in string format.");

		/// <summary>
		/// Reads each child named Item through MetaDeserialize, in document order. Other children
		/// are ignored, and an element with no Item children gives an empty list.
		/// </summary>
		internal virtual LockableList<T> MetaDeserializeCollection(XElement unparsed)
		{
			LockableList<T> deserializedList = new LockableList<T>();

			IEnumerable<XElement> listItems = unparsed.Elements("Item");
			foreach (XElement listItem in listItems)
			{
				T deserializedListItem = this.MetaDeserialize(listItem);
				deserializedList.Add(deserializedListItem);
			}
			return deserializedList;
		}

		internal virtual T MetaDeserializeString(string unparsedValue) => throw new NotImplementedException("DataController type doesn't support being represented in string format.");

		/// <summary>
		/// A null list gives a null element. Items are written one indentation level deeper, and an
		/// item whose element comes back null is dropped, so the list read back can be shorter.
		/// </summary>
		internal virtual XElement MetaSerializeCollection(LockableList<T> list, bool serializeDefaultValues, uint indentation)
		{
			if (list == null)
			{
				return null;
			}
			XElement xListElement = new XElement("List");
			foreach (T item in list)
			{
				XElement xItemElement = this.MetaSerialize(item, serializeDefaultValues, indentation + 1);
				if (xItemElement != null)
				{
					// Item is the child name MetaDeserializeCollection looks for when reading the
					// list back.
					xItemElement.Name = "Item";
					xListElement.Add(xItemElement);
				}
	
			}
			return xListElement;
		}
	}
}
