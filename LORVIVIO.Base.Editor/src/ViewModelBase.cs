using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Base class for view models: properties set through SetPropertyValue raise
    /// PropertyChanging/PropertyChanged. View models keep no undo/redo history or modified state;
    /// those belong to the models they show.
    /// </summary>
    public abstract class ViewModelBase : IViewModel
    {
        #region Events
        /// <summary>
        /// Raised before a property changes.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Member Data
        /// <summary>
        /// The private field used for the <see cref="IsSelected"/> property.
        /// </summary>
        private bool m_isSelected;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Check if the View Model is selected
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                SetPropertyValue(value, () => this.IsSelected,
                    new PropertySetDelegate(delegate(Object newValue) { m_isSelected = (bool)newValue; }));
            }
        }
        #endregion // Properties

        #region Protected Methods
        /// <summary>
        /// Sets a property through its setter delegate and raises the change; nothing happens when
        /// the property already holds the value.
        /// </summary>
        /// <param name="newValue">The value to set.</param>
        /// <param name="property">The property, as () => this.Property.</param>
        /// <param name="setter">Writes the property's backing field.</param>
        protected void SetPropertyValue<T>(T newValue, Expression<Func<T>> property, PropertySetDelegate setter)
        {
            PropertyInfo info = ModelBase.GetPropertyInfo(property);
            if (EqualityComparer<T>.Default.Equals((T)info.GetValue(this, null), newValue))
                return;

            PropertyChangingEventHandler changing = this.PropertyChanging;
            if (changing != null)
                changing(this, new PropertyChangingEventArgs(info.Name));

            setter(newValue);
            this.OnPropertyChanged(info.Name);
        }

        /// <summary>
        /// Raises PropertyChanged for the property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // Protected Methods
    } // ViewModelBase
} // LORVIVIO.Base.Editor
