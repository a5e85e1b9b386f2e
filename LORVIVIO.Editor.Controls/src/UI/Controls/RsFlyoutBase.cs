using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;
using LORVIVIO.Editor.UI.Shell.Theming;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a base class for the flyout-like controls.
    /// </summary>
    public abstract class RsFlyoutBase : DependencyObject
    {
        #region Fields
        /// <summary>
        /// The dependency property that controls whether the animations on the popup are
        /// enabled.
        /// </summary>
        public static readonly DependencyProperty AreAnimationsEnabledProperty;

        /// <summary>
        /// The dependency property that controls whether the element should be a focused
        /// parent to the flyout.
        /// </summary>
        public static readonly DependencyProperty AttachedFlyoutOpenProperty;

        /// <summary>
        /// The dependency property that controls whether the flyout has a drop shadow
        /// effect and what size that drop shadow effect is.
        /// </summary>
        public static readonly DependencyProperty DropShadowTypeProperty;

        /// <summary>
        /// The dependency property that controls the horizontal offset from the placement
        /// target.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty;

        /// <summary>
        /// The dependency property that controls whether the flyout is currently open.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty;

        /// <summary>
        /// The dependency property that holds the parent flyout of an element.
        /// </summary>
        public static readonly DependencyProperty ParentFlyoutProperty;

        /// <summary>
        /// The dependency property that controls the placement mode for the fly out.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty;

        /// <summary>
        /// The dependency property that controls the vertical offset from the placement
        /// target.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty;

        /// <summary>
        /// The private reference to the <see cref="AreAnimationsEnabled"/> dependency
        /// property's wrapper object.
        /// </summary>
        private static readonly DependencyProperty<RsFlyoutBase, bool> _areAnimationsEnabled;

        /// <summary>
        /// The private reference to the <see cref="AttachedFlyoutOpenProperty"/> dependency
        /// property's wrapper object.
        /// </summary>
        private static readonly DependencyProperty<RsFlyoutBase, bool> _attachedFlyoutOpen;

        /// <summary>
        /// The private reference to the <see cref="DropShadowType"/> dependency
        /// property's wrapper object.
        /// </summary>
        private static readonly DependencyProperty<RsFlyoutBase, FlyoutDropShadowType> _dropShadowType;

        /// <summary>
        /// The private reference to the <see cref="HorizontalOffset"/> dependency
        /// property's wrapper object.
        /// </summary>
        private static readonly DependencyProperty<RsFlyoutBase, double> _horizontalOffset;

        /// <summary>
        /// The private reference to the <see cref="IsOpen"/> dependency property's
        /// wrapper object.
        /// </summary>
        private static readonly DependencyProperty<RsFlyoutBase, bool> _isOpen;

        /// <summary>
        /// The private reference to the <see cref="ParentFlyoutProperty"/> dependency property's
        /// wrapper object.
        /// </summary>
        private static readonly DependencyProperty<RsFlyoutBase, RsFlyoutBase> _parentFlyout;

        /// <summary>
        /// The private reference to the <see cref="Placement"/> dependency property's
        /// wrapper object.
        /// </summary>
        private static readonly DependencyProperty<RsFlyoutBase, FlyoutPlacementMode> _placement;

        /// <summary>
        /// A reference to the <see cref="PlacementCalculators"/> type used to calculate
        /// the placement callbacks for the different placement modes.
        /// </summary>
        private static readonly PlacementCalculators _placementCalculators;

        /// <summary>
        /// The private reference to the <see cref="VerticalOffset"/> dependency
        /// property's wrapper object.
        /// </summary>
        private static readonly DependencyProperty<RsFlyoutBase, double> _verticalOffset;

        /// <summary>
        /// Stores all child flyout directly associated with this element.
        /// </summary>
        private readonly List<RsFlyoutBase> _children;

        /// <summary>
        /// The element that the flyout is placed relative to.
        /// </summary>
        private FrameworkElement _placementTarget;

        /// <summary>
        /// The popup window that hosts the flyout content.
        /// </summary>
        private Popup _popup;

        /// <summary>
        /// The window source of the popup.
        /// </summary>
        private HwndSource _popupSource;

        /// <summary>
        /// The root visual as a flyout presenter, if it is one.
        /// </summary>
        private IFlyoutPresenter _presenter;

        /// <summary>
        /// The root visual that is the content of the popup.
        /// </summary>
        private UIElement _rootVisual;

        /// <summary>
        /// The options used when showing the flyout.
        /// </summary>
        private FlyoutShowOptions _showOptions;
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the flyout is closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Occurs when the flyout is opened.
        /// </summary>
        public event EventHandler Opened;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsFlyoutBase"/> class.
        /// </summary>
        static RsFlyoutBase()
        {
            // The calculators hold no per-flyout state except the shadow-aware ones, which
            // ForFlyout creates per call, so one shared set serves every flyout.
            _placementCalculators = new PlacementCalculators();
            // Each wrapper is filled in through the ref argument, so its public DependencyProperty
            // field can only be read after the matching Initialise call returns.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _areAnimationsEnabled,
                "AreAnimationsEnabled",
                true);

            AreAnimationsEnabledProperty = _areAnimationsEnabled.Property;

            // This value is read-only and attached. It is set on placement targets, not on the
            // flyout, and is changed only from OnOpened and OnClosed.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _attachedFlyoutOpen,
                "AttachedFlyoutOpen",
                PropertyOptions.ReadOnly | PropertyOptions.Attached);

            AttachedFlyoutOpenProperty = _attachedFlyoutOpen.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _dropShadowType,
                "DropShadowType",
                FlyoutDropShadowType.Full);

            DropShadowTypeProperty = _dropShadowType.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _horizontalOffset,
                "HorizontalOffset",
                PropertyOptions.None);

            HorizontalOffsetProperty = _horizontalOffset.Property;

            // IsOpen is read-only from outside the class. ShowAt, Hide and the internal close
            // paths change it, and each change reaches OnIsOpenChanged.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _isOpen,
                "IsOpen",
                false,
                OnIsOpenChanged,
                PropertyOptions.ReadOnly);

            IsOpenProperty = _isOpen.Property;

            // Inheritable lets every element in the flyout's content find the flyout from the
            // single value set on the root visual.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _parentFlyout,
                "ParentFlyout",
                PropertyOptions.Inheritable | PropertyOptions.ReadOnly | PropertyOptions.Attached);

            ParentFlyoutProperty = _parentFlyout.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _placement,
                "Placement",
                FlyoutPlacementMode.Bottom);

            PlacementProperty = _placement.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _verticalOffset,
                "VerticalOffset",
                PropertyOptions.None);

            VerticalOffsetProperty = _verticalOffset.Property;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsFlyoutBase"/> class.
        /// </summary>
        protected RsFlyoutBase()
        {
            _children = new List<RsFlyoutBase>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the transition animations on the popup
        /// are enabled.
        /// </summary>
        public bool AreAnimationsEnabled
        {
            get { return _areAnimationsEnabled.GetValue(this); }
            set { _areAnimationsEnabled.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the type of drop shadow shown around the flyout.
        /// </summary>
        public FlyoutDropShadowType DropShadowType
        {
            get { return _dropShadowType.GetValue(this); }
            set { _dropShadowType.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the popup has been setup, it doesn't actually
        /// mean anything is showing at this moment.
        /// </summary>
        public bool HasPopup
        {
            get { return _popup != null; }
        }

        /// <summary>
        /// Gets or sets a value indicating the horizontal offset that should be
        /// applied to the placement of the flyout.
        /// </summary>
        public double HorizontalOffset
        {
            get { return _horizontalOffset.GetValue(this); }
            set { _horizontalOffset.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the flyout is currently open.
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen.GetValue(this); }
        }

        /// <summary>
        /// Gets or sets the placement mode for the flyout.
        /// </summary>
        public FlyoutPlacementMode Placement
        {
            get { return _placement.GetValue(this); }
            set { _placement.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the vertical offset that should be
        /// applied to the placement of the flyout.
        /// </summary>
        public double VerticalOffset
        {
            get { return _verticalOffset.GetValue(this); }
            set { _verticalOffset.SetValue(this, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a change callback for the <see cref="AttachedFlyoutOpenProperty"/>
        /// dependency property.
        /// </summary>
        /// <param name="callback">
        /// The callback function to add.
        /// </param>
        /// <typeparam name="TOverride">
        /// The type that owns the dependency property that should be changed. This means
        /// that it is overridden from the flyout type.
        /// </typeparam>
        public static void AddAttachedFlyoutOpenChangedCallback<TOverride>(
            PropertyChangedDelegate<bool> callback)
        {
            // This lets a subclass react when an element of that type becomes or stops being an
            // open flyout's placement target.
            _attachedFlyoutOpen.OverrideMetadata<TOverride>(callback);
        }

        /// <summary>
        /// Adds a change callback for the <see cref="ParentFlyoutProperty"/> dependency
        /// property.
        /// </summary>
        /// <param name="callback">
        /// The callback function to add.
        /// </param>
        /// <typeparam name="TOverride">
        /// The type that owns the dependency property that should be changed. This means
        /// that it is overridden from the flyout type.
        /// </typeparam>
        public static void AddParentFlyoutChangedCallback<TOverride>(
            PropertyChangedDelegate<RsFlyoutBase> callback)
        {
            // This lets an element type react when it is placed inside, or removed from, a
            // flyout's content.
            _parentFlyout.OverrideMetadata<TOverride>(callback);
        }

        /// <summary>
        /// Gets a value indicating whether the specified element is the current focused
        /// parent for a flyout element.
        /// </summary>
        /// <param name="element">
        /// The element to test for.
        /// </param>
        /// <returns>
        /// True if the specified element is a parent to a flyout element; otherwise
        /// false.
        /// </returns>
        public static bool IsAttachedFlyoutOpen(FrameworkElement element)
        {
            return _attachedFlyoutOpen.GetValue(element);
        }

        /// <summary>
        /// Attempt to focus on the root visual of the popup.
        /// </summary>
        /// <returns>
        /// True if focus succeeds; otherwise false and the focus will still be on the
        /// flyout.
        /// </returns>
        public bool Focus()
        {
            UIElement rootVisual = GetVisualRoot();
            if (rootVisual == null)
            {
                return false;
            }

            return rootVisual.Focus();
        }

        /// <summary>
        /// Attempt to focus on the root visual of the popup using the specified focus
        /// method.
        /// </summary>
        /// <param name="request">
        /// A value indicating the method of focus to use.
        /// </param>
        /// <returns>
        /// True if focus is maintained on the flyout or is changed based on
        /// <paramref name="request"/>; false if the focus could not be attained.
        /// </returns>
        public bool Focus(TraversalRequest request)
        {
            UIElement rootVisual = GetVisualRoot();
            if (rootVisual == null)
            {
                return false;
            }

            // Focus is placed on the root first, because MoveFocus moves relative to the element
            // that has keyboard focus. If the root cannot take focus, focus is not moved.
            if (!rootVisual.Focus())
            {
                return false;
            }

            return rootVisual.MoveFocus(request);
        }

        /// <summary>
        /// Hides the flyout if it is currently open.
        /// </summary>
        public void Hide()
        {
            // Children are hidden first so that they are detached from this flyout before it
            // starts closing.
            HideChildren();
            _isOpen.SetValue(this, false);
        }

        /// <summary>
        /// Shows the flyout using the <see cref="Placement"/> property as its placement
        /// mode to show the flyout.
        /// </summary>
        /// <param name="placementTarget">
        /// The element that the flyout is placed at when shown or null to use the default
        /// setup.
        /// </param>
        public void ShowAt(FrameworkElement placementTarget)
        {
            // If the flyout is already open, IsOpen does not change and no property callback runs.
            // Only the stored target and options are replaced, and the popup is neither moved nor
            // rehooked.
            _placementTarget = placementTarget;
            // When only a target is given, the current Placement property is copied into fresh
            // options with no screen position.
            _showOptions = new FlyoutShowOptions(Placement);
            _isOpen.SetValue(this, true);
        }

        /// <summary>
        /// Shows the flyout using the specified show options.
        /// </summary>
        /// <param name="placementTarget">
        /// The element that the flyout is placed at, or null to use the
        /// <see cref="FlyoutShowOptions.Position"/> option provided in the
        /// <paramref name="showOptions"/> option, or to use the specified placement from
        /// the <see cref="ShowAt(FrameworkElement)"/> method.
        /// </param>
        /// <param name="showOptions">
        /// The show options to consider when opening the flyout.
        /// </param>
        public void ShowAt(FrameworkElement placementTarget, FlyoutShowOptions showOptions)
        {
            _placementTarget = placementTarget;
            _showOptions = showOptions;
            _isOpen.SetValue(this, true);
        }

        /// <summary>
        /// Gets the immediate parent focused flyout element to the given UI element.
        /// </summary>
        /// <param name="element">
        /// The element to get whose immediate focused parent flyout element will be
        /// retrieved.
        /// </param>
        /// <returns>
        /// The immediate parent focused flyout element; or null if no such flyout element
        /// exists.
        /// </returns>
        internal static RsFlyoutBase GetParentFlyout(UIElement element)
        {
            return _parentFlyout.GetValue(element);
        }

        /// <summary>
        /// Gets the placement target for the flyout.
        /// </summary>
        /// <returns>
        /// The placement target for the flyout.
        /// </returns>
        internal FrameworkElement GetPlacementTarget()
        {
            return _placementTarget;
        }

        /// <summary>
        /// Gets the value indicating whether the current visual root has focus or is
        /// currently focused.
        /// </summary>
        /// <returns>
        /// The value indicating whether the current visual root has focus or is currently
        /// focused.
        /// </returns>
        internal bool IsFocusedOrHasFocusWithin()
        {
            UIElement rootVisual = GetVisualRoot();
            if (rootVisual == null)
            {
                return false;
            }

            // A presenter decides for itself what counts as focus within. This can cover more than
            // the root visual's own keyboard focus state.
            IFlyoutPresenter presenter = rootVisual as IFlyoutPresenter;
            if (presenter != null)
            {
                return presenter.IsFocusedOrHasFocusWithin();
            }

            return rootVisual.IsKeyboardFocused || rootVisual.IsKeyboardFocusWithin;
        }

        /// <summary>
        /// Gets the element that is used as the content of the popup.
        /// </summary>
        /// <returns>
        /// The element that is used as the content of the popup.
        /// </returns>
        protected abstract UIElement GetPopupRootVisual();

        /// <summary>
        /// Raises the <see cref="Closed"/> event.
        /// </summary>
        protected virtual void OnClosed()
        {
            // The marker on the placement target is cleared when the popup closes and set when it
            // opens. Styles can use it to keep the owner looking active while its flyout is shown.
            // A flyout shown at a screen position without a target has no marker.
            if (_placementTarget != null)
            {
                _attachedFlyoutOpen.ClearValue(_placementTarget);
            }

            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="Opened"/> event.
        /// </summary>
        protected virtual void OnOpened()
        {
            // This runs from the popup's Opened event, so the marker is set only once the popup is
            // actually shown.
            if (_placementTarget != null)
            {
                _attachedFlyoutOpen.SetValue(_placementTarget, true);
            }

            if (Opened != null)
            {
                Opened(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the background colour from the specified root visual using the specified
        /// theme.
        /// </summary>
        /// <param name="rootVisual">
        /// The visual to get the background colour from.
        /// </param>
        /// <param name="theme">
        /// The theme that should be used to resolve the theme brush.
        /// </param>
        /// <returns>
        /// The background colour from the specified root visual.
        /// </returns>
        private static Color GetBackgroundColour(UIElement rootVisual, Theme theme)
        {
            DependencyProperty property = null;
            // Only Control and Border content have a known background property. For any other root
            // visual the property stays null and GetColour uses the theme default.
            if (rootVisual is Control)
            {
                property = Control.BackgroundProperty;
            }
            else if (rootVisual is Border)
            {
                property = Border.BackgroundProperty;
            }

            return GetColour(rootVisual, property, theme);
        }

        /// <summary>
        /// Gets the border colour from the specified root visual using the specified
        /// theme.
        /// </summary>
        /// <param name="rootVisual">
        /// The visual to get the background colour from.
        /// </param>
        /// <param name="theme">
        /// The theme that should be used to resolve the theme brush.
        /// </param>
        /// <returns>
        /// The border colour from the specified root visual.
        /// </returns>
        private static Color GetBorderColour(UIElement rootVisual, Theme theme)
        {
            DependencyProperty property = null;
            if (rootVisual is Control)
            {
                property = Control.BorderBrushProperty;
            }
            else if (rootVisual is Border)
            {
                property = Border.BorderBrushProperty;
            }

            return GetColour(rootVisual, property, theme);
        }

        /// <summary>
        /// Gets the specified colour from the root visual using the specified theme to
        /// normalise.
        /// </summary>
        /// <param name="rootVisual">
        /// The visual to get the colour from.
        /// </param>
        /// <param name="dp">
        /// The dependency property to get.
        /// </param>
        /// <param name="theme">
        /// The theme that the colour should be chosen from.
        /// </param>
        /// <returns>
        /// The specified colour from the root visual using the specified theme to
        /// normalise.
        /// </returns>
        private static Color GetColour(
            UIElement rootVisual,
            DependencyProperty dp,
            Theme theme)
        {
            // Colours are resolved in this order: a theme resource bound to the property, then a
            // solid brush set directly, then the theme's flyout background, then black. Gradient
            // or other non-solid brushes fall through to the theme default.
            ThemeResourceId resourceId;
            if (dp != null &&
                theme != null &&
                ThemeColourExtension.GetThemeResourceId(rootVisual, dp, out resourceId))
            {
                return theme.GetColour(resourceId);
            }

            if (dp != null)
            {
                SolidColorBrush brush = rootVisual.GetValue(dp) as SolidColorBrush;
                if (brush != null)
                {
                    return brush.Color;
                }
            }

            if (theme != null)
            {
                return theme.GetColour(ThemeResourceId.FlyoutBackground);
            }

            return Colors.Black;
        }

        /// <summary>
        /// Gets the highlight colour from the drop shadow settings using the specified
        /// theme.
        /// </summary>
        /// <param name="settings">
        /// The settings for the drop shadow.
        /// </param>
        /// <param name="theme">
        /// The theme that should be used to resolve the theme brush.
        /// </param>
        /// <returns>
        /// The highlight colour from the drop shadow settings.
        /// </returns>
        private static Color GetHighlightColour(DropShadowSettings settings, Theme theme)
        {
            if (theme == null)
            {
                return settings.Background;
            }

            return theme.GetColour(ThemeResourceId.FlyoutHighlight);
        }

        /// <summary>
        /// Gets called when the <see cref="IsOpen"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The flyout whose property changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the flyout open property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the flyout open property.
        /// </param>
        private static void OnIsOpenChanged(
            DependencyObject source,
            bool oldValue,
            bool newValue)
        {
            RsFlyoutBase flyout = (RsFlyoutBase)source;
            // Closing only undoes the opening state and asks the popup to close. The rest of the
            // teardown happens in OnPopupClosed when the popup raises Closed.
            if (!newValue)
            {
                flyout.OnClosing();
                return;
            }

            // There is no popup on the first open, or after a full close, because OnPopupClosed
            // discards it. CreateAndHookupPopup then runs OnOpening and opens the popup itself, so
            // this branch returns. Only a popup that still exists, such as one reopened before its
            // Closed event arrived, goes through the lines below.
            if (flyout._popup == null)
            {
                flyout.CreateAndHookupPopup();
                return;
            }

            // A popup that still exists is reused. OnOpening reattaches the redirects before it is
            // shown again.
            flyout.OnOpening();
            flyout._popup.IsOpen = true;
        }

        /// <summary>
        /// Adds the handlers that redirect command events from the flyout content to the
        /// placement target.
        /// </summary>
        /// <param name="root">
        /// The element to attach the handlers to.
        /// </param>
        private void AddRedirects(UIElement root)
        {
            // Command queries and executions raised inside the flyout content are passed on to the
            // placement target. Commands in the flyout can then reach handlers bound on the owner,
            // which the flyout's own visual tree does not contain.
            CanExecuteRoutedEventHandler canExecuteHandler = TransferCanExecuteEvent;
            root.AddHandler(CommandManager.CanExecuteEvent, canExecuteHandler);

            ExecutedRoutedEventHandler executedHandler = TransferExecutedEvent;
            root.AddHandler(CommandManager.ExecutedEvent, executedHandler);
        }

        /// <summary>
        /// Adds the current flyout element to the placement targets parent flyout
        /// element's child items.
        /// </summary>
        private void AddToParentFlyout()
        {
            // The parent is read from the placement target's inherited ParentFlyout value. A
            // target inside another flyout's content therefore becomes that flyout's child and is
            // closed along with it. A flyout without a target has no parent.
            RsFlyoutBase parentFlyout = _placementTarget == null ? null : _parentFlyout.GetValue(_placementTarget);
            if (parentFlyout != null)
            {
                parentFlyout._children.Add(this);
            }
        }

        /// <summary>
        /// Clears the reference to the current visual root that is being used as the
        /// content of the main popup.
        /// </summary>
        private void ClearVisualRoot()
        {
            if (_popup == null)
            {
                return;
            }

            UIElement rootHolder = _popup.Child;
            Decorator decorator = rootHolder as Decorator;

            // The holder may not be a decorator itself, so search its visual children.
            if (decorator == null)
            {
                for (int i = VisualTreeHelper.GetChildrenCount(rootHolder) - 1; i >= 0; --i)
                {
                    decorator = VisualTreeHelper.GetChild(rootHolder, i) as Decorator;
                    if (decorator != null)
                    {
                        break;
                    }
                }
            }

            decorator.Child = null;
        }

        /// <summary>
        /// Creates the popup window and attaches the layout root to it.
        /// </summary>
        private void CreateAndHookupPopup()
        {
            _rootVisual = GetPopupRootVisual();
            if (_rootVisual == null)
            {
                return;
            }

            // The root visual is marked with this flyout as its parent flyout. A flyout later
            // shown at an element inside this content then finds this one through the same
            // property and registers itself as a child.
            _parentFlyout.SetValue(_rootVisual, this);
            AddToParentFlyout();
            // Hiding or showing the placement target closes the flyout. The handler is removed
            // again in OnClosing.
            if (_placementTarget != null)
            {
                _placementTarget.IsVisibleChanged += OnPlacementTargetIsVisibleChanged;
            }

            _presenter = _rootVisual as IFlyoutPresenter;
            OnOpening();

            // AllowsTransparency is needed for the fade animation and for content drawn outside
            // the opaque area. The custom placement callback, rather than a built-in mode, decides
            // where the popup goes.
            _popup = new PreviewMouseEventFilteringPopup() { AllowsTransparency = true };
            _popup.Opened += OnPopupOpened;
            _popup.Closed += OnPopupClosed;
            _popup.PlacementTarget = _placementTarget;
            // The root visual is always wrapped in a Border, which is a Decorator. GetVisualRoot
            // and ClearVisualRoot rely on this wrapper. MinHeight keeps an empty or very small
            // flyout at least 24 units tall.
            _popup.Child = new Border() { Child = _rootVisual, MinHeight = 24 };
            _popup.HorizontalAlignment = HorizontalAlignment.Left;
            _popup.VerticalAlignment = VerticalAlignment.Top;
            _popup.Placement = PlacementMode.Custom;
            // With StaysOpen false, a click outside the popup closes it. That reaches
            // OnPopupClosed, which then brings IsOpen back to false.
            _popup.StaysOpen = false;
            _popup.CustomPopupPlacementCallback = PopupPlacementCallback;
            _popup.PopupAnimation = PopupAnimation.None;
            if (AreAnimationsEnabled)
            {
                _popup.PopupAnimation = PopupAnimation.Fade;
            }

            _popup.IsOpen = true;

            // A focus request in the show options puts focus on the content and then moves it to
            // the next focusable element, so keyboard input starts inside the flyout.
            if (_showOptions.FocusRequest != null)
            {
                _rootVisual.Focus();
                KeyboardInput.MoveFocusToNext(_rootVisual);
            }

            // Opening the popup and moving focus can close it again straight away, for example
            // through StaysOpen being false. In that case OnPopupClosed has already run and set
            // _popup to null, so the opening work is undone here and no window hook, blur or drop
            // shadow is attached to a popup that no longer exists.
            if (_popup == null)
            {
                OnClosing();
                return;
            }

            // The HwndSource only exists after the popup has been opened, so the message hook, the
            // blur and the drop shadow all have to come after setting IsOpen above.
            _popupSource = PresentationSource.FromVisual(_rootVisual) as HwndSource;
            _popupSource.AddHook(FilterMessage);
            NativeMethods.EnableBlur(_popupSource.Handle);

            // The shadow colours come from the placement target's actual theme, so the shadow is
            // rebuilt whenever that theme changes. The callback is removed when the popup window
            // is destroyed. Without a target the shadow keeps the default colours.
            if (_placementTarget != null)
            {
                UIEnvironment.AddActualThemeChangedCallback(_placementTarget, OnActualThemeChanged);
            }

            ShowDropShadow();
        }

        /// <summary>
        /// Creates the callback custom placement that will be used to position the popup.
        /// </summary>
        /// <param name="popupSize">
        /// The size of the popup.
        /// </param>
        /// <returns>
        /// The callback custom placement that will be used to position the popup.
        /// </returns>
        private CustomPopupPlacement[] CreateCustomPopupPlacement(Size popupSize)
        {
            // The calculator is chosen again each time WPF asks for a placement, so the offsets,
            // show options and DropShadowType in effect when the popup is positioned are the ones
            // used.
            Point offset = new Point(HorizontalOffset, VerticalOffset);
            PlacementCalculator calculator = _placementCalculators.ForFlyout(this);
            return calculator.Calculate(popupSize, _placementTarget, offset);
        }

        /// <summary>
        /// Gets called to filter all messages sent to the parent window.
        /// </summary>
        /// <param name="hwnd">
        /// The window handle for the parent window.
        /// </param>
        /// <param name="msg">
        /// The received message.
        /// </param>
        /// <param name="wParam">
        /// Extra information for the message depending on the value.
        /// </param>
        /// <param name="lParam">
        /// Extra information for the message depending on the value.
        /// </param>
        /// <param name="handled">
        /// A value indicating whether the message has been handled already.
        /// </param>
        /// <returns>
        /// The pointer to the result of the handling, this is only used if
        /// <paramref name="handled"/> is true.
        /// </returns>
        private IntPtr FilterMessage(
            IntPtr hwnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            switch ((HandledWindowMessage)msg)
            {
                case HandledWindowMessage.WM_DESTROY:
                    // Both handled messages return zero and leave handled false, so the window
                    // keeps its default processing.
                    return HandleWindowDestroy();
                case HandledWindowMessage.WM_ACTIVATEAPP:
                    return HandleWindowActiveApp(wParam);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Gets the current visual root that is being used as the content of the main
        /// popup.
        /// </summary>
        /// <returns>
        /// The current visual root that is being used as the content of the main popup.
        /// </returns>
        private UIElement GetVisualRoot()
        {
            if (_popup == null)
            {
                return null;
            }

            // The content sits inside the Border added in CreateAndHookupPopup. The child search
            // covers a holder that is not itself a Decorator, taking the last Decorator among its
            // direct children.
            UIElement rootHolder = _popup.Child;
            Decorator decorator = rootHolder as Decorator;

            // The holder may not be a decorator itself, so search its visual children.
            if (decorator == null)
            {
                for (int i = VisualTreeHelper.GetChildrenCount(rootHolder) - 1; i >= 0; --i)
                {
                    decorator = VisualTreeHelper.GetChild(rootHolder, i) as Decorator;
                    if (decorator != null)
                    {
                        return decorator.Child;
                    }
                }
            }

            return decorator.Child;
        }

        /// <summary>
        /// Hides the flyout after the main application has been deactivated.
        /// </summary>
        private void HandleDeactivateApp()
        {
            // This goes through the IsOpen property, so the normal closing path runs, the same as
            // for an explicit Hide, apart from not hiding children first.
            _isOpen.SetValue(this, false);
        }

        /// <summary>
        /// Handles the WM_ACTIVATEAPP message from the windows message queue by
        /// triggering the hide of the flyout if the main application looses focus.
        /// </summary>
        /// <param name="wParam">
        /// Extra information for the message; zero when the application is being
        /// deactivated.
        /// </param>
        /// <returns>
        /// The pointer to the result of the handling.
        /// </returns>
        private IntPtr HandleWindowActiveApp(IntPtr wParam)
        {
            // For WM_ACTIVATEAPP a zero wParam means the application is losing activation; any
            // other value means it is being activated and is ignored. The close is queued on the
            // dispatcher rather than done here, so the IsOpen change, and the popup teardown it
            // starts, runs after the window procedure has returned.
            if (wParam == IntPtr.Zero)
            {
                Dispatcher.BeginInvoke(new Action(() => HandleDeactivateApp()), System.Windows.Threading.DispatcherPriority.Normal);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_DESTROY message from the windows message queue by cleaning up
        /// the flyout and setting the IsOpen property to false.
        /// </summary>
        /// <returns>
        /// The pointer to the result of the handling.
        /// </returns>
        private IntPtr HandleWindowDestroy()
        {
            // Children are closed before this popup's hooks are removed. The theme callback and
            // the drop shadow are only removed while _popupSource is still set, and clearing it
            // stops OnActualThemeChanged from drawing a shadow on a destroyed handle.
            HideChildren();
            if (_popupSource != null)
            {
                if (_placementTarget != null)
                {
                    UIEnvironment.RemoveActualThemeChangedCallback(
                        _placementTarget,
                        OnActualThemeChanged);
                }

                RsFlyoutDropShadow.Detach(_popupSource.Handle);
                _popupSource.RemoveHook(FilterMessage);
                _popupSource = null;
            }

            // IsOpen is cleared last so that OnClosing sees the placement target and root visual
            // as they were while the popup was shown.
            _isOpen.SetValue(this, false);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Forces any child flyout up the chain to hide themselves also.
        /// </summary>
        private void HideChildren()
        {
            if (_children.Count > 0)
            {
                // A snapshot is taken because child.Hide reaches OnClosing and then
                // RemoveFromParentFlyout, which removes the child from this same list. Looping
                // over the live list would then fail. Grandchildren are closed too, because each
                // child hides its own children first.
                foreach (RsFlyoutBase child in _children.ToArray())
                {
                    child.Hide();
                }
            }
        }

        /// <summary>
        /// Gets called when the actual theme of the target visual changes.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        private void OnActualThemeChanged(object sender, EventArgs e)
        {
            // The old shadow is detached before a new one is created with the new theme's colours,
            // so only one shadow stays attached to the window.
            if (_popupSource != null)
            {
                RsFlyoutDropShadow.Detach(_popupSource.Handle);
                ShowDropShadow();
            }
        }

        /// <summary>
        /// Gets called when the flyout starts to close.
        /// </summary>
        private void OnClosing()
        {
            // This undoes everything OnOpening did: the command redirects, the presenter
            // notification and the registration with the parent flyout. The show options are then
            // cleared, so a new ShowAt must supply them before the next open.
            RemoveRedirects(_rootVisual);
            _presenter?.OnFlyoutClosing();
            RemoveFromParentFlyout();
            _showOptions = null;
            if (_placementTarget != null)
            {
                _placementTarget.IsVisibleChanged -= OnPlacementTargetIsVisibleChanged;
            }

            if (_popup != null)
            {
                 // Only Opened is unhooked here. Closed stays subscribed until the popup actually
                 // raises it, because OnPopupClosed does the final cleanup and unhooks itself.
                 _popup.IsOpen = false;
                 _popup.Opened -= OnPopupOpened;
            }
        }

        /// <summary>
        /// Gets called when the flyout is starting to open but its content is not touchable yet.
        /// </summary>
        private void OnOpening()
        {
            // Redirects are added on every opening and removed in OnClosing, so each open-close
            // pair leaves exactly one pair of handlers in place while the flyout is shown.
            _presenter?.OnFlyoutOpening(_placementTarget);
            AddRedirects(_rootVisual);
        }

        /// <summary>
        /// Gets called when the visibility of the target element for the placement of
        /// the flyout changes.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="DependencyPropertyChangedEventArgs"/> instance containing the
        /// event data.
        /// </param>
        private void OnPlacementTargetIsVisibleChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            _isOpen.SetValue(this, false);
        }

        /// <summary>
        /// Gets called when the popup window that represents this flyout has been closed.
        /// </summary>
        /// <param name="source">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        private void OnPopupClosed(object source, EventArgs e)
        {
            ((Popup)source).Closed -= OnPopupClosed;

            // A popup can close on its own, through StaysOpen being false, the window being
            // destroyed or the fade ending, while IsOpen is still true. Setting IsOpen to false
            // here keeps the property in step and runs OnClosing, before the popup and root visual
            // it works on are dropped. When IsOpen is already false, the property change callback
            // has already run OnClosing and is not run again.
            if (IsOpen)
            {
                _isOpen.SetValue(this, false);
            }

            // The content is taken out of the Border before the popup is dropped. This lets the
            // same root visual be placed in a new popup on the next open.
            ClearVisualRoot();
            _popup.Child = null;
            _popup = null;
            _rootVisual = null;
            _presenter?.OnFlyoutClosed();

            // OnClosed runs after IsOpen has been cleared, so handlers of Closed see the flyout as
            // closed.
            OnClosed();
        }

        /// <summary>
        /// Gets called when the popup window that represents this flyout has been opened.
        /// </summary>
        /// <param name="source">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        private void OnPopupOpened(object source, EventArgs e)
        {
            _presenter?.OnFlyoutOpened();
            OnOpened();
        }

        /// <summary>
        /// Positions the popup window that represents this flyout using the offset
        /// information provided here.
        /// </summary>
        /// <param name="popupSize">
        /// The size of the clipped popup window.
        /// </param>
        /// <param name="targetSize">
        /// The size of the placement target.
        /// </param>
        /// <param name="offset">
        /// The offset that has been applied.
        /// </param>
        /// <returns>
        /// The custom popup placement that will be used to position the flyout.
        /// </returns>
        private CustomPopupPlacement[] PopupPlacementCallback(
            Size popupSize,
            Size targetSize,
            Point offset)
        {
            // The size and offset that WPF supplies are not used. Offsets come from this flyout's
            // own properties, and the target comes from the stored placement target.
            return CreateCustomPopupPlacement(popupSize);
        }

        /// <summary>
        /// Removes the current element from the parent flyout element.
        /// </summary>
        private void RemoveFromParentFlyout()
        {
            // The parent is read the same way as when the flyout was added, so it is found as long
            // as the target has not moved to another flyout.
            RsFlyoutBase parentFlyout = _placementTarget == null ? null : _parentFlyout.GetValue(_placementTarget);
            if (parentFlyout != null)
            {
                parentFlyout._children.Remove(this);
            }
        }

        /// <summary>
        /// Removes the redirection delegates from the specified element.
        /// </summary>
        /// <param name="root">
        /// The element that the delegates are attached to.
        /// </param>
        private void RemoveRedirects(UIElement root)
        {
            CanExecuteRoutedEventHandler canExecuteHandler = TransferCanExecuteEvent;
            root.RemoveHandler(CommandManager.CanExecuteEvent, canExecuteHandler);

            ExecutedRoutedEventHandler executedHandler = TransferExecutedEvent;
            root.RemoveHandler(CommandManager.ExecutedEvent, executedHandler);
        }

        /// <summary>
        /// Shows the drop shadow using the colours of the root visual and the actual
        /// theme of the placement target.
        /// </summary>
        private void ShowDropShadow()
        {
            Theme actualTheme = _placementTarget == null ? null : UIEnvironment.GetActualTheme(_placementTarget);
            DropShadowSettings settings = new DropShadowSettings()
            {
                Background = GetBackgroundColour(_rootVisual, actualTheme),
                Border = GetBorderColour(_rootVisual, actualTheme),
                PlacementTargetSize = _placementTarget == null ? new Size() : _placementTarget.RenderSize,
                Type = DropShadowType
            };

            // The highlight is worked out after the other settings because, without a theme, it
            // falls back to the background colour already stored in them.
            settings.Highlight = GetHighlightColour(settings, actualTheme);
            RsFlyoutDropShadow.CreateAndAttach(_popupSource.Handle, settings);
        }

        /// <summary>
        /// Transfers the can execute routed event to the flyouts set placement target.
        /// </summary>
        /// <param name="sender">
        /// The object raising the event.
        /// </param>
        /// <param name="e">
        /// The information generated with the event.
        /// </param>
        private void TransferCanExecuteEvent(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both transfer handlers send the event on to whatever placement target is set at the
            // time the event arrives.
            ControlExtensions.Transfer((IInputElement)_placementTarget, e);
        }

        /// <summary>
        /// Transfers the executed routed event to the flyouts set placement target.
        /// </summary>
        /// <param name="sender">
        /// The object raising the event.
        /// </param>
        /// <param name="e">
        /// The information generated with the event.
        /// </param>
        private void TransferExecutedEvent(object sender, ExecutedRoutedEventArgs e)
        {
            ControlExtensions.Transfer((IInputElement)_placementTarget, e);
        }
        #endregion

        #region Classes
        /// <summary>
        /// Contains the window messages that are handled by the flyout.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            /// <summary>
            /// Sent when a window belonging to a different application than the active
            /// window is about to be activated. The message is sent to the application
            /// whose window is being activated and to the application whose window is
            /// being deactivated.
            /// </summary>
            WM_ACTIVATEAPP = 0x001C,

            /// <summary>
            /// Sent when a window is being destroyed. It is sent to the window procedure
            /// of the window being destroyed after the window is removed from the screen.
            /// </summary>
            WM_DESTROY = 0x0002
        }

        /// <summary>
        /// Represents the base class for any placement calculators that are associated
        /// with the items in the <see cref="PlacementCalculators"/> collection.
        /// </summary>
        private abstract class PlacementCalculator
        {
            /// <summary>
            /// Calculates the custom placements for the specified options.
            /// </summary>
            /// <param name="popupSize">
            /// The size of the popup window.
            /// </param>
            /// <param name="target">
            /// The target that that the popup will be positioned relative to.
            /// </param>
            /// <param name="offset">
            /// The offset that should be applied to the placement.
            /// </param>
            /// <returns>
            /// An array of custom placement controls that are the positions for the popup
            /// window in an order starting with the first position to try.
            /// </returns>
            public abstract CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset);
        }

        /// <summary>
        /// Acts as a collection of the placement calculators.
        /// </summary>
        private class PlacementCalculators
        {
            #region Fields
            /// <summary>
            /// The collection of actual calculators for the supported placement modes.
            /// </summary>
            private readonly Dictionary<FlyoutPlacementMode, PlacementCalculator> _items;
            #endregion

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="PlacementCalculators"/> class.
            /// </summary>
            public PlacementCalculators()
            {
                _items = new Dictionary<FlyoutPlacementMode, PlacementCalculator>()
                {
                    { FlyoutPlacementMode.Right, new RightPlacementCalculator() },
                    { FlyoutPlacementMode.Left, new LeftPlacementCalculator() },
                    { FlyoutPlacementMode.Top, new TopPlacementCalculator() },
                    { FlyoutPlacementMode.Bottom, new BottomPlacementCalculator() },
                    { FlyoutPlacementMode.LeftEdgeAlignedTop, new LeftEdgeAlignedTopPlacementCalculator() },
                    { FlyoutPlacementMode.RightEdgeAlignedTop, new RightEdgeAlignedTopPlacementCalculator() },
                    { FlyoutPlacementMode.BottomEdgeAlignedLeft, new BottomEdgeAlignedLeftPlacementCalculator() },
                    { FlyoutPlacementMode.BottomEdgeAlignedRight, new BottomEdgeAlignedRightPlacementCalculator() },
                    { FlyoutPlacementMode.Mouse, new MousePlacementCalculator() },
                    { FlyoutPlacementMode.Center, new CenterPlacementCalculator() },
                };
            }
            #endregion

            #region Indexers
            /// <summary>
            /// Gets the placement calculator object associated with the specified
            /// placement mode.
            /// </summary>
            /// <param name="mode">
            /// The placement mode to return the calculator for.
            /// </param>
            /// <returns>
            /// The placement calculator object for the specified placement mode.
            /// </returns>
            public PlacementCalculator this[FlyoutPlacementMode mode]
            {
                get { return _items[mode]; }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Returns the placement calculator associated with the given flyout.
            /// </summary>
            /// <param name="flyout">
            /// The flyout to return the calculator for.
            /// </param>
            /// <returns>
            /// The placement calculator for the specified flyout.
            /// </returns>
            public PlacementCalculator ForFlyout(RsFlyoutBase flyout)
            {
                // A screen position given in the show options overrides every placement mode. The
                // chosen placement target is then used only as the origin that the point is
                // converted against.
                if (flyout._showOptions.Position != null)
                {
                    return new PointPlacementCalculator(flyout._showOptions.Position.Value);
                }

                // Modes whose placement depends on the drop shadow get a new calculator each call,
                // built with the flyout's current DropShadowType. All other modes use the shared
                // instances from the dictionary. A mode that is in neither will throw a
                // KeyNotFoundException from the indexer.
                switch (flyout._showOptions.Placement)
                {
                    case FlyoutPlacementMode.Bottom:
                        return new BottomPlacementCalculator(flyout.DropShadowType);
                    case FlyoutPlacementMode.Top:
                        return new TopPlacementCalculator(flyout.DropShadowType);
                    case FlyoutPlacementMode.RightEdgeAlignedTop:
                        return new RightEdgeAlignedTopPlacementCalculator(flyout.DropShadowType);
                    case FlyoutPlacementMode.LeftEdgeAlignedTop:
                        return new LeftEdgeAlignedTopPlacementCalculator(flyout.DropShadowType);
                    case FlyoutPlacementMode.BottomEdgeAlignedRight:
                        return new BottomEdgeAlignedRightPlacementCalculator(flyout.DropShadowType);
                    case FlyoutPlacementMode.BottomEdgeAlignedLeft:
                        return new BottomEdgeAlignedLeftPlacementCalculator(flyout.DropShadowType);
                    default:
                        return this[flyout._showOptions.Placement];
                }
            }
            #endregion

            #region Classes
            /// <summary>
            /// Represents the placement calculator for the
            /// <see cref="FlyoutPlacementMode.BottomEdgeAlignedLeft"/> placement mode.
            /// </summary>
            private class BottomEdgeAlignedLeftPlacementCalculator : PlacementCalculator
            {
                #region Fields
                private readonly FlyoutDropShadowType _shadowType;
                #endregion

                #region Constructors
                public BottomEdgeAlignedLeftPlacementCalculator()
                {
                    _shadowType = FlyoutDropShadowType.Full;
                }

                public BottomEdgeAlignedLeftPlacementCalculator(FlyoutDropShadowType shadowType)
                {
                    _shadowType = shadowType;
                }
                #endregion

                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // With no drop shadow the popup is pushed 3 units further from the target, the
                    // same as in the other shadow-aware calculators. Example: target 100x20, popup
                    // 60x40, offset (5,4), no shadow gives a first choice of (5,27) below the left
                    // edge. The fallback is (40,27), which aligns the popup's right edge with the
                    // target's right edge.
                    double extra = _shadowType == FlyoutDropShadowType.None ? 3 : 0;
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = 0 + offset.X,
                                Y = target.RenderSize.Height + offset.Y + extra
                            },
                            PopupPrimaryAxis.Horizontal),
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = target.RenderSize.Width - popupSize.Width,
                                Y = target.RenderSize.Height + offset.Y + extra
                            },
                            PopupPrimaryAxis.Vertical)
                    };
                }
                #endregion
            }

            /// <summary>
            /// Represents the placement calculator for the
            /// <see cref="FlyoutPlacementMode.BottomEdgeAlignedRight"/> placement mode.
            /// </summary>
            private class BottomEdgeAlignedRightPlacementCalculator : PlacementCalculator
            {
                #region Fields
                private readonly FlyoutDropShadowType _shadowType;
                #endregion

                #region Constructors
                public BottomEdgeAlignedRightPlacementCalculator()
                {
                    _shadowType = FlyoutDropShadowType.Full;
                }

                public BottomEdgeAlignedRightPlacementCalculator(FlyoutDropShadowType shadowType)
                {
                    _shadowType = shadowType;
                }
                #endregion

                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // The same two candidates as BottomEdgeAlignedLeft in the opposite order, so
                    // right-edge alignment is tried first. Example: target 100x20, popup 60x40,
                    // offset (5,4), full shadow gives (40,24) first and (5,24) second. The
                    // right-aligned X ignores offset.X.
                    double extra = _shadowType == FlyoutDropShadowType.None ? 3 : 0;
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = target.RenderSize.Width - popupSize.Width,
                                Y = target.RenderSize.Height + offset.Y + extra
                            },
                            PopupPrimaryAxis.Vertical),
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = 0 + offset.X,
                                Y = target.RenderSize.Height + offset.Y + extra
                            },
                            PopupPrimaryAxis.Horizontal)
                    };
                }
                #endregion
            }

            /// <summary>
            /// Represents the placement calculator for the
            /// <see cref="FlyoutPlacementMode.Bottom"/> placement mode.
            /// </summary>
            private class BottomPlacementCalculator : PlacementCalculator
            {
                #region Fields
                private readonly FlyoutDropShadowType _shadowType;
                #endregion

                #region Constructors
                public BottomPlacementCalculator()
                {
                    _shadowType = FlyoutDropShadowType.Full;
                }

                public BottomPlacementCalculator(FlyoutDropShadowType shadowType)
                {
                    _shadowType = shadowType;
                }
                #endregion

                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // The popup is centred horizontally under the target, with above the target as
                    // the fallback. Example: target 100x20, popup 60x40, offset (0,4), no shadow
                    // gives (20,27) below and (20,-44) above. The fallback above does not include
                    // the extra 3.
                    double extra = _shadowType == FlyoutDropShadowType.None ? 3 : 0;
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = 0.5 * (target.RenderSize.Width - popupSize.Width),
                                Y = target.RenderSize.Height + offset.Y + extra
                            },
                            PopupPrimaryAxis.Vertical),
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = 0.5 * (target.RenderSize.Width - popupSize.Width),
                                Y = -popupSize.Height - offset.Y,
                            },
                            PopupPrimaryAxis.Vertical)
                    };
                }
                #endregion
            }

            /// <summary>
            /// Represents the placement calculator for the
            /// <see cref="FlyoutPlacementMode.LeftEdgeAlignedTop"/> placement mode.
            /// </summary>
            private class LeftEdgeAlignedTopPlacementCalculator : PlacementCalculator
            {
                #region Fields
                private readonly FlyoutDropShadowType _shadowType;
                #endregion

                #region Constructors
                public LeftEdgeAlignedTopPlacementCalculator()
                {
                    _shadowType = FlyoutDropShadowType.Full;
                }

                public LeftEdgeAlignedTopPlacementCalculator(FlyoutDropShadowType shadowType)
                {
                    _shadowType = shadowType;
                }
                #endregion

                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // The popup is tried to the left of the target first and then to its right,
                    // with top edges aligned. offset.X widens the gap on either side. Example:
                    // popup width 60, target width 100, offset (5,0) gives X=-65, then X=105.
                    double extra = _shadowType == FlyoutDropShadowType.None ? 3 : 0;
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = -popupSize.Width - offset.X,
                                Y = 0 + offset.Y + extra
                            },
                            PopupPrimaryAxis.Horizontal),
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = target.RenderSize.Width + offset.X,
                                Y = 0 + offset.Y + extra
                            },
                            PopupPrimaryAxis.Horizontal)
                    };
                }
                #endregion
            }

            /// <summary>
            /// Represents the placement calculator for the <see cref="FlyoutPlacementMode.Left"/>
            /// placement mode.
            /// </summary>
            private class LeftPlacementCalculator : PlacementCalculator
            {
                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // Left and Right give a single vertically centred candidate and ignore
                    // HorizontalOffset and VerticalOffset. Example: target height 20, popup 60x40
                    // gives (-60,-10).
                    double x = -popupSize.Width;
                    double y = 0.5 * (target.RenderSize.Height - popupSize.Height);
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point(x, y),
                            PopupPrimaryAxis.Horizontal)
                    };
                }
                #endregion
            }


            /// <summary>
            /// Represents the placement calculator for points in screen coordinates.
            /// </summary>
            private class PointPlacementCalculator : PlacementCalculator
            {
                #region Fields
                private readonly Point _point;
                #endregion

                #region Constructors
                public PointPlacementCalculator(Point point)
                {
                    _point = point;
                }
                #endregion

                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // The popup needs a position relative to the target, so the requested screen
                    // point is turned into the distance from the target's top-left corner on
                    // screen. Example: target at screen (300,200), point (350,260) gives (50,60).
                    // Offsets are not applied. Without a target the popup is placed against the
                    // screen's top-left corner, so the point is used as it is.
                    Point position = target == null ? new Point() : target.PointToScreen(new Point(0, 0));
                    double x = _point.X - position.X;
                    double y = _point.Y - position.Y;
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point(x, y),
                            PopupPrimaryAxis.Horizontal)
                    };
                }
                #endregion
            }

            /// <summary>
            /// Represents the placement calculator for the
            /// <see cref="FlyoutPlacementMode.RightEdgeAlignedTop"/> placement mode.
            /// </summary>
            private class RightEdgeAlignedTopPlacementCalculator : PlacementCalculator
            {
                #region Fields
                private readonly FlyoutDropShadowType _shadowType;
                #endregion

                #region Constructors
                public RightEdgeAlignedTopPlacementCalculator()
                {
                    _shadowType = FlyoutDropShadowType.Full;
                }

                public RightEdgeAlignedTopPlacementCalculator(FlyoutDropShadowType shadowType)
                {
                    _shadowType = shadowType;
                }
                #endregion

                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // The mirror of LeftEdgeAlignedTop, with the right side tried first. The zero
                    // terms do not change the result. Example: target width 100, popup width 60,
                    // offset (5,2), no shadow gives (105,5), then (-65,5).
                    double extra = _shadowType == FlyoutDropShadowType.None ? 3 : 0;
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = target.RenderSize.Width + offset.X - 0,
                                Y = 0 + offset.Y - 0 + extra
                            },
                            PopupPrimaryAxis.Horizontal),
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = -popupSize.Width - offset.X + 0,
                                Y = 0 + offset.Y - 0 + extra
                            },
                            PopupPrimaryAxis.Horizontal)
                    };
                }
                #endregion
            }

            /// <summary>
            /// Represents the placement calculator for the <see cref="FlyoutPlacementMode.Right"/>
            /// placement mode.
            /// </summary>
            private class RightPlacementCalculator : PlacementCalculator
            {
                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // Example: target 100x20, popup height 40 gives (100,-10), so the popup's left
                    // edge touches the target's right edge.
                    double x = target.RenderSize.Width;
                    double y = 0.5 * (target.RenderSize.Height - popupSize.Height);
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point(x, y),
                            PopupPrimaryAxis.Horizontal)
                    };
                }
                #endregion
            }

            /// <summary>
            /// Represents the placement calculator for the <see cref="FlyoutPlacementMode.Top"/>
            /// placement mode.
            /// </summary>
            private class TopPlacementCalculator : PlacementCalculator
            {
                #region Fields
                private readonly FlyoutDropShadowType _shadowType;
                #endregion

                #region Constructors
                public TopPlacementCalculator()
                {
                    _shadowType = FlyoutDropShadowType.Full;
                }

                public TopPlacementCalculator(FlyoutDropShadowType shadowType)
                {
                    _shadowType = shadowType;
                }
                #endregion

                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // The popup is centred above the target, with below the target as the
                    // fallback. The extra 3 is subtracted here, so it moves the popup away from
                    // the target in both directions. Example: target 100x20, popup 60x40, offset
                    // (0,4), no shadow gives (20,-47) above and (20,27) below.
                    double extra = _shadowType == FlyoutDropShadowType.None ? 3 : 0;
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = 0.5 * (target.RenderSize.Width - popupSize.Width),
                                Y = -popupSize.Height - offset.Y - extra
                            },
                            PopupPrimaryAxis.Vertical),
                        new CustomPopupPlacement(
                            new Point()
                            {
                                X = 0.5 * (target.RenderSize.Width - popupSize.Width),
                                Y = target.RenderSize.Height + offset.Y + extra,
                            },
                            PopupPrimaryAxis.Vertical)
                    };
                }
                #endregion
            }

            /// <summary>
            /// Represents the placement calculator for the
            /// <see cref="FlyoutPlacementMode.Mouse"/> placement mode.
            /// </summary>
            private class MousePlacementCalculator : PlacementCalculator
            {
                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // The cursor position is read in screen coordinates and mapped into target
                    // space. It is then shifted by (1,1), so the popup's corner is placed one unit
                    // right of and below the pointer rather than under it.
                    var cursorPoint = target.PointFromScreen(
                        NativeMethods.GetCursorPos().ToPoint()) + _makeMouseOutsideAdjustment;
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            cursorPoint,
                            PopupPrimaryAxis.None)
                    };
                }
                #endregion

                private static readonly Vector _makeMouseOutsideAdjustment = new Vector(1, 1);
            }

            /// <summary>
            /// Represents the placement calculator for the
            /// <see cref="FlyoutPlacementMode.Center"/> placement mode.
            /// </summary>
            private class CenterPlacementCalculator : PlacementCalculator
            {
                #region Methods
                public override CustomPopupPlacement[] Calculate(Size popupSize, FrameworkElement target, Point offset)
                {
                    // This centres the popup over the target on both axes. Example: target 100x20,
                    // popup 60x40 gives (20,-10).
                    Point size = (Point)(0.5 * ((Vector)target.RenderSize - (Vector)popupSize));
                    return new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement(
                            size,
                            PopupPrimaryAxis.None)
                    };
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// A popup that when opened swallows all preview mouse events until click after it is open.
        /// </summary>
        private class PreviewMouseEventFilteringPopup : Popup
        {
            #region Fields
            /// <summary>
            /// A value indicating whether the event filtering has finished and the events
            /// should now be able to propogate.
            /// </summary>
            private bool _finishedFiltering;
            #endregion

            #region Methods
            /// <summary>
            /// Handles a preview mouse right button up event.
            /// </summary>
            /// <param name="e">
            /// A <see cref="MouseButtonEventArgs"/> instance containing the event data.
            /// </param>
            protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
            {
                // Button-up events are swallowed until a button-down has been seen inside the open
                // popup. This stops the release of the click that opened the flyout from acting on
                // its content.
                if (_finishedFiltering)
                {
                    base.OnPreviewMouseRightButtonUp(e);
                }
            }

            /// <summary>
            /// Handles a preview mouse right button down event.
            /// </summary>
            /// <param name="e">
            /// A <see cref="MouseButtonEventArgs"/> instance containing the event data.
            /// </param>
            protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
            {
                _finishedFiltering = true;
                base.OnPreviewMouseRightButtonDown(e);
            }

            /// <summary>
            /// Handles a preview mouse left button up event.
            /// </summary>
            /// <param name="e">
            /// A <see cref="MouseButtonEventArgs"/> instance containing the event data.
            /// </param>
            protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
            {
                if (_finishedFiltering)
                {
                    base.OnPreviewMouseLeftButtonUp(e);
                }
            }

            /// <summary>
            /// Handles a preview mouse left button down event.
            /// </summary>
            /// <param name="e">
            /// A <see cref="MouseButtonEventArgs"/> instance containing the event data.
            /// </param>
            protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                _finishedFiltering = true;
                base.OnPreviewMouseLeftButtonDown(e);
            }

            /// <summary>
            /// Raises the <see cref="Popup.Closed"/> event.
            /// </summary>
            /// <param name="e">
            /// A <see cref="EventArgs"/> instance containing the event data.
            /// </param>
            protected override void OnClosed(EventArgs e)
            {
                // Filtering is reset on close, so each opening swallows stray button-ups again
                // until the next press.
                _finishedFiltering = false;
                base.OnClosed(e);
            }
            #endregion
        }

        /// <summary>
        /// Represents the base class for a redirect that raises a routed event on a
        /// different site element.
        /// </summary>
        private abstract class EventRedirector
        {
            #region Fields
            /// <summary>
            /// The event that is being redirected.
            /// </summary>
            private readonly RoutedEvent _routedEvent;

            /// <summary>
            /// The element that the content was sent from.
            /// </summary>
            private readonly UIElement _site;
            #endregion

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="EventRedirector"/> class.
            /// </summary>
            /// <param name="site">
            /// The element that the content was sent from.
            /// </param>
            /// <param name="routedEvent">
            /// The event that is being redirected.
            /// </param>
            protected EventRedirector(UIElement site, RoutedEvent routedEvent)
            {
                _site = site;
                _routedEvent = routedEvent;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Redirects the event contents back to the site its host.
            /// </summary>
            /// <param name="element">
            /// The element to add the underlying event handler to.
            /// </param>
            public abstract void RedirectToSite(UIElement element);

            /// <summary>
            /// Adds a handler to the specified element.
            /// </summary>
            /// <param name="source">
            /// The element to add the underlying event handler to.
            /// </param>
            /// <param name="handler">
            /// The handler to add.
            /// </param>
            protected void AddHandler(UIElement source, Delegate handler)
            {
                source.AddHandler(_routedEvent, handler);
            }

            /// <summary>
            /// Raises the underlying routed event on the redirection site.
            /// </summary>
            /// <param name="e">
            /// The event data to redirect.
            /// </param>
            protected void Redirect(RoutedEventArgs e)
            {
                _site.RaiseEvent(e);
            }
            #endregion
        }

        /// <summary>
        /// Contains the logic for redirecting the
        /// <see cref="CommandManager.CanExecuteEvent"/> event.
        /// </summary>
        private class CanExecuteEvent : EventRedirector
        {
            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="CanExecuteEvent"/> class.
            /// </summary>
            /// <param name="site">
            /// The element that the content was sent from.
            /// </param>
            public CanExecuteEvent(UIElement site)
                : base(site, CommandManager.CanExecuteEvent)
            {
            }
            #endregion

            #region Methods
            /// <summary>
            /// Redirects the event contents back to the site its host.
            /// </summary>
            /// <param name="element">
            /// The element to add the underlying event handler to.
            /// </param>
            public override void RedirectToSite(UIElement element)
            {
                CanExecuteRoutedEventHandler handler = Handler;
                AddHandler(element, handler);
            }

            /// <summary>
            /// The event handler for the
            /// <see cref="CommandManager.CanExecuteEvent"/> event.
            /// </summary>
            /// <param name="sender">
            /// The object sending the event.
            /// </param>
            /// <param name="e">
            /// The event object containing the extra event details.
            /// </param>
            private void Handler(object sender, CanExecuteRoutedEventArgs e)
            {
                Redirect(e);
            }
            #endregion
        }

        /// <summary>
        /// Contains the logic for redirecting the
        /// <see cref="CommandManager.ExecutedEvent"/> event.
        /// </summary>
        private class ExecutedEvent : EventRedirector
        {
            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="ExecutedEvent"/> class.
            /// </summary>
            /// <param name="site">
            /// The element that the content was sent from.
            /// </param>
            public ExecutedEvent(UIElement site)
                : base(site, CommandManager.ExecutedEvent)
            {
            }
            #endregion

            #region Methods
            /// <summary>
            /// Redirects the event contents back to the site its host.
            /// </summary>
            /// <param name="element">
            /// The element to add the underlying event handler to.
            /// </param>
            public override void RedirectToSite(UIElement element)
            {
                ExecutedRoutedEventHandler handler = Handler;
                AddHandler(element, handler);
            }

            /// <summary>
            /// The event handler for the
            /// <see cref="CommandManager.ExecutedEvent"/> event.
            /// </summary>
            /// <param name="sender">
            /// The object sending the event.
            /// </param>
            /// <param name="e">
            /// The event object containing the extra event details.
            /// </param>
            private void Handler(object sender, ExecutedRoutedEventArgs e)
            {
                Redirect(e);
            }
            #endregion
        }
        #endregion
    }
}
