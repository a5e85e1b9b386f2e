using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

namespace LORVIVIO.Editor.Controls.Dock.Document
{
    /// <summary>
    /// Panel used to arrange the document tab items, hiding the ones that do not fit.
    /// </summary>
    internal class RsDocumentTabPanel 
        : RsReorderTabPanel
    {
        #region Properties
        /// <summary>
        /// HasHiddenItemsAtEnd dependency property.
        /// </summary>
        public static readonly DependencyProperty HasHiddenItemsAtEndProperty;

        /// <summary>
        /// HasHiddenItemsAtStart dependency property.
        /// </summary>
        public static readonly DependencyProperty HasHiddenItemsAtStartProperty;

        /// <summary>
        /// HasHiddenItems dependency property.
        /// </summary>
        public static readonly DependencyProperty HasHiddenItemsProperty;

        /// <summary>
        /// HasHiddenItemsAtEnd dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey _hasHiddenItemsAtEndPropertyKey;

        /// <summary>
        /// HasHiddenItemsAtStart dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey _hasHiddenItemsAtStartPropertyKey;

        /// <summary>
        /// HasHiddenItems dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey _hasHiddenItemsPropertyKey;

        /// <summary>
        /// Determines the offset used when finding what child tab items would be
        /// measured / arrange as visible or not visible.
        /// </summary>
        private int _firstVisibleTab;

        /// <summary>
        /// Timer that temporarily prevents the selected tab from being scrolled into view.
        /// </summary>
        private Timer _selectedVisiblePreventer;

        /// <summary>
        /// The number of tabs that were arranged as visible during the last arrange pass.
        /// </summary>
        private int _visibleTabs;
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDocumentTabPanel"/> class.
        /// </summary>
        static RsDocumentTabPanel()
        {
            // The keys stay private so only this class can write these flags through its protected
            // setters; outside code can only read or bind to them. All three default to false.
            _hasHiddenItemsPropertyKey =
                DependencyProperty.RegisterReadOnly(
                "HasHiddenItems",
                typeof(bool),
                typeof(RsDocumentTabPanel),
                new PropertyMetadata(false));
            HasHiddenItemsProperty = _hasHiddenItemsPropertyKey.DependencyProperty;

            _hasHiddenItemsAtEndPropertyKey =
                DependencyProperty.RegisterReadOnly(
                "HasHiddenItemsAtEnd",
                typeof(bool),
                typeof(RsDocumentTabPanel),
                new PropertyMetadata(false));
            HasHiddenItemsAtEndProperty = _hasHiddenItemsAtEndPropertyKey.DependencyProperty;

            _hasHiddenItemsAtStartPropertyKey = 
                DependencyProperty.RegisterReadOnly(
                "HasHiddenItemsAtStart",
                typeof(bool),
                typeof(RsDocumentTabPanel),
                new PropertyMetadata(false));
            HasHiddenItemsAtStartProperty = _hasHiddenItemsAtStartPropertyKey.DependencyProperty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDocumentTabPanel"/> class.
        /// </summary>
        public RsDocumentTabPanel()
        {
            // ArrangeOverride returns only the width the tabs use, so left alignment keeps the
            // strip at the left edge when that is less than the slot.
            this.HorizontalAlignment = HorizontalAlignment.Left;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the index of the first tab that is arranged as visible.
        /// </summary>
        public int FirstVisibleTab
        {
            get
            {
                return _firstVisibleTab;
            }

            set
            {
                // Setting this does not re-measure or re-arrange the panel by itself; the caller
                // has to invalidate layout afterwards.
                _firstVisibleTab = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are any hidden items.
        /// </summary>
        public bool HasHiddenItems
        {
            get
            {
                return (bool)GetValue(HasHiddenItemsProperty); 
            }

            protected set
            {
                SetValue(_hasHiddenItemsPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are hidden items after the visible ones.
        /// </summary>
        public bool HasHiddenItemsAtEnd
        {
            get
            {
                return (bool)GetValue(HasHiddenItemsAtEndProperty);
            }

            protected set
            {
                SetValue(_hasHiddenItemsAtEndPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are hidden items before the visible ones.
        /// </summary>
        public bool HasHiddenItemsAtStart
        {
            get
            {
                return (bool)GetValue(HasHiddenItemsAtStartProperty);
            }

            protected set
            {
                SetValue(_hasHiddenItemsAtStartPropertyKey, value);
            }
        }

        /// <summary>
        /// Gets the number of tabs that are currently arranged as visible.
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
        /// Stops any running preventer timer and re-arranges the panel so that the
        /// selected tab is brought into view.
        /// </summary>
        public void EnsureSelectionIsVisible()
        {
            if (_selectedVisiblePreventer != null)
            {
                // The using statement keeps the timer reference from before the field is cleared
                // and disposes that timer, so no later tick runs. Disposing stops the preventer
                // early.
                using (_selectedVisiblePreventer)
                {
                    _selectedVisiblePreventer = null;
                }
            }

            // With the preventer cleared, the next arrange pass may move FirstVisibleTab to bring
            // the selected tab into view.
            InvalidateArrange();
        }

        /// <summary>
        /// Starts a timer that prevents the selected tab from being scrolled into view
        /// for one second.
        /// </summary>
        public void StartPreventerTimer()
        {
            if (_selectedVisiblePreventer != null)
            {
                // A restart replaces any running timer, so the one-second window counts from the
                // latest call.
                using (_selectedVisiblePreventer)
                {
                    _selectedVisiblePreventer = null;
                }
            }

            TimeSpan ts = new TimeSpan(0, 0, 0, 1);
            // The tick runs on a thread-pool thread and disposes the timer, so in practice it
            // fires only once. The tick does not invalidate layout, so nothing scrolls until the
            // next arrange pass.
            _selectedVisiblePreventer = new Timer(OnPreventerTick, this, ts, ts);
        }

        /// <summary>
        /// Arranges the child tab items, hiding the ones that do not fit.
        /// </summary>
        /// <param name="finalSize">
        /// The final area within the parent that this element should use to arrange
        /// itself and its children.
        /// </param>
        /// <returns>
        /// The actual size that is used within its layout slot.
        /// </returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "The code in reality isn't to complex it is just poorly documented.")]
        protected override Size ArrangeOverride(Size finalSize)
        {
            int selectedIndex = 0;
            bool selectedBeforeFirst = false;
            bool selectedAfterLast = false;
            bool selectedVisible = false;
            // Starts as true so that with no children nothing counts as hidden at the end.
            bool visible = true;
            double xOffset = 0.0;
            UIElementCollection children = InternalChildren;
            this._visibleTabs = 0;
            for (int i = 0; i < children.Count; i++)
            {
                visible = true;
                FrameworkElement target = children[i] as FrameworkElement;
                double itemWidth = target.DesiredSize.Width;
                // The tab at FirstVisibleTab is always shown, even when it is wider than the
                // panel. MeasureOverride shrinks that one tab to the available width.
                if (i != FirstVisibleTab)
                {
                    if (i < FirstVisibleTab)
                    {
                        visible = false;
                    }
                    else if (visible)
                    {
                        double itemEnd = xOffset + itemWidth;
                        // xOffset includes tabs that are already hidden, so once one tab
                        // overflows, every later tab does too. The tolerance keeps a tab that ends
                        // at 300.000004 in a 300-wide panel visible.
                        visible = !IsSignificantlyGreater(finalSize.Width, itemEnd);
                    }
                }

                // Hidden rather than Collapsed, so tabs that do not fit keep their measured size
                // and width for the next pass.
                target.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                // Tabs before FirstVisibleTab are hidden and take up no horizontal space.
                if (i >= FirstVisibleTab)
                {
                    if (visible)
                    {
                        this._visibleTabs++;
                        target.Arrange(new Rect(xOffset, 0.0, itemWidth, finalSize.Height));
                    }

                    xOffset += itemWidth;
                }

                TabItem tabTarget = target as TabItem;
                if (tabTarget != null && tabTarget.IsSelected)
                {
                    selectedVisible = true;
                    selectedIndex = i;
                    selectedAfterLast = !visible;
                    selectedBeforeFirst = i < FirstVisibleTab;
                }
            }

            HasHiddenItems = !visible || FirstVisibleTab > 0;
            // Since overflow only grows along the strip, the last child's visibility shows whether
            // any tab at the end is hidden.
            HasHiddenItemsAtEnd = !visible;
            HasHiddenItemsAtStart = FirstVisibleTab > 0;
            Size resultSize = new Size();
            resultSize.Width = xOffset;
            resultSize.Height = finalSize.Height;

            // While the preventer timer runs, the strip does not jump to the selected tab. This
            // allows tabs to be shifted by hand for a moment.
            if (_selectedVisiblePreventer == null)
            {
                if (selectedVisible)
                {
                    if (selectedBeforeFirst)
                    {
                        // The selected tab lies before the visible range, so it becomes the first
                        // visible tab.
                        FirstVisibleTab = selectedIndex;
                        InvalidateMeasure();
                    }

                    if (selectedAfterLast)
                    {
                        // Scroll until the target control is fully visible in the area
                        // available
                        FirstVisibleTab = 0;
                        double space = finalSize.Width;

                        // Walks back from the selected tab and adds up widths until they no longer
                        // fit. For example, with a width of 300 and tabs 4, 3 and 2 at widths 120,
                        // 100 and 90, the space left goes 180, 80, then -10 at tab 2. So
                        // FirstVisibleTab becomes 3. If all tabs fit, it stays 0.
                        for (int i = selectedIndex; i >= 0; i--)
                        {
                            UIElement item = children[i];
                            space -= item.DesiredSize.Width;
                            if (space < 0.0)
                            {
                                FirstVisibleTab = i + 1;
                                break;
                            }
                        }

                        InvalidateMeasure();
                    }
                }
            }

            // Pull hidden tabs at the start back into view while there is unused space
            // after the last visible tab.
            if (FirstVisibleTab != 0)
            {
                // This is negative when tabs already overflow at the end, and then the first check
                // below stops the loop.
                double availableSpace = finalSize.Width - xOffset;

                for (int i = FirstVisibleTab - 1; i >= 0; i--)
                {
                    // Indexes past the last child, for example after tabs were removed, are
                    // stepped over without using up any space.
                    if (i <= children.Count - 1)
                    {
                        UIElement item = children[i];
                        availableSpace -= item.DesiredSize.Width;
                        // For example, with a width of 400 and an xOffset of 250, a preceding tab
                        // of width 100 leaves 50, so it is pulled in. A next one of width 80 would
                        // go to -30, so the loop stops.
                        if (availableSpace < 0.0 || FirstVisibleTab <= 0)
                        {
                            break;
                        }
                    }

                    FirstVisibleTab--;
                    // Each change of FirstVisibleTab forces a new layout pass, which re-applies
                    // the rules above with the new offset.
                    InvalidateMeasure();
                }
            }

            return resultSize;
        }

        /// <summary>
        /// Returns a clipping geometry only when the panel clips to its bounds.
        /// </summary>
        /// <param name="layoutSlotSize">
        /// The size of the panel's layout slot.
        /// </param>
        /// <returns>
        /// The clipping geometry, or null if the panel does not clip to its bounds.
        /// </returns>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // Returning null turns off layout clipping, so a tab wider than the arranged area
            // draws past the edge unless ClipToBounds is set.
            if (!this.ClipToBounds)
            {
                return null;
            }

            return base.GetLayoutClip(layoutSlotSize);
        }

        /// <summary>
        /// Measures the child tab items.
        /// </summary>
        /// <param name="availableSize">
        /// The available size that this element can give to child elements.
        /// </param>
        /// <returns>
        /// The size that this element determines it needs during layout.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size resultSize = new Size();
            // Unlimited width gives each tab its natural width, which is what ArrangeOverride uses
            // to decide what fits.
            Size childConstraint = new Size(double.PositiveInfinity, availableSize.Height);

            UIElementCollection children = this.InternalChildren;
            int count = children.Count;
            for (int i = 0; i < count; i++)
            {
                UIElement child = children[i];
                if (child != null)
                {
                    child.Measure(childConstraint);
                    Size childSize = child.DesiredSize;
                    
                    if (i == this.FirstVisibleTab && childSize.Width > availableSize.Width)
                    {
                        child.Measure(availableSize);
                        childSize = child.DesiredSize;
                    }

                    resultSize.Width += childSize.Width;
                    resultSize.Height = Math.Max(resultSize.Height, childSize.Height);
                }
            }

            // The panel never asks for more width than it is offered. Overflowing tabs are handled
            // by hiding them in arrange.
            resultSize.Width = Math.Min(resultSize.Width, availableSize.Width);
            return resultSize;
        }

        /// <summary>
        /// Shifts the tabs left or right depending on the direction of the mouse wheel.
        /// </summary>
        /// <param name="e">
        /// The mouse wheel event data.
        /// </param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            // A negative delta means the wheel turned toward the user.
            if (e.Delta < 0)
            {
                // The commands are routed from this panel, so their handlers must be on the panel
                // or one of its ancestors.
                if (DockingCommands.ShiftLeft.CanExecute(null, this))
                {
                    DockingCommands.ShiftLeft.Execute(null, this);
                }
            }
            else if (e.Delta > 1)
            {
                if (DockingCommands.ShiftRight.CanExecute(null, this))
                {
                    DockingCommands.ShiftRight.Execute(null, this);
                }
            }
        }

        /// <summary>
        /// Checks if the two values are nearly equal.
        /// </summary>
        /// <param name="value1">
        /// The first value to check.
        /// </param>
        /// <param name="value2">
        /// The second value to check.
        /// </param>
        /// <returns>
        /// True if the two are nearly equal; otherwise false.
        /// </returns>
        private bool AreNearlyEqual(double value1, double value2)
        {
            if (this.IsNonreal(value1) || this.IsNonreal(value2))
            {
                // Subtracting NaN or infinity would give NaN or infinity, so an exact comparison
                // is used instead. CompareTo treats NaN as equal to NaN, and an infinity as equal
                // only to the same infinity.
                return value1.CompareTo(value2) == 0;
            }

            // The tolerance is absolute, 0.00001 layout units, whatever the size of the values.
            return Math.Abs(value1 - value2) < 0.00001;
        }

        /// <summary>
        /// Checks if the specified value is not a real number.
        /// </summary>
        /// <param name="value">
        /// The value to check.
        /// </param>
        /// <returns>
        /// True if the specified value is NaN or infinite; otherwise false.
        /// </returns>
        private bool IsNonreal(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value);
        }

        /// <summary>
        /// Checks if the second supplied value is significantly greater than the
        /// first supplied.
        /// </summary>
        /// <param name="value1">
        /// The first value.
        /// </param>
        /// <param name="value2">
        /// The second value.
        /// </param>
        /// <returns>
        /// True if the second supplied value is significantly greater than the
        /// first supplied; otherwise false.
        /// </returns>
        private bool IsSignificantlyGreater(double value1, double value2)
        {
            return value2 > value1 && !this.AreNearlyEqual(value1, value2);
        }

        /// <summary>
        /// Called when the preventer timer elapses; disposes of the timer.
        /// </summary>
        /// <param name="state">
        /// The timer state object.
        /// </param>
        private void OnPreventerTick(object state)
        {
            // If the timer was already disposed and the field cleared, using on a null reference
            // does nothing.
            using (_selectedVisiblePreventer)
            {
                _selectedVisiblePreventer = null;
            }
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.Controls.Dock.Document
