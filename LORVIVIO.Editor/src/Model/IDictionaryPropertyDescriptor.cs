using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented provides the getters and setters for item within a dictionary.
    /// </summary>
    public interface IDictionaryPropertyDescriptor
    {
        #region Methods
        /// <summary>
        /// Returns the key associated to a value based off a given component.
        /// </summary>
        /// <param name="component">
        /// The component used within the IEnumerable interface.
        /// </param>
        /// <returns>The object representing the keyType value.</returns>
        Object GetKey(Object component);

        /// <summary>
        /// Returns the value based off a given component
        /// </summary>
        /// <param name="component">
        /// The component used within the IEnumerable interface.
        /// </param>
        /// <returns>The object representing the valueType value.</returns>
        Object GetValue(Object component);

        /// <summary>
        /// Sets the key within the dictionary at a given component.
        /// </summary>
        /// <param name="component">The component to set the key for.</param>
        /// <param name="key">The new key value.</param>
        void SetKey(Object component, Object key);

        /// <summary>
        /// Sets the value within the dictionary at a given component.
        /// </summary>
        /// <param name="component">The component to set the value for.</param>
        /// <param name="value">The new value.</param>
        void SetValue(Object component, Object value);
        #endregion // Methods
    } // LORVIVIO.Editor.Model.IDictionaryPropertyDescriptor {Interface}
} // LORVIVIO.Editor.Model {Namespace}
