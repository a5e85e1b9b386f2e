using System.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a list view control that can have its items rearranged with drag and drop.
    /// </summary>
    public class RsDraggableListView : RsListView
    {
        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDraggableListView"/> class.
        /// </summary>
        static RsDraggableListView()
        {
            // Points the default style lookup at this type so the theme style keyed by this class
            // applies instead of the base list view's style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsDraggableListView),
                new FrameworkPropertyMetadata(typeof(RsDraggableListView)));
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Manually sets the <see cref="RsListView.AnchorItem"/> property.
        /// </summary>
        /// <param name="item">
        ///   The new anchor item.
        /// </param>
        internal void SetAnchorItem(object item)
        {
            // Lets code in the same assembly move the selection anchor, for example after a drop
            // changes which entry should anchor extended selection.
            this.AnchorItem = item;
        }

        /// <summary>
        /// Creates or identifies the element used to display a specified item.
        /// </summary>
        /// <returns>
        /// A <see cref="DependencyObject"/> that is used to display the given item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each generated container is a draggable item, which is what lets entries be dragged;
            // the plain list item type would not support rearranging.
            return new RsDraggableListViewItem();
        }

        /// <summary>
        /// Determines if a specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">
        /// The item to check.
        /// </param>
        /// <returns>
        /// true if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already draggable containers are used directly, so every other item
            // is wrapped by the override above.
            return item is RsDraggableListViewItem;
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="FrameworkElement.Loaded" /> routed event
        /// reaches an element in its route that is derived from this class. Implement this method
        /// to add class handling for this event.
        /// </summary>
        /// <param name="sender">
        /// The object the event was raised on.
        /// </param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Reassigning the key after load makes the control pick up this class's own theme
            // style even if a base type or an earlier assignment changed the key; the base class's
            // handling of the event is not run here.
            DefaultStyleKey = typeof(RsDraggableListView);
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">
        /// Element used to display the specified item.
        /// </param>
        /// <param name="item">
        /// Specified item to display.
        /// </param>
        protected override void PrepareContainerForItemOverride(
            DependencyObject element,
            object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            RsDraggableListViewItem draggableItem = element as RsDraggableListViewItem;
            if (draggableItem != null)
            {
                // Containers are recycled or restyled by the base class, so the key is reset on
                // every preparation; only containers of the draggable type are touched, and any
                // other element passes through unchanged.
                draggableItem.ResetDefaultStyleKey();
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsDraggableListView {Class}
} // LORVIVIO.Editor.Controls {Namespace}
