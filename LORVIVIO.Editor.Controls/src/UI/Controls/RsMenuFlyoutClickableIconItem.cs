using System.Windows;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a clickable menu flyout item that shows an icon.
    /// </summary>
    [TemplatePart(Name = IconPlacementPartName, Type = typeof(RsIconTemplatePlacement))]
    public abstract class RsMenuFlyoutClickableIconItem : RsMenuFlyoutClickableItem
    {
        #region Fields
        /// <summary>
        /// The name of the <see cref="RsIconTemplatePlacement" />  part that is partially
        /// templated by this control.
        /// </summary>
        private const string IconPlacementPartName = "PART_IconPlacement";

        /// <summary>
        /// The backing field for the <see cref="IconProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty;

        /// <summary>
        /// The backing field for the <see cref="IconSelectorProperty"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty IconSelectorProperty;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="Icon" /> property.
        /// </summary>
        private static readonly
            DependencyProperty<RsMenuFlyoutClickableIconItem, RsIconElement> _icon;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="IconSelector" /> property.
        /// </summary>
        private static readonly
            DependencyProperty<RsMenuFlyoutClickableIconItem, IconTemplateSelector>
                _iconSelector;

        /// <summary>
        /// The private field holding the icon placement part of the applied template.
        /// </summary>
        private RsIconTemplatePlacement _iconPlacement;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes static members of the 
        /// <see cref="RsMenuFlyoutClickableIconItem"/> class.
        /// </summary>
        static RsMenuFlyoutClickableIconItem()
        {
            // Coercion lets a null Icon be filled from the selector's template, so a set value
            // always takes priority over the selected one.
            _icon.Initialise<RsMenuFlyoutClickableIconItem, RsIconElement>("Icon", new PropertyCoerceDelegate<RsIconElement>(CoerceIcon));
            RsMenuFlyoutClickableIconItem.IconProperty = _icon.Property;
            // A new selector re-runs the icon coercion; a non-null icon already set locally stays,
            // because coercion returns it unchanged.
            _iconSelector.Initialise<RsMenuFlyoutClickableIconItem, IconTemplateSelector>("IconSelector", new PropertyChangedDelegate(OnIconSelectorChanged));
            RsMenuFlyoutClickableIconItem.IconSelectorProperty = _iconSelector.Property;
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsMenuFlyoutClickableIconItem>();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the icon that is shown inside of the icon placement that is on
        /// this menu item.
        /// </summary>
        public RsIconElement Icon
        {
            get { return _icon.GetValue(this); }
            set { _icon.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the selector used to pick the icon template for this menu item.
        /// </summary>
        public IconTemplateSelector IconSelector
        {
            get { return _iconSelector.GetValue(this); }
            set { _iconSelector.SetValue(this, value); }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Called when the template has been applied to this control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The icon is detached from the old placement first, so a single element is not left
            // parented in two templates.
            if (_iconPlacement != null)
            {
                _iconPlacement.Icon = null;
            }

            base.OnApplyTemplate();

            // Get the new icon placement for this control.
            _iconPlacement = this.GetIconPlacement();

            if (_iconPlacement != null)
            {
                // Icon holds the coerced value, so a template-loaded icon is also placed into the
                // new template part.
                _iconPlacement.Icon = Icon;
            }
        }

        /// <summary>
        /// Coerces the <see cref="IconProperty" /> dependency property.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="baseValue">
        /// The base value.
        /// </param>
        /// <returns>
        /// The coerced value for the dependency property.
        /// </returns>
        private static RsIconElement CoerceIcon(
            DependencyObject source,
            RsIconElement baseValue)
        {
            return ((RsMenuFlyoutClickableIconItem)source).CoerceIcon(baseValue);
        }

        /// <summary>
        /// Coerces the <see cref="IconProperty" /> dependency property of this object.
        /// </summary>
        /// <param name="baseValue">
        /// The base value.
        /// </param>
        /// <returns>
        /// The coerced value for the dependency property.
        /// </returns>
        private RsIconElement CoerceIcon(RsIconElement baseValue)
        {
            if (baseValue != null)
            {
                if (_iconPlacement != null)
                {
                    _iconPlacement.Icon = baseValue;
                }
                return baseValue;
            }

            IconTemplate template = this.GetIconTemplate();
            if (template != null)
            {
                // A fresh icon is created on every coercion in which no icon is set; content that
                // is not an RsIconElement is ignored and the result is null.
                RsIconElement newValue = template.LoadContent() as RsIconElement;
                if (newValue != null)
                {
                    // The placement is updated directly because the coerced value does not raise a
                    // change that would set it.
                    if (_iconPlacement != null)
                    {
                        _iconPlacement.Icon = newValue;
                    }
                    return newValue;
                }
            }

            if (_iconPlacement != null)
            {
                _iconPlacement.Icon = null;
            }
            return null;
        }

        /// <summary>
        /// Called when the <see cref="IconSelector" /> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The source object for this event.
        /// </param>
        private static void OnIconSelectorChanged(DependencyObject source)
        {
            source.CoerceValue(IconProperty);
        }

        /// <summary>
        /// Gets the icon template chosen by the icon selector for the current data context.
        /// </summary>
        /// <returns>
        /// The selected icon template or null if there is no selector or data context.
        /// </returns>
        protected virtual IconTemplate GetIconTemplate()
        {
            // Without a data context the selector has nothing to choose from, so no template is
            // returned.
            if (IconSelector != null && DataContext != null)
            {
                return IconSelector.SelectTemplate(DataContext, this);
            }
            return null;
        }

        /// <summary>
        /// Gets the icon placement part from the applied template.
        /// </summary>
        /// <returns>
        /// The icon placement instance with the specified name or null if that part
        /// couldn't be found.
        /// </returns>
        private RsIconTemplatePlacement GetIconPlacement()
        {
            return this.GetTemplateChild(IconPlacementPartName) as RsIconTemplatePlacement;
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.RsMenuFlyoutClickableIconItem {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
