namespace LORVIVIO.Editor.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a breadcrumb trail made up of breadcrumb trail items.
    /// </summary>
    public class RsBreadcrumbTrail : ItemsControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RsBreadcrumbTrail"/> class.
        /// </summary>
        public RsBreadcrumbTrail()
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates or identifies the element used to display the specified item.
        /// </summary>
        /// <returns>
        /// The container object that is used to display the item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RsBreadcrumbTrailItem();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// True if the item is (or is eligible to be) its own container;
        /// otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is RsBreadcrumbTrailItem);
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">
        /// Element that is used to display the specified item.
        /// </param>
        /// <param name="item">Specified item to display.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Only headered containers get the extra handling; plain containers use the base
            // preparation alone.
            HeaderedItemsControl itemsControl = element as HeaderedItemsControl;
            if (itemsControl != null)
            {
                DataTemplate template = itemsControl.ItemTemplate;
                DataTemplateSelector selector = itemsControl.ItemTemplateSelector;
                DataTemplateSelector dtselector = itemsControl.HeaderTemplateSelector;

                // These defaults are read before base preparation, which may forward the parent's
                // item settings to the container; afterwards the values that were default
                // beforehand are cleared so the parent's settings do not spill one level down into
                // the child drop-downs.
                bool hasItemStringFormat = HasDefaultValue(itemsControl, ItemsControl.ItemStringFormatProperty);
                bool hasItemContainerStyle = HasDefaultValue(itemsControl, ItemsControl.ItemContainerStyleProperty);
                bool hasItemContainerStyleSelector = HasDefaultValue(itemsControl, ItemsControl.ItemContainerStyleSelectorProperty);
                bool hasAlternationCount = HasDefaultValue(itemsControl, ItemsControl.AlternationCountProperty);
                bool hasItemBindingGroup = HasDefaultValue(itemsControl, ItemsControl.ItemBindingGroupProperty);

                base.PrepareContainerForItemOverride(element, item);

                // The container's own item template is put back after base preparation, so the
                // parent's template is used for the header only.
                if (ItemTemplate != null)
                {
                    itemsControl.ItemTemplate = template;
                }

                // With a parent selector, the header gets a fixed template chosen now, and the
                // container's own item selector is restored for its children.
                if (ItemTemplateSelector != null)
                {
                    // The container's own header selector wins over the parent's item selector
                    // when one is set.
                    if (dtselector == null)
                    {
                        itemsControl.SetValue(HeaderedItemsControl.HeaderTemplateSelectorProperty, null);
                        itemsControl.SetValue(HeaderedItemsControl.HeaderTemplateProperty, ItemTemplateSelector.SelectTemplate(item, element));
                    }
                    else
                    {
                        itemsControl.SetValue(HeaderedItemsControl.HeaderTemplateSelectorProperty, null);
                        itemsControl.SetValue(HeaderedItemsControl.HeaderTemplateProperty, dtselector.SelectTemplate(item, element));
                    }

                    itemsControl.ItemTemplateSelector = selector;
                }

                if (ItemStringFormat != null && hasItemStringFormat)
                {
                    itemsControl.ClearValue(ItemsControl.ItemStringFormatProperty);
                }

                if (ItemContainerStyle != null && hasItemContainerStyle)
                {
                    itemsControl.ClearValue(ItemsControl.ItemContainerStyleProperty);
                }

                if (ItemContainerStyleSelector != null && hasItemContainerStyleSelector)
                {
                    itemsControl.ClearValue(ItemsControl.ItemContainerStyleSelectorProperty);
                }

                // AlternationCount uses zero as "not set" instead of null.
                if (AlternationCount != 0 && hasAlternationCount)
                {
                    itemsControl.ClearValue(ItemsControl.AlternationCountProperty);
                }

                if (ItemBindingGroup != null && hasItemBindingGroup)
                {
                    itemsControl.ClearValue(ItemsControl.ItemBindingGroupProperty);
                }
            }
            else
            {
                base.PrepareContainerForItemOverride(element, item);
            }
        }

        /// <summary>
        /// Returns true if the dependency property has the default base value for the object
        /// it is apart of.
        /// </summary>
        /// <param name="target">The dependency object target.</param>
        /// <param name="dp">The dependency property to test.</param>
        /// <returns>True if the dependency property has the default value; otherwise, false.</returns>
        private static bool HasDefaultValue(DependencyObject target, DependencyProperty dp)
        {
            // The metadata is read but not used; only the base value source decides the result.
            PropertyMetadata metadata = dp.GetMetadata(target);
            ValueSource propertyValueSource = DependencyPropertyHelper.GetValueSource(target, dp);
            // Only a Default source counts, so values coming from styles, templates or inheritance
            // all make this return false.
            if (propertyValueSource.BaseValueSource == BaseValueSource.Default)
            {
                return true;
            }

            return false;
        }

        #endregion Methods
    } // LORVIVIO.Editor.Controls.RsBreadcrumbTrail
} // LORVIVIO.Editor.Controls
