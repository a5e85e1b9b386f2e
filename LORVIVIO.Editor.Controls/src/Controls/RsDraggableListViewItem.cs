using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a <see cref="ListViewItem"/> that can be dragged.
    /// </summary>
    public class RsDraggableListViewItem : ListViewItem
    {
        #region DependencyProperty and RoutedEvent Fields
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
        /// Identifies the <see cref="IsDragEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDragEnabledProperty;

        /// <summary>
        /// Identifies the <see cref="IsDragging"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty;

        /// <summary>
        /// Identifies the <see cref="IsDragging"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _isDraggingPropertyKey;
        #endregion DependencyProperty and RoutedEvent Fields

        #region Fields
        /// <summary>
        /// The last point detected when dragging the control (in screen coordinates).
        /// </summary>
        private Point _lastScreenPoint;

        /// <summary>
        /// A value indicating whether the drag actually moved during dragging.
        /// </summary>
        private bool _movedDuringDrag;

        /// <summary>
        /// The screen coordinate point at which the tracking of dragging is started from.
        /// </summary>
        private Point _originalScreenPoint;

        /// <summary>
        /// A value indicating whether the <see cref="DragStartedEvent"/> attached event has been
        /// raised since collecting the anchor point.
        /// </summary>
        private bool _raisedDragStarted;

        /// <summary>
        /// A value indicating whether the selected indexes in the parent list view should be
        /// changed when the mouse is released. This allows us to either let the most recently
        /// clicked item to be selected only or remove it from the selection if it is already
        /// selected.
        /// </summary>
        private bool _shouldChangeSelectionOnMouseUp;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDraggableListViewItem"/> class.
        /// </summary>
        static RsDraggableListViewItem()
        {
            DragStartedEvent =
                EventManager.RegisterRoutedEvent(
                    "DragStarted",
                    RoutingStrategy.Bubble,
                    typeof(EventHandler<RsDragEventArgs>),
                    typeof(RsDraggableListViewItem));
            DragDeltaEvent =
                EventManager.RegisterRoutedEvent(
                    "DragDelta",
                    RoutingStrategy.Bubble,
                    typeof(EventHandler<RsDragEventArgs>),
                    typeof(RsDraggableListViewItem));
            DragCompletedEvent =
                EventManager.RegisterRoutedEvent(
                    "DragCompleted",
                    RoutingStrategy.Bubble,
                    typeof(EventHandler<RsDragEventArgs>),
                    typeof(RsDraggableListViewItem));

            IsDragEnabledProperty =
                DependencyProperty.Register(
                    "IsDragEnabled",
                    typeof(bool),
                    typeof(RsDraggableListViewItem),
                    new FrameworkPropertyMetadata(true));
            _isDraggingPropertyKey =
                DependencyProperty.RegisterReadOnly(
                    "IsDragging",
                    typeof(bool),
                    typeof(RsDraggableListViewItem),
                    new FrameworkPropertyMetadata(false));
            IsDraggingProperty = _isDraggingPropertyKey.DependencyProperty;

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsDraggableListViewItem),
                new FrameworkPropertyMetadata(typeof(RsDraggableListViewItem)));
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Occurs when dragging is completed.
        /// </summary>
        public event EventHandler<RsDragEventArgs> DragCompleted
        {
            add { AddHandler(DragCompletedEvent, value); }
            remove { RemoveHandler(DragCompletedEvent, value); }
        }

        /// <summary>
        /// Occurs when the <see cref="RsDraggableListViewItem"/> object is dragged.
        /// </summary>
        public event EventHandler<RsDragEventArgs> DragDelta
        {
            add { AddHandler(DragDeltaEvent, value); }
            remove { RemoveHandler(DragDeltaEvent, value); }
        }

        /// <summary>
        /// Occurs when dragging starts.
        /// </summary>
        public event EventHandler<RsDragEventArgs> DragStarted
        {
            add { AddHandler(DragStartedEvent, value); }
            remove { RemoveHandler(DragStartedEvent, value); }
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RsDraggableListViewItem"/> can be dragged.
        /// </summary>
        public bool IsDragEnabled
        {
            get { return (bool)GetValue(IsDragEnabledProperty); }
            set { SetValue(IsDragEnabledProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="RsDraggableListViewItem"/> is currently being dragged.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            private set { SetValue(_isDraggingPropertyKey, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Cancels this drag instance.
        /// </summary>
        public void CancelDrag()
        {
            if (!IsDragging)
            {
                return;
            }

            ReleaseCapture();
            // The completed event is raised after capture is released and IsDragging is cleared.
            // Handlers therefore see the item as no longer dragging.
            OnDragCompleted(_lastScreenPoint, true);
        }

        /// <summary>
        /// Sets the anchor item on the list view just before any shift or ctrl + selection takes
        /// place. This allows us to handle the case where the user begins a shift/ctrl + click on
        /// an unselected item and then drags the item causing the anchor item to be lost. Derived
        /// classes should set the <see cref="RsDraggableListView.AnchorItem"/> property here.
        /// </summary>
        protected virtual void MakeAnchorItem(object item)
        {
            RsDraggableListView parentView =
                ItemsControl.ItemsControlFromItemContainer(this) as RsDraggableListView;
            if (parentView == null)
            {
                return;
            }

            parentView.SetAnchorItem(item);
        }

        /// <summary>
        /// Called when dragging is completed.
        /// </summary>
        /// <param name="point">
        /// The point at which the drag has been completed (in screen coordinates).
        /// </param>
        /// <param name="cancelled">
        /// A value indicating whether the dragging was cancelled.
        /// </param>
        protected virtual void OnDragCompleted(Point point, bool cancelled)
        {
            DragState state = DragState.NotFinished;
            if (cancelled)
            {
                state = DragState.Cancelled;
            }
            else if (_movedDuringDrag)
            {
                state = DragState.FinishedWithMovement;
            }
            else
            {
                state = DragState.FinishedWithoutMovement;
            }

            // The completed offset is the total displacement from the press point, not from the
            // last move.
            Vector move = point - _originalScreenPoint;
            RaiseEvent(new RsDragEventArgs(DragCompletedEvent, point, state, move.X, move.Y));
        }

        /// <summary>
        /// Called when the <see cref="RsDraggableListViewItem"/> is being dragged.
        /// </summary>
        /// <param name="previousPoint">
        /// The previous point (in screen coordinates).
        /// </param>
        /// <param name="newPoint">
        /// The new point (in screen coordinates).
        /// </param>
        protected virtual void OnDragDelta(Point previousPoint, Point newPoint)
        {
            DragState state = DragState.NotFinished;
            Vector move = newPoint - previousPoint;
            RaiseEvent(new RsDragEventArgs(DragDeltaEvent, newPoint, state, move.X, move.Y));
        }

        /// <summary>
        /// Called when dragging is started.
        /// </summary>
        /// <param name="point">
        /// The point at which the drag occurred (in screen coordinates).
        /// </param>
        protected virtual void OnDragStarted(Point point)
        {
            DragState state = DragState.NotFinished;
            RaiseEvent(new RsDragEventArgs(DragStartedEvent, point, state, 0, 0));
        }

        /// <summary>
        /// Fires when the IsMouseCaptured property has changed.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsMouseCapturedChanged(e);

            // Losing capture for any outside reason, such as focus moving to another window,
            // cancels an active drag with cancelled set to true.
            if (!IsMouseCaptured)
            {
                CancelDrag();
            }
        }

        /// <summary>
        /// Fires when the left mouse button is clicked down while this control has focus. This
        /// will try and start the drag process.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only a plain click or a ctrl-click on an already selected item defers the selection
            // change to mouse up. This keeps a multi-selection intact so that the whole group can
            // be dragged. Shift and other modifier combinations fall through to the base
            // behaviour.
            if (Keyboard.Modifiers == ModifierKeys.None ||
                Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Both together have a different meaning and are generally intended for another
                // purpose.
                if (IsSelected)
                {
                    // Marking the event handled stops the base ListViewItem from collapsing the
                    // selection on mouse down. The deferred change is then applied in
                    // OnMouseLeftButtonUp unless a drag starts first.
                    _shouldChangeSelectionOnMouseUp = true;
                    Focus();
                    e.Handled = true;
                }
                else
                {
                    _shouldChangeSelectionOnMouseUp = false;
                }
            }
            else
            {
                _shouldChangeSelectionOnMouseUp = false;
            }

            // The base handler runs before the capture check. Handlers it triggers can release the
            // button or remove the item, which the next checks guard against.
            base.OnMouseLeftButtonDown(e);

            if (Mouse.LeftButton != MouseButtonState.Pressed || !IsDragEnabled)
            {
                return;
            }

            // Not sure why this can't be the first statement but if I place it before the left
            // button down comparison things crash.
            if (!this.IsConnectedToPresentationSource())
            {
                return;
            }

            // Drag tracking uses screen coordinates throughout, so that deltas stay consistent
            // even when the item moves under the cursor during the drag.
            Point screenPoint = PointToScreen(e.GetPosition(this));
            BeginDragging(screenPoint);
        }

        /// <summary>
        /// Fires when the left mouse button is released when over this control. This will try and
        /// stop the drag process.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            bool presentationSourceAvailable = PresentationSource.FromVisual(this) != null;
            // CompleteDrag runs before the selection logic below. A completed drag has already
            // cleared _shouldChangeSelectionOnMouseUp in OnMouseMove, so dragging a
            // multi-selection does not collapse it on release.
            if (IsMouseCaptured && IsDragging && presentationSourceAvailable)
            {
                _lastScreenPoint = PointToScreen(e.GetPosition(this));
                CompleteDrag();
            }

            if (_shouldChangeSelectionOnMouseUp)
            {
                switch (Keyboard.Modifiers)
                {
                case ModifierKeys.None:
                    if (IsSelected)
                    {
                        MakeSingleSelection();
                    }
                    break;
                case ModifierKeys.Control:
                    // This repeats the outer condition and is always true at this point.
                    if (_shouldChangeSelectionOnMouseUp)
                    {
                        MakeToggleSelection();
                    }
                    break;
                default:
                    break;
                }
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Fires when the mouse moves over the control. This will move the item in the parent list
        /// view.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            bool presentationSourceAvailable = PresentationSource.FromVisual(this) != null;
            if (!IsMouseCaptured || !IsDragging || !presentationSourceAvailable)
            {
                return;
            }

            // This is set on any move while captured, even within the sensitivity threshold. As a
            // result, a tiny wiggle still reports FinishedWithMovement.
            _movedDuringDrag = true;

            // points on mouse move event are relative from the upper left corner of the child
            // control i.e. the upper left corner of element being dragged. For the best user
            // experience, point should be relative to the parent window or even better, relative
            // to top level desktop. so we are using this nifty utility method to translate from
            // control to screen relative points.
            Point screenPoint = PointToScreen(e.GetPosition(this));

            // Deltas are only reported once the drag has started. Moves inside the threshold
            // update _lastScreenPoint but raise nothing.
            if (_raisedDragStarted)
            {
                OnDragDelta(_lastScreenPoint, screenPoint);
            }

            // The first move past the threshold cancels the pending click-selection change and
            // raises DragStarted at the original press point. A single catch-up delta from that
            // point is then raised, so the deltas from press point to cursor add up to the full
            // offset. For example, a press at (100,100) followed by a move to (106,100) gives
            // Started at (100,100) and a delta of (6,0).
            if (IsOutsideSensitivity(screenPoint) && !_raisedDragStarted)
            {
                _shouldChangeSelectionOnMouseUp = false;
                _raisedDragStarted = true;
                // _raisedDragStarted is set before the events are raised, so a handler that
                // re-enters OnMouseMove does not raise DragStarted twice.
                OnDragStarted(_originalScreenPoint);
                OnDragDelta(_originalScreenPoint, screenPoint);
            }

            _lastScreenPoint = screenPoint;
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // This will allow us to focus the item before right clicking and opening up the
            // context menu.
            if (!IsKeyboardFocusWithin)
            {
                Focus();
            }

            base.OnPreviewMouseRightButtonDown(e);
        }

        /// <summary>
        /// Allows this list view item to revert back to using the base controls style key.
        /// </summary>
        protected internal void ResetDefaultStyleKey()
        {
            this.DefaultStyleKey = typeof(RsDraggableListViewItem);
        }

        /// <summary>
        /// Begins the drag process.
        /// </summary>
        /// <param name="screenPoint">
        /// The screen point the mouse button is clicked down on.
        /// </param>
        private void BeginDragging(Point screenPoint)
        {
            // If capture fails, no drag state is set and the item behaves like a plain click.
            if (!CaptureMouse())
            {
                return;
            }

            // All four fields are reset on every press, so no state from a previous drag leaks
            // into this one.
            IsDragging = true;
            _originalScreenPoint = screenPoint;
            _lastScreenPoint = screenPoint;
            _movedDuringDrag = false;
            _raisedDragStarted = false;
        }

        /// <summary>
        /// Stops the drag process from continuing.
        /// </summary>
        private void CompleteDrag()
        {
            if (!IsDragging)
            {
                return;
            }

            ReleaseCapture();
            OnDragCompleted(_lastScreenPoint, false);
        }

        /// <summary>
        /// Determines whether or not the mouse position has moved far enough to count as a drag.
        /// </summary>
        /// <param name="point">
        /// The point the mouse is currently at.
        /// </param>
        private bool IsOutsideSensitivity(Point point)
        {
            point.Offset(-_originalScreenPoint.X, -_originalScreenPoint.Y);
            point.X = Math.Abs(point.X);
            point.Y = Math.Abs(point.Y);

            double minHorizontal = SystemParameters.MinimumHorizontalDragDistance;
            double minVertical = SystemParameters.MinimumVerticalDragDistance;

            // Either axis alone exceeding the system threshold is enough. For example, with a
            // 4-pixel minimum, a move of (5,0) counts as a drag, while (4,4) does not.
            return point.X > minHorizontal || point.Y > minVertical;
        }

        /// <summary>
        /// Changes the selection in the parent to only contain this item.
        /// </summary>
        private void MakeSingleSelection()
        {
            ListView parentView = ItemsControl.ItemsControlFromItemContainer(this) as ListView;
            if (parentView == null)
            {
                return;
            }

            object item = parentView.ItemContainerGenerator.ItemFromContainer(this);
            if (item == null)
            {
                return;
            }

            // The selection is only rewritten when it differs, which avoids raising needless
            // selection-changed notifications.
            if (parentView.SelectedItems.Count != 1 || parentView.SelectedItems[0] != item)
            {
                parentView.SelectedItems.Clear();
                parentView.SelectedItem = item;
                // The anchor is reset so that a following shift-click extends the selection from
                // this item.
                MakeAnchorItem(item);
            }

            if (parentView.IsKeyboardFocusWithin)
            {
                Focus();
            }
        }

        /// <summary>
        /// Toggles the selection of this item in the parent list view.
        /// </summary>
        private void MakeToggleSelection()
        {
            ListView parentView = ItemsControl.ItemsControlFromItemContainer(this) as ListView;
            if (parentView == null)
            {
                return;
            }

            object item = parentView.ItemContainerGenerator.ItemFromContainer(this);
            if (item == null)
            {
                return;
            }

            if (parentView.SelectedItems.Contains(item))
            {
                parentView.SelectedItems.Remove(item);
            }
            else
            {
                parentView.SelectedItems.Add(item);
            }

            if (parentView.IsKeyboardFocusWithin)
            {
                Focus();
            }
        }

        /// <summary>
        /// Tries releasing the mouse capture if the dragging operation is currently being
        /// performed.
        /// </summary>
        private void ReleaseCapture()
        {
            if (!IsDragging)
            {
                return;
            }

            // IsDragging is cleared before capture is released. The resulting
            // OnIsMouseCapturedChanged then calls CancelDrag, which returns early instead of
            // raising a second DragCompleted.
            this.ClearValue(_isDraggingPropertyKey);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.RsDraggableListViewItem {Class}
} // LORVIVIO.Editor.Controls {Namespace}
