using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a <see cref="FrameworkElement"/> that represents a group of dock items.
    /// </summary>
    [ContentProperty("Items")]
    public class RsDockGroup : FrameworkElement
    {
        #region Fields
        /// <summary>
        /// Defines the <see cref="HideResizeIndicators"/> that is owned by this control.
        /// </summary>
        public static readonly DependencyProperty HideResizeIndicatorsProperty;

        /// <summary>
        /// Defines the <see cref="ItemContainerStyle"/> that is owned by this control.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleProperty;

        /// <summary>
        /// Defines the <see cref="ItemsSource"/> that is owned by this control.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty;

        /// <summary>
        /// Defines the <see cref="ItemTemplate"/> that is owned by this control.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty;

        /// <summary>
        /// Defines the <see cref="Orientation"/> that is owned by this control.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;

        /// <summary>
        /// Defines the <see cref="ResizeBehaviour"/> that is owned by this control.
        /// </summary>
        public static readonly DependencyProperty ResizeBehaviourProperty;

        /// <summary>
        /// Defines the <see cref="ShowResizePreview"/> that is owned by this control.
        /// </summary>
        public static readonly DependencyProperty ShowResizePreviewProperty;

        /// <summary>
        /// Defines the backing store for the <see cref="HideResizeIndicators"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsDockGroup, bool> _hideResizeIndicators;

        /// <summary>
        /// Defines the backing store for the <see cref="ItemContainerStyle"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsDockGroup, Style> _itemContainerStyle;

        /// <summary>
        /// Defines the backing store for the <see cref="ItemsSource"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsDockGroup, IEnumerable> _itemsSource;

        /// <summary>
        /// Defines the backing store for the <see cref="ItemTemplate"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsDockGroup, DataTemplate> _itemTemplate;

        /// <summary>
        /// Defines the backing store for the <see cref="Orientation"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsDockGroup, Orientation> _orientation;

        /// <summary>
        /// Defines the backing store for the <see cref="ResizeBehaviour"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsDockGroup, SplitterStackPanelResizeBehaviour> _resizeBehaviour;

        /// <summary>
        /// Defines the backing store for the <see cref="ShowResizePreview"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsDockGroup, bool> _showResizePreview;

        /// <summary>
        /// The items control that acts a host for the items contained in this group.
        /// </summary>
        private readonly DockGroupItemsControl _itemsControl;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDockGroup"/> class.
        /// </summary>
        static RsDockGroup()
        {
            // Shares the splitter panel's property metadata, so values bound in the constructor
            // flow straight into the panel.
            _hideResizeIndicators.InitialiseAsOwner<RsDockGroup, bool>(RsSplitterStackPanel.HideResizeIndicatorsProperty, true);
            HideResizeIndicatorsProperty = _hideResizeIndicators.Property;
            // The ItemsControl properties are re-owned with change callbacks, which forward each
            // value to the inner items control.
            _itemContainerStyle.InitialiseAsOwner<RsDockGroup, Style>(ItemsControl.ItemContainerStyleProperty, OnItemContainerStyleChanged);
            ItemContainerStyleProperty = _itemContainerStyle.Property;
            _itemsSource.InitialiseAsOwner<RsDockGroup, IEnumerable>(ItemsControl.ItemsSourceProperty, OnItemsSourceChanged);
            ItemsSourceProperty = _itemsSource.Property;
            _itemTemplate.InitialiseAsOwner<RsDockGroup, DataTemplate>(ItemsControl.ItemTemplateProperty, OnItemTemplateChanged);
            ItemTemplateProperty = _itemTemplate.Property;
            _orientation.InitialiseAsOwner<RsDockGroup, Orientation>(RsSplitterStackPanel.OrientationProperty);
            OrientationProperty = _orientation.Property;
            _resizeBehaviour.InitialiseAsOwner<RsDockGroup, SplitterStackPanelResizeBehaviour>(RsSplitterStackPanel.ResizeBehaviourProperty);
            ResizeBehaviourProperty = _resizeBehaviour.Property;
            _showResizePreview.InitialiseAsOwner<RsDockGroup, bool>(RsSplitterStackPanel.ShowResizePreviewProperty);
            ShowResizePreviewProperty = _showResizePreview.Property;
            // Overrides the default style key, so the group is styled under its own type.
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsDockGroup>(FrameworkElement.DefaultStyleKeyProperty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDockGroup"/> class.
        /// </summary>
        public RsDockGroup()
        {
            // Each new panel created from this template is bound to this group's properties.
            // Changing them later updates the live panel.
            FrameworkElementFactory stackPanelFactor = new FrameworkElementFactory { Type = typeof(RsSplitterStackPanel) };
            stackPanelFactor.Bind(RsSplitterStackPanel.HideResizeIndicatorsProperty)
                .To(this, HideResizeIndicatorsProperty);
            stackPanelFactor.Bind(RsSplitterStackPanel.OrientationProperty)
                .To(this, OrientationProperty);
            stackPanelFactor.Bind(RsSplitterStackPanel.ResizeBehaviourProperty)
                .To(this, ResizeBehaviourProperty);
            stackPanelFactor.Bind(RsSplitterStackPanel.ShowResizePreviewProperty)
                .To(this, ShowResizePreviewProperty);

            // The panel template is assigned before the control is added, so the first layout pass
            // already uses the splitter panel.
            _itemsControl = new DockGroupItemsControl { ItemsPanel = new ItemsPanelTemplate(stackPanelFactor) };
            // The inner control is registered as both a visual and a logical child, so it is
            // rendered and also inherits the data context and resources.
            this.AddVisualChild(_itemsControl);
            this.AddLogicalChild(_itemsControl);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the resizing indicators are hidden in this splitter
        /// stack panel. This is a dependency property.
        /// </summary>
        public bool HideResizeIndicators
        {
            get { return _hideResizeIndicators.GetValue(this); }
            set { _hideResizeIndicators.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the Style that is applied to the container element generated for each item.
        /// This is a dependency property.
        /// </summary>
        public Style ItemContainerStyle
        {
            get { return _itemContainerStyle.GetValue(this); }
            set { _itemContainerStyle.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the collection used to generate the content of this <see cref="RsDockGroup"/>.
        /// </summary>
        public ItemCollection Items
        {
            // Items is only a passthrough. Adding items while ItemsSource is set throws, as it
            // does for any ItemsControl.
            get { return _itemsControl.Items; }
        }

        /// <summary>
        /// Gets or sets an object source used to generate the content of this <see cref="RsDockGroup"/>.
        /// This is a dependency property.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource.GetValue(this); }
            set
            {
                // Assigning null clears the local value instead of storing null, which lets a
                // binding or style value apply again.
                if (value == null)
                {
                    _itemsSource.ClearValue(this);
                    return;
                }

                _itemsSource.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets or sets the DataTemplate used to display each item. This is a dependency property.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return _itemTemplate.GetValue(this); }
            set { _itemTemplate.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating how child controls are ordered within this stack panel.
        /// This is a dependency property.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation.GetValue(this); }
            set { _orientation.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating how the splitter controls behave when they are resized.
        /// This is a dependency property.
        /// </summary>
        public SplitterStackPanelResizeBehaviour ResizeBehaviour
        {
            get { return _resizeBehaviour.GetValue(this); }
            set { _resizeBehaviour.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the resize preview is shown in this
        /// splitter stack panel. This is a dependency property.
        /// </summary>
        public bool ShowResizePreview
        {
            get { return _showResizePreview.GetValue(this); }
            set { _showResizePreview.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        protected sealed override int VisualChildrenCount
        {
            // Always 1, which matches GetVisualChild. It must change if more children are added.
            get { return 1; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Arranges the content of a <see cref="FrameworkElement"/>.
        /// </summary>
        /// <param name="finalSize">
        /// The size that this element should use to arrange its child elements.
        /// </param>
        /// <returns>
        /// A <see cref="Size"/> that represents the arranged size of this
        /// <see cref="FrameworkElement"/>.
        /// </returns>
        protected sealed override Size ArrangeOverride(Size finalSize)
        {
            // The control reports the inner control's actual size rather than finalSize, so it can
            // end up smaller than the slot it was given.
            _itemsControl.Arrange(new Rect(new Point(0, 0), finalSize));
            return new Size(_itemsControl.ActualWidth, _itemsControl.ActualHeight);
        }

        /// <summary>
        /// Returns a <see cref="Visual"/> child at the specified index from a collection of
        /// child elements.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the requested child element in the collection.
        /// </param>
        /// <returns>
        /// The requested child element. This should not return null; if the provided index is
        /// out of range, an exception is thrown.
        /// </returns>
        protected sealed override Visual GetVisualChild(int index)
        {
            // Any index other than 0 throws, because the inner items control is the only visual
            // child.
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _itemsControl;
        }

        /// <summary>
        /// Measures the content of a <see cref="FrameworkElement"/>.
        /// </summary>
        /// <param name="availableSize">
        /// The available size that this element can give to child elements. Infinity can be
        /// specified as a value to indicate that the element will size to whatever content is
        /// available.
        /// </param>
        /// <returns>
        /// A <see cref="Size"/> that represents the size that is required to arrange child content.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The available size is passed through unchanged, so the group desires exactly what
            // its items control desires.
            _itemsControl.Measure(availableSize);
            return _itemsControl.DesiredSize;
        }

        /// <summary>
        /// Called when the item container style dependency property has been changed on a
        /// instance of this class.
        /// </summary>
        /// <param name="source">
        /// The object where the value changed.
        /// </param>
        /// <param name="oldValue">
        /// The style property old value.
        /// </param>
        /// <param name="newValue">
        /// The style property new value.
        /// </param>
        private static void OnItemContainerStyleChanged(DependencyObject source, Style oldValue, Style newValue)
        {
            RsDockGroup element = (RsDockGroup)source;
            // A null style is forwarded too, which clears the inner control's container style.
            element._itemsControl.ItemContainerStyle = newValue;
        }

        /// <summary>
        /// Called when the items source dependency property has been changed on a
        /// instance of this class.
        /// </summary>
        /// <param name="source">
        /// The object where the value changed.
        /// </param>
        /// <param name="oldValue">
        /// The items source property old value.
        /// </param>
        /// <param name="newValue">
        /// The items source property new value.
        /// </param>
        private static void OnItemsSourceChanged(DependencyObject source, IEnumerable oldValue, IEnumerable newValue)
        {
            RsDockGroup element = (RsDockGroup)source;
            element._itemsControl.ItemsSource = newValue;
        }

        /// <summary>
        /// Called when the item template dependency property has been changed on a
        /// instance of this class.
        /// </summary>
        /// <param name="source">
        /// The object where the value changed.
        /// </param>
        /// <param name="oldValue">
        /// The template property old value.
        /// </param>
        /// <param name="newValue">
        /// The template property new value.
        /// </param>
        private static void OnItemTemplateChanged(DependencyObject source, DataTemplate oldValue, DataTemplate newValue)
        {
            RsDockGroup element = (RsDockGroup)source;
            element._itemsControl.ItemTemplate = newValue;
        }
        #endregion Methods

        /// <summary>
        /// Represents the items presenter that is used in this dock group.
        /// </summary>
        private class DockGroupItemsControl : ItemsControl
        {
            /// <summary>
            /// Creates or identifies the element that is used to display the given item.
            /// </summary>
            /// <returns>
            /// The element that is used to display the given item.
            /// </returns>
            protected override DependencyObject GetContainerForItemOverride()
            {
                // Every generated item is wrapped in an RsDockGroupItem.
                return new RsDockGroupItem();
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
                // Items that are already RsDockGroupItem instances are used directly and are not
                // wrapped again.
                return item is RsDockGroupItem;
            }
        }
    } // LORVIVIO.Editor.UI.Docking.Controls.RsDockGroup {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
