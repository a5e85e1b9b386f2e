using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Provides the IsVisible attached property that controls whether an
    /// <see cref="IconSource"/> is visible.
    /// </summary>
    public class IconSourceVisibility
    {
        #region Properties
        /// <summary>
        /// Registration for the IsVisible attached property.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty;
        #endregion
        
        #region Fields
        /// <summary>
        /// The private reference to the IsVisible dependency property.
        /// </summary>
        private static readonly DependencyProperty<IconSourceVisibility, bool> _isVisible;
        #endregion

        #region Constructors
        /// <summary>
        /// The attached property defaults to true, so icons are visible unless explicitly hidden.
        /// </summary>
        static IconSourceVisibility()
        {
            // Registered as attached so it can be set from markup on any IconSource; changes are
            // pushed to the icon by OnIsVisibleChanged.
            _isVisible.Initialise("IsVisible", true, OnIsVisibleChanged, PropertyOptions.Attached);

            // The public field exposes the same registration, so bindings and the accessors share
            // one property.
            VisibilityProperty = _isVisible.Property;
        }
        #endregion

        #region Binding Callbacks
        /// <summary>
        /// Gets the value indicating whether the icon source is visible or not.
        /// </summary>
        /// <param name="target">
        /// The target object that contains the IsVisible attached property.
        /// </param>
        /// <returns>
        /// The value for the IsVisible attached property on the specified
        /// icon source.
        /// </returns>
        public static bool GetIsVisible(IconSource target)
        {
            // Returns true when the property was never set on this target.
            return _isVisible.GetValue(target);
        }

        /// <summary>
        /// Sets the value indicating whether the specified icon source is visible or not.
        /// </summary>
        /// <param name="target">
        /// The target object that contains the IsVisible attached property.
        /// </param>
        /// <param name="value">
        /// The value to set.
        /// </param>
        public static void SetIsVisible(IconSource target, bool value)
        {
            // Setting an unchanged value raises no change callback, so IsVisible on the icon is
            // updated only on a real change.
            _isVisible.SetValue(target, value);
        }

        /// <summary>
        /// Called whenever the <see cref="VisibilityProperty"/> value changes.
        /// </summary>
        /// <param name="source">
        /// The dependency object whose value has changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        private static void OnIsVisibleChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            ((IconSource)source).IsVisible = newValue;
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.IconSourceVisibility {Class}
}
