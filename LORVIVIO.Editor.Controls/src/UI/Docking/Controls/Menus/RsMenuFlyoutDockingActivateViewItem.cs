using System.Windows;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls.Menus
{
    /// <summary>
    /// Represents a <see cref="RsMenuFlyoutClickableIconItem"/> instance that provides the
    /// functionality for clicking on a <see cref="RsDockingView"/> instance that will active it.
    /// </summary>
    public class RsMenuFlyoutDockingActivateViewItem :
        RsMenuFlyoutClickableIconItem
    {
        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="View"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewProperty;

        /// <summary>
        /// A private field containing the .Net property wrapper around the
        /// <see cref="ViewProperty"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyoutDockingActivateViewItem, RsDockingView> _view;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsMenuFlyoutDockingActivateViewItem"/> class.
        /// </summary>
        static RsMenuFlyoutDockingActivateViewItem()
        {
            // A change of View re-coerces the icon and text, so the item follows whichever view it
            // represents.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _view,
                "View",
                new PropertyChangedDelegate<RsDockingView>(OnViewChanged));
            ViewProperty = _view.Property;

            // Text is coerced rather than set, so a view title overrides any text given while an
            // empty title leaves it in place.
            TextProperty.OverrideMetadata<RsMenuFlyoutDockingActivateViewItem, string>(
                new PropertyCoerceDelegate<string>(CoerceText));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the view that is driving what this menu item does.
        /// This is a dependency property.
        /// </summary>
        public RsDockingView View
        {
            get { return _view.GetValue(this); }
            set { _view.SetValue(this, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines the icon template to use when creating the visual.
        /// </summary>
        /// <returns>
        /// The icon template to use when creating the visual.
        /// </returns>
        protected override IconTemplate GetIconTemplate()
        {
            // With no view, or a view without an icon template, the base icon is used.
            return this.View?.IconTemplate ?? base.GetIconTemplate();
        }

        /// <summary>
        /// Raises the <see cref="RsMenuItem.Click" /> event.
        /// </summary>
        protected override void OnClick()
        {
            if (this.View != null)
            {
                // SetCurrentValue keeps any binding on IsActive in place; with no view the click
                // does nothing.
                this.View.SetCurrentValue(RsDockingView.IsActiveProperty, true);
            }
        }

        /// <summary>
        /// Coerce the text to the title of the target view.
        /// </summary>
        /// <param name="source">
        /// The object this property is coerced on.
        /// </param>
        /// <param name="baseValue">
        /// The value set to this property getting coerced.
        /// </param>
        /// <returns>
        /// The newly coerced property value.
        /// </returns>
        private static string CoerceText(DependencyObject source, string baseValue)
        {
            // The direct cast holds because the coercion callback is registered only for this
            // type.
            RsMenuFlyoutDockingActivateViewItem item =
                (RsMenuFlyoutDockingActivateViewItem)source;
            string newValue = item.View?.Title;
            // Null and empty titles both fall back to the text that was set, so the item never
            // ends up without its set text.
            if (!string.IsNullOrEmpty(newValue))
            {
                return newValue;
            }
            return baseValue;
        }

        /// <summary>
        /// Event triggered when the value for the <see cref="View"/> dependency property
        /// changed.
        /// </summary>
        /// <param name="source">
        /// The object this property changed on.
        /// </param>
        /// <param name="oldvalue">
        /// The old value assigned to this property.
        /// </param>
        /// <param name="newvalue">
        /// The new value assigned to this property.
        /// </param>
        private static void OnViewChanged(
            DependencyObject source, RsDockingView oldvalue, RsDockingView newvalue)
        {
            // Both values depend on View and are not recomputed without an explicit coercion.
            source.CoerceValue(IconProperty);
            source.CoerceValue(TextProperty);
        }
        #endregion
    }
}
