using System;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the tab panel used by the document well control
    /// </summary>
    public class RsDocumentWellTabPanel : Panel
    {
        #region Dependency Properties

        /// <summary>
        /// The dependency property that indicates whether there are any items that are not
        /// visible hidden at the end of this panel.
        /// </summary>
        public static readonly DependencyProperty HasHiddenItemsAtEndProperty;

        /// <summary>
        /// The dependency property that indicates whether there are any items that are not
        /// visible hidden at the start of this panel.
        /// </summary>
        public static readonly DependencyProperty HasHiddenItemsAtStartProperty;

        /// <summary>
        /// The dependency property that indicates whether there are any hidden within this
        /// panel.
        /// </summary>
        public static readonly DependencyProperty HasHiddenItemsProperty;
        #endregion Dependency Properties

        /// <summary>
        /// A private dependency property key reference pointing to the HasHiddenItems property.
        /// </summary>
        private static readonly DependencyPropertyKey _hasHiddenItemsPropertyKey = DependencyProperty.RegisterReadOnly(
            "HasHiddenItems",
            typeof(bool),
            typeof(RsDocumentWellTabPanel),
            new PropertyMetadata(false));

        /// <summary>
        /// A private dependency property key reference pointing to the HasHiddenItemsAtEnd
        /// property.
        /// </summary>
        private static readonly DependencyPropertyKey _hasHiddenItemsAtEndPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "HasHiddenItemsAtEnd",
            typeof(bool),
            typeof(RsDocumentWellTabPanel),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// A private dependency property key reference pointing to the
        /// HasHiddenItemsAtStart property.
        /// </summary>
        private static readonly DependencyPropertyKey _hasHiddenItemsAtStartPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "HasHiddenItemsAtStart",
            typeof(bool),
            typeof(RsDocumentWellTabPanel),
            new FrameworkPropertyMetadata(false));

        #region Fields
        /// <summary>
        /// Private value indicating the index of the first visible tab.
        /// </summary>
        private int _firstVisibleTab;

        /// <summary>
        /// Indicating whether the selected item should be forcefully made visible when
        /// arranging.
        /// </summary>
        private bool _forceSelectionVisiblity;

        /// <summary>
        /// Previous width of the control.
        /// </summary>
        private double _previousSizeWidth;

        /// <summary>
        /// Private value indicating whether the render size has changed since the last arrange
        /// internal.
        /// </summary>
        private bool _renderSizeChanged;

        /// <summary>
        /// Private value indicating whether the selection was visible last time the panel arranged
        /// itself.
        /// </summary>
        private bool _selectionPreviouslyVisible;

        /// <summary>
        /// Prevents the selected visible timer from starting for a given amount of time.
        /// </summary>
        private Timer _selectedVisiblePreventer;

        /// <summary>
        /// Private value holding the number of currently visible tabs.
        /// </summary>
        private int _visibleTabs;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentWellTabPanel"/> class.
        /// </summary>
        static RsDocumentWellTabPanel()
        {
            Type ownerType = typeof(RsDocumentWellTabPanel);

            HasHiddenItemsProperty = _hasHiddenItemsPropertyKey.DependencyProperty;

            HasHiddenItemsAtEndProperty = _hasHiddenItemsAtEndPropertyKey.DependencyProperty;

            HasHiddenItemsAtStartProperty = _hasHiddenItemsAtStartPropertyKey.DependencyProperty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentWellTabPanel"/> class.
        /// </summary>
        public RsDocumentWellTabPanel()
            : base()
        {
            // Left alignment keeps the panel at its measured width, which is capped at the
            // available width, instead of stretching across the whole slot.
            HorizontalAlignment = HorizontalAlignment.Left;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the value indicating the index of the first visible tab.
        /// </summary>
        public int FirstVisibleTab
        {
            get
            {
                return _firstVisibleTab;
            }

            // Setting this does not invalidate layout by itself; callers must trigger measure or
            // arrange for the change to show.
            set
            {
                _firstVisibleTab = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are any tabs that are not visible.
        /// </summary>
        public bool HasHiddenItems
        {
            get { return (bool)GetValue(HasHiddenItemsProperty); }
            protected set { SetValue(_hasHiddenItemsPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating whether there are any tabs that are not visible at the end of
        /// this panel.
        /// </summary>
        public bool HasHiddenItemsAtEnd
        {
            get { return (bool)GetValue(HasHiddenItemsAtEndProperty); }
            protected set { SetValue(_hasHiddenItemsAtEndPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating whether there are any tabs that are not visible at the start of
        /// this panel
        /// </summary>
        public bool HasHiddenItemsAtStart
        {
            get { return (bool)GetValue(HasHiddenItemsAtStartProperty); }
            protected set { SetValue(_hasHiddenItemsAtStartPropertyKey, value); }
        }

        /// <summary>
        /// Gets the number of tabs that are currently visible.
        /// </summary>
        public int VisibleTabs
        {
            get
            {
                return _visibleTabs;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Ensures that the selected tab is visible.
        /// </summary>
        public void EnsureSelectionIsVisible()
        {
            if (_selectedVisiblePreventer != null)
            {
                using (_selectedVisiblePreventer) { _selectedVisiblePreventer = null; }
            }

            // Starts the preventer before forcing visibility. While it runs, the automatic moves
            // in ArrangeOverride that depend on it being null are suppressed.
            StartPreventerTimer();

            // Read and cleared by the next arrange pass, so the forced reveal applies to one
            // arrange only.
            _forceSelectionVisiblity = true;
            InvalidateArrange();
        }

        /// <summary>
        /// Creates/resets the selection visible preventer timer (a disposable object used to
        /// dispose the selected visible timer for a given amount of time after the method has been
        /// called).
        /// </summary>
        public void StartPreventerTimer()
        {
            if (_selectedVisiblePreventer != null)
            {
                using (_selectedVisiblePreventer) { _selectedVisiblePreventer = null; }
            }

            // One-second delay. The first tick disposes the timer and clears the field, so in
            // effect it fires once.
            TimeSpan period = new TimeSpan(0, 0, 0, 1);
            _selectedVisiblePreventer = new Timer(
                OnPreventerTick,
                this,
                period,
                period);
        }

        /// <summary>
        /// When implemented in a derived class, positions child elements and determines a size.
        /// </summary>
        /// <param name="finalSize">
        /// The final area within the parent that this object should use to arrange itself and its
        /// children.
        /// </param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Passes the force flag, then clears it so later arranges fall back to the
            // resize-driven rules.
            Size result = ArrangeOverride(finalSize, _forceSelectionVisiblity);
            _forceSelectionVisiblity = false;
            return result;
        }

        /// <summary>
        /// Returns a <see cref="Geometry"/> for a clipping mask. The mask applies if the layout
        /// system attempts to arrange an element that is larger than the available display space.
        /// </summary>
        /// <param name="layoutSlotSize">The size of the part of the element that does visual
        /// presentation.
        /// </param>
        /// <returns>
        /// The clipping geometry.
        /// </returns>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // With ClipToBounds off, no layout clip is applied, so tabs arranged past the panel
            // edge are not cut off by layout.
            if (!ClipToBounds)
            {
                return null;
            }

            return base.GetLayoutClip(layoutSlotSize);
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child
        /// elements and determines a size for the <see cref="FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent can give to the child.
        /// </param>
        /// <returns>
        /// The size that this <see cref="FrameworkElement"/> determines it needs during layout,
        /// based on its calculations of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Records whether the available width changed. Arrange uses this to decide whether to
            // bring a hidden selection back into view after a resize.
            _renderSizeChanged = availableSize.Width != _previousSizeWidth;
            _previousSizeWidth = availableSize.Width;

            Size measureSize = new Size();

            // Infinite width lets each tab report its natural width. Height stays bounded.
            Size constraint = new Size(Double.PositiveInfinity, availableSize.Height);
            UIElementCollection elements = InternalChildren;
            int childrenAvailable = elements.Count;
            for (int i = 0; i < childrenAvailable; i++)
            {
                UIElement element = elements[i];
                if (element == null)
                {
                    continue;
                }

                element.Measure(constraint);
                Size childSize = element.DesiredSize;
                // Only the first visible tab is re-measured to fit. Example: available 100, tab
                // wants 150, so it is measured at 100 and can shrink instead of vanishing.
                if (i == FirstVisibleTab && childSize.Width > availableSize.Width)
                {
                    element.Measure(availableSize);
                    childSize = element.DesiredSize;
                }

                measureSize.Width += childSize.Width;
                measureSize.Height = Math.Max(measureSize.Height, childSize.Height);
            }

            // Caps the width at the available width. Example: tabs 80+90+70=240 with 200 available
            // gives a width of 200.
            measureSize.Width = Math.Min(measureSize.Width, availableSize.Width);
            return measureSize;
        }

        /// <summary>
        /// Provides handling for the MouseWheel event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // A negative delta shifts left; the command runs only if CanExecute allows it from
            // this panel.
            if (e.Delta < 0)
            {
                RoutedUICommand command = RsDocumentWell.ShiftLeftCommand;
                if (command.CanExecute(null, this))
                {
                    command.Execute(null, this);
                }
            }
            else if (e.Delta > 1)
            {
                RoutedUICommand command = RsDocumentWell.ShiftRightCommand;
                if (command.CanExecute(null, this))
                {
                    command.Execute(null, this);
                }
            }
        }

        /// <summary>
        /// Returns whether or not two System.Double numbers are equal within an
        /// acceptable range of error.
        /// </summary>
        /// <param name="value1">
        /// The first System.Double number to compare.
        /// </param>
        /// <param name="value2">
        /// The second System.Double number to compare.
        /// </param>
        /// <returns>
        /// true if value1 and value2 are equal; otherwise, false.
        /// </returns>
        private bool AreNearlyEqual(double value1, double value2)
        {
            // For NaN or infinity the comparison is exact. CompareTo treats NaN as equal to NaN,
            // unlike ==.
            if ((IsNonreal(value1)) || (IsNonreal(value2)))
            {
                return (value1.CompareTo(value2) == 0);
            }
            else
            {
                // Finite values within 0.00001 of each other count as equal.
                return (Math.Abs(value1 - value2) < 1e-05);
            }
        }

        /// <summary>
        /// Returns whether or not the specified System.Double is not a real number
        /// (NaN or Infinity).
        /// </summary>
        /// <param name="value">
        /// The System.Double to test.
        /// </param>
        /// <returns>
        /// true if d value is NaN or Infinity; otherwise, false.
        /// </returns>
        private bool IsNonreal(double value)
        {
            return Double.IsNaN(value) || Double.IsInfinity(value);
        }

        /// <summary>
        /// Returns true if value1 is greater than value2 and the two values are not
        /// close enough to be considered equal.
        /// </summary>
        /// <param name="value1">
        /// The first System.Double number to compare.
        /// </param>
        /// <param name="value2">
        /// The second System.Double number to compare.
        /// </param>
        /// <returns>
        /// true if value1 is greater than value2 and the two values are not close
        /// enough to be considered equal; otherwise, false.
        /// </returns>
        private bool IsSignificantlyGreater(double value1, double value2)
        {
            // True only when value2 exceeds value1 by more than the tolerance.
            return ((value2 > value1) && !AreNearlyEqual(value1, value2));
        }

        /// <summary>
        /// Occurs on a timer tick to reset the preventer timer.
        /// </summary>
        /// <param name="state">
        /// Originating timer information (not used).
        /// </param>
        private void OnPreventerTick(object state)
        {
            using (_selectedVisiblePreventer) { _selectedVisiblePreventer = null; }
        }

        /// <summary>
        /// Arranges the panel by adjusting the visibility of the items within the panel and
        /// positioning them correctly.
        /// </summary>
        /// <param name="finalSize">
        /// The final size that should be taken up by the panel and all its children.
        /// </param>
        /// <param name="forceSelectionVisiblity">
        /// A value indicating whether the selected item should be forcefully made visible.
        /// </param>
        /// <returns>
        /// A <see cref="Size"/> structure that represents the desired size for the panel and all
        /// its children.
        /// </returns>
        private Size ArrangeOverride(Size finalSize, bool forceSelectionVisiblity)
        {
            double tabPosition = 0.0;
            UIElementCollection elements = InternalChildren;
            // Stays 0 when no tab is selected. It is only used when selectionIsSelected is true.
            int selectionIndex = 0;

            bool selectionIsHidden = false;
            bool selectionIsHiddenToTheLeft = false;
            bool selectionIsSelected = false;
            bool visible = true;

            _visibleTabs = 0;
            for (int i = 0; i < elements.Count; ++i)
            {
                visible = true;
                FrameworkElement element = elements[i] as FrameworkElement;
                double currentElementWidth = element.DesiredSize.Width;

                // The first visible tab is always visible, even when it is wider than the panel.
                if (i != FirstVisibleTab)
                {
                    if (i < FirstVisibleTab)
                    {
                        visible = false;
                    }
                    else if (visible == true)
                    {
                        // This item is after FirstVisibleTab, determine if it should be visible.
                        double single = tabPosition + currentElementWidth;
                        // A later tab is hidden once its right edge passes the panel width.
                        // Example: width 200, position 150, tab 60 gives 210, so it is hidden.
                        visible = !IsSignificantlyGreater(finalSize.Width, single);
                    }
                }

                Visibility visibility = visible ? Visibility.Visible : Visibility.Hidden;
                // SetCurrentValue changes the value without replacing bindings or style setters on
                // Visibility.
                element.SetCurrentValue(VisibilityProperty, visibility);

                // Update position and visible tab counter if required
                if (i >= FirstVisibleTab)
                {
                    // Hidden tabs are not arranged, but the position still advances. tabPosition
                    // therefore ends as the total width from the first visible tab to the last
                    // tab.
                    if (visible)
                    {
                        _visibleTabs++;

                        // The rectangle the item should be placed within
                        Rect posRect = new Rect(
                            tabPosition,
                            0.0,
                            currentElementWidth,
                            finalSize.Height);
                        element.Arrange(posRect);
                    }

                    tabPosition += currentElementWidth;
                }

                TabItem tab = element as TabItem;
                if (tab != null)
                {
                    if (tab.IsSelected)
                    {
                        selectionIsSelected = true;
                        selectionIndex = i;
                        selectionIsHidden = !visible;
                        // Tabs before FirstVisibleTab are always hidden, so this marks a selection
                        // scrolled off to the left.
                        selectionIsHiddenToTheLeft = i < FirstVisibleTab;
                    }
                }
            }

            // After the loop, visible holds the last tab's state. Positions only grow, so a hidden
            // last tab means tabs are hidden at the end. With no children it stays true.
            HasHiddenItems = !visible || FirstVisibleTab > 0;
            HasHiddenItemsAtEnd = !visible;
            HasHiddenItemsAtStart = FirstVisibleTab > 0;

            Size size = new Size();
            // The width includes tabs past the edge, so it can exceed finalSize.Width.
            size.Width = tabPosition;
            size.Height = finalSize.Height;

            if (selectionIsSelected)
            {
                if (selectionIsHidden)
                {
                    bool shouldBeVisible = forceSelectionVisiblity;
                    if (!shouldBeVisible)
                    {
                        // The automatic reveal needs no running preventer, a width change, and a
                        // selection that was visible on the last arrange. A resize then keeps the
                        // selected tab in view without undoing a scroll the user made.
                        if (_selectedVisiblePreventer == null &&
                            _renderSizeChanged &&
                            _selectionPreviouslyVisible)
                        {
                            shouldBeVisible = true;
                        }
                    }

                    if (shouldBeVisible)
                    {
                        if (selectionIsHiddenToTheLeft)
                        {
                            // A selection hidden to the left becomes the first visible tab.
                            FirstVisibleTab = selectionIndex;
                        }
                        else
                        {
                            FirstVisibleTab = 0;
                            double remainingWidth = finalSize.Width;
                            // Walks left from the selection, subtracting widths until they
                            // overflow. Example: width 200, tabs 3 to 5 each 80, selection 5: 120,
                            // 40, then -40 at i=3, so the first visible tab is 4.
                            for (int i = selectionIndex; i >= 0; --i)
                            {
                                UIElement element = elements[i];
                                remainingWidth -= element.DesiredSize.Width;
                                if (remainingWidth < 0)
                                {
                                    FirstVisibleTab = i + 1;
                                    break;
                                }
                            }
                        }

                        selectionIsHidden = false;
                        // Re-measures so the new first tab gets the fit-to-width measure and the
                        // next arrange uses the new index.
                        InvalidateMeasure();
                    }
                }
            }

            // Stored for the resize rule on the next arrange.
            _selectionPreviouslyVisible = !selectionIsHidden;
            if (FirstVisibleTab != 0)
            {
                // Uses the space left over after the last tab to pull earlier tabs back into view,
                // one per iteration, while they still fit.
                double remainingWidth = finalSize.Width - tabPosition;
                for (int i = FirstVisibleTab - 1; i >= 0; --i)
                {
                    if (i <= (elements.Count - 1))
                    {
                        UIElement element = elements[i];
                        remainingWidth -= element.DesiredSize.Width;
                        if (remainingWidth < 0 || FirstVisibleTab <= 0)
                        {
                            // If the next earlier tab does not fit and tabs are hidden at the end,
                            // the first visible tab moves one step right. This happens only while
                            // no preventer is running.
                            if (HasHiddenItemsAtEnd && _selectedVisiblePreventer == null)
                            {
                                FirstVisibleTab++;
                                InvalidateMeasure();
                            }

                            break;
                        }
                    }

                    // Each pass reveals one more earlier tab. The loop stops at index 0, so the
                    // value never goes below 0 here.
                    --FirstVisibleTab;
                    InvalidateMeasure();
                }
            }

            return size;
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.Controls
