namespace LORVIVIO.Editor.Controls
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using LORVIVIO.Editor.Controls.Helpers;
    using LORVIVIO.Interop.Microsoft.Windows;
    using Key = System.Windows.Input.Key;

    /// <summary>
    /// Represents a single item in a breadcrumn trail.
    /// </summary>
    public class RsBreadcrumbTrailItem : HeaderedItemsControl
    {
        /// <summary>
        /// Identifies the <see cref="SelectedItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem",
                typeof(object),
                typeof(RsBreadcrumbTrailItem),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(RsBreadcrumbTrailItem.OnSelectedItemChanged)));

        #region Fields

        /// <summary>
        /// Only one container is highlighted at a time; the property setter clears the previous one
        /// before marking the new one.
        /// </summary>
        private RsBreadcrumbContextItem _highlightedContainer;

        private bool _isContextMenuOpen;

        private Type _itemNavigateArgsType;

        private MethodInfo _navigateByLine;

        /// <summary>
        /// Set once the reflected NavigateByLine method has been found, so the method lookup runs
        /// at most once per instance after success.
        /// </summary>
        private bool _validReflectionValues;

        #endregion Fields

        #region Initialisation

        /// <summary>
        /// Initializes static members of the <see cref="RsBreadcrumbTrailItem"/> class.
        /// </summary>
        static RsBreadcrumbTrailItem()
        {
            // The drop-down state reuses the ComboBox IsDropDownOpen property so templates and
            // triggers written for ComboBox can bind to it; the coerce callback below keeps it
            // false until the item is loaded.
            ComboBox.IsDropDownOpenProperty.AddOwner(
                typeof(RsBreadcrumbTrailItem),
                new FrameworkPropertyMetadata(
                    new PropertyChangedCallback(RsBreadcrumbTrailItem.OnIsDropDownOpenChanged),
                    new CoerceValueCallback(RsBreadcrumbTrailItem.CoerceIsDropDownOpen)));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsBreadcrumbTrailItem),
                new FrameworkPropertyMetadata(typeof(RsBreadcrumbTrailItem)));
            // Registered with handledEventsToo so the wheel is swallowed while the drop-down is
            // open, even when a child has already handled it.
            EventManager.RegisterClassHandler(
                typeof(RsBreadcrumbTrailItem),
                Mouse.MouseWheelEvent,
                new MouseWheelEventHandler(RsBreadcrumbTrailItem.OnMouseWheel),
                true);
            EventManager.RegisterClassHandler(
                typeof(RsBreadcrumbTrailItem),
                Mouse.LostMouseCaptureEvent,
                new MouseEventHandler(RsBreadcrumbTrailItem.OnLostMouseCapture));
            // Handled events are included so a click inside the open drop-down still reaches this
            // handler while the mouse is captured.
            EventManager.RegisterClassHandler(
                typeof(RsBreadcrumbTrailItem),
                Mouse.MouseDownEvent,
                new MouseButtonEventHandler(RsBreadcrumbTrailItem.OnMouseButtonDown),
                true);
            // Context menu state is tracked so a mouse press does not pull focus away from an open
            // context menu.
            EventManager.RegisterClassHandler(
                typeof(RsBreadcrumbTrailItem),
                ContextMenuService.ContextMenuOpeningEvent,
                new ContextMenuEventHandler(RsBreadcrumbTrailItem.OnContextMenuOpen),
                true);
            EventManager.RegisterClassHandler(
                typeof(RsBreadcrumbTrailItem),
                ContextMenuService.ContextMenuClosingEvent,
                new ContextMenuEventHandler(RsBreadcrumbTrailItem.OnContextMenuClose),
                true);
        }

        #endregion Initialisation

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the drop down of this breadcrumb trail
        /// item is open.
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return (bool)this.GetValue(ComboBox.IsDropDownOpenProperty);
            }

            set
            {
                this.SetValue(ComboBox.IsDropDownOpenProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a context menu is open on the current breadcrumb item.
        /// </summary>
        private bool IsContextMenuOpen
        {
            get { return this._isContextMenuOpen; }
            set { this._isContextMenuOpen = value; }
        }

        /// <summary>
        /// Gets or sets the currently selected item in the breadcrumb trail.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return this.GetValue(RsBreadcrumbTrailItem.SelectedItemProperty);
            }

            set
            {
                this.SetValue(RsBreadcrumbTrailItem.SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the item in the breadcrumb trail that should be highlighted.
        /// </summary>
        private RsBreadcrumbContextItem HighlightedContainer
        {
            get { return _highlightedContainer; }
            set
            {
                if (_highlightedContainer != null)
                {
                    _highlightedContainer.SetIsHighlighted(false);
                }

                _highlightedContainer = value;
                if (_highlightedContainer != null)
                {
                    _highlightedContainer.SetIsHighlighted(true);
                }
            }
        }

        /// <summary>
        /// Gets the items panel for this breadcrumb trail item.
        /// </summary>
        private Panel ChildItemsPanel
        {
            get
            {
                // This relies on the template naming its presenter "ItemsPresenter"; the result is
                // the first Panel found beneath it.
                DependencyObject itemsPresenter = GetTemplateChild("ItemsPresenter");
                return itemsPresenter.GetVisualDescendent<Panel>();
            }
        }

        #endregion Properties

        #region Overrides

        /// <summary>
        /// Creates or identifies the element used to display the specified item.
        /// </summary>
        /// <returns>
        /// The container object that is used to display the item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RsBreadcrumbContextItem();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// True if the item is (or is eligible to be) its own container;
        /// otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RsBreadcrumbContextItem;
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.KeyDown" /> event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            HandleKeyDown(e);
        }

        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.KeyDown" /> event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            HandleKeyDown(e);
        }

        #endregion Overrides

        /// <summary>
        /// Notifies this trail item that the mouse has entered the specified context item
        /// container.
        /// </summary>
        /// <param name="item">The item that is now under the mouse.</param>
        internal void NotifyItemEnter(RsBreadcrumbContextItem item)
        {
            // Hover only moves the highlight while this item owns the capture, which it takes when
            // the drop-down opens.
            if (this.IsDropDownOpen && Mouse.Captured == this)
            {
                this.HighlightedContainer = item;
                if (!item.IsKeyboardFocusWithin)
                {
                    item.Focus();
                }
            }
        }
        
        /// <summary>
        /// Coerces the value of the <see cref="System.Windows.Controls.ComboBox.IsDropDownOpen" /> dependency
        /// property.
        /// </summary>
        /// <param name="d">The dependency object that owns this property.</param>
        /// <param name="value">The value that the client wants to set this property to.</param>
        /// <returns>The coerced value.</returns>
        private static object CoerceIsDropDownOpen(DependencyObject d, object value)
        {
            // Opening before load is refused and deferred: OpenOnLoad re-coerces after Loaded, so
            // a true value set early still takes effect then.
            if ((bool)value == true)
            {
                RsBreadcrumbTrailItem breadcrumbTrail = (RsBreadcrumbTrailItem)d;
                if (!breadcrumbTrail.IsLoaded)
                {
                    // The handler is never removed, so each later Loaded event queues another
                    // coercion.
                    breadcrumbTrail.Loaded += new RoutedEventHandler(breadcrumbTrail.OpenOnLoad);
                    return false;
                }
            }

            return value;
        }

        /// <summary>
        /// Called when a context menu is closed on the specified breadcrumb trail item.
        /// </summary>
        /// <param name="sender">
        /// The breadcrumb trail item the context menu was closed on.
        /// </param>
        /// <param name="e">The event arguments.</param>
        private static void OnContextMenuClose(object sender, ContextMenuEventArgs e)
        {
            RsBreadcrumbTrailItem breadcrumbTrail = (RsBreadcrumbTrailItem)sender;
            breadcrumbTrail.IsContextMenuOpen = false;
        }

        /// <summary>
        /// Called when a context menu is opened on the specified breadcrumb trail item.
        /// </summary>
        /// <param name="sender">
        /// The breadcrumb trail item the context menu was opened on.
        /// </param>
        /// <param name="e">The event arguments.</param>
        private static void OnContextMenuOpen(object sender, ContextMenuEventArgs e)
        {
            RsBreadcrumbTrailItem breadcrumbTrail = (RsBreadcrumbTrailItem)sender;
            breadcrumbTrail.IsContextMenuOpen = true;
        }

        /// <summary>
        /// Called when a new value is assigned to the <see cref="IsDropDownOpen" /> property of
        /// any RsBreadcrumbTrailItem.
        /// </summary>
        /// <param name="s">
        /// The RsBreadcrumbTrailItem that contains the property that changed.
        /// </param>
        /// <param name="e">Information about the update.</param>
        private static void OnIsDropDownOpenChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            RsBreadcrumbTrailItem breadcrumbTrail = s as RsBreadcrumbTrailItem;
            if (breadcrumbTrail == null)
            {
                return;
            }

            if ((bool)e.NewValue == true)
            {
                // SubTree capture keeps mouse input inside this item and its drop-down, so clicks
                // outside arrive here and can close it.
                Mouse.Capture(breadcrumbTrail, CaptureMode.SubTree);
            }
            else
            {
                // Closing clears the highlight and pulls focus back from the child items to the
                // trail item, so focus is not left inside a hidden drop-down.
                breadcrumbTrail.HighlightedContainer = null;
                if (breadcrumbTrail.IsKeyboardFocusWithin)
                {
                    breadcrumbTrail.Focus();
                }

                if (Mouse.Captured == breadcrumbTrail)
                {
                    Mouse.Capture(null);
                }
            }

            // The tooltip enablement is re-evaluated on every open or close, so it can depend on
            // the drop-down state.
            breadcrumbTrail.CoerceValue(ToolTipService.IsEnabledProperty);
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="M:System.Windows.Input.Mouse.LostMouseCapture" /> attached
        /// event reaches an element in its route that is derived from this
        /// class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">
        /// Event data that contains information about the event.
        /// </param>
        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            RsBreadcrumbTrailItem breadcrumbTrail = (RsBreadcrumbTrailItem)sender;

            // Losing capture to this item itself needs no action.
            if (Mouse.Captured != breadcrumbTrail)
            {
                // Capture left this item: stay open only if it moved to one of its own
                // descendants.
                if (e.OriginalSource == breadcrumbTrail)
                {
                    if (Mouse.Captured == null)
                    {
                        breadcrumbTrail.Close();
                    }
                    else if (!breadcrumbTrail.HasDescendant(Mouse.Captured as DependencyObject))
                    {
                        breadcrumbTrail.Close();
                    }
                }
                else if (breadcrumbTrail.HasDescendant(e.OriginalSource as DependencyObject))
                {
                    // Capture was lost from a descendant; it is taken back only when neither WPF
                    // nor the native window holds capture, so another window's capture is not
                    // stolen.
                    IntPtr captured = User32.GetCapture();
                    if (breadcrumbTrail.IsDropDownOpen &&
                        Mouse.Captured == null &&
                        captured == IntPtr.Zero)
                    {
                        Mouse.Capture(breadcrumbTrail, CaptureMode.SubTree);
                        e.Handled = true;
                    }
                }
                else
                {
                    breadcrumbTrail.Close();
                }
            }
        }
        
        /// <summary>
        /// Invoked when an unhandled <see cref="M:System.Windows.Input.Mouse.MouseDown" /> attached event
        /// reaches an element in its route that is derived from this class. Implement
        /// this method to add class handling for this event.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">
        /// Event data that contains information about the event.
        /// </param>
        private static void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            RsBreadcrumbTrailItem breadcrumbTrail = (RsBreadcrumbTrailItem)sender;
            DependencyObject originalSource = e.OriginalSource as DependencyObject;

            // Focus is not taken while a context menu is open, which would otherwise close it.
            if (!breadcrumbTrail.IsContextMenuOpen && !breadcrumbTrail.IsKeyboardFocusWithin)
            {
                breadcrumbTrail.Focus();
            }

            // Every mouse press on the item is marked handled so it does not reach parent
            // elements.
            e.Handled = true;

            if (Mouse.Captured == breadcrumbTrail)
            {
                // A press that reaches the capturing item itself means the click fell outside the
                // drop-down, so it closes.
                if (e.OriginalSource == breadcrumbTrail)
                {
                    breadcrumbTrail.Close();
                }
                else
                {
                    RsBreadcrumbTrailItem ancestor = originalSource.GetVisualAncestor<RsBreadcrumbTrailItem>();
                    if (ancestor != null)
                    {
                        // A click inside the drop-down clears the selection first; clearing it
                        // triggers OnSelectedItemChanged, which closes the drop-down too. If
                        // already null there is no change notification, so it closes directly.
                        if (breadcrumbTrail.SelectedItem != null)
                        {
                            breadcrumbTrail.SetCurrentValue(SelectedItemProperty, null);
                        }
                        else
                        {
                            breadcrumbTrail.Close();
                        }
                    }
                }
            }
            else
            {
                // Without capture, a click on the header resets the selection, while a click
                // inside the items border "bd" stops the search without selecting anything.
                Border headerBorder = breadcrumbTrail.GetTemplateChild( "PART_HeaderBorder" ) as Border;
                Border itemsBorder = breadcrumbTrail.GetTemplateChild( "bd" ) as Border;
                foreach (Border item in originalSource.GetVisualAncestors<Border>(true))
                {
                    if (item == headerBorder)
                    {
                        breadcrumbTrail.SetCurrentValue(SelectedItemProperty, null);
                        break;
                    }

                    if (item == itemsBorder)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="M:System.Windows.Input.Mouse.MouseWheel" /> attached event
        /// reaches an element in its route that is derived from this class. Implement
        /// this method to add class handling for this event.
        /// </summary>
        /// <param name="s">The object that sent the event.</param>
        /// <param name="e">
        /// Event data that contains information about the event.
        /// </param>
        private static void OnMouseWheel(object s, MouseWheelEventArgs e)
        {
            RsBreadcrumbTrailItem breadcrumbTrail = s as RsBreadcrumbTrailItem;
            if (breadcrumbTrail == null)
            {
                return;
            }

            if (breadcrumbTrail.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Called when the <see cref="RsBreadcrumbTrailItem.SelectedItem" /> property value changes.
        /// </summary>
        /// <param name="s">The dependency object this property was set on.</param>
        /// <param name="e">Information about the update.</param>
        private static void OnSelectedItemChanged(
            DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            RsBreadcrumbTrailItem breadcrumbTrail = (RsBreadcrumbTrailItem)s;

            // Selection is only reported when the item sits inside an RsBreadcrumb; otherwise the
            // change is left alone and the drop-down stays open.
            RsBreadcrumb breadcrumb = breadcrumbTrail.GetVisualAncestor<RsBreadcrumb>();
            if (breadcrumb == null)
            {
                return;
            }

            // The drop-down is closed before the bar is told of the new selection.
            breadcrumbTrail.Close();
            breadcrumb.HandleSelection(breadcrumbTrail, e.NewValue);
        }

        /// <summary>
        /// Closes the dropdown on this breadcrumb trail item.
        /// </summary>
        private void Close()
        {
            if (this.IsDropDownOpen)
            {
                this.SetCurrentValue(ComboBox.IsDropDownOpenProperty, false);
            }
        }

        /// <summary>
        /// Handles a key down event for this breadcrumb trail item.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        private void HandleKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                Panel panel = ChildItemsPanel;
                if (panel != null)
                {
                    // Arrow keys only navigate while the panel is shown in a live window whose
                    // root contains it; otherwise the key is left unhandled.
                    HwndSource source = PresentationSource.FromDependencyObject(panel) as HwndSource;
                    if (source != null && !source.IsDisposed &&
                        source.RootVisual != null && source.RootVisual.IsAncestorOf(panel))
                    {
                        NavigateByLine(FocusNavigationDirection.Down);
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (e.Key == Key.Up)
            {
                Panel panel = ChildItemsPanel;
                if (panel != null)
                {
                    HwndSource source = PresentationSource.FromDependencyObject(panel) as HwndSource;
                    if (source != null && !source.IsDisposed &&
                        source.RootVisual != null && source.RootVisual.IsAncestorOf(panel))
                    {
                        NavigateByLine(FocusNavigationDirection.Up);
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (HighlightedContainer != null)
                {
                    // The data item is reported when there is one, else the container itself,
                    // matching how items may be their own containers.
                    object value = ItemContainerGenerator.ItemFromContainer(HighlightedContainer);
                    if (value == null || value == DependencyProperty.UnsetValue)
                    {
                        value = HighlightedContainer;
                    }

                    SetCurrentValue(SelectedItemProperty, value);
                }
            }
        }

        /// <summary>
        /// Selects a breadcrumb trail context item in the navigate direction.
        /// </summary>
        /// <param name="direction">The direction of that navigation.</param>
        private void NavigateByLine(FocusNavigationDirection direction)
        {
            if (!_validReflectionValues)
            {
                // The first non-public instance method named NavigateByLine with four parameters
                // is taken, and the type of its fourth parameter is used to build the arguments.
                foreach (MethodInfo method in this.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    if (method.Name == "NavigateByLine")
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters.Length == 4)
                        {
                            _validReflectionValues = true;
                            _itemNavigateArgsType = parameters[3].ParameterType;
                            _navigateByLine = method;
                            break;
                        }
                    }
                }
            }

            // If no such method is found, arrow navigation does nothing and the search is repeated
            // on the next key.
            if (_validReflectionValues)
            {
                object[] arguments = new object[] { Keyboard.PrimaryDevice, Keyboard.Modifiers };
                object[] invokeArgs = new object[4];
                invokeArgs[0] = null;
                invokeArgs[1] = HighlightedContainer;
                invokeArgs[2] = direction;
                // The argument object is built from the keyboard device and current modifiers, so
                // the fourth parameter type must have a constructor taking those two.
                invokeArgs[3] = Activator.CreateInstance(_itemNavigateArgsType, arguments);
                _navigateByLine.Invoke(this, invokeArgs);
            }
        }

        /// <summary>
        /// Called when the breadcrumb trail item has completed loading.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">
        /// Event data that contains information about the event.
        /// </param>
        private void OpenOnLoad(object sender, RoutedEventArgs e)
        {
            // Input priority lets the load and layout pass finish before the drop-down is
            // re-coerced open.
            this.Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                new DispatcherOperationCallback(
                    delegate(object arg)
                    {
                        this.CoerceValue(ComboBox.IsDropDownOpenProperty);
                        return null;
                    }));
        }
    } // LORVIVIO.Editor.Controls.RsBreadcrumbTrailItem
} // LORVIVIO.Editor.Controls
