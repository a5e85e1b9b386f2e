using System.Windows;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a class responsible for defining the icon overlay logic inside the platform.
    /// </summary>
    public class IconOverlay
    {
        #region Fields
        /// <summary>
        /// Defines the <see cref="Visibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty;

        /// <summary>
        /// The private reference to the dependency property backing object
        /// for the <see cref="VisibilityProperty"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<IconOverlay, bool> _visibility;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="IconOverlay"/> class.
        /// </summary>
        static IconOverlay()
        {
            // An attached property, defaulting to true. Every change is pushed to the target's
            // IsVisible.
            _visibility.Initialise<IconOverlay, bool>("Visibility", true, OnVisibilityChanged, PropertyOptions.Attached);
            VisibilityProperty = _visibility.Property;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the overlay should be shown for the attached icon or
        /// contained source.
        /// </summary>
        /// <param name="target">
        /// The dependency object to get the value for.
        /// </param>
        /// <returns>
        /// True if the overlay should be shown for the attached icon or contained source;
        /// otherwise, false.
        /// </returns>
        public static bool GetVisibility(DependencyObject target)
        {
            return _visibility.GetValue(target);
        }

        /// <summary>
        /// Sets a value indicating whether the overlay should be shown for the attached icon or
        /// contained source.
        /// </summary>
        /// <param name="target">
        /// The dependency object to set the value for.
        /// </param>
        /// <param name="value">
        /// True if the overlay should be shown for the attached icon or contained source;
        /// otherwise, false.
        /// </param>
        public static void SetVisibility(DependencyObject target, bool value)
        {
            _visibility.SetValue(target, value);
        }

        /// <summary>
        /// Called when the <see cref="_visibility"/> dependency property has changed.
        /// </summary>
        /// <param name="source">
        /// The source object where the property changed.
        /// </param>
        /// <param name="oldValue">
        /// The old property value.
        /// </param>
        /// <param name="newValue">
        /// The new property value.
        /// </param>
        private static void OnVisibilityChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            // The cast throws InvalidCastException when the property is attached to anything other
            // than an IconSource.
            IconSource element = (IconSource)source;
            // The default value of true does not trigger this callback, so IsVisible is only set
            // after an explicit change.
            element.IsVisible = newValue;
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.IconOverlay {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
