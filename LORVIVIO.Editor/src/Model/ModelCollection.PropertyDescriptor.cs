using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Editor.Extensions;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Represents a <see cref="PropertyDescriptor"/> that has had its display name overridden to show the
    /// the corresponding ordinal index.
    /// </summary>
    public class EnumerablePropertyDescriptor<T> : PropertyDescriptor
    {
        /// <summary>
        /// The internal list of values.
        /// </summary>
        private readonly IEnumerable<T> _internalEnumerable;

        /// <summary>
        /// The index of this property in the list.
        /// </summary>
        private readonly int _index;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumerablePropertyDescriptor&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="internalEnumerable">
        /// The enumerable that the descriptor will provide the name for.
        /// </param>
        /// <param name="idx">
        /// The ordinal index that should be displayed to users.
        /// </param>
        public EnumerablePropertyDescriptor(IEnumerable<T> internalEnumerable, int idx)
            : base("#" + idx, null)
        {
            _internalEnumerable = internalEnumerable;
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
            get { return _internalEnumerable.GetType(); }
        }

        /// <summary>
        /// Gets the name that can be displayed in a window, such as a Properties window.
        /// </summary>
        public override string DisplayName
        {
            get { return string.Format("[{0}]", _index); }
        }

        /// <summary>
        /// Gets a value indicating whether this property is read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return false; }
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
            get { return typeof(T); }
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
            return true;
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
            // Reads by position each time, so the value follows whatever item now sits at this
            // index.
            return _internalEnumerable.ElementAt(_index);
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
            // Resetting stores default(T), which is null for reference types and is rejected by
            // the non-null collections.
            this.SetValue(null, default(T));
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
        /// <param name="value">
        /// The new value.
        /// </param>
        public override void SetValue(object component, object value)
        {
            // Replaces by position through the extension method; the index must still be within
            // the collection.
            _internalEnumerable.ReplaceItem((T)value, _index);
        }
    }
}
