using System;
using System.ComponentModel;
using System.Linq;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Represents a <see cref="PropertyDescriptor"/> that has had its display name overridden to show the
    /// the corresponding ordinal index.
    /// </summary>
    public class DictionaryPropertyDescriptor<TKey, TValue> :
        PropertyDescriptor,
        IDictionaryPropertyDescriptor
    {
        /// <summary>
        /// The internal dictionary of values.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<TKey, TValue> _internalDictionary;

        /// <summary>
        /// The index of this property in the list.
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// The key of this property in the dictionary.
        /// </summary>
        private TKey _key;

        /// <summary>
        /// Initializes a new instance of the <see cref="DictionaryPropertyDescriptor&lt;TKey, TValue&gt;"/>
        /// class.
        /// </summary>
        /// <param name="internalDictionary">
        /// The dictionary that the descriptor will provide the name for.
        /// </param>
        /// <param name="key">
        /// The key of the property that this descriptor represents.
        /// </param>
        /// <param name="idx">
        /// The ordinal index that should be displayed to users.
        /// </param>
        public DictionaryPropertyDescriptor(
            System.Collections.Generic.IDictionary<TKey, TValue> internalDictionary,
            TKey key,
            int idx)
            : base("#" + idx, null)
        {
            _internalDictionary = internalDictionary;
            _key = key;
            _index = idx;
        }

        /// <summary>
        /// Gets the collection of attributes for this member.
        /// </summary>
        public override AttributeCollection Attributes
        {
            get { return new AttributeCollection(null); }
        }

        /// <summary>
        /// Gets the type of the component this property is bound to.
        /// </summary>
        public override Type ComponentType
        {
            // The component type is the runtime dictionary type, not the declared interface.
            get { return _internalDictionary.GetType(); }
        }

        /// <summary>
        /// Gets the name that can be displayed in a window, such as a Properties window.
        /// </summary>
        public override string DisplayName
        {
            // Shows the ordinal position such as "[2]", not the key, so reordering entries changes
            // which item a label points at.
            get { return string.Format("[{0}]", _index); }
        }

        /// <summary>
        /// Gets a value indicating whether this property is read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the name of the member.
        /// </summary>
        public override string Name
        {
            get { return string.Format("#{0}", _index); }
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public override Type PropertyType
        {
            get { return typeof(System.Collections.Generic.KeyValuePair<TKey, TValue>); }
        }

        /// <summary>
        /// When overridden in a derived class, returns whether resetting an object changes its value.
        /// </summary>
        /// <param name="component">
        /// The component to test for reset capability.
        /// </param>
        /// <returns>
        /// True if resetting the component changes its value; otherwise, false.
        /// </returns>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// When overridden in a derived class, gets the current value of the property on a component.
        /// </summary>
        /// <param name="component">
        /// The component with the property for which to retrieve the value.
        /// </param>
        /// <returns>
        /// The value of a property for a given component.
        /// </returns>
        public override object GetValue(object component)
        {
            // Reads by key, matching SetValue, so the entry read is the one _key names.
            return _internalDictionary[_key];
        }

        /// <summary>
        /// Gets the current value of the key on a component.
        /// </summary>
        /// <param name="component">
        /// The component with the property for which to retrieve the value.
        /// </param>
        /// <returns>
        /// The key of the entity in the dictionary.
        /// </returns>
        public virtual object GetKey(object component)
        {
            return _key;
        }

        /// <summary>
        /// When overridden in a derived class, resets the value for this property of the component to the
        /// default value.
        /// </summary>
        /// <param name="component">
        /// The component with the property value that is to be reset to the default value.
        /// </param>
        public override void ResetValue(object component)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When overridden in a derived class, indicates whether the value of this property needs to be
        /// persisted.
        /// </summary>
        /// <param name="component">
        /// The component with the property to be examined for persistence.
        /// </param>
        /// <returns>
        /// True if the property should be persisted; otherwise, false.
        /// </returns>
        public override bool ShouldSerializeValue(object component)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When overridden in a derived class, sets the value of the component to a different value.
        /// </summary>
        /// <param name="component">
        /// The component with the property value that is to be set.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        public override void SetValue(object component, object newValue)
        {
            // Writes by key, like GetValue.
            _internalDictionary[_key] = (TValue)newValue;
        }

        /// <summary>
        /// Sets the value of the key on a component to a different value.
        /// </summary>
        /// <param name="component">
        /// The component with the property value that is to be set.
        /// </param>
        /// <param name="newKey">
        /// The new key.
        /// </param>
        public virtual void SetKey(object component, object newKey)
        {
            // Without an undo engine the batch receives null; the add and remove are then grouped
            // only if UndoRedoBatch handles null.
            UndoEngine engine = (_internalDictionary as IUndoEngineContainerProvider)?.UndoEngineProvider?.UndoEngine;
            using (new UndoRedoBatch(engine, ""))
            {
                // Adds the new key before removing the old one, so a duplicate new key throws
                // while the old entry is still present and nothing is lost.
                TValue value = _internalDictionary[_key];
                // If the new key equals the old key, Add throws because the entry already exists.
                _internalDictionary.Add((TKey)newKey, value);
                _internalDictionary.Remove(_key);
                // The descriptor follows its entry under the new key, as GetValue and SetValue
                // read and write by key.
                _key = (TKey)newKey;
            }
        }
    }
}
