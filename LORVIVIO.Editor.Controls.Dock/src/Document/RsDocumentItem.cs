using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.AttachedDependencyProperties;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.Editor.Controls.Dock.Document
{
    /// <summary>
    /// Represents a single document tab hosted inside a <see cref="RsDocumentPane"/>.
    /// </summary>
    public class RsDocumentItem : TabItem
    {
        #region Dependency Properties
        /// <summary>
        /// Defines the <see cref="IsActive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(
            "IsActive",
            typeof(bool),
            typeof(RsDocumentItem),
            new PropertyMetadata(true));

        /// <summary>
        /// Defines the <see cref="IsModified"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsModifiedProperty =
            DependencyProperty.Register(
            "IsModified",
            typeof(bool),
            typeof(RsDocumentItem),
            new PropertyMetadata(false));

        /// <summary>
        /// Defines the <see cref="IsReadOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(RsDocumentItem),
            new PropertyMetadata(false));
        #endregion

        #region Fields
        /// <summary>
        /// Drag state. A move fires only when the pointer leaves the boundary after having been
        /// inside it, so one exit moves the tab by one slot. The direction of the last move is kept
        /// so dragging can continue in that direction.
        /// </summary>
        private bool _previouslyDraggingForward;
        private bool _previouslyDraggingWithin;
        /// <summary>
        /// Set once a drag has moved the tab. It is cleared on button release, so each drag starts
        /// unarmed for repeated moves.
        /// </summary>
        private bool _changedPositionWhileDragging;
        private FrameworkElement _dragHandle;
        private FrameworkElement _dragBoundary;
        #endregion

        #region Event Declarations
        /// <summary>
        /// Occurs when this item is closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Occurs when this tab is getting closed, but the close process has not yet completed.
        /// </summary>
        public event CancelEventHandler Closing;

        /// <summary>
        /// Occurs when the content of this item changes.
        /// </summary>
        public event EventHandler<SpinnerValueChangedEventArgs<object>> ContentChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsDocumentItem"/> class.
        /// </summary>
        static RsDocumentItem()
        {
            // Without this key the control would use the TabItem style instead of the
            // RsDocumentItem style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsDocumentItem), new FrameworkPropertyMetadata(typeof(RsDocumentItem)));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this item is currently tied to a active document.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)this.GetValue(RsDocumentItem.IsActiveProperty); }
            set { this.SetValue(RsDocumentItem.IsActiveProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this item's document is currently modified.
        /// </summary>
        public bool IsModified
        {
            get { return (bool)this.GetValue(RsDocumentItem.IsModifiedProperty); }
            set { this.SetValue(RsDocumentItem.IsModifiedProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this item's document is currently read only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)this.GetValue(RsDocumentItem.IsReadOnlyProperty); }
            set { this.SetValue(RsDocumentItem.IsReadOnlyProperty, value); }
        }
        #endregion

        #region Overriden Methods
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes
        /// (such as a rebuilding layout pass) call <see cref="FrameworkElement.ApplyTemplate"/>. In simplest
        /// terms, this means the method is called just before a UI element displays in an application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Detach from the previous handle first, so re-applying the template never leaves
            // handlers on an old element or subscribes twice.
            if (_dragHandle != null)
            {
                _dragHandle.MouseLeftButtonDown -= DragLeftButtonDown;
                _dragHandle.MouseLeftButtonUp -= DragLeftButtonUp;
            }

            base.OnApplyTemplate();
            // The handle part is optional. A template without it simply gives a tab that cannot be
            // dragged.
            _dragHandle = this.GetTemplateChild("PART_DragHandle") as FrameworkElement;
            if (_dragHandle != null)
            {
                _dragHandle.MouseLeftButtonDown += DragLeftButtonDown;
                _dragHandle.MouseLeftButtonUp += DragLeftButtonUp;
            }

            // Pointer positions during a drag are measured against this element. Crossing its left
            // or right edge is what triggers a move.
            _dragBoundary = VisualTreeExtensions.GetVisualDescendent<FrameworkElement>(this);
        }

        /// <summary>
        /// Called when the content changes and raises the <see cref="ContentChanged"/> event.
        /// </summary>
        /// <param name="oldContent">
        /// Information about the old content.
        /// </param>
        /// <param name="newContent">
        /// Information about the new content.
        /// </param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Copy to a local so the handler list cannot change between the null check and the
            // call.
            EventHandler<SpinnerValueChangedEventArgs<object>> handler =
                ContentChanged;
            if (handler != null)
            {
                handler(this, new SpinnerValueChangedEventArgs<object>(oldContent, newContent));
            }
        }

        /// <summary>
        /// Selects this item before its context menu opens.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // Select first so commands in the context menu act on the tab that was right-clicked,
            // not the previously selected one.
            this.IsSelected = true;
            base.OnContextMenuOpening(e);
        }

        /// <summary>
        /// Provides handling for the <see cref="UIElement.MouseDown" /> event; a middle click closes the item.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the middle button closes. Other buttons get just the base handling.
            if (e.ChangedButton != MouseButton.Middle)
            {
                return;
            }

            RoutedCommand command = DockingCommands.CloseItem;
            // Execute only when a binding up the tree reports that the close can run.
            if (command.CanExecute(null, this))
            {
                command.Execute(null, this);
            }
        }

        /// <summary>
        /// Raises the <see cref="FrameworkElement.MouseLeftButtonDown"/> routed event.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Put this here incase the user clicked on the close button. In this case we want to
            // enforce it's selection.
            this.IsSelected = false;
            // Setting false first makes this a real change, so OnSelected runs again and refocuses
            // the content even when the tab was already selected.
            this.IsSelected = true;
        }

        /// <summary>
        /// Raises the <see cref="TabItem.Selected"/> routed event.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnSelected(RoutedEventArgs e)
        {
            // The pane's SelectedContainer is updated before base.OnSelected, so Selected handlers
            // already see this tab as the pane's container.
            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(this);
            RsDocumentPane documentPane = parent as RsDocumentPane;
            if (documentPane != null)
            {
                documentPane.SelectedContainer = this;
            }

            base.OnSelected(e);
            this.TryToFocusContent(true);
        }
        #endregion

        /// <summary>
        /// Raises the <see cref="Closed"/> event.
        /// </summary>
        internal void FireClosedEvent()
        {
            EventHandler handler = this.Closed;
            if (handler == null)
            {
                return;
            }

            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="Closing"/> event.
        /// </summary>
        /// <param name="e">
        /// The cancel data passed to the handlers.
        /// </param>
        internal void FireClosingEvent(CancelEventArgs e)
        {
            CancelEventHandler handler = this.Closing;
            if (handler == null)
            {
                return;
            }

            // All handlers share one CancelEventArgs. The caller sees whatever Cancel value the
            // last handler leaves.
            handler(this, e);
        }

        /// <summary>
        /// Marks the left mouse button to be down.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event; object sent by the WPF Framework.
        /// </param>
        /// <param name="e">
        /// The event data associated with this event.
        /// </param>
        private void DragLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // No handle in the current template, so the sender is detached and stops calling in.
            if (_dragHandle == null)
            {
                (sender as UIElement).MouseLeftButtonDown -= this.DragLeftButtonDown;
                return;
            }

            // EventSetter interferes with e.MouseDevice, which is used to get Mouse' position;
            // to bypass it, MouseDevice has to be captured either by UIElement, or set explicitly.
            e.MouseDevice.Capture(_dragHandle);
            // Capture keeps MouseMove arriving at the handle after the pointer leaves it. The drag
            // needs this because moves only happen once the pointer is outside the boundary. The
            // move handler is attached per press and removed on release.
            _dragHandle.MouseMove += this.DragMouseMove;
        }

        /// <summary>
        /// Marks the left mouse button to be up.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event; object sent by the WPF Framework.
        /// </param>
        /// <param name="e">
        /// The event data associated with this event.
        /// </param>
        private void DragLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releases mouse capture
            e.MouseDevice.Capture(null);
            _changedPositionWhileDragging = false;
            if (_dragHandle == null)
            {
                (sender as UIElement).MouseLeftButtonUp -= this.DragLeftButtonUp;
                return;
            }

            // Pointer moves with the button up must not reorder tabs.
            _dragHandle.MouseMove -= this.DragMouseMove;
        }

        /// <summary>
        /// Handles the mouse pointer moving within the draggable area.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event (the draggable area); object sent by the WPF Framework.
        /// </param>
        /// <param name="e">
        /// The event data associated with the mouse pointer moving.
        /// </param>
        private void DragMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragBoundary == null)
            {
                (sender as UIElement).MouseMove -= this.DragMouseMove;
                return;
            }

            // X below 0 means the pointer is left of the boundary. X above ActualWidth means it is
            // to the right.
            Point position = e.MouseDevice.GetPosition(_dragBoundary);
            // Only the transition from inside to outside triggers a move. Staying outside does not
            // repeat it unless the block at the bottom re-arms it.
            if (position.X < 0 && _previouslyDraggingWithin)
            {
                ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(this);
                RsDocumentPane documentPane = parent as RsDocumentPane;
                RsDocumentTabPanel panel = documentPane == null ? null : documentPane.DocumentPanel;
                if (documentPane == null || panel == null)
                {
                    // With no pane or panel, return without touching the drag state.
                    return;
                }

                int index = parent.ItemContainerGenerator.IndexFromContainer(this);
                // A tab that is already the first visible one is not moved left. For example, with
                // FirstVisibleTab 3, the tab at index 3 stays put.
                if (index != panel.FirstVisibleTab
                    && DockingCommands.MoveItemLeft.CanExecute(null, this))
                {
                    DockingCommands.MoveItemLeft.Execute(null, this);
                    _changedPositionWhileDragging = true;
                }

                // Record the direction and disarm until the pointer re-enters or is re-armed
                // below.
                _previouslyDraggingForward = false;
                _previouslyDraggingWithin = false;
                return;
            }
            else if (position.X > _dragBoundary.ActualWidth && _previouslyDraggingWithin)
            {
                ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(this);
                RsDocumentPane documentPane = parent as RsDocumentPane;
                RsDocumentTabPanel panel = documentPane == null ? null : documentPane.DocumentPanel;
                if (documentPane == null || panel == null)
                {
                    return;
                }

                int visibleTabs = panel.VisibleTabs;
                int firstVisibleTab = panel.FirstVisibleTab;
                int index = parent.ItemContainerGenerator.IndexFromContainer(this);
                // index + 1 equal to FirstVisibleTab + VisibleTabs means this is the last visible
                // tab. With first 2 and 4 visible, indices 2 to 5 show, and index 5 gives 6 == 6,
                // so the tab is not moved.
                if (index + 1 != firstVisibleTab + visibleTabs && DockingCommands.MoveItemRight.CanExecute(null, this))
                {
                    DockingCommands.MoveItemRight.Execute(null, this);
                    _changedPositionWhileDragging = true;
                }

                _previouslyDraggingForward = true;
                _previouslyDraggingWithin = false;
                return;
            }
            else if (position.X >= 0 && position.X <= _dragBoundary.ActualWidth)
            {
                _previouslyDraggingWithin = true;
            }
            else
            {
                // Outside without a qualifying crossing: stay disarmed.
                _previouslyDraggingWithin = false;
            }

            // Once this drag has moved the tab, a pointer still outside on the same side as the
            // last move re-arms. The next mouse move then steps the tab again. A pointer on the
            // opposite side stays disarmed until it comes back inside.
            if (!_previouslyDraggingWithin && _changedPositionWhileDragging)
            {
                bool draggingForward = position.X > _dragBoundary.ActualWidth;
                if (draggingForward && _previouslyDraggingForward)
                {
                    _previouslyDraggingWithin = true;
                }
                else if (!draggingForward && !_previouslyDraggingForward)
                {
                    _previouslyDraggingWithin = true;
                }
            }
        }

        /// <summary>
        /// Only FrameworkElement content receives focus. Any other content leaves focus where it
        /// is.
        /// </summary>
        private void TryToFocusContent(bool delay)
        {
            FrameworkElement element = this.Content as FrameworkElement;
            if (element == null)
            {
                return;
            }

            EnhancedFocusScope.SetFocusOnActiveElementInScope(element, delay);
        }
    }
} // LORVIVIO.Editor.Controls.Dock.Document
