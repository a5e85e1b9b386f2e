using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a context item as a content control within the breadcrumb trail and breadcrumb
    /// menu.
    /// </summary>
    public class RsBreadcrumbContextItem : ContentControl
    {
        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsBreadcrumbContextItem"/> class.
        /// </summary>
        static RsBreadcrumbContextItem()
        {
            // Registration happens in the static constructor so the key exists before the style
            // key override and before any instance reads the property.
            IsHighlightedPropertyKey =
                DependencyProperty.RegisterReadOnly(
                "IsHighlighted",
                typeof(Boolean),
                typeof(RsBreadcrumbContextItem),
                new FrameworkPropertyMetadata(false));
            IsHighlightedProperty = IsHighlightedPropertyKey.DependencyProperty;
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsBreadcrumbContextItem),
                new FrameworkPropertyMetadata(typeof(RsBreadcrumbContextItem)));
        }

        #endregion Constructors

        #region Dependency Properties

        /// <summary>
        /// The private dependency property key for the
        /// <see cref="RsBreadcrumbContextItem.IsHighlighted"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsHighlightedPropertyKey;

        /// <summary>
        /// Identifies the <see cref="RsBreadcrumbContextItem.IsHighlighted"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty;

        #endregion Dependency Properties

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the breadcrumb context item is highlighted.
        /// </summary>
        public Boolean IsHighlighted
        {
            get { return (Boolean)GetValue(IsHighlightedProperty); }
            // Although the setter is public, it writes through the read-only key, so outside code
            // can set the value only through this property.
            set { SetValue(IsHighlightedPropertyKey, value); }
        }

        #endregion Properties

        #region Overidden Event Handlers

        /// <summary>
        /// Occurs when focus moves in this element.
        /// </summary>
        /// <param name="e">
        /// The data for the event.
        /// </param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Marking the event handled stops the focus and mouse notifications bubbling to outer
            // breadcrumb elements, which would otherwise react to the same input twice.
            e.Handled = true;
            RsBreadcrumbTrailItem trailItem =
                this.GetVisualOrLogicalAncestor<RsBreadcrumbTrailItem>();
            if (trailItem != null)
            {
                trailItem.NotifyItemEnter(this);
            }

            base.OnGotKeyboardFocus(e);
        }

        /// <summary>
        /// Occurs when the left mouse button is released with the mouse pointer over this
        /// element.
        /// </summary>
        /// <param name="e">
        /// The data for the event.
        /// </param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            RsBreadcrumbTrailItem trailItem =
                this.GetVisualOrLogicalAncestor<RsBreadcrumbTrailItem>();
            if (trailItem != null)
            {
                // The selection is the bound data item when there is one, falling back to the
                // control itself for items declared directly in markup.
                Object item = this;
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(this);
                if (owner != null)
                {
                    Object data = owner.ItemContainerGenerator.ItemFromContainer(this);
                    if (data != null && data != DependencyProperty.UnsetValue)
                    {
                        item = data;
                    }
                }
                // SetCurrentValue keeps any binding on SelectedItem in place instead of replacing
                // it with a local value.
                trailItem.SetCurrentValue(
                    RsBreadcrumbTrailItem.SelectedItemProperty,
                    item);
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Occurs when the mouse pointer enters this element.
        /// </summary>
        /// <param name="e">
        /// The data for the event.
        /// </param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            e.Handled = true;
            RsBreadcrumbTrailItem trailItem =
                this.GetVisualOrLogicalAncestor<RsBreadcrumbTrailItem>();
            if (trailItem != null)
            {
                trailItem.NotifyItemEnter(this);
            }

            base.OnMouseEnter(e);
        }

        #endregion Overidden Event Handlers

        #region Methods

        /// <summary>
        /// Sets the value of the <see cref="RsBreadcrumbContextItem.IsHighlighted"/> dependency
        /// property
        /// </summary>
        internal void SetIsHighlighted(Boolean isHighlighted)
        {
            // Writes through the read-only key; internal so breadcrumb containers in this library
            // can drive highlighting.
            SetValue(IsHighlightedPropertyKey, isHighlighted);
        }

        #endregion Methods
    } // LORVIVIO.Editor.Controls.RsBreadcrumbContextItem {Class}
} // LORVIVIO.Editor.Controls {Namespace}
