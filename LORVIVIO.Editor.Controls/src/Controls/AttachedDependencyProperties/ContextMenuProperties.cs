using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    /// <summary>
    /// Provides an attached property that tells whether an element's context menu is open, so
    /// that styles can keep the element highlighted while it is.
    /// </summary>
    public static class ContextMenuProperties
    {
        #region Fields
        /// <summary>
        /// Identifies the IsContextMenuOpen attached property.
        /// </summary>
        public static readonly DependencyProperty IsContextMenuOpenProperty =
            DependencyProperty.RegisterAttached(
                "IsContextMenuOpen",
                typeof(bool),
                typeof(ContextMenuProperties),
                new FrameworkPropertyMetadata(false));
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="ContextMenuProperties"/> class: every
        /// framework element keeps the property up to date as its context menu opens and
        /// closes.
        /// </summary>
        static ContextMenuProperties()
        {
            EventManager.RegisterClassHandler(
                typeof(FrameworkElement),
                FrameworkElement.ContextMenuOpeningEvent,
                new ContextMenuEventHandler((s, e) => SetIsContextMenuOpen((DependencyObject)s, true)),
                true);
            EventManager.RegisterClassHandler(
                typeof(FrameworkElement),
                FrameworkElement.ContextMenuClosingEvent,
                new ContextMenuEventHandler((s, e) => SetIsContextMenuOpen((DependencyObject)s, false)),
                true);
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the element's context menu is open.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <returns>
        /// True while the context menu is open.
        /// </returns>
        public static bool GetIsContextMenuOpen(DependencyObject element)
        {
            return (bool)element.GetValue(IsContextMenuOpenProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the element's context menu is open.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <param name="value">
        /// True while the context menu is open.
        /// </param>
        public static void SetIsContextMenuOpen(DependencyObject element, bool value)
        {
            element.SetValue(IsContextMenuOpenProperty, value);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.AttachedDependencyProperties.ContextMenuProperties {Class}
} // LORVIVIO.Editor.Controls.AttachedDependencyProperties {Namespace}
