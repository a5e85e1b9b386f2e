using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// The abstract base class for a control that represents an item in a menu. For
    /// internal use only.
    /// </summary>
    public abstract class RsMenuBaseItem : Control
    {
        /// <summary>
        /// The identifier for the <see cref="IsHighlighted"/> property.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty;

        /// <summary>
        /// The private reference to the dependency property that represents the
        /// <see cref="IsHighlighted"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuBaseItem, bool> _isHighlighted;

        /// <summary>
        /// The private reference to the dependency property that represents the
        /// <see cref="_isMouseOver"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuBaseItem, bool> _isMouseOver;

        /// <summary>
        /// The private reference to the flyout that is used by this item.
        /// </summary>
        private readonly RsFlyoutBase _flyout;

        /// <summary>
        /// Initializes static members of the <see cref="RsMenuBaseItem"/> class.
        /// </summary>
        static RsMenuBaseItem()
        {
            // Registered read-only, so only code in this assembly can change the highlight,
            // through the internal setter.
            DependencyPropertyInitialiseExtensions.Initialise<RsMenuBaseItem, bool>(
                ref _isHighlighted,
                "IsHighlighted",
                false,
                OnIsHighlightedChanged,
                PropertyOptions.ReadOnly);
            IsHighlightedProperty = _isHighlighted.Property;

            // This property exists only to be bound to IsMouseOver, so its change callback gives
            // the item a hook for hover changes that the parent menu is told about.
            DependencyPropertyInitialiseExtensions.Initialise<RsMenuBaseItem, bool>(
                ref _isMouseOver,
                "_isMouseOver",
                OnIsMouseOverChanged);

            // Menu items are reached with the menu's own key handling rather than Tab, and show no
            // focus rectangle of their own.
            KeyboardNavigation.IsTabStopProperty.OverrideDefault<RsMenuBaseItem, bool>(
                false);

            FocusVisualStyleProperty.OverrideDefault<RsMenuBaseItem, Style>(null);
            DefaultStyleKeyProperty.OverrideDefaultValue<RsMenuBaseItem>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsMenuBaseItem"/> class.
        /// </summary>
        protected RsMenuBaseItem()
        {
            // Bound to its own IsMouseOver so that every hover change runs OnIsMouseOverChanged;
            // without this binding the parent menu would never hear of the mouse entering or
            // leaving.
            Binding binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath(IsMouseOverProperty)
            };

            BindingOperations.SetBinding(this, _isMouseOver.Property, binding);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsMenuBaseItem"/> class.
        /// </summary>
        /// <param name="flyout">
        /// The flyout that is to be opened when this menu item gets hovered over.
        /// </param>
        protected RsMenuBaseItem(RsFlyoutBase flyout)
        {
            // The flyout must not be null here, as its events are subscribed at once; items
            // without a submenu use the parameterless constructor, which leaves the flyout null.
            _flyout = flyout;
            // Both the opened and the closed events route to one virtual hook, so derived items
            // see every change in the flyout's open state.
            _flyout.Opened += new EventHandler(OnFlyoutOpened);
            _flyout.Closed += new EventHandler(OnFlyoutClosed);

            // Same hover binding as the parameterless constructor; it has to be repeated because
            // this constructor does not chain to that one.
            Binding binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath(IsMouseOverProperty)
            };

            BindingOperations.SetBinding(this, _isMouseOver.Property, binding);
        }

        /// <summary>
        /// Gets a value indicating whether this menu item is highlighted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this menu item is highlighted; otherwise, <c>false</c>.
        /// </value>
        public bool IsHighlighted
        {
            get { return _isHighlighted.GetValue(this); }
            internal set { _isHighlighted.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this menu base item has a <see cref="RsFlyout"/>
        /// class it can use to display submenu items.
        /// </summary>
        internal bool HasFlyout
        {
            get { return this._flyout != null; }
        }

        /// <summary>
        /// Moves the focus of the flyout.
        /// </summary>
        /// <param name="request">
        /// The request used to change the focus of the flyout.
        /// </param>
        public void MoveFocusToFlyout(TraversalRequest request)
        {
            // Nothing happens when the item has no flyout.
            this._flyout?.Focus(request);
        }

        /// <summary>
        /// Closes the flyout of this menu item.
        /// </summary>
        internal void CloseFlyout()
        {
            // Hide is only called on a flyout that exists and is open, so closing an item with no
            // flyout, or one already closed, does nothing.
            if (this.HasOpenedFlyout())
            {
                this._flyout.Hide();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this menu item has a flyout that indicates it
        /// has some child menu items that can be displaued.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this menu item has a flyout; otherwise, <c>false</c>.
        /// </returns>
        internal bool HasOpenedFlyout()
        {
            return this._flyout != null && this._flyout.IsOpen;
        }

        /// <summary>
        /// Gets a value indicating whether this menu base item has the keyboard focus or has
        /// a child who has the focused and who is open.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this menu item has or contains the keyboard focus; otherwise,
        /// <c>false</c>.
        /// </returns>
        internal bool IsFocusedOrHasFocusWithin()
        {
            if (this.IsKeyboardFocused || this.IsKeyboardFocusWithin)
            {
                return true;
            }

            // An open flyout counts as part of this item, so focus inside the submenu keeps the
            // item treated as focused.
            if (this._flyout == null || !this._flyout.IsOpen)
            {
                return false;
            }

            return this._flyout.IsFocusedOrHasFocusWithin();
        }

        /// <summary>
        /// Opens the flyout that is associated with this menu base item.
        /// </summary>
        internal void OpenFlyout()
        {
            // Showing a flyout that is already open is skipped, so repeated hover or click
            // requests never reopen it.
            if (this._flyout != null && !this._flyout.IsOpen)
            {
                FlyoutShowOptions options = new FlyoutShowOptions()
                {
                    Placement = this._flyout.Placement
                };

                this._flyout.ShowAt(this, options);
            }
        }

        /// <summary>
        /// Opens the flyout that is associated with this menu base item.
        /// </summary>
        /// <param name="focusRequest">
        /// A value indicating what the request should focus on when the flyout is opened.
        /// </param>
        internal void OpenFlyout(TraversalRequest focusRequest)
        {
            // As in the other overload; the focus request is only used when the flyout actually
            // opens.
            if (this._flyout != null && !this._flyout.IsOpen)
            {
                FlyoutShowOptions options = new FlyoutShowOptions()
                {
                    Placement = this._flyout.Placement,
                    FocusRequest = focusRequest
                };

                this._flyout.ShowAt(this, options);
            }
        }

        /// <summary>
        /// Invoked when the <see cref="RsFlyout.IsOpen"/> property has changed.
        /// </summary>
        protected virtual void OnFlyoutIsOpenedChanged()
        {
        }

        /// <summary>
        /// Invoked when the <see cref="UIElement.GotKeyboardFocus"/> attached event flows from
        /// this element.
        /// </summary>
        /// <param name="e">
        /// A <see cref="KeyboardFocusChangedEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Only focus landing on the item itself is reported to the parent menu; focus moving
            // to a descendant, or an event a handler has already consumed, is ignored.
            if (!e.Handled && ReferenceEquals(e.NewFocus, this))
            {
                (ItemsControl.ItemsControlFromItemContainer(this) as RsMenuBase)?.OnItemGotFocus(this);
            }
        }

        /// <summary>
        /// Invoked when the <see cref="IsHighlighted"/> property has changed.
        /// </summary>
        protected virtual void OnIsHighlightedChanged()
        {
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="Keyboard.KeyDownEvent"/> attached event reaches an
        /// element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">
        /// The <see cref="KeyEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            (ItemsControl.ItemsControlFromItemContainer(this) as RsMenuBase)?.OnItemKeyDown(this, e);
            // The parent menu sees the key before the base class does, so it can handle navigation
            // keys first.
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Invoked before the <see cref="UIElement.MouseLeftButtonDown"/> event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data for the event.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A press already handled by the base class or a template part does not open the
            // flyout.
            if (!e.Handled)
            {
                this.HandleMouseDown(e);
            }
        }

        /// <summary>
        /// Invoked before the <see cref="UIElement.MouseRightButtonDown"/> event occurs.
        /// </summary>
        /// <param name="e">
        /// The event data for the event.
        /// </param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            if (!e.Handled)
            {
                this.HandleMouseDown(e);
            }
        }

        /// <summary>
        /// Called whenever the <see cref="IsHighlightedProperty"/> is changed.
        /// </summary>
        /// <param name="source">
        /// The <see cref="DependencyObject"/> on which the property has changed value.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the dependency property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the dependency property.
        /// </param>
        private static void OnIsHighlightedChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            ((RsMenuBaseItem)source).OnIsHighlightedChanged();
        }

        /// <summary>
        /// Called whenever the <see cref="_isMouseOver"/> is changed.
        /// </summary>
        /// <param name="source">
        /// The <see cref="DependencyObject"/> on which the property has changed value.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the dependency property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the dependency property.
        /// </param>
        private static void OnIsMouseOverChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            ((RsMenuBaseItem)source).OnIsMouseOverChanged();
        }

        /// <summary>
        /// The hit test against the item's own bounds stops a press that started on a child outside
        /// the rendered area, such as a popup, from opening the flyout; the event is marked handled
        /// either way so the press never bubbles past this item.
        /// </summary>
        private void HandleMouseDown(MouseButtonEventArgs e)
        {
            Rect element = new Rect(new Point(0, 0), this.RenderSize);
            if (element.Contains(e.GetPosition(this)))
            {
                if (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right)
                {
                    (ItemsControl.ItemsControlFromItemContainer(this) as RsMenuBase)?.OpenFlyoutWithoutDelay(this, null);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Called when the flyout has been closed.
        /// </summary>
        /// <param name="sender">
        /// The object that sent the event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnFlyoutClosed(object sender, EventArgs e)
        {
            this.OnFlyoutIsOpenedChanged();
        }

        /// <summary>
        /// Called when the flyout has been opened.
        /// </summary>
        /// <param name="sender">
        /// The object that sent the event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnFlyoutOpened(object sender, EventArgs e)
        {
            this.OnFlyoutIsOpenedChanged();
        }

        /// <summary>
        /// The item may not be held in an RsMenuBase, in which case hover changes are not reported.
        /// </summary>
        private void OnIsMouseOverChanged()
        {
            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(this);
            if (this.IsMouseOver)
            {
                (parent as RsMenuBase)?.OnItemMouseEntered(this);
            }
            else
            {
                (parent as RsMenuBase)?.OnItemMouseLeft(this);
            }
        }
    }
} // LORVIVIO.Editor.UI.Controls
