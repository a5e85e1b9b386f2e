using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a menu flyout item that can be highlighted by the user and clicked.
    /// </summary>
    public abstract class RsMenuFlyoutClickableItem : RsMenuFlyoutItem
    {
        #region Fields
        /// <summary>
        /// The backing field for the <see cref="ClickEvent"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ClickEvent;

        /// <summary>
        /// The backing field for the <see cref="CloseMenuOnClickProperty"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty CloseMenuOnClickProperty;

        /// <summary>
        /// The backing field for the <see cref="KeyboardGestureTextProperty"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty KeyboardGestureTextProperty;

        /// <summary>
        /// The backing field for the <see cref="TextProperty"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// The backing field for the <see cref="VisualStateProperty"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;

        /// <summary>
        /// A private static value holding the definition of the <see cref="ClickEvent" />
        /// routed event.
        /// </summary>
        private static readonly RoutedEvent<RsMenuFlyoutClickableItem> _clickEvent;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="CloseMenuOnClick" /> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyoutClickableItem, Boolean>
            _closeMenuOnClick;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="KeyboardGestureText" /> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyoutClickableItem, String>
            _keyboardGestureText;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="Text" /> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyoutClickableItem, String> _text;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="VisualState" /> property.
        /// </summary>
        private static readonly
            DependencyProperty<RsMenuFlyoutClickableItem, VisualStates> _visualState;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes static members of the <see cref="RsMenuFlyoutClickableItem"/>
        /// class.
        /// </summary>
        static RsMenuFlyoutClickableItem()
        {
            _clickEvent.InitialiseBubbleEvent<RsMenuFlyoutClickableItem>("Click");
            RsMenuFlyoutClickableItem.ClickEvent = _clickEvent.Event;
            // Clickable items close their menu by default; derived items such as checkable ones
            // override this default.
            _closeMenuOnClick.Initialise<RsMenuFlyoutClickableItem, Boolean>(
                "CloseMenuOnClick",
                BooleanBoxes.True);
            RsMenuFlyoutClickableItem.CloseMenuOnClickProperty = _closeMenuOnClick.Property;
            _keyboardGestureText.Initialise<RsMenuFlyoutClickableItem, String>("KeyboardGestureText");
            RsMenuFlyoutClickableItem.KeyboardGestureTextProperty =
                _keyboardGestureText.Property;
            _text.Initialise<RsMenuFlyoutClickableItem, String>("Text");
            RsMenuFlyoutClickableItem.TextProperty = _text.Property;
            // Read-only from outside; only UpdateVisualState sets it, from the enabled and
            // highlighted state.
            _visualState.Initialise<RsMenuFlyoutClickableItem, VisualStates>(
                "VisualState",
                VisualStates.Rest,
                PropertyOptions.ReadOnly);
            RsMenuFlyoutClickableItem.VisualStateProperty = _visualState.Property;
            // Fills in the target of an unscoped, unhandled access key with this item, so that the
            // item receives the key itself.
            EventManager.RegisterClassHandler(
                typeof(RsMenuFlyoutClickableItem),
                AccessKeyManager.AccessKeyPressedEvent,
                new AccessKeyPressedEventHandler(OnAccessKeyPressed));
            KeyboardNavigation.IsTabStopProperty.OverrideDefault<RsMenuFlyoutClickableItem, Boolean>(
                true);
            KeyboardNavigation.AcceptsReturnProperty.OverrideDefault<RsMenuFlyoutClickableItem, Boolean>(
                true);
            UIElement.IsEnabledProperty.OverrideMetadata<RsMenuFlyoutClickableItem>(
                new PropertyChangedDelegate(OnIsEnabledChanged));
        }
        #endregion
        #region Events
        /// <summary>
        /// Occurs when the item has been clicked by the user.
        /// </summary>
        public event UIEventHandler<RsMenuFlyoutClickableItem> Click
        {
            add { _clickEvent.Add(this, value); }
            remove { _clickEvent.Remove(this, value); }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the menu that this item belongs to should
        /// be closed when this item is clicked.
        /// </summary>
        public Boolean CloseMenuOnClick
        {
            get { return _closeMenuOnClick.GetValue(this); }
            set { _closeMenuOnClick.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the text that will be shown in the keyboard gesture part of this
        /// menu item.
        /// </summary>
        public String KeyboardGestureText
        {
            get { return _keyboardGestureText.GetValue(this); }
            set { _keyboardGestureText.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the string that is displayed on the item.
        /// </summary>
        public String Text
        {
            get { return _text.GetValue(this); }
            set { _text.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the visual state that this control is currently in.
        /// </summary>
        public VisualStates VisualState
        {
            get { return _visualState.GetValue(this); }
            private set { _visualState.SetValue(this, value); }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Called when the item has been clicked using the mouse, keyboard or through an
        /// access key.
        /// </summary>
        protected abstract void OnClick();

        /// <summary>
        /// Gets invoked whenever an unhandled UIElement.AccessText routed event reaches
        /// this class in its route.
        /// </summary>
        /// <param name="e">
        /// The System.Windows.Input.AccessKeyEventArgs that contains the event data.
        /// This event data reports details about the access key event and contains data
        /// about the associated key, modifers, target and multiplicity.
        /// </param>
        protected override void OnAccessKey(AccessKeyEventArgs e)
        {
            // When several elements share an access key, the base behaviour cycles focus between
            // them instead of clicking.
            if (e.IsMultiple)
            {
                base.OnAccessKey(e);
            }
            else
            {
                this.OnClickInternal();
            }
        }

        /// <summary>
        /// Gets invoked whenever an unhandled System.Windows.UIElement.KeyDown attached
        /// event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">
        /// The System.Windows.Input.KeyEventArgs that contains the event data.
        /// </param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Only fires when the key was pressed on this item itself, not on a child, so nested
            // content keeps its own handling of Return.
            if (e.Key == Key.Return && ShouldClickOnReturnPressed() &&
                e.OriginalSource == this)
            {
                this.OnClickInternal();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Invoked when an unhandled Mouse.PreviewMouseLeftButtonUp routed event reaches
        /// an event in its route that is derived from this class.
        /// </summary>
        /// <param name="e">
        /// The System.Windows.Input.MouseButtonEventArgs that contains the event data. The
        /// event data reports that the left mouse button was released.
        /// </param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Marked handled before the click so parents do not also react to the release.
            e.Handled = true;
            this.OnClickInternal();
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Called when the dependency property <see cref="IsHighlighted" /> changes.
        /// </summary>
        protected override void OnIsHighlightedChanged()
        {
            this.UpdateVisualState();
        }

        /// <summary>
        /// Closes the root menu if required and raises the <see cref="Click" /> event once
        /// rendering has finished.
        /// </summary>
        private void OnClickInternal()
        {
            if (this.CloseMenuOnClick)
            {
                // The menu is exited at once, but the click is deferred, so handlers run after the
                // closed menu has been rendered.
                IRootMenu menu = this.GetRootMenu();
                if (menu != null)
                {
                    menu.Exit();
                }
            }

            Action renderAction = InvokeClickAfterRender;
            // Queued at render priority, so Click and OnClick run later on the dispatcher, never
            // within the input event that caused them.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, renderAction);
        }

        /// <summary>
        /// Gets invoked when an access key that is relevant for some object within the scope
        /// of this handler is pressed.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The arguments associated with the event.
        /// </param>
        private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            if (!e.Handled && e.Scope == null && e.Target == null)
            {
                e.Target = (UIElement)sender;
            }
        }

        /// <summary>
        /// Called when the dependency property <see cref="IsEnabled"/> changes.
        /// </summary>
        /// <param name="source">
        /// The source object for this event.
        /// </param>
        private static void OnIsEnabledChanged(DependencyObject source)
        {
            ((RsMenuFlyoutClickableItem)source).OnIsEnabledChanged();
        }

        /// <summary>
        /// Gets a value indicating whether the item should be clicked when the return key
        /// is pressed.
        /// </summary>
        /// <returns>
        /// True if this item should be clicked when the user presses the return key;
        /// otherwise, false.
        /// </returns>
        private bool ShouldClickOnReturnPressed()
        {
            return (Boolean)this.GetValue(System.Windows.Input.KeyboardNavigation.AcceptsReturnProperty);
        }

        /// <summary>
        /// Called when the dependency property <see cref="UIElement.IsEnabled" /> changes.
        /// </summary>
        private void OnIsEnabledChanged()
        {
            this.UpdateVisualState();
        }

        /// <summary>
        /// Builds the visual state for the control based on the current properties of
        /// this control.
        /// </summary>
        private void UpdateVisualState()
        {
            this.VisualState = this.CalculateVisualState();
        }

        /// <summary>
        /// Calculates the visual state for the control based on the current properties
        /// of this control.
        /// </summary>
        /// <returns>
        /// The visual state that is associated with this control at the moment.
        /// </returns>
        private VisualStates CalculateVisualState()
        {
            // Disabled takes precedence over highlighted, so a highlighted disabled item shows as
            // disabled.
            if (!this.IsEnabled)
            {
                return VisualStates.Disabled;
            }

            if (this.IsHighlighted)
            {
                return VisualStates.Highlighted;
            }

            return VisualStates.Rest;
        }

        /// <summary>
        /// Represents the method that gets invoked after rendering has been finished and
        /// the click event can be safely invoked.
        /// </summary>
        private void InvokeClickAfterRender()
        {
            // Click is raised before OnClick, so handlers see the state before a derived item
            // reacts, such as the old IsChecked value.
            _clickEvent.Raise(this, new UIRoutedEventArgs(ClickEvent, this));
            this.OnClick();
        }
        #endregion

        #region Visual States
        /// <summary>
        /// Represents a visual state for a <see cref="RsMenuFlyoutClickableItem"/>.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// The menu item is at rest.
            /// </summary>
            Rest = 0,

            /// <summary>
            /// The menu item is highlighted.
            /// </summary>
            Highlighted = 1,

            /// <summary>
            /// The menu item is disabled.
            /// </summary>
            Disabled = 2
        } // LORVIVIO.Editor.UI.Controls.RsMenuFlyoutClickableItem.VisualStates {Enum}
        #endregion
    } // LORVIVIO.Editor.UI.Controls.RsMenuFlyoutClickableItem {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
