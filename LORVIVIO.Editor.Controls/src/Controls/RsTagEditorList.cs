namespace LORVIVIO.Editor.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using LORVIVIO.Editor.Controls.Helpers;
    
    /// <summary>
    /// Represents a list container that can be used to display the matched items within a
    /// <see cref="Controls.RsTagEditor"/>
    /// </summary>
    public class RsTagEditorList : ItemsControl
    {
        /// <summary>
        /// Initializes static members of the <see cref="RsTagEditorList"/> class.
        /// </summary>
        static RsTagEditorList()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
               typeof(RsTagEditorList),
            new FrameworkPropertyMetadata(typeof(RsTagEditorList)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsTagEditorList"/> class.
        /// </summary>
        public RsTagEditorList()
        {
            // Subscribed for the lifetime of the control so the highlighted container can be
            // resolved after each generation pass.
            this.ItemContainerGenerator.StatusChanged += this.OnStatusChanged;
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the given item. 
        /// </summary>
        /// <returns>
        /// The element that is used to display the given item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container is an RsTagEditorListItem, which the highlight lookup
            // below relies on for its cast.
            return new RsTagEditorListItem();
        }
        
        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container. 
        /// </summary>
        /// <param name="item">
        /// The item to check. 
        /// </param>
        /// <returns>
        /// True if the item is (or is eligible to be) its own container; otherwise, false. 
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are RsTagEditorListItem instances are shown directly, without a
            // new wrapper container.
            return item is RsTagEditorListItem;
        }
        
        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">
        /// The element that is used to display the given item. 
        /// </param>
        /// <param name="item">
        /// The item to display.
        /// </param>
        protected override void PrepareContainerForItemOverride(
            DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // The enclosing editor may be found through either the visual or the logical tree;
            // without one, no highlight is tracked.
            RsTagEditor parent = this.GetVisualOrLogicalAncestor<RsTagEditor>();
            // The parent's container is set only while it is still null, so an existing container
            // is never replaced; it needs a highlighted item to look up.
            if (parent != null && parent.HighlightedItem != null && parent.HighlightedContainer == null)
            {
                DependencyObject highlightedDepObject = 
                    this.ItemContainerGenerator.ContainerFromItem(parent.HighlightedItem);

                // ContainerFromItem returns null until the container for the highlighted item
                // exists; the status-changed handler retries once generation completes.
                if (highlightedDepObject != null)
                {
                    // If the container is of another type, the cast yields null and the parent's
                    // container stays unset.
                    parent.HighlightedContainer = highlightedDepObject as RsTagEditorListItem;
                }
            }
        }

        /// <summary>
        /// The private function that gets invoked when the status of the item container
        /// generator changes.
        /// </summary>
        /// <param name="sender">
        /// The object that raised this event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnStatusChanged(object sender, System.EventArgs e)
        {
            // Only after generation finishes can ContainerFromItem find every container, so this
            // pass catches a highlighted item whose container was not yet mapped while individual
            // containers were being prepared.
            if (this.ItemContainerGenerator.Status ==
                System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                RsTagEditor parent = this.GetVisualOrLogicalAncestor<RsTagEditor>();
                if (parent != null && parent.HighlightedItem != null && parent.HighlightedContainer == null)
                {
                    DependencyObject highlightedDepObject =
                        this.ItemContainerGenerator.ContainerFromItem(parent.HighlightedItem);

                    if (highlightedDepObject != null)
                    {
                        parent.HighlightedContainer = highlightedDepObject as RsTagEditorListItem;
                    }
                }
            }
        }
    }
}
