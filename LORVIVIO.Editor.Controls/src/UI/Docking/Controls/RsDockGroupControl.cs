using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Custom version of the <see cref="System.Windows.Controls.ItemsControl"/> class.
    /// </summary>
    public class RsDockGroupControl : ItemsControl, IKnownDockingControl
    {
        #region Dependency Properties

        /// <summary>
        /// The dependency property representation of the <see cref="HideResizeIndicators"/> property.
        /// </summary>
        public static readonly DependencyProperty HideResizeIndicatorsProperty;

        /// <summary>
        /// The dependency property representation of the <see cref="Orientation"/> property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;

        /// <summary>
        /// The dependency property representation of the <see cref="ResizeBehaviour"/> property.
        /// </summary>
        public static readonly DependencyProperty ResizeBehaviourProperty;

        /// <summary>
        /// The dependency property representation of the <see cref="ShowResizePreview"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowResizePreviewProperty;

        private static readonly DependencyProperty<RsDockGroupControl, bool> _hideResizeIndicators;
        private static readonly DependencyProperty<RsDockGroupControl, Orientation> _orientation;
        private static readonly DependencyProperty<RsDockGroupControl, SplitterStackPanelResizeBehaviour>
            _resizeBehaviour;

        private static readonly DependencyProperty<RsDockGroupControl, bool> _showResizePreview;

        #endregion Dependency Properties

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsDockGroupControl"/> class.
        /// </summary>
        static RsDockGroupControl()
        {
            // Registered as an added owner of the splitter panel's property, so a value set here
            // on the group can be template-bound to the inner panel under the same identity; the
            // default is true, so indicators start hidden.
            _hideResizeIndicators.InitialiseAsOwner(RsSplitterStackPanel.HideResizeIndicatorsProperty, true);
            HideResizeIndicatorsProperty = _hideResizeIndicators.Property;
            // Orientation defaults to Horizontal, re-arranges the group when it changes, and
            // raises the layout orientation event through OnOrientationChanged.
            _orientation.InitialiseAsOwner(
                RsSplitterStackPanel.OrientationProperty,
                Orientation.Horizontal,
                OnOrientationChanged,
                PropertyOptions.AffectsArrange);

            OrientationProperty = _orientation.Property;
            // Shared with the splitter panel with no override, so the default resize behaviour
            // comes from the panel's registration.
            _resizeBehaviour.InitialiseAsOwner(RsSplitterStackPanel.ResizeBehaviourProperty);
            ResizeBehaviourProperty = _resizeBehaviour.Property;
            _showResizePreview.InitialiseAsOwner(RsSplitterStackPanel.ShowResizePreviewProperty);
            ShowResizePreviewProperty = _showResizePreview.Property;
            // Dock groups default to collapsible, unlike the inherited default of the docking
            // property.
            DockingProperties.CanCollapseProperty.OverrideMetadata<RsDockGroupControl, bool>(true);
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsDockGroupControl>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDockGroupControl"/> class.
        /// </summary>
        internal RsDockGroupControl()
        {
            // Every group built through this constructor counts as docked from the start; the
            // constructor is internal so groups come from the docking factory.
            DockingProperties.SetIsDocked(this, true);
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the splitter control indicator should be hidden.
        /// </summary>
        public bool HideResizeIndicators
        {
            get { return _hideResizeIndicators.GetValue(this); }
            set { _hideResizeIndicators.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the orientation of this stack.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation.GetValue(this); }
            set { _orientation.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the behaviour that controls how the panels are resized.
        /// </summary>
        public SplitterStackPanelResizeBehaviour ResizeBehaviour
        {
            get { return _resizeBehaviour.GetValue(this); }
            set { _resizeBehaviour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a preview should be shown of the new size when
        /// resizing has finished.
        /// </summary>
        public bool ShowResizePreview
        {
            get { return _showResizePreview.GetValue(this); }
            set { _showResizePreview.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the number of items that are visible within this stack.
        /// </summary>
        public int VisibleItemCount
        {
            get
            {
                int result = 0;
                // The cast throws if an item is not a FrameworkElement, so this count relies on
                // every item being an element; collapsed and hidden items are both left out.
                foreach (FrameworkElement child in Items)
                {
                    if (child.Visibility == Visibility.Visible)
                    {
                        ++result;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the underlying stack panel that is in charge of the actual arrangement of the panels.
        /// </summary>
        internal RsSplitterStackPanel StackPanel { get; private set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Called when the template is applied; attaches to the underlying stack panel so that the end
        /// of a resize can be reported.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Unhook the old panel first, since templates can be re-applied; otherwise a replaced
            // panel would keep raising resize-finished on this group.
            if (this.StackPanel != null)
            {
                this.StackPanel.ResizingFinished -= this.OnPanelResizingFinished;
            }

            // A template without a splitter panel named PART_Panel leaves StackPanel null, and the
            // methods below then fall back to defaults.
            this.StackPanel = this.GetTemplateChild("PART_Panel") as RsSplitterStackPanel;

            if (this.StackPanel != null)
            {
                this.StackPanel.ResizingFinished += this.OnPanelResizingFinished;
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Gets the <see cref="SplitterStackPanelLength"/> object for the given size that will result
        /// in the actual size of the provided value.
        /// </summary>
        /// <param name="size">
        /// The amount of space to get the <see cref="SplitterStackPanelLength"/> object for.
        /// </param>
        /// <returns>
        /// A <see cref="SplitterStackPanelLength"/> object that will result in the actual size provided.
        /// </returns>
        internal SplitterStackPanelLength GetLengthForActualSize(double size)
        {
            if (this.StackPanel == null)
            {
                // With no template applied there is nothing to measure against, so the raw size is
                // used as a plain length.
                return new SplitterStackPanelLength(size);
            }

            return this.StackPanel.GetLengthForActualSize(size);
        }

        /// <summary>
        /// Gets the preview rectangle for the resize at the specified position.
        /// </summary>
        /// <param name="index">
        /// The index of the control that is being resized.
        /// </param>
        /// <param name="length">
        /// The length to preview.
        /// </param>
        /// <param name="min">
        /// The minimum length to preview.
        /// </param>
        /// <returns>
        /// A <see cref="Rect"/> object that defines the location and size of the preview.
        /// </returns>
        internal Rect Preview(int index, double length, double min)
        {
            if (this.StackPanel == null)
            {
                // With no panel there is nothing to preview, so an empty rectangle is returned.
                return new Rect();
            }

            return this.StackPanel.Preview(index, length, min);
        }

        /// <summary>
        /// Creates or identifies the element that is used to display the given item.
        /// </summary>
        /// <returns>
        /// A <see cref="ContentControl"/> object.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Items that are not elements are wrapped in a plain ContentControl; elements are
            // hosted directly.
            return new ContentControl();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">
        /// The object to check.
        /// </param>
        /// <returns>
        /// True if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Any element, including nested groups and document groups, is placed straight into
            // the panel so its attached splitter length applies to it.
            return item is FrameworkElement;
        }

        /// <summary>
        /// Called whenever the contents of the items controls collection changed.
        /// </summary>
        /// <param name="e">
        /// The event data for this event.
        /// </param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }

        /// <summary>
        /// This methods gets called whenever the orientation changes.
        /// </summary>
        /// <param name="source">
        /// The source dependency object whose <see cref="OrientationProperty"/> changed.
        /// </param>
        private static void OnOrientationChanged(DependencyObject source)
        {
            // Only the source is passed on; the old and new orientation are not part of the event.
            DockingEvents.RaiseLayoutOrientationChangedEvent((UIElement)source);
        }

        #region IKnownDockingControl Implementation
        DockingResourceKeyId IKnownDockingControl.GetKnownStyleKeyId()
        {
            return DockingResourceKeyId.DockGroupControlStyle;
        }

        BaseValueSource IKnownDockingControl.GetStyleSource()
        {
            // Lets the styling code tell a locally set or themed style apart from the default
            // before it replaces it.
            return this.GetValueSource(StyleProperty);
        }

        /// <summary>
        /// Occurs whenever this dock control stops being resized.
        /// </summary>
        /// <param name="sender">
        /// The sender that raised this event.
        /// </param>
        /// <param name="e">
        /// The event data for this event.
        /// </param>
        private void OnPanelResizingFinished(object sender, EventArgs e)
        {
            // Re-raised from this group so handlers see the group, not the inner panel, as the
            // element that finished resizing.
            DockingEvents.RaiseLayoutResizeFinishedEvent(this);
        }

        void IKnownDockingControl.SetDefaultStyleKey(ResourceKey key)
        {
            this.SetValue(FrameworkElement.DefaultStyleKeyProperty, key);
        }

        void IKnownDockingControl.SetStyleResourceReference(ResourceKey resourceKey)
        {
            this.SetResourceReference(FrameworkElement.StyleProperty, resourceKey);
        }
        #endregion IKnownDockingControl Implementation
        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDockGroupControl {Class}
}
