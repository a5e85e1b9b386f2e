using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides a base class for objects that notify listeners when their properties change.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the specified property.
        /// </summary>
        /// <param name="name">
        /// The name of the property that changed.
        /// </param>
        protected void NotifyPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> once for each of the specified properties.
        /// </summary>
        /// <param name="names">
        /// The names of the properties that changed.
        /// </param>
        protected void NotifyPropertyChanged(params string[] names)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler == null || names == null)
            {
                return;
            }

            foreach (string name in names)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Sets the field to the value and raises <see cref="PropertyChanged"/> if the value
        /// differs from the current one.
        /// </summary>
        /// <param name="field">The backing field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="name">The name of the property.</param>
        /// <returns>True if the value changed; otherwise false.</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            return this.SetProperty(ref field, value, new string[] { name });
        }

        /// <summary>
        /// Sets the field to the value and raises <see cref="PropertyChanged"/> for each of the
        /// specified names if the value differs from the current one.
        /// </summary>
        /// <param name="field">The backing field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="names">The names of the properties that change with it.</param>
        /// <returns>True if the value changed; otherwise false.</returns>
        protected bool SetProperty<T>(ref T field, T value, params string[] names)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.NotifyPropertyChanged(names);
            return true;
        }
        #endregion
    } // LORVIVIO.Editor.NotifyPropertyChangedBase {Class}
} // LORVIVIO.Editor {Namespace}
