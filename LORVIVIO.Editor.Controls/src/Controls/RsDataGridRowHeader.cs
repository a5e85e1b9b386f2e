using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the header that is used as the UI for a <see cref="DataGridRow"/> that can be used to re order them.
    /// </summary>
    public class RsDataGridRowHeader : DataGridRowHeader
    {
        #region Dependency Properties / Events
        /// <summary>
        /// Identifies the <see cref="DragCompleted"/> routed event.
        /// </summary>
        public static readonly RoutedEvent DragCompletedEvent;

        /// <summary>
        /// Identifies the <see cref="DragDelta"/> routed event.
        /// </summary>
        public static readonly RoutedEvent DragDeltaEvent;

        /// <summary>
        /// Identifies the <see cref="DragStarted"/> routed event.
        /// </summary>
        public static readonly RoutedEvent DragStartedEvent;

        /// <summary>
        /// Identifies the <see cref="IsDragEnabledProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDragEnabledProperty;

        /// <summary>
        /// Identifies the <see cref="IsDraggingProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty;

        /// <summary>
        /// Defines the <see cref="SupportsRowReorderingProperty"/> attached dependency property.
        /// </summary>
        public static readonly DependencyProperty SupportsRowReorderingProperty;

        /// <summary>
        /// Defines the <see cref="IsDraggingProperty"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey _isDraggingPropertyKey;
        #endregion Dependency Properties / Events

        #region Fields
        /// <summary>
        /// The timer used to perform the autoscroll operation.
        /// </summary>
        private DispatcherTimer _autoScrollTimer;

        /// <summary>
        /// Specifies whether the control actually attempted to perform the autoscroll or not.
        /// </summary>
        private bool _hasAutoScrolled;

        /// <summary>
        /// The last dragging mouse point.
        /// </summary>
        private Point _lastScreenPoint;

        /// <summary>
        /// Indicates whether the user moved when trying to re order.
        /// </summary>
        private bool _movedDuringDrag;

        /// <summary>
        /// Defines the screen point where the drag originated.
        /// </summary>
        private Point _originalScreenPoint;

        /// <summary>
        /// Indicates whether the drag started event has been raised.
        /// </summary>
        private bool _raisedDragStarted;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDataGridRowHeader"/> class.
        /// </summary>
        static RsDataGridRowHeader()
        {
            // All three drag events bubble, so one handler on the DataGrid or higher can serve
            // every row header in it.
            DragStartedEvent =
                EventManager.RegisterRoutedEvent(
                    "DragStarted",
                    RoutingStrategy.Bubble,
                    typeof(EventHandler<RsDataGridDragEventArgs>),
                    typeof(RsDataGridRowHeader));

            DragDeltaEvent =
                EventManager.RegisterRoutedEvent(
                    "DragDelta",
                    RoutingStrategy.Bubble,
                    typeof(EventHandler<RsDataGridDragEventArgs>),
                    typeof(RsDataGridRowHeader));

            DragCompletedEvent =
                EventManager.RegisterRoutedEvent(
                    "DragCompleted",
                    RoutingStrategy.Bubble,
                    typeof(EventHandler<RsDataGridDragEventArgs>),
                    typeof(RsDataGridRowHeader));

            FrameworkPropertyMetadata dragEnabledMetadata =
                new FrameworkPropertyMetadata(true);
            IsDragEnabledProperty =
                DependencyProperty.Register(
                    "IsDragEnabled",
                    typeof(bool),
                    typeof(RsDataGridRowHeader),
                    dragEnabledMetadata);

            FrameworkPropertyMetadata draggingMetadata =
                new FrameworkPropertyMetadata(false);
            _isDraggingPropertyKey =
                DependencyProperty.RegisterReadOnly(
                    "IsDragging",
                    typeof(bool),
                    typeof(RsDataGridRowHeader),
                    draggingMetadata);
            IsDraggingProperty =
                _isDraggingPropertyKey.DependencyProperty;

            FrameworkPropertyMetadata supportsRowReorderingMetadata =
                new FrameworkPropertyMetadata(false);
            // Not inherited. It must be set on the DataGrid itself, because SupportsDragging reads
            // it only from the owning grid. With the default of false, most mouse overrides fall
            // straight through to the base class.
            SupportsRowReorderingProperty =
                DependencyProperty.RegisterAttached(
                    "SupportsRowReordering",
                    typeof(bool),
                    typeof(RsDataGridRowHeader),
                    supportsRowReorderingMetadata);

            DefaultStyleKeyProperty.OverrideMetadata(typeof(RsDataGridRowHeader), new FrameworkPropertyMetadata(typeof(RsDataGridRowHeader)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDataGridRowHeader"/> class.
        /// </summary>
        public RsDataGridRowHeader()
        {
            // Set as a local value, so a style setter for AllowDrop on this control has no effect.
            this.SetValue(AllowDropProperty, true);
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Occurs when a row has been dragged and dropped.
        /// </summary>
        public event EventHandler<RsDataGridDragEventArgs> DragCompleted
        {
            add { AddHandler(DragCompletedEvent, value); }
            remove { RemoveHandler(DragCompletedEvent, value); }
        }

        /// <summary>
        /// Occurs when a row is dragged to a new location and the target location is reported.
        /// </summary>
        public event EventHandler<RsDataGridDragEventArgs> DragDelta
        {
            add { AddHandler(DragDeltaEvent, value); }
            remove { RemoveHandler(DragDeltaEvent, value); }
        }

        /// <summary>
        /// Occurs when the user begins reordering a row within a <see cref="DataGrid"/>.
        /// </summary>
        public event EventHandler<RsDataGridDragEventArgs> DragStarted
        {
            add { AddHandler(DragStartedEvent, value); }
            remove { RemoveHandler(DragStartedEvent, value); }
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the user can start dragging rows with a mouse click.
        /// </summary>
        public bool IsDragEnabled
        {
            get
            {
                DataGridRow row = ParentRow;
                Debug.Assert(row != null);
                return (bool)this.GetValue(IsDragEnabledProperty);
            }

            set { SetValue(IsDragEnabledProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the row is being reordered.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            private set { SetValue(_isDraggingPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating whether row dragging is supported by the owning <see cref="DataGrid"/>.
        /// </summary>
        public bool SupportsDragging
        {
            // False when the header has no row or grid yet, because GetSupportsRowReordering
            // treats a null element as false.
            get { return GetSupportsRowReordering(DataGridOwner); }
        }

        /// <summary>
        /// The DataGrid that logically owns this DataGridRowHeader.
        /// </summary>
        private DataGrid DataGridOwner
        {
            get
            {
                DataGridRow row = ParentRow;
                // The owning grid is found through the visual tree above the row, not through the
                // header's own parents.
                return (row == null) ? null : row.GetVisualAncestor<DataGrid>();
            }
        }

        /// <summary>
        /// The DataGridRow that logically owns this DataGridRowHeader.
        /// </summary>
        private DataGridRow ParentRow
        {
            get
            {
                // The header lives inside the row's template, possibly nested inside other
                // templated elements, so the TemplatedParent chain is walked until a DataGridRow
                // appears. Returns null when there is none.
                for (FrameworkElement parent = TemplatedParent as FrameworkElement;
                     parent != null;
                     parent = parent.TemplatedParent as FrameworkElement)
                {
                    DataGridRow row = parent as DataGridRow;
                    if (row != null)
                    {
                        return row;
                    }
                }

                return null;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gets a value indicating whether a given UIElement supports user-driven reordering of its child DataGrid.DataGridRows.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <returns>
        /// A value indicating whether the specified element's child data grid rows are able to be re-ordered by the user.
        /// </returns>
        public static bool GetSupportsRowReordering(UIElement element)
        {
            if (element == null)
            {
                return false;
            }

            return (bool)element.GetValue(SupportsRowReorderingProperty);
        }

        /// <summary>
        /// Sets a value indicating whether row should be able to be re-ordered on the specified element.
        /// </summary>
        /// <param name="element">
        /// The element for each the value is setting to.
        /// </param>
        /// <param name="value">
        /// The value that indicates whether the specified element's child data grid rows are able to be re-ordered by the user.
        /// </param>
        public static void SetSupportsRowReordering(UIElement element, bool value)
        {
            if (element == null)
            {
                throw new SmartArgumentNullException(() => element);
            }

            element.SetValue(SupportsRowReorderingProperty, value);
        }

        /// <summary>
        /// Cancels an in-progress drag-and-drop reorder.
        /// </summary>
        /// <remarks>
        /// This ends row dragging and raises a <see cref="DragCompleted"/> event with
        /// <see cref="DragState.Cancelled"/> status.
        /// </remarks>
        public void CancelDrag()
        {
            if (!this.IsDragging)
            {
                return;
            }

            this.ReleaseCapture();
            this.OnDragCompleted(_lastScreenPoint, cancelled: true);
        }

        /// <summary>
        /// Finds the target that the given point is over.
        /// </summary>
        /// <param name="point">
        /// The point.
        /// </param>
        /// <returns>
        /// The object from the rows items source collection at the given point.
        /// </returns>
        public object FindTarget(Point point)
        {
            DataGridRow targetRow = null;
            DataGrid owner = this.DataGridOwner;
            // The point must be in the grid's coordinate space. Callers convert from screen points
            // with PointFromScreen first.
            DependencyObject targetObject = owner.InputHitTest(point) as DependencyObject;
            if (targetObject == null)
            {
                // When nothing is hit, this falls back to a row enclosing the grid itself, if any.
                targetRow = owner.GetVisualAncestor<DataGridRow>();
            }
            else if (targetObject is DataGridRow)
            {
                targetRow = targetObject as DataGridRow;
            }
            else
            {
                targetRow = targetObject.GetVisualAncestor<DataGridRow>();
            }

            // Returns the data item, not the row container. It is null when no row is found.
            return targetRow == null ? null : targetRow.Item;
        }

        /// <summary>
        /// Called when the value of the <see cref="UIElement.IsMouseCaptured"/> property changes.
        /// </summary>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.
        /// <see cref="DependencyPropertyChangedEventArgs.OldValue"/> contains previous value of the property.
        /// </param>
        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!this.SupportsDragging)
            {
                base.OnIsMouseCapturedChanged(e);
                return;
            }

            base.OnIsMouseCapturedChanged(e);

            // Losing capture for any reason ends the drag as cancelled. During a normal drop,
            // ReleaseCapture has already cleared IsDragging, so CancelDrag returns early and no
            // second DragCompleted is raised.
            if (this.IsMouseCaptured == false)
            {
                this.CancelDrag();
            }
        }

        /// <summary>
        /// Called before the <see cref="UIElement.MouseLeftButtonDown"/> event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data for the event.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (this.SupportsDragging == false)
            {
                base.OnMouseLeftButtonDown(e);
                return;
            }
            // Defer selection until mouse-up if this row is already selected --
            // in case we are beginning a drag.
            if (this.ParentRow.IsSelected)
            {
                // ClickMode must be set before the base call, because ButtonBase decides on press
                // whether to click now or on release.
                this.ClickMode = System.Windows.Controls.ClickMode.Release;
            }
            else
            {
                this.ClickMode = System.Windows.Controls.ClickMode.Press;
            }

            base.OnMouseLeftButtonDown(e);

            // Dragging only begins if the button is still down after the base click handling and
            // dragging is enabled for this header.
            if (Mouse.LeftButton != MouseButtonState.Pressed || this.IsDragEnabled == false)
            {
                return;
            }

            // PointToScreen throws when the visual is not connected to a PresentationSource.
            if (!this.IsConnectedToPresentationSource())
            {
                return;
            }

            Point position = this.PointToScreen(e.GetPosition(this));
            this.BeginDragging(position);

            // Move the keyboard focus into the first cell of this row once the click has been processed.
            Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        this.ParentRow.GetVisualDescendent<DataGridCell>().MoveFocus(
                            new TraversalRequest(FocusNavigationDirection.First));
                    }),
                DispatcherPriority.Render);
        }

        /// <summary>
        /// Called before the <see cref="UIElement.MouseLeftButtonUp"/> event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data for the event.
        /// </param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.SupportsDragging == false)
            {
                base.OnMouseLeftButtonUp(e);
                return;
            }

            // Ask PresentationSource explicitly whether this control is still connected.
            bool isPresentationSourceActive = PresentationSource.FromVisual(this) != null;
            // The release point is stored before completing, so DragCompleted reports where the
            // button went up rather than the last move.
            if (this.IsMouseCaptured && this.IsDragging && isPresentationSourceActive)
            {
                this._lastScreenPoint = this.PointToScreen(e.GetPosition(this));
                this.CompleteDrag();
            }

            // If user didn't drag, still need to perform the selection
            if (!this._movedDuringDrag)
            {
                // A release with no captured move performs the selection that ClickMode.Release
                // deferred.
                this.OnClick();
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Called by WPF when the mouse is moved over the control.
        /// </summary>
        /// <param name="e">
        /// The event data describing the mouse state.
        /// </param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.SupportsDragging == false)
            {
                base.OnMouseMove(e);
                return;
            }

            // Explicitly mark the event as handled; we don't want the actual ScrollViewer to respond
            // to mouse-moves over the header when the user is dragging a row.
            e.Handled = true;

            // Ask PresentationSource explicitly whether this control is still connected.
            bool isPresentationSourceActive = PresentationSource.FromVisual(this) != null;
            if (!this.IsMouseCaptured || !this.IsDragging || !isPresentationSourceActive)
            {
                return;
            }

            // Any move while captured counts here, whether or not the sensitivity threshold has
            // been crossed.
            this._movedDuringDrag = true;
            Point currentScreenPoint = this.PointToScreen(e.GetPosition(this));

            // Has it started?
            if (this._raisedDragStarted)
            {
                // This uses the point from the previous move. _lastScreenPoint is updated only
                // after the delta is raised.
                this.OnDragDelta(this._lastScreenPoint, currentScreenPoint);
            }

            // This runs only once per drag. On the move that crosses the threshold the branch
            // above is skipped, because the flag is still false, so exactly one delta is raised,
            // measured from the original point.
            if (this.IsOutsideSensitivity(currentScreenPoint) && !this._raisedDragStarted)
            {
                this._raisedDragStarted = true;
                this.OnDragStarted(this._originalScreenPoint);

                // Dragging can cause target to change; either way, we want a DragDelta
                // at this point too.
                this.OnDragDelta(this._originalScreenPoint, currentScreenPoint);
            }

            this._lastScreenPoint = currentScreenPoint;

            // Do auto-scrolling if near the top or bottom
            double mouseYCoordInDataGrid = e.GetPosition(this.DataGridOwner).Y;
            // The auto-scroll band is 5% of the grid height at each edge. For example, a 400-unit
            // grid gives 20-unit bands at the top and bottom.
            double autoScrollMargin = this.DataGridOwner.ActualHeight * 0.05;
            if ((mouseYCoordInDataGrid < autoScrollMargin)
                || (mouseYCoordInDataGrid > (this.DataGridOwner.ActualHeight - autoScrollMargin)))
            {
                // The first move into a band only starts the timer. Scrolling on every move begins
                // after the first timer tick has scrolled.
                if (this._hasAutoScrolled)
                {
                    // The user held the pointer against the grid's edge long enough for an auto-scroll
                    // to take place, and has kept the pointer therein at the end of the auto-scroll interval.
                    // Scroll again and mark the event as handled so the DataGrid doesn't also receive a signal (i.e. to do a selection).
                    if (this.DoAutoScroll())
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    // User is near the grid's edge; start the auto-scroll interval
                    this.StartAutoScroll();
                }
            }
        }

        /// <summary>
        /// Called when an unhandled <see cref="Mouse.PreviewMouseRightButtonDownEvent"/> occurs.
        /// </summary>
        /// <param name="e">
        /// The event data.
        /// </param>
        /// <remarks>
        /// When row dragging is supported this makes sure the row header has the keyboard focus
        /// before the base handling takes place.
        /// </remarks>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (this.SupportsDragging == false)
            {
                base.OnPreviewMouseRightButtonDown(e);
                return;
            }

            // If the focus isn't already within this row header, focus it. If the focus
            // *is* already within the header *don't* force it to become focused because
            // that will clear selection if another row was actually selected
            // (i.e. in multi-select situations).
            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
            }

            base.OnPreviewMouseRightButtonDown(e);
        }

        /// <summary>
        /// Called when the left mouse button is pressed to capture the mouse and
        /// start tracking a possible drag.
        /// </summary>
        /// <param name="screenPoint">The mouse's current screen position.</param>
        private void BeginDragging(Point screenPoint)
        {
            // If capture fails, no drag state is set up, and IsDragging stays false.
            if (this.CaptureMouse() == false)
            {
                return;
            }

            this.IsDragging = true;
            this._originalScreenPoint = screenPoint;
            this._lastScreenPoint = screenPoint;
            // The per-drag flags are reset here, because they are otherwise cleared only by the
            // next successful BeginDragging.
            this._movedDuringDrag = false;
            this._raisedDragStarted = false;
        }

        /// <summary>
        /// Called when the mouse button is released and dragging has ended.
        /// </summary>
        private void CompleteDrag()
        {
            if (!this.IsDragging)
            {
                return;
            }

            // Capture is released before DragCompleted is raised, so handlers see IsDragging as
            // false.
            this.ReleaseCapture();
            this.OnDragCompleted(this._lastScreenPoint, cancelled: false);
        }

        /// <summary>
        /// Performs an auto-scroll of the DataGrid's ScrollViewer.
        /// </summary>
        /// <returns>
        /// Indicates whether auto-scroll actually scrolled.
        /// </returns>
        private bool DoAutoScroll()
        {
            // Set before the null check, so later moves inside a band call DoAutoScroll directly
            // even if no scroll viewer was found.
            this._hasAutoScrolled = true;
            Point mouseCoords = Mouse.GetPosition(this.DataGridOwner);
            ScrollViewer scrollViewer = this.DataGridOwner.GetVisualDescendent<ScrollViewer>();
            if (scrollViewer == null)
            {
                return false;
            }

            // With content scrolling the vertical offset is counted in items, so a step of 1 moves
            // one row. Otherwise the offset is in device-independent units, and 30 is used per
            // step.
            double scrollWeight = 1;
            if (!(bool)this.DataGridOwner.GetValue(ScrollViewer.CanContentScrollProperty))
            {
                scrollWeight = 30;
            }

            double autoScrollMargin = scrollViewer.ActualHeight * 0.05;

            // Between the top of the grid and the spot where we should start auto-scrolling
            if (mouseCoords.Y < autoScrollMargin)
            {
                // Scroll upwards
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollWeight);
                return true;
            }

            // Between the spot where we should start auto-scrolling and the bottom of the grid, or below it
            if (mouseCoords.Y > this.DataGridOwner.ActualHeight - autoScrollMargin)
            {
                // Scroll downwards
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollWeight);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether a decent drag has taken place between the given point and the original mouse position, meaning
        /// that a real drag op is being done and not merely the user jiggling the mouse a bit while in the process of a click.
        /// </summary>
        /// <param name="point">
        /// The point to check.
        /// </param>
        /// <returns>
        /// A value indicating whether the drag operation is outside the sensitivity bounds of the control.
        /// </returns>
        private bool IsOutsideSensitivity(Point point)
        {
            // Point is a struct, so the offset and Abs calls change only this local copy.
            point.Offset(-this._originalScreenPoint.X, -this._originalScreenPoint.Y);
            point.X = Math.Abs(point.X);
            point.Y = Math.Abs(point.Y);

            double minWidth = SystemParameters.MinimumHorizontalDragDistance;
            double minHeight = SystemParameters.MinimumVerticalDragDistance;

            // A move counts only if it strictly exceeds the system drag distance on either axis.
            // For example, with a threshold of 4, a move of (3, 5) counts but (4, 4) does not.
            return point.X > minWidth || point.Y > minHeight;
        }

        /// <summary>
        /// Makes the current item the only selected item, ensuring this row header gets/has focus afterwards.
        /// </summary>
        private void MakeSingleSelection()
        {
            DataGrid owner = this.DataGridOwner;

            // We want to make give this this DataGridRowHeader keyboard focus so it will
            // capture keyboard/etc non-selection signals anyway, so we don't have to explicitly
            // set a selection to enforce that. However, we do need to make sure that we're not retaining
            // focus on whatever else was selected when we clicked (otherwise that other cell
            // would receive the keyboard input). So we handle making that single-selection if the
            // focus wouldn't already be entirely within this row header, and let the row header handle
            // the rest.
            object item = owner.ItemContainerGenerator.ItemFromContainer(this.ParentRow);
            if (item == null)
            {
                return;
            }

            // If the item is already the only selection, the selection is left untouched so that
            // no selection-change events fire.
            if (owner.SelectedItems.Count != 1 || owner.SelectedItems[0] != item)
            {
                // Other rows are cleared explicitly only in Extended mode. Other modes rely on the
                // SelectedItem setter alone.
                if (owner.SelectionMode == DataGridSelectionMode.Extended)
                {
                    owner.SelectedItems.Clear();
                }

                owner.SelectedItem = item;

                // Since row selection can result in a different cell becoming focused, move the focus into the row
                this.ParentRow.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }

            // If the grid holds the keyboard focus, give it to this row header.
            if (owner.IsKeyboardFocusWithin)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Makes the current item a part of the selected items, ensuring this row header gets/has focus afterwards.
        /// </summary>
        private void MakeToggleSelection()
        {
            DataGrid owner = this.DataGridOwner;

            // Counterpart of MakeSingleSelection above; see the other function for comments
            object item = owner.ItemContainerGenerator.ItemFromContainer(this.ParentRow);
            if (item == null)
            {
                return;
            }

            if (owner.SelectedItems.Contains(item))
            {
                // In Single mode the SelectedItems collection cannot be changed, so toggling goes
                // through SelectedItem instead.
                if (owner.SelectionMode == DataGridSelectionMode.Single)
                {
                    owner.SelectedItem = null;
                }
                else
                {
                    owner.SelectedItems.Remove(item);
                }
            }
            else
            {
                if (owner.SelectionMode == DataGridSelectionMode.Single)
                {
                    owner.SelectedItem = item;
                }
                else
                {
                    owner.SelectedItems.Add(item);
                }
            }

            // If the grid holds the keyboard focus, give it to this row header.
            if (owner.IsKeyboardFocusWithin)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Called when the <see cref="DataGrid"/> auto scroll timer ticks.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> object that contains no event data.
        /// </param>
        private void OnAutoScrollTimeout(object sender, EventArgs e)
        {
            // The timer keeps running only while the left button is held. The first tick after
            // release stops it.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.DoAutoScroll();
            }
            else
            {
                this.StopAutoScroll();
            }
        }

        /// <summary>
        /// Raises the <see cref="DragCompleted"/> event for external handling.
        /// </summary>
        /// <param name="point">
        /// The point (in screen coordinates) where the drag completed.
        /// </param>
        /// <param name="cancelled">
        /// Whether or not this drag was cancelled by the user.
        /// </param>
        private void OnDragCompleted(Point point, bool cancelled)
        {
            DataGrid owner = this.DataGridOwner;
            object sourceObject = owner.ItemContainerGenerator.ItemFromContainer(this.ParentRow);
            object targetObject = this.FindTarget(owner.PointFromScreen(point));

            DragState dragStatus = DragState.NotFinished;
            // Cancellation takes precedence. Otherwise a moved drag is FinishedWithMovement only
            // when the item under the drop point is a different object, and a null target also
            // counts as different.
            if (cancelled)
            {
                dragStatus = DragState.Cancelled;
            }
            else if (this._movedDuringDrag)
            {
                if (sourceObject != targetObject)
                {
                    dragStatus = DragState.FinishedWithMovement;
                }
                else
                {
                    dragStatus = DragState.FinishedWithoutMovement;
                }
            }
            else
            {
                dragStatus = DragState.FinishedWithoutMovement;
            }

            // The change is the total offset from the drag origin, whereas DragDelta reports only
            // the offset since the previous point.
            Vector changes = point - this._originalScreenPoint;
            this.RaiseEvent(
                new RsDataGridDragEventArgs(
                    DragCompletedEvent,
                    point,
                    dragStatus,
                    sourceObject,
                    targetObject,
                    changes.X,
                    changes.Y));
        }

        /// <summary>
        /// Raises the <see cref="DragDelta"/> event for external handling.
        /// </summary>
        /// <param name="previousPoint">
        /// The previous point (in screen coordinates) of the drag.
        /// </param>
        /// <param name="newPoint">
        /// The current point (in screen coordinates) where the drag event is.
        /// </param>
        private void OnDragDelta(Point previousPoint, Point newPoint)
        {
            DataGrid owner = this.DataGridOwner;
            object sourceObject = owner.ItemContainerGenerator.ItemFromContainer(this.ParentRow);
            object targetObject = this.FindTarget(owner.PointFromScreen(newPoint));

            DragState dragStatus = DragState.NotFinished;
            Vector changes = newPoint - previousPoint;
            this.RaiseEvent(
                new RsDataGridDragEventArgs(
                    DragDeltaEvent,
                    newPoint,
                    dragStatus,
                    sourceObject,
                    targetObject,
                    changes.X,
                    changes.Y));
        }

        /// <summary>
        /// Raises the <see cref="DragStarted"/> event for external handling.
        /// </summary>
        /// <param name="point">
        /// The point (in screen coordinates) where the drag event started.
        /// </param>
        private void OnDragStarted(Point point)
        {
            // The drag starts on its own row, so source and target are the same item, with zero
            // change.
            object sourceObject = this.DataGridOwner.ItemContainerGenerator.ItemFromContainer(this.ParentRow);
            DragState dragStatus = DragState.NotFinished;
            this.RaiseEvent(
                new RsDataGridDragEventArgs(
                    DragStartedEvent,
                    point,
                    dragStatus,
                    sourceObject,
                    sourceObject,
                    0,
                    0));
        }

        /// <summary>
        /// Clears the dragging state and releases the mouse capture of this row header.
        /// </summary>
        private void ReleaseCapture()
        {
            if (!this.IsDragging)
            {
                return;
            }

            // IsDragging is cleared before capture is released. Releasing capture re-enters
            // OnIsMouseCapturedChanged, whose CancelDrag call must then see IsDragging as false
            // and return early.
            this.ClearValue(_isDraggingPropertyKey);

            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Starts an auto scroll of the DataGrid.
        /// </summary>
        /// <remarks>
        /// The interval is taken from the system's auto scroll time.
        /// </remarks>
        private void StartAutoScroll()
        {
            // Only one timer exists at a time. Repeated calls while it runs are ignored and do not
            // reset _hasAutoScrolled.
            if (this._autoScrollTimer != null)
            {
                return;
            }

            this._hasAutoScrolled = false;

            // SystemIdle priority means ticks run only once higher-priority dispatcher work,
            // including input, has been processed.
            this._autoScrollTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
            this._autoScrollTimer.Interval = User32.GetAutoScrollTimeSpan();

            this._autoScrollTimer.Tick += new EventHandler(this.OnAutoScrollTimeout);
            this._autoScrollTimer.Start();
        }

        /// <summary>
        /// Stops the auto scroll.
        /// </summary>
        private void StopAutoScroll()
        {
            if (this._autoScrollTimer != null)
            {
                this._autoScrollTimer.Stop();
                this._autoScrollTimer = null;
                // The flag is reset so that the next entry into an edge band waits a full interval
                // before scrolling on move.
                this._hasAutoScrolled = false;
            }
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.RsDataGridRowHeader {Class}
} // LORVIVIO.Editor.Controls {Namespace}
