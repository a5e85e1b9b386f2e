using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// <see cref="RsViewGroupControlPanel"/> implementation for an <see cref="RsDocumentGroupPaneControl"/>.
    /// </summary>
    public class RsDocumentGroupControlPanel : RsViewGroupControlPanel
    {
        #region Fields
        /// <summary>
        /// The dependency property that represents the
        /// <see cref="FirstVisibleTab"/> property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FirstVisibleTabProperty;
        /// <summary>
        /// Typed wrapper for the FirstVisibleTab property; the public field above is taken from it
        /// in the static constructor so both refer to the same registration.
        /// </summary>
        private static readonly DependencyProperty<RsDocumentGroupControlPanel, int> _firstVisibleTab;

        /// <summary>
        /// The dependency property that represents the
        /// <see cref="HasHiddenItems"/> property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HasHiddenItemsProperty;
        private static readonly DependencyProperty<RsDocumentGroupControlPanel, bool> _hasHiddenItems;

        /// <summary>
        /// The dependency property that represents the
        /// <see cref="HasHiddenItemsAtEnd"/> property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HasHiddenItemsAtEndProperty;
        private static readonly DependencyProperty<RsDocumentGroupControlPanel, bool> _hasHiddenItemsAtEnd;

        /// <summary>
        /// The dependency property that represents the
        /// <see cref="HasHiddenItemsAtStart"/> property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HasHiddenItemsAtStartProperty;
        private static readonly DependencyProperty<RsDocumentGroupControlPanel, bool> _hasHiddenItemsAtStart;

        /// <summary>
        /// Created once per panel and kept across passes because it carries state between measure
        /// and arrange, such as the previous width and whether the selection was visible before.
        /// </summary>
        private readonly LayoutHelper _layoutHelper;
        /// <summary>
        /// Set by EnsureSelectionIsVisible and consumed by the next arrange pass only, after which
        /// it is reset.
        /// </summary>
        private bool _forceSelectionVisiblity;
        /// <summary>
        /// Raised while the layout helper writes FirstVisibleTab itself, so that write does not
        /// start the cool-down timer or ask for another measure.
        /// </summary>
        private bool _ignoreFirstVisibleTabChange;
        /// <summary>
        /// While this timer exists the panel will not scroll a hidden selection back into view on a
        /// width change, so a scroll by the user is not undone at once.
        /// </summary>
        private Timer _selectedVisiblePreventer;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsDocumentGroupControlPanel"/> class.
        /// </summary>
        static RsDocumentGroupControlPanel()
        {
            // FirstVisibleTab starts at zero and reports changes so the panel can re-measure and
            // start the cool-down.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _firstVisibleTab,
                nameof(FirstVisibleTab),
                0,
                OnFirstVisibleTabChanged);
            FirstVisibleTabProperty = _firstVisibleTab.Property;

            // The three hidden-item flags are read-only and written only by the layout helper
            // after each arrange.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _hasHiddenItems,
                nameof(HasHiddenItems),
                BooleanBoxes.False,
                PropertyOptions.ReadOnly);
            HasHiddenItemsProperty = _hasHiddenItems.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _hasHiddenItemsAtEnd,
                nameof(HasHiddenItemsAtEnd),
                BooleanBoxes.False,
                PropertyOptions.ReadOnly);
            HasHiddenItemsAtEndProperty = _hasHiddenItemsAtEnd.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _hasHiddenItemsAtStart,
                nameof(HasHiddenItemsAtStart),
                BooleanBoxes.False,
                PropertyOptions.ReadOnly);
            HasHiddenItemsAtStartProperty = _hasHiddenItemsAtStart.Property;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsDocumentGroupControlPanel"/> class.
        /// </summary>
        public RsDocumentGroupControlPanel()
        {
            _layoutHelper = new LayoutHelper(this);
        }
        #endregion // Constructors

        #region Events
        /// <summary>
        /// Event that gets raised whenever the arrange pass is completed.
        /// </summary>
        public event System.EventHandler ArrangePassCompleted;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating the index of the first item in the panel that is still
        /// visible.
        /// </summary>
        public int FirstVisibleTab
        {
            get { return _firstVisibleTab.GetValue(this); }
            set { _firstVisibleTab.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether there are any items hidden in this panel.
        /// </summary>
        public bool HasHiddenItems
        {
            get { return _hasHiddenItems.GetValue(this); }
            private set { _hasHiddenItems.SetValue(this, BooleanBoxes.Box(value)); }
        }

        /// <summary>
        /// Gets a value indicating whether there are any items hidden at the end of this panel.
        /// </summary>
        public bool HasHiddenItemsAtEnd
        {
            get { return _hasHiddenItemsAtEnd.GetValue(this); }
            private set { _hasHiddenItemsAtEnd.SetValue(this, BooleanBoxes.Box(value)); }
        }

        /// <summary>
        /// Gets a value indicating whether there are any items hidden at the start of this panel.
        /// </summary>
        public bool HasHiddenItemsAtStart
        {
            get { return _hasHiddenItemsAtStart.GetValue(this); }
            private set { _hasHiddenItemsAtStart.SetValue(this, BooleanBoxes.Box(value)); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Ensures that the active tab is visible.
        /// </summary>
        public override void EnsureSelectionIsVisible()
        {
            // An explicit request outranks the cool-down, so any running timer is disposed and
            // cleared first.
            if (_selectedVisiblePreventer != null)
            {
                using (_selectedVisiblePreventer)
                {
                    _selectedVisiblePreventer = null;
                }
            }

            // Only a flag is set here; the scroll itself happens in the next arrange pass.
            _forceSelectionVisiblity = true;
            InvalidateArrange();
        }

        /// <summary>
        /// Gets the bounds of the screen that is not in use by the tabs.
        /// </summary>
        /// <returns>
        /// The bounding rectangle that defines the screen area that is free.
        /// </returns>
        public override Rect GetUnusedScreenBounds()
        {
            double usedWidth = 0.0;
            // Tabs before the first visible index take up no room, so only the tabs from there on
            // are added up.
            for (int n = 0; n < _layoutHelper.Count; ++n)
            {
                PanelItem item = _layoutHelper[n];
                if (item.Index < this.FirstVisibleTab)
                {
                    continue;
                }

                // The extra unit is the one-pixel gap that ArrangeItems leaves after each tab.
                usedWidth += item.DesiredWidth + 1;
            }

            double constraintWidth = _layoutHelper.Constraint.Width;
            // When the tabs are wider than the panel there is no free area, and a size-only
            // rectangle at the origin is returned, not screen coordinates.
            if (usedWidth > constraintWidth)
            {
                return new Rect(new Size(constraintWidth, this.ActualHeight));
            }

            // Both corners are turned into screen coordinates, so the result runs from the end of
            // the last tab to the right edge of the panel.
            Point start = this.PointToScreen(new Point(usedWidth, 0));
            Point end = this.PointToScreen(new Point(constraintWidth, this.ActualHeight));
            return new Rect(start, end);
        }

        /// <summary>
        /// Gets the results for a preview insert using the specified parameters.
        /// </summary>
        /// <param name="request">
        /// The parameters to use when the preview.
        /// </param>
        /// <returns>
        /// The results to the preview.
        /// </returns>
        public override PreviewResult Preview(PreviewRequest request)
        {
            Rect rect = new Rect();

            // The helper holds the current children with the requested items inserted, so the
            // indices below refer to that combined list.
            PreviewHelper previewItems = new PreviewHelper(this, request);
            // The preview rectangle is as wide as the inserted items together and as tall as the
            // tallest of them.
            for (int i = request.Index; i < request.Index + request.Items.Length; i++)
            {
                rect.Width += previewItems[i].DesiredWidth;
                rect.Height = Math.Max(rect.Height, previewItems[i].DesiredHeight);
            }

            // Searches forward from the current first visible tab for the first start index at
            // which the selected item would still fit.
            for (int firstVisible = this.FirstVisibleTab; firstVisible < previewItems.Count; firstVisible++)
            {
                if (!previewItems.Valid(firstVisible))
                {
                    continue;
                }

                // A start other than zero means there are hidden tabs at the start, and 23 units
                // are kept free in front of the first tab, the same amount PreviewHelper adds and
                // removes for each hidden side.
                if (firstVisible != 0)
                {
                    rect.X += 23.0;
                }

                // Moves the preview to the right past the tabs that sit between the first visible
                // tab and the insert point.
                for (int i = firstVisible; i < request.Index; i++)
                {
                    rect.X += previewItems[i].DesiredWidth;
                }

                break;
            }

            // The rectangle is cut at the measured width so the preview never reaches past the
            // panel.
            if (rect.X + rect.Width > _layoutHelper.Constraint.Width)
            {
                rect.Width = _layoutHelper.Constraint.Width - rect.X;
            }

            return new PreviewResult(rect);
        }

        /// <summary>
        /// When implemented in a derived class, positions child elements and determines a
        /// panels size for a <see cref="T:System.Windows.Controls.Panel"/> derived class.
        /// </summary>
        /// <param name="finalSize">
        /// The final area within the parent that this object should use to arrange itself and its children.
        /// </param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The value is saved because the layout helper may change FirstVisibleTab during
            // arrange.
            int firstVisibleIndex = this.FirstVisibleTab;
            // The guard has to be set before Arrange, because Arrange writes FirstVisibleTab, and
            // it must be cleared again afterwards even when the value did not change.
            _ignoreFirstVisibleTabChange = true;
            Size result = _layoutHelper.Arrange(finalSize, _forceSelectionVisiblity);
            _forceSelectionVisiblity = false;
            _ignoreFirstVisibleTabChange = false;
            // A new first visible tab changes which tab Measure shrinks to fit, so another measure
            // pass is needed.
            if (firstVisibleIndex != this.FirstVisibleTab)
            {
                this.InvalidateMeasure();
            }

            // Raised after the hidden-item flags and the first and last visible markers have been
            // updated.
            ArrangePassCompleted?.Invoke(this, EventArgs.Empty);
            return result;
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for
        /// child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <param name="constraint">
        /// An upper limit <see cref="T:System.Windows.Size"/> that should not be exceeded.
        /// </param>
        /// <returns>
        /// The <see cref="T:System.Windows.Size"/> that represents the desired size of the
        /// element.
        /// </returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // A new item snapshot is taken on every measure, so children added or removed since
            // the last pass are included.
            PanelItems previewItems = new PanelItems(this);
            return _layoutHelper.Measure(constraint, this.FirstVisibleTab, previewItems);
        }

        /// <summary>
        /// Raises the <see cref="FrameworkElement.MouseWheel"/> routed event.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // A negative wheel delta scrolls toward the start, but only when tabs are hidden
            // there; this keeps FirstVisibleTab from going below zero.
            if (e.Delta < 0)
            {
                if (this.HasHiddenItemsAtStart)
                {
                    this.FirstVisibleTab--;
                }
            }
            else if (e.Delta > +1)
            {
                if (this.HasHiddenItemsAtEnd)
                {
                    this.FirstVisibleTab++;
                }
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="FirstVisibleTab"/> property is changed
        /// for a <see cref="RsDocumentGroupControlPanel"/> instance.
        /// </summary>
        /// <param name="source">
        /// The <see cref="DependencyObject"/> on which the property has changed value.
        /// </param>
        private static void OnFirstVisibleTabChanged(DependencyObject source)
        {
            ((RsDocumentGroupControlPanel)source).OnFirstVisibleIndexChanged();
        }

        /// <summary>
        /// Gets a value indicating whether the selection can be made visible given the cool
        /// down timer.
        /// </summary>
        /// <returns>
        /// True if it can change to make the selection visible; otherwise, false.
        /// </returns>
        private bool CanMakeSelectionVisible()
        {
            return _selectedVisiblePreventer == null;
        }

        /// <summary>
        /// Called when the <see cref="FirstVisibleTab"/> property changes for this panel.
        /// </summary>
        private void OnFirstVisibleIndexChanged()
        {
            // This change came from the layout pass itself; the guard is consumed here so later
            // changes made by the user still start the timer.
            if (_ignoreFirstVisibleTabChange)
            {
                _ignoreFirstVisibleTabChange = false;
                return;
            }

            // A change made by the user starts the cool-down, so the next arrange does not move
            // the selected tab straight back into view.
            StartPreventerTimer();
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Called whenever the prevent timer ticks to inform the panel that it can make the
        /// selection visible.
        /// </summary>
        /// <param name="state">
        /// Not used.
        /// </param>
        private void OnPreventerTick(object state)
        {
            // Runs on a thread-pool thread; it disposes this timer and clears the field so
            // CanMakeSelectionVisible returns true again.
            using (_selectedVisiblePreventer)
            {
                _selectedVisiblePreventer = null;
            }
        }

        /// <summary>
        /// Starts the timer that prevents the makes the selection visible feature from making the active
        /// tab visible.
        /// </summary>
        private void StartPreventerTimer()
        {
            // Restarting the timer disposes the old one, so only one timer is running at a time
            // and the cool-down starts again from now.
            if (_selectedVisiblePreventer != null)
            {
                using (_selectedVisiblePreventer)
                {
                    _selectedVisiblePreventer = null;
                }
            }

            // The timer is set to fire once a second; the first tick disposes it, so in practice
            // the cool-down lasts about one second.
            TimeSpan period = new TimeSpan(0, 0, 0, 1);
            _selectedVisiblePreventer = new Timer(OnPreventerTick, this, period, period);
        }
        #endregion // Methods

        #region Classes
        /// <summary>
        /// Private class used to help layout the panel.
        /// </summary>
        private class LayoutHelper
        {
            #region Fields
            private readonly RsDocumentGroupControlPanel _panel;
            private Size _arrangeResult;
            private int _firstVisibleIndex;
            private PanelItems _items;
            /// <summary>
            /// Holds the width from the last measure so that only a real width change counts as a
            /// resize.
            /// </summary>
            private double _previousSizeWidth;
            private bool _renderSizeChanged;
            private PanelItem _selectedItem;
            /// <summary>
            /// Remembers whether the selected tab was visible after the last arrange; only then
            /// does a resize bring it back into view.
            /// </summary>
            private bool _selectionPreviouslyVisible;
            private int _visibleItems;
            #endregion // Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the LayoutHelper class.
            /// </summary>
            /// <param name="panel">
            /// The group control panel this item is associated with.
            /// </param>
            public LayoutHelper(RsDocumentGroupControlPanel panel)
            {
                _panel = panel;
            }
            #endregion // Constructors

            #region Properties
            /// <summary>
            /// Gets the number of children in this layout helper.
            /// </summary>
            public int Count
            {
                get { return _items.Count; }
            }

            /// <summary>
            /// Gets the constraint that has been passed along when measured.
            /// </summary>
            public Size Constraint { get; private set; }
            #endregion // Properties

            #region Indexers
            /// <summary>
            /// Gets the panel item stored in this layout helper at the specified index.
            /// </summary>
            /// <param name="index">
            /// The zero-based index of the item to get.
            /// </param>
            /// <returns>
            /// The panel item that represents the child item at the specified index.
            /// </returns>
            public PanelItem this[int index]
            {
                get { return _items[index]; }
            }
            #endregion // Indexers

            #region Methods
            /// <summary>
            /// Performs the layout for the panel using the specified final size.
            /// </summary>
            /// <param name="finalSize">
            /// The final size that the panel has been allocated in the layout system.
            /// </param>
            /// <param name="forceSelectionVisiblity">
            /// A value indicating whether the active item should be forced visible.
            /// </param>
            /// <returns>
            /// The actual size that is used after the elements has been arranged in layout.
            /// </returns>
            public Size Arrange(Size finalSize, bool forceSelectionVisiblity)
            {
                // The counters are reset on every pass because ArrangeItems adds to them and
                // records the selected item again.
                _visibleItems = 0;
                _firstVisibleIndex = _panel.FirstVisibleTab;
                _selectedItem = null;
                // The order matters: items are placed first, then the first index is fixed up from
                // the result, and then the flags and markers are worked out from that fixed index.
                this.ArrangeItems(finalSize);
                this.ResolveFirstVisibleIndex(finalSize, forceSelectionVisiblity);
                this.SetupHiddenValues();
                this.UpdateAttachedVisibleIndexProperties();
                return _arrangeResult;
            }

            /// <summary>
            /// Handles the measuring of the document group panel using the specified constraints
            /// and items.
            /// </summary>
            /// <param name="constraint">
            /// The constraint.
            /// </param>
            /// <param name="firstVisibleIndex">
            /// The index of the first visible item.
            /// </param>
            /// <param name="items">
            /// The items that have been measured so far.
            /// </param>
            /// <returns>
            /// The desired size for the children within the panel.
            /// </returns>
            public Size Measure(Size constraint, int firstVisibleIndex, PanelItems items)
            {
                this.Constraint = constraint;
                _items = items;
                // Compares the new width with the one from the last measure; the first measure
                // always counts as a change unless the width is zero.
                _renderSizeChanged = this.Constraint.Width != _previousSizeWidth;
                _previousSizeWidth = this.Constraint.Width;

                Size usedSize = new Size();
                // Tabs are measured with unlimited width so each one reports its full natural
                // width.
                Size measure = new Size(double.PositiveInfinity, this.Constraint.Height);
                for (int n = 0; n < items.Count; n++)
                {
                    items[n].Measure(measure);

                    // Only the first visible tab is measured again at the panel width when it is
                    // wider than the panel, so at least a clipped tab is always shown.
                    if ((n == firstVisibleIndex)
                        && items[n].DesiredWidth > this.Constraint.Width)
                    {
                        items[n].Measure(this.Constraint);
                    }

                    usedSize.Width += items[n].DesiredWidth;
                    usedSize.Height = Math.Max(usedSize.Height, items[n].DesiredHeight);
                }

                // n tabs have n−1 one-pixel gaps between them; for example three tabs of width 50
                // need 152.
                if (items.Count > 1)
                {
                    usedSize.Width += items.Count - 1;
                }

                // The desired width is capped at the available width, because tabs that do not fit
                // are hidden, not shown with scrolling.
                usedSize.Width = Math.Min(usedSize.Width, Constraint.Width);
                return usedSize;
            }

            /// <summary>
            /// Arranges the items in this panel using the specified final size.
            /// </summary>
            /// <param name="finalSize">
            /// The final size in which to layout the items.
            /// </param>
            private void ArrangeItems(Size finalSize)
            {
                double xCoord = 0.0;
                for (int n = 0; n < Count; n++)
                {
                    PanelItem item = this[n];
                    // Tabs before the first visible index are hidden and take up no width.
                    if (n < _firstVisibleIndex)
                    {
                        item.IsVisible = false;
                        item.CommitVisibility();
                    }
                    else
                    {
                        item.IsVisible = true;
                        if (n != _firstVisibleIndex)
                        {
                            // If this isn't the first control place on the group panel (also applies
                            // to the second control unless there was too much stuff on the tabs
                            // themselves) we need to check the remaining size of the panel before
                            // making the button visible if we don't, it would just be cut off which
                            // looks pretty bad so we hide it instead.
                            double rightEdge = xCoord + item.DesiredWidth;
                            // Any tab after the first whose right edge would pass the final width
                            // is hidden, not clipped; the first visible tab is always shown.
                            item.IsVisible = !DoubleUtil.IsSignificantlyGreater(rightEdge, finalSize.Width);
                        }

                        item.CommitVisibility();
                        if (item.IsVisible)
                        {
                            _visibleItems++;
                            item.Arrange(new Rect(xCoord, 0, item.DesiredWidth, finalSize.Height));
                        }

                        // A collapsed tab takes no space and leaves no gap, while a hidden tab
                        // still moves the position on, as does a visible one.
                        if (item.ElementVisibility != Visibility.Collapsed)
                        {
                            xCoord += item.DesiredWidth + 1;
                        }
                    }

                    if (item.IsSelected)
                    {
                        _selectedItem = item;
                    }
                }

                // The used width includes the gap after the last counted tab, so it can be one
                // unit wider than the tabs themselves.
                _arrangeResult = new Size(xCoord, finalSize.Height);
            }

            /// <summary>
            /// Performs the visibility calculations for the selected tab in the specified arrange
            /// parameters.
            /// </summary>
            /// <param name="finalSize">
            /// The final size that the panel has been allocated in the layout system.
            /// </param>
            /// <param name="forceSelectionToBeVisible">
            /// A value indicating whether the active item in the panel should be forced
            /// visible.
            /// </param>
            private void HandleSelectionVisibility(Size finalSize, bool forceSelectionToBeVisible)
            {
                if (IsSelectionHidden())
                {
                    // When the selection is hidden and is not brought back, the flag is cleared,
                    // so a later resize will not scroll to it.
                    if (ShouldMakeSelectionVisible(forceSelectionToBeVisible))
                    {
                        UpdateFirstVisibleIndexToMakeSelectionVisible(finalSize);
                        _selectionPreviouslyVisible = true;
                    }
                    else
                    {
                        _selectionPreviouslyVisible = false;
                    }
                }
                else
                {
                    _selectionPreviouslyVisible = true;
                }
            }

            /// <summary>
            /// Moves the first visible index back to fill any unused space at the end of the
            /// panel.
            /// </summary>
            /// <param name="finalSize">
            /// The final size that the panel has been allocated in the layout system.
            /// </param>
            private void HandleSomething(Size finalSize)
            {
                // At index zero there are no earlier tabs that could fill the free space.
                if (_firstVisibleIndex != 0)
                {
                    UpdateFirstVisibleIndexForSomething(finalSize);
                }
            }

            /// <summary>
            /// Determines whether the selected has currently been hidden due to lack of space.
            /// </summary>
            /// <returns>
            /// True if the selection is currently hidden; otherwise, false.
            /// </returns>
            private bool IsSelectionHidden()
            {
                return _selectedItem != null && !_selectedItem.IsVisible;
            }

            /// <summary>
            /// Performs the calculation for figuring out what the first visible index should
            /// actually be once the items have been arranged over the given area.
            /// </summary>
            /// <param name="finalSize">
            /// The final size that the panel has been allocated in the layout system.
            /// </param>
            /// <param name="forceSelectionToBeVisible">
            /// A value indicating whether the active item in the panel should be forced
            /// visible.
            /// </param>
            private void ResolveFirstVisibleIndex(
                Size finalSize,
                bool forceSelectionToBeVisible)
            {
                // The selection is handled first; the back-fill that follows may then move the
                // start further back while the selection stays in view.
                HandleSelectionVisibility(finalSize, forceSelectionToBeVisible);
                HandleSomething(finalSize);
                // This write is covered by the panel's ignore flag, so it does not count as a
                // scroll by the user.
                _panel.FirstVisibleTab = _firstVisibleIndex;
            }

            /// <summary>
            /// Runs the calculation that figures out if this panel has items hidden.
            /// </summary>
            private void SetupHiddenValues()
            {
                // These flags are worked out from the index that has just been fixed up, not from
                // the one used to place the items.
                bool atStart = _panel.FirstVisibleTab > 0;
                bool atEnd = false;
                // With only one tab the end flag stays false, even though the tab is wider than
                // the panel.
                if (this.Count > 1)
                {
                    atEnd = !this[this.Count - 1].IsVisible;
                }

                _panel.HasHiddenItemsAtEnd = atEnd;
                _panel.HasHiddenItemsAtStart = atStart;
                _panel.HasHiddenItems = atEnd || atStart;
            }

            /// <summary>
            /// Determines whether the selection in this panel should be made visible.
            /// </summary>
            /// <param name="forceSelectionToBeVisible">
            /// A value indicating whether the active tab is forced visible.
            /// </param>
            /// <returns>
            /// True if the selection should be made visible; otherwise, false.
            /// </returns>
            private bool ShouldMakeSelectionVisible(bool forceSelectionToBeVisible)
            {
                if (forceSelectionToBeVisible)
                {
                    return true;
                }

                // Without an explicit request, a hidden selection is brought back only after a
                // resize, only if it was visible before, and only once the cool-down has ended.
                if (_panel.CanMakeSelectionVisible() && _renderSizeChanged && _selectionPreviouslyVisible)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Updates the visible index attached dependency properties.
            /// </summary>
            private void UpdateAttachedVisibleIndexProperties()
            {
                // Takes the visible tabs to be the ones that follow the first index one after
                // another; for example first 2 and three visible tabs make the last one 4.
                int last = _firstVisibleIndex + _visibleItems - 1;
                for (int n = 0; n < Count; n++)
                {
                    PanelItem item = this[n];
                    item.SetIsFirstVisibleItem(n == _firstVisibleIndex);
                    item.SetIsLastVisibleItem(n == last);
                }
            }

            /// <summary>
            /// Moves the index of the first visible item back while the preceding items fit
            /// into the unused space at the end of the panel.
            /// </summary>
            /// <param name="finalSize">
            /// The final size that the panel has been allocated in the layout system.
            /// </param>
            private void UpdateFirstVisibleIndexForSomething(Size finalSize)
            {
                // The free space is the width left over after ArrangeItems, and earlier tabs are
                // shown again while their widths still fit into it.
                double freeSpace = finalSize.Width - _arrangeResult.Width;
                for (int n = _firstVisibleIndex - 1; n >= 0; --n)
                {
                    // Indexes that are past the current item count do not use up any space; the
                    // start is still moved back past them.
                    if (n <= this.Count - 1)
                    {
                        freeSpace -= this[n].DesiredWidth;
                        if (freeSpace < 0 || _firstVisibleIndex <= 0)
                        {
                            break;
                        }
                    }

                    // This only runs while the tab at n still fits, so the start moves back one
                    // tab each time.
                    _firstVisibleIndex--;
                }
            }

            /// <summary>
            /// Updates the index of the first visible item to make the active item visible.
            /// </summary>
            /// <param name="finalSize">
            /// The final size that the panel has been allocated in the layout system.
            /// </param>
            private void UpdateFirstVisibleIndexToMakeSelectionVisible(Size finalSize)
            {
                // A selection before the start becomes the new first tab.
                if (_selectedItem.Index < _firstVisibleIndex)
                {
                    _firstVisibleIndex = _selectedItem.Index;
                    return;
                }

                // A selection after the visible range has tabs counted backwards from it until the
                // width runs out; for example width 100 with tabs of 40 counted back from the
                // selection fits two, so the start is the selection index minus one.
                _firstVisibleIndex = 0;
                double freeSpace = finalSize.Width;
                for (int n = _selectedItem.Index; n >= 0; --n)
                {
                    freeSpace -= this[n].DesiredWidth;
                    if (freeSpace < 0)
                    {
                        _firstVisibleIndex = Math.Min(n + 1, _selectedItem.Index);
                        break;
                    }
                }
            }
            #endregion // Methods
        } // RsDocumentGroupControlPanel.LayoutHelper {Class}

        /// <summary>
        /// Represents a item that is currently in the panel.
        /// </summary>
        private class PanelItem
        {
            #region Fields
            private readonly UIElement _element;
            #endregion // Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="PanelItem"/> class.
            /// </summary>
            /// <param name="element">
            /// The element.
            /// </param>
            /// <param name="index">
            /// The index.
            /// </param>
            public PanelItem(UIElement element, int index)
            {
                _element = element;
                this.Index = index;
                this.DesiredHeight = _element.DesiredSize.Height;
                this.DesiredWidth = _element.DesiredSize.Width;
            }
            #endregion Constructors

            #region Properties
            /// <summary>
            /// Gets the desired height.
            /// </summary>
            public double DesiredHeight { get; private set; }

            /// <summary>
            /// Gets the desired width.
            /// </summary>
            public double DesiredWidth { get; private set; }

            /// <summary>
            /// Gets the element visibility.
            /// </summary>
            public Visibility ElementVisibility
            {
                get { return _element.Visibility; }
            }

            /// <summary>
            /// Gets the index of this item.
            /// </summary>
            public int Index { get; }

            /// <summary>
            /// Gets a value indicating whether this item is selected.
            /// </summary>
            public bool IsSelected
            {
                get
                {
                    // Children that are not view group items never count as selected.
                    RsViewGroupItemControl view = _element as RsViewGroupItemControl;
                    return view?.IsSelected ?? false;
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether [is visible].
            /// </summary>
            public bool IsVisible { get; set; }

            /// <summary>
            /// Gets or sets the x.
            /// </summary>
            /// <value>
            /// The x.
            /// </value>
            public double X { get; set; }
            #endregion Properties

            #region Methods
            /// <summary>
            /// Arranges the specified rectangle.
            /// </summary>
            /// <param name="rect">The rect.</param>
            public void Arrange(Rect rect)
            {
                _element.Arrange(rect);
                this.X = rect.X;
            }

            /// <summary>
            /// Commits the visibility.
            /// </summary>
            public void CommitVisibility()
            {
                // A collapsed element is left as it is, so the panel never overrides a collapse
                // made elsewhere.
                if (_element.Visibility == Visibility.Collapsed)
                {
                    return;
                }

                Visibility visibility = this.IsVisible ? Visibility.Visible : Visibility.Hidden;
                // SetCurrentValue keeps any binding or style on Visibility; Hidden, unlike
                // Collapsed, keeps the tab's measured size.
                _element.SetCurrentValue(UIElement.VisibilityProperty, visibility);
            }

            /// <summary>
            /// Measures the element, given the specified available size.
            /// </summary>
            /// <param name="availableSize">The available size.</param>
            public void Measure(Size availableSize)
            {
                _element.Measure(availableSize);
                this.DesiredHeight = _element.DesiredSize.Height;
                this.DesiredWidth = _element.DesiredSize.Width;
            }

            /// <summary>
            /// Sets the is first visible item.
            /// </summary>
            /// <param name="value">if set to <c>true</c> [value].</param>
            public void SetIsFirstVisibleItem(bool value)
            {
                RsViewGroupControlPanel.SetIsFirstVisibleItem(_element, value);
            }

            /// <summary>
            /// Sets the is last visible item.
            /// </summary>
            /// <param name="value">if set to <c>true</c> [value].</param>
            public void SetIsLastVisibleItem(bool value)
            {
                RsViewGroupControlPanel.SetIsLastVisibleItem(_element, value);
            }
            #endregion Methods
        } // RsDocumentGroupControlPanel.PanelItem {Class}

        /// <summary>
        /// Helps with the layout of the panel.
        /// </summary>
        private class PanelItems
        {
            #region Fields
            private readonly PanelItem[] _elements;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="PanelItems"/> class.
            /// </summary>
            /// <param name="panel">The panel.</param>
            public PanelItems(RsDocumentGroupControlPanel panel)
            {
                var children = panel.InternalChildren;
                _elements = new PanelItem[children.Count];

                for (int n = 0; n < children.Count; n++)
                {
                    UIElement element = children[n];
                    // Null children are skipped, so Count can be smaller than the array and
                    // indices are given out one after another over the children that remain.
                    if (element == null)
                    {
                        continue;
                    }

                    int index = this.Count++;
                    _elements[index] = new PanelItem(element, index);
                }
            }

            /// <summary>
            /// Initialises a new instance of the <see cref="PanelItems"/> class.
            /// </summary>
            /// <param name="panel">The panel with its current set of items.</param>
            /// <param name="request">The request we are wanting to do. Contains what we
            /// are adding.</param>
            public PanelItems(RsDocumentGroupControlPanel panel, PreviewRequest request)
            {
                var children = panel.InternalChildren;
                List<UIElement> items = new List<UIElement>();
                foreach (UIElement child in children)
                {
                    items.Add(child);
                }

                // The dropped items are inserted at the requested index, so the indices that
                // follow are moved on by the number inserted.
                items.InsertRange(request.Index, request.Items);

                List<PanelItem> panelItems = new List<PanelItem>(items.Count);
                int index = 0;
                foreach (UIElement item in items)
                {
                    panelItems.Add(new PanelItem(item, index++));
                }

                this.Count = panelItems.Count;
                _elements = panelItems.ToArray();
            }
            #endregion Constructors

            #region Properties
            /// <summary>
            /// Gets the number of items in this collection.
            /// </summary>
            public int Count { get; }
            #endregion Properties

            #region Indexers
            /// <summary>
            /// Gets the <see cref="PanelItem"/> at the specified index.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <returns>The panel item the the specified index.</returns>
            public PanelItem this[int index]
            {
                get { return _elements[index]; }
            }
            #endregion Indexers
        } // RsDocumentGroupControlPanel.PanelItems {Class}

        /// <summary>
        /// Represents items in the preview that have been inserted.
        /// </summary>
        private class PreviewItem
        {
            #region Fields
            private readonly UIElement _element;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="PreviewItem"/> class.
            /// </summary>
            public PreviewItem(UIElement element, bool lastItem)
            {
                _element = element;
                this.DesiredHeight = _element.DesiredSize.Height;
                this.DesiredWidth = _element.DesiredSize.Width;
                RsViewGroupItemControl view = element as RsViewGroupItemControl;
                if (view != null)
                {
                    // For view group items, ActualDesiredWidth is used in place of the layout's
                    // desired width.
                    this.DesiredWidth = view.ActualDesiredWidth;
                }

                // Every tab except the last that is not collapsed gets the one-pixel gap added to
                // its width.
                if (!lastItem && element.Visibility != Visibility.Collapsed)
                {
                    this.DesiredWidth += 1.0;
                }
            }
            #endregion Constructors

            #region Properties
            /// <summary>
            /// Gets the desired height.
            /// </summary>
            public double DesiredHeight { get; private set; }

            /// <summary>
            /// Gets the desired width.
            /// </summary>
            public double DesiredWidth { get; private set; }

            /// <summary>
            /// Gets or sets a value indicating whether [is visible].
            /// </summary>
            public bool IsVisible { get; set; }

            /// <summary>
            /// Gets or sets the x.
            /// </summary>
            /// <value>
            /// The x.
            /// </value>
            public double X { get; set; }

            /// <summary>
            /// Gets the visibility.
            /// </summary>
            public Visibility Visibility
            {
                get { return _element.Visibility; }
            }
            #endregion Properties
        } // RsDocumentGroupControlPanel.PreviewItem {Class}

        /// <summary>
        /// Helps with previewing the insert of items into the group panel.
        /// </summary>
        private class PreviewHelper
        {
            #region Fields
            private readonly double _measuredConstraint;
            private readonly PreviewItem[] _items;
            private readonly int _selectedIndex;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="PreviewHelper"/> class.
            /// </summary>
            /// <param name="panel">The panel that this is providing the preview help calculations
            /// for.</param>
            /// <param name="request">The request to help build the initial items.</param>
            public PreviewHelper(RsDocumentGroupControlPanel panel, PreviewRequest request)
            {
                // The width is increased by 23 for each side that has hidden tabs, and Valid takes
                // 23 off again when the start is above zero.
                this._measuredConstraint = panel._layoutHelper.Constraint.Width;
                if (panel.HasHiddenItemsAtStart)
                {
                    this._measuredConstraint += 23.0;
                }

                if (panel.HasHiddenItemsAtEnd)
                {
                    this._measuredConstraint += 23.0;
                }

                var children = panel.InternalChildren;
                List<UIElement> items = new List<UIElement>();
                foreach (UIElement child in children)
                {
                    items.Add(child);
                }

                items.InsertRange(request.Index, request.Items);

                List<PreviewItem> previewItems = new List<PreviewItem>(items.Count);
                for (int n = 0; n < items.Count; n++)
                {
                    previewItems.Add(new PreviewItem(items[n], n == items.Count - 1));
                }

                _items = previewItems.ToArray();
                // The value stays at −1 when none of the dropped items is selected, and then Valid
                // only accepts a start from which the whole rest of the list fits.
                _selectedIndex = -1;
                for (int n = 0; n < request.Items.Length; n++)
                {
                    if (!request.Items[n].IsSelected)
                    {
                        continue;
                    }

                    _selectedIndex = n + request.Index;
                    break;
                }
            }
            #endregion Constructors

            #region Properties
            /// <summary>
            /// Gets the number of items in this helper.
            /// </summary>
            public int Count
            {
                get { return _items.Length; }
            }
            #endregion Properties

            #region Indexers
            /// <summary>
            /// Gets the <see cref="PreviewItem"/> that is stored at the specified index in this
            /// helper.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <returns>The items stored at the specified index.</returns>
            public PreviewItem this[int index]
            {
                get { return _items[index]; }
            }
            #endregion Indexers

            #region Methods
            /// <summary>
            /// Validates the specified first visible.
            /// </summary>
            /// <param name="firstVisible">The first visible.</param>
            /// <returns>True if it does; otherwise false.</returns>
            public bool Valid(int firstVisible)
            {
                // A start that is the selected item itself is always valid, even when that item is
                // too wide.
                if (_selectedIndex == firstVisible)
                {
                    return true;
                }

                double constraint = this._measuredConstraint;
                if (firstVisible > 0)
                {
                    constraint -= 23.0;
                }

                double usedWidth = 0.0;
                for (int i = firstVisible; i < _items.Length; i++)
                {
                    usedWidth += _items[i].DesiredWidth;
                    if (i == _selectedIndex)
                    {
                        // The selected item counts as fitting once its right edge is within the
                        // width, or when it is the first tab shown.
                        if (usedWidth <= constraint || i == firstVisible)
                        {
                            return true;
                        }
                    }
                    else if (usedWidth > constraint)
                    {
                        return false;
                    }
                }

                return false;
            }

            /// <summary>
            /// Gets the free space for the specified preview request.
            /// </summary>
            /// <param name="firstVisible">The index of the first visible item.</param>
            /// <param name="request">The preview request.</param>
            /// <returns>The free space the specified preview request gives.</returns>
            public double GetFreeSpace(int firstVisible, PreviewRequest request)
            {
                double freeSpace = _measuredConstraint;
                for (int n = firstVisible; n < request.Index; n++)
                {
                    freeSpace -= this[n].DesiredWidth + 1;
                }

                return freeSpace;
            }

            /// <summary>
            /// Gets the preview position of a new item at the specified request given the index
            /// of the first visible item.
            /// </summary>
            /// <param name="firstVisible">The index of the first visible item.</param>
            /// <param name="request">The preview request.</param>
            /// <returns>The position the new preview item will be able to spawn.</returns>
            public double GetPreviewPosition(int firstVisible, PreviewRequest request)
            {
                double x = 0.0;
                for (int i = firstVisible; i < request.Index; i++)
                {
                    double width = this[i].DesiredWidth;
                    if (width > 0.0)
                    {
                        x += width + 1.0;
                    }
                }

                return x;
            }

            /// <summary>
            /// Gets the constraint the in which the items are currently being drawn
            /// inside.
            /// </summary>
            /// <param name="firstVisible">The index of the first visible tab.</param>
            /// <param name="items">The collection of items to check if the arrows should 
            /// be displayed.</param>
            /// <returns>The constraint in which the items are being drawn inside.</returns>
            private double GetConstraint(int firstVisible, PanelItems items)
            {
                return this._measuredConstraint;
            }
            #endregion Methods
        } // RsDocumentGroupControlPanel.PreviewHelper {Class}
        #endregion Classes
    }
}
