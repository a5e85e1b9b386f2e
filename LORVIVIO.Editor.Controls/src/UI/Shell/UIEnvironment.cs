using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell.Theming;

namespace LORVIVIO.Editor.UI.Shell
{
	/// <summary>
	/// Represents the class used to manage the current state of the UI environment.
	/// </summary>
	public class UIEnvironment
	{
		#region Fields
		/// <summary>
		/// The dependency property that represents the theme to display the target visual in.
		/// </summary>
		public static readonly DependencyProperty RequestedThemeProperty;

		/// <summary>
		/// The dependency property that represents the theme that the target visual should render
		/// itself in.
		/// </summary>
		internal static readonly DependencyProperty ActualThemeProperty;

		/// <summary>
		/// A backing variable representing the <see cref="ActualThemeProperty"/> dependency
		/// property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<UIEnvironment, Theme> _actualTheme;

		/// <summary>
		/// A value used to sync access to all global variables.
		/// </summary>
		private static readonly object _globalLock = new object();

		/// <summary>
		/// A backing variable representing the InActiveWindow attached property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<UIEnvironment, bool> _inActiveWindow;

		/// <summary>
		/// A backing variable representing the InMaximizedWindow attached property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<UIEnvironment, bool> _inMaximizedWindow;

		/// <summary>
		/// A backing variable representing the IsCommandIntegrated attached property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<UIEnvironment, bool> _isCommandIntegrated;

		/// <summary>
		/// A backing variable representing the IsMainWindowType attached property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<UIEnvironment, bool> _isMainWindowType;

		/// <summary>
		/// A backing variable representing the <see cref="MainMenu"/> property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<UIEnvironment, Menu> _mainMenu;

		/// <summary>
		/// A backing variable representing the <see cref="RequestedThemeProperty"/> dependency
		/// property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<UIEnvironment, Theme> _requestedTheme;

		/// <summary>
		/// A backing variable representing the <see cref="WindowInfo"/> dependency property.
		/// </summary>
		private static readonly LORVIVIO.Editor.UI.Data.DependencyProperty<UIEnvironment, WindowInfo> _windowInfo;

		/// <summary>
		/// A flag indicating whether an UIEnvironment object has been created in this AppDomain.
		/// </summary>
		private static bool _environmentCreatedInThisAppDomain = false;

		/// <summary>
		/// The list of background dispatcher threads that can be used to execute code and send
		/// commands across.
		/// </summary>
		private readonly List<BackgroundDispatcher> _backgroundDispatchers;

		/// <summary>
		/// The <see cref="FocusRestorer"/> object used to manage the focus restoration for the
		/// different windows in this environment.
		/// </summary>
		private readonly FocusRestorer _focusRestorer;

		/// <summary>
		/// The <see cref="LORVIVIO.Editor.Imaging.ImageLibrary"/> object that manages the application
		/// level image cache.
		/// </summary>
		private readonly LORVIVIO.Editor.Imaging.ImageLibrary _imageLibrary;

		/// <summary>
		/// The <see cref="ThemeManager"/> that represents the themes available and the active
		/// one for this environment.
		/// </summary>
		private readonly ThemeManager _themeManager;

		/// <summary>
		/// The collection of windows that this environment understands.
		/// </summary>
		private readonly WindowCollection _windows;
		#endregion

		#region Type Construction
		/// <summary>
		/// Initializes the static members of the <see cref="UIEnvironment"/> class.
		/// </summary>
		static UIEnvironment()
		{
			// ActualTheme is inheritable so that setting it on a window reaches every descendant
			// without being set on each one.
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _actualTheme,
				"ActualTheme",
				PropertyOptions.Inheritable);
			// The public field is filled from the backing wrapper, so it must come after
			// Initialise has assigned the wrapper.
			ActualThemeProperty = _actualTheme.Property;
			// Both window flags are read-only and inheritable, default to false, and are written
			// only through the internal setters below.
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _inActiveWindow,
				"InActiveWindow",
				Data.BooleanBoxes.False,
				PropertyOptions.Inheritable | PropertyOptions.ReadOnly);
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _inMaximizedWindow,
				"InMaximizedWindow",
				Data.BooleanBoxes.False,
				PropertyOptions.Inheritable | PropertyOptions.ReadOnly);
			// Command integration defaults to true, so a window opts out by calling
			// SetIsCommandIntegrated with false.
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _isCommandIntegrated,
				"IsCommandIntegrated",
				true,
				PropertyOptions.Attached);
			// Defaults to false; SetupAsMainWindowType overrides the metadata for one window type
			// so its instances report true.
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _isMainWindowType,
				"IsMainWindowType",
				false,
				PropertyOptions.Attached);
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _mainMenu,
				"MainMenu",
				PropertyOptions.Attached);
			// The change callback routes every RequestedTheme change through
			// OnRequestedThemeChanged, including a theme being cleared to null.
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _requestedTheme,
				"RequestedTheme",
				new PropertyChangedDelegate<Theme>(OnRequestedThemeChanged),
				PropertyOptions.Attached);
			RequestedThemeProperty = _requestedTheme.Property;
			Data.DependencyPropertyInitialiseExtensions.Initialise(
				ref _windowInfo,
				"WindowInfo",
				PropertyOptions.Inheritable | PropertyOptions.ReadOnly);
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="UIEnvironment"/> class.
		/// </summary>
		public UIEnvironment()
		{
			// The check and the assignment of Current sit under the global lock, so two threads
			// constructing at once cannot both pass the check.
			lock (_globalLock)
			{
				if (!_environmentCreatedInThisAppDomain)
				{
					Current = this;
					_environmentCreatedInThisAppDomain = true;
				}
				else
				{
					// A second construction throws even after Current is set, so callers should go
					// through EnsureEnvironment instead.
					string message = "Cannot create more than one UI Environment instance in " +
						"the same AppDomain.";
					throw new InvalidOperationException(message);
				}
			}

			// Initialise changes process-wide focus and menu defaults, so it runs once, after this
			// instance has claimed Current.
			Initialise();

			_backgroundDispatchers = new List<BackgroundDispatcher>();
			_imageLibrary = new LORVIVIO.Editor.Imaging.ImageLibrary();
			// The theme manager is bound to the dispatcher of the constructing thread, which is
			// normally the UI thread.
			_themeManager = new ThemeManager(System.Windows.Threading.Dispatcher.CurrentDispatcher);
			// This hook must be attached before any window opens, because the first window's
			// OnWindowCreated turns theming on.
			_themeManager.ThemeChanged += this.OnThemeChanged;
			_windows = new WindowCollection();
			_focusRestorer = new FocusRestorer();
			// Content elements and framework elements have separate ContextMenuOpening events, so
			// each base type needs its own class handler.
			EventManager.RegisterClassHandler(
				typeof(FrameworkContentElement),
				FrameworkContentElement.ContextMenuOpeningEvent,
				new ContextMenuEventHandler(OnContextMenuOpening));
			EventManager.RegisterClassHandler(
				typeof(FrameworkElement),
				FrameworkElement.ContextMenuOpeningEvent,
				new ContextMenuEventHandler(OnContextMenuOpening));
		}
		#endregion

		#region Events
		/// <summary>
		/// Occurs when the current theme of this environment has changed.
		/// </summary>
		public event EventHandler ThemeChanged;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the current <see cref="UIEnvironment"/> for this AppDomain.
		/// </summary>
		public static UIEnvironment Current { get; private set; }

		/// <summary>
		/// Gets the window that is currently active, or null if there is no window active within
		/// this environment.
		/// </summary>
		public Window ActiveWindow
		{
			get { return _windows.GetActiveWindow(); }
		}

		/// <summary>
		/// Gets the themes that are available for this environment.
		/// </summary>
		public AvailableThemes AvailableThemes
		{
			get { return _themeManager.AvailableThemes; }
		}

		/// <summary>
		/// Gets the current theme for this environment.
		/// </summary>
		public Theme CurrentTheme
		{
			get { return _themeManager.CurrentTheme; }
		}

		/// <summary>
		/// Gets current environment dark theme.
		/// </summary>
		public Theme DarkTheme
		{
			get { return _themeManager.AvailableThemes.DarkTheme; }
		}

		/// <summary>
		/// Gets current environment light theme.
		/// </summary>
		public Theme LightTheme
		{
			get { return _themeManager.AvailableThemes.LightTheme; }
		}

		/// <summary>
		/// Gets the main window within this environment.
		/// </summary>
		/// <remarks>
		/// This can be null if there is no main window.
		/// </remarks>
		public Window MainWindow
		{
			get { return _windows.GetMainWindow(); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether only controls that are part of the framework
		/// should have theme styles applied to them.
		/// </summary>
		public bool OnlyThemeEditorFrameworkControls
		{
			get { return _themeManager.OnlyThemeEditorFrameworkControls; }
			set { _themeManager.OnlyThemeEditorFrameworkControls = value; }
		}

		/// <summary>
		/// Gets the collection of windows that are alive.
		/// </summary>
		public IReadOnlyCollection<Window> Windows
		{
			get { return _windows.GetWindows(); }
		}

		/// <summary>
		/// Gets the menu that is associated with the main window in this environment.
		/// </summary>
		/// <remarks>
		/// This is not the same as MainWindow.Menu, it is the value that was stored using the
		/// <see cref="SetMainMenu"/> attached property.
		/// </remarks>
		internal Menu MainMenu
		{
			// Returns null when there is no main window or when no menu was stored on it.
			get { return GetMainMenu(this.MainWindow); }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds the specified callback for events fired when the
		/// <see cref="ActualThemeProperty"/> property changes for the supplied element.
		/// </summary>
		/// <param name="element">
		/// The element that the listener is added for.
		/// </param>
		/// <param name="callback">
		/// The callback to invoke when the property changes.
		/// </param>
		public static void AddActualThemeChangedCallback(FrameworkElement element, EventHandler callback)
		{
			// The descriptor is looked up for the element's runtime type, so the same element and
			// callback pair must be passed to the remove call.
			DependencyPropertyDescriptor itemsSourceProperty =
				DependencyPropertyDescriptor.FromProperty(ActualThemeProperty, element.GetType());
			itemsSourceProperty.AddValueChanged(element, callback);
		}

		/// <summary>
		/// Registers a new callback for the global InActiveWindow dependency property using
		/// type <typeparamref name="TOverride"/>.
		/// </summary>
		/// <typeparam name="TOverride">
		/// The type to register the property change callback for.
		/// </typeparam>
		/// <param name="callback">
		/// The property changed callback to register.
		/// </param>
		public static void AddInActiveWindowChangedCallback<TOverride>(PropertyChangedDelegate<bool> callback)
		{
			_inActiveWindow.OverrideMetadata<TOverride>(callback);
		}

		/// <summary>
		/// Registers a new callback for the global InMaximizedWindow dependency property using
		/// type <typeparamref name="TOverride"/>.
		/// </summary>
		/// <typeparam name="TOverride">
		/// The type to register the property change callback for.
		/// </typeparam>
		/// <param name="callback">
		/// The property changed callback to register.
		/// </param>
		public static void AddInMaximizedWindowChangedCallback<TOverride>(PropertyChangedDelegate<bool> callback)
		{
			_inMaximizedWindow.OverrideMetadata<TOverride>(callback);
		}

		/// <summary>
		/// Registers a new callback for the global <see cref="WindowInfo"/> dependency
		/// property using type <typeparamref name="TOverride"/>.
		/// </summary>
		/// <typeparam name="TOverride">
		/// The type to register the property change callback for.
		/// </typeparam>
		/// <param name="callback">
		/// The property changed callback to register.
		/// </param>
		public static void AddWindowChangedCallback<TOverride>(PropertyChangedDelegate<WindowInfo> callback)
		{
			_windowInfo.OverrideMetadata<TOverride>(callback);
		}

		/// <summary>
		/// Ensures that the current environment has been created and returns that environment.
		/// </summary>
		/// <returns>
		/// The current environment.
		/// </returns>
		public static UIEnvironment EnsureEnvironment()
		{
			// Taking the lock here and again in the constructor is allowed because Monitor locks
			// are re-entrant on the same thread.
			lock (_globalLock)
			{
				// Returns the existing environment, or creates one; the constructor sets Current
				// as a side effect.
				return (Current ?? new UIEnvironment());
			}
		}

		/// <summary>
		/// Gets the actual theme for the specified target object.
		/// </summary>
		/// <param name="target">
		/// The target to retrieve the actual theme from.
		/// </param>
		/// <returns>
		/// The theme for the specified target object.
		/// </returns>
		public static Theme GetActualTheme(DependencyObject target)
		{
			return _actualTheme.GetValue(target);
		}

		/// <summary>
		/// Gets a list of active presentation sources.
		/// </summary>
		/// <returns>
		/// A list of active presentation sources.
		/// </returns>
		/// <remarks>
		/// Presentation sources that have already been disposed are skipped.
		/// </remarks>
		public static PresentationSource[] GetCurrentSources()
		{
			// The iterator is read to the end here, so the returned array is a snapshot that later
			// source changes do not alter.
			List<PresentationSource> sources = new List<PresentationSource>(
				GetCurrentSourceIterator());
			return sources.ToArray();
		}

		/// <summary>
		/// Gets a value that marks if the specified target is in an active window, or not.
		/// </summary>
		/// <param name="target">
		/// The target to get the property value from.
		/// </param>
		/// <returns>
		/// True if the target object is within an active window; otherwise, false.
		/// </returns>
		public static bool GetInActiveWindow(DependencyObject target)
		{
			return _inActiveWindow.GetValue(target);
		}

		/// <summary>
		/// Gets a value that marks if the specified target is in a maximized window, or not.
		/// </summary>
		/// <param name="target">
		/// The target to get the property value from.
		/// </param>
		/// <returns>
		/// True if the target object is within an maximized window; otherwise, false.
		/// </returns>
		public static bool GetInMaximizedWindow(DependencyObject target)
		{
			return _inMaximizedWindow.GetValue(target);
		}

		/// <summary>
		/// Gets the theme requested by the specified visual.
		/// </summary>
		/// <param name="target">
		/// The target to retrieve the requested theme from.
		/// </param>
		/// <returns>
		/// The theme that has been requested by the specified target object.
		/// </returns>
		public static Theme GetRequestedTheme(DependencyObject target)
		{
			return _requestedTheme.GetValue(target);
		}

		/// <summary>
		/// Gets the <see cref="WindowInfo"/> object associated with the specified window.
		/// </summary>
		/// <param name="target">
		/// The target to retrieve the attached property value from.
		/// </param>
		/// <returns>
		/// The value of the attached <see cref="WindowInfo"/> property (stored on the
		/// <paramref name="target"/> element).
		/// </returns>
		public static WindowInfo GetWindowInfo(DependencyObject target)
		{
			return _windowInfo.GetValue(target);
		}

		/// <summary>
		/// Removes the specified callback for events fired when the <see cref="ActualThemeProperty"/>
		/// property changes for the supplied element.
		/// </summary>
		/// <param name="element">
		/// The element that the listener is registered with.
		/// </param>
		/// <param name="callback">
		/// The callback that was registered for events.
		/// </param>
		public static void RemoveActualThemeChangedCallback(FrameworkElement element, EventHandler callback)
		{
			DependencyPropertyDescriptor itemsSourceProperty =
				DependencyPropertyDescriptor.FromProperty(ActualThemeProperty, element.GetType());
			itemsSourceProperty.RemoveValueChanged(element, callback);
		}

		/// <summary>
		/// Sets whether the global command integration is applied to the specified window.
		/// </summary>
		/// <param name="window">
		/// The window that is being set up.
		/// </param>
		/// <param name="value">
		/// True if the window should have the global command integration applied; otherwise,
		/// false.
		/// </param>
		public static void SetIsCommandIntegrated(Window window, bool value)
		{
			_isCommandIntegrated.SetValue(window, value);
		}

		/// <summary>
		/// Sets the <see cref="MainMenu"/> attached property on the specified window.
		/// </summary>
		/// <param name="window">
		/// The window to set the attached property on.
		/// </param>
		/// <param name="menu">
		/// The menu.
		/// </param>
		public static void SetMainMenu(Window window, Menu menu)
		{
			_mainMenu.SetValue(window, menu);
		}

		/// <summary>
		/// Sets the theme style that a visual should display in.
		/// </summary>
		/// <param name="target">
		/// The target to set the requested theme on.
		/// </param>
		/// <param name="theme">
		/// The <see cref="Theme"/> to display the target visual in.
		/// </param>
		public static void SetRequestedTheme(DependencyObject target, Theme theme)
		{
			_requestedTheme.SetValue(target, theme);
		}

		/// <summary>
		/// Performs the required dependency property checks to make sure the specified type is
		/// marked up as the main window type.
		/// </summary>
		/// <typeparam name="T">
		/// The type to test for.
		/// </typeparam>
		public static void SetupAsMainWindowType<T>()
			where T : Window
		{
			// The metadata override applies to T and types derived from it, and is keyed by type
			// rather than by instance.
			_isMainWindowType.Property.OverrideMetadata<T, bool>(true);
		}

		/// <summary>
		/// Sets the application theme to the dark theme.
		/// </summary>
		public void ActivateDarkTheme()
		{
			this.ActivateTheme(this.DarkTheme);
		}

		/// <summary>
		/// Sets the application theme to the light theme.
		/// </summary>
		public void ActivateLightTheme()
		{
			this.ActivateTheme(this.LightTheme);
		}

		/// <summary>
		/// Sets the application theme to the specified theme.
		/// </summary>
		/// <param name="theme">
		/// The theme to activate.
		/// </param>
		public void ActivateTheme(Theme theme)
		{
			_themeManager.SetCurrentTheme(theme);
		}

		/// <summary>
		/// Enables theming for this environment.
		/// </summary>
		public void EnableTheming()
		{
			_themeManager.EnableTheming();
		}

		/// <summary>
		/// Gets the background dispatcher that has the specified name.
		/// </summary>
		/// <param name="name">
		/// The name of the background dispatcher to return.
		/// </param>
		/// <returns>
		/// A background dispatcher thread with the specified name.
		/// </returns>
		public Dispatcher GetBackgroundDispatcher(string name)
		{
			// A linear search by name; the comparison is ordinal and case-sensitive, and a null
			// name matches an earlier null name.
			foreach (BackgroundDispatcher dispatcher in _backgroundDispatchers)
			{
				if (string.Equals(dispatcher.Name, name))
				{
					return dispatcher.Dispatcher;
				}
			}

			// An unknown name starts a new STA thread and blocks until its dispatcher exists, so
			// the first call for a name costs one thread start.
			BackgroundDispatcher newDispatcher = new BackgroundDispatcher(name);
			_backgroundDispatchers.Add(newDispatcher);
			return newDispatcher.Dispatcher;
		}

		/// <summary>
		/// Gets a value indicating whether the specified window has command integration enabled.
		/// </summary>
		/// <param name="window">
		/// The window to test for.
		/// </param>
		/// <returns>
		/// True if the command integration for the window is enabled; otherwise, false.
		/// </returns>
		internal static bool GetIsCommandIntegrated(Window window)
		{
			return _isCommandIntegrated.GetValue(window);
		}

		/// <summary>
		/// Sets a value that marks if the specified target is in an active window, or not.
		/// </summary>
		/// <param name="target">
		/// The target to get the property value from.
		/// </param>
		/// <param name="value">
		/// The property value to set.
		/// </param>
		internal static void SetInActiveWindow(DependencyObject target, bool value)
		{
			_inActiveWindow.SetValue(target, value);
		}

		/// <summary>
		/// Sets a value that marks if the specified target is in an maximized window, or not.
		/// </summary>
		/// <param name="target">
		/// The target to get the property value from.
		/// </param>
		/// <param name="value">
		/// The property value to set.
		/// </param>
		internal static void SetInMaximizedWindow(DependencyObject target, bool value)
		{
			_inMaximizedWindow.SetValue(target, value);
		}

		/// <summary>
		/// Sets the <see cref="WindowInfo"/> attached property.
		/// </summary>
		/// <param name="window">
		/// The target to set the attached property on.
		/// </param>
		internal static void SetWindow(Window window)
		{
			_windowInfo.SetValue(window, new WindowInfo(window));
		}

		/// <summary>
		/// Synchronizes the theme of the <paramref name="window"/> with its owner, if available.
		/// </summary>
		/// <param name="window">
		/// The window.
		/// </param>
		internal static void SynchronizeWindowThemeWithOwner(Window window)
		{
			// An explicit theme on the window wins, and only a window with an owner inherits the
			// owner's requested theme.
			if (window.Owner != null && UIEnvironment.GetRequestedTheme(window) == null)
			{
				Theme theme = UIEnvironment.GetRequestedTheme(window.Owner);
				if (theme != null)
				{
					SetRequestedTheme(window, theme);
				}
			}
		}

		/// <summary>
		/// Called by <see cref="WindowInfo"/> when its parent window has been opened for the
		/// first time.
		/// </summary>
		/// <param name="window">
		/// The window that was created.
		/// </param>
		internal void OnWindowCreated(Window window)
		{
			// The image library is placed on each window so image controls inside it can find the
			// shared cache.
			_windows.Add(window);
			window.SetValue(LORVIVIO.Editor.Controls.RsCrispImage.ImageLibraryProperty, _imageLibrary);
			// Only the first window enables theming; later windows copy the current base and
			// actual theme directly.
			if (_themeManager.Enabled == false)
			{
				// This is the first window that has been opened so enable theming for this
				// environment.
				_themeManager.EnableTheming();
			}
			else
			{
				// This is not the first window so set the theme bits ourselves.
				UI.Shell.Theming.AttachedThemeProperties.SetCurrentBaseTheme(
					window,
					this.CurrentTheme.BaseTheme);
				// The actual theme must be set on each later window because the theme manager does
				// not push it to windows that already exist.
				_actualTheme.SetValue(window, this.CurrentTheme);
				// Without an Application, app-level resources are missing, so the theme styles are
				// merged into the window's own resources.
				if (Application.Current == null)
				{
					// We need to manually apply the theme for this element because we are running
					// from the command line so the theme manager won't have applied the resources
					// for us.
					_themeManager.MergeThemeStyleResources(window.Resources, this.CurrentTheme);
				}
			}
		}

		/// <summary>
		/// Called by <see cref="WindowInfo"/> when its parent window has been closed for the
		/// final time.
		/// </summary>
		/// <param name="window">
		/// The window that was destroyed.
		/// </param>
		internal void OnWindowDestroyed(Window window)
		{
			// The theme manager is notified before the window is removed, whatever the remaining
			// count turns out to be.
			_themeManager.OnWindowDestroyed();
			// Remove returns the living window count, so theming is disabled only when the last
			// live window goes.
			if (_windows.Remove(window) == 0)
			{
				_themeManager.DisableTheming();
			}

			// Focus data for the window is released after theme cleanup, including for the last
			// window.
			_focusRestorer.OnWindowDestroyed(window);
		}

		/// <summary>
		/// Called by <see cref="WindowInfo"/> when its parent window has been opened and is
		/// visible for the first time.
		/// </summary>
		/// <param name="window">
		/// The window that was opened.
		/// </param>
		/// <param name="handle">
		/// The windows handle.
		/// </param>
		internal void OnWindowShown(Window window, IntPtr handle)
		{
			// Synchronize the theme of the window with the window that has opened it.
			SynchronizeWindowThemeWithOwner(window);

			// Update the theme manager instance to account for this window being added
			_themeManager.OnWindowShown();
			// The same event arguments object is passed to focus setup and to the redirection
			// setup below.
			WindowLoadedEventArgs e = new WindowLoadedEventArgs(window, handle);

			// Setup focus restoration for all windows
			_focusRestorer.OnWindowLoaded(e);
			// Owned and unowned windows get different redirection: top-level windows get mouse
			// suppression, owned ones get Alt redirection.
			if (e.Window.Owner == null)
			{
				// Windows without an owner get mouse activation suppression and command
				// redirection.
				MouseActivationSuppressor.SetupSuppression(e.Window);
				// Mouse suppression is applied even when command integration is off; only command
				// redirection depends on the flag.
				if (GetIsCommandIntegrated(e.Window))
				{
					CommandRedirector.SetupRedirection(e.Window);
				}
			}
			else
			{
				// Alt redirection is only set up for windows that have an owner.
				if (GetIsCommandIntegrated(e.Window))
				{
					AltRedirection.SetupAltRedirection(e.Window);
				}
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection of presentation sources.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through the collection.
		/// </returns>
		/// <remarks>
		/// Presentation sources that have already been disposed are skipped.
		/// </remarks>
		private static IEnumerable<PresentationSource> GetCurrentSourceIterator()
		{
			// CurrentSources can include sources that are already disposed, so those are filtered
			// out here.
			IEnumerable<PresentationSource> sources = PresentationSource.CurrentSources.Cast<PresentationSource>();
			foreach (PresentationSource source in sources)
			{
				if (source.IsDisposed == false)
				{
					yield return source;
				}
			}
		}

		/// <summary>
		/// Gets the equivalent application theme for the specified theme.
		/// </summary>
		/// <param name="theme">
		/// The theme for which we are returning the equivalent application theme for.
		/// </param>
		/// <returns>
		/// The application theme that the specified theme is closest to.
		/// </returns>
		private static ApplicationTheme GetEquivalentApplicationTheme(Theme theme)
		{
			// Every base theme other than Light, including any added later, maps to Dark.
			if (theme.BaseTheme == BaseTheme.Light)
			{
				return ApplicationTheme.Light;
			}
			else 
			{
				return ApplicationTheme.Dark;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the specified window is a main window type.
		/// </summary>
		/// <param name="window">
		/// The window to test.
		/// </param>
		/// <returns>
		/// True if the <paramref name="window"/> is a main window type; otherwise, false.
		/// </returns>
		private static bool GetIsMainWindowType(Window window)
		{
			return _isMainWindowType.GetValue(window);
		}

		/// <summary>
		/// Gets the menu that is associated with the main window in this environment.
		/// </summary>
		/// <param name="window">
		/// The window to retrieve the main menu for.
		/// </param>
		/// <returns>
		/// This is not the same as MainWindow.Menu, it is the value that was stored using the
		/// <see cref="SetMainMenu"/> attached property.
		/// </returns>
		private static Menu GetMainMenu(Window window)
		{
			return _mainMenu.GetValue(window);
		}

		/// <summary>
		/// Performs the initialisation routine for this environment.
		/// </summary>
		private static void Initialise()
		{
			// These defaults change behaviour for the whole process, not only for windows in this
			// environment.
			HwndSource.DefaultAcquireHwndFocusInMenuMode = false;
			Keyboard.DefaultRestoreFocusMode = RestoreFocusMode.None;
			MenuMode.SetupMenuModeForType<ToolBar>();
		}

		/// <summary>
		/// Called by WPF when a context menu gets opened on any object, this will show the
		/// flyout associated with that object instead, if it has one.
		/// </summary>
		/// <param name="sender">
		/// The object that raised this event.
		/// </param>
		/// <param name="e">
		/// Information about the event.
		/// </param>
		private static void OnContextMenuOpening(object sender, RoutedEventArgs e)
		{
			FrameworkElement element;
			// Only FrameworkElement senders are checked, so content elements reach this handler
			// and are left unhandled.
			if ((element = sender as FrameworkElement) != null)
			{
				RsFlyoutBase flyout = UIContext.GetFlyout(element);
				if (flyout != null)
				{
					UIContext.ShowContextFlyout(element, flyout);
					// Marking the event handled stops WPF from also opening the standard context
					// menu.
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Called when the attached <see cref="RequestedThemeProperty"/> dependency property has
		/// been changed.
		/// </summary>
		/// <param name="source">
		/// The object that has the property applied.
		/// </param>
		/// <param name="oldTheme">
		/// The old theme that was applied to the target visual before the change.
		/// </param>
		/// <param name="newTheme">
		/// The new theme that should be applied to the target visual.
		/// </param>
		private static void OnRequestedThemeChanged(
			DependencyObject source,
			Theme oldTheme,
			Theme newTheme)
		{
			// Theme changes made before any environment exists are ignored, and are not replayed
			// later.
			if (Current != null)
			{
				Window window;
				// A window whose theme is cleared goes back to the environment theme instead of
				// having it removed, so it keeps matching the other windows.
				if ((window = source as Window) != null && newTheme == null)
				{
					// If it is a window and the requested theme has been cleared restore the
					// theme styles that were originally applied so all windows are in sync.
					UI.Shell.Theming.AttachedThemeProperties.SetCurrentBaseTheme(
						window,
						Current.CurrentTheme.BaseTheme);
					_actualTheme.SetValue(window, Current.CurrentTheme);
					// Only the engine theme is cleared; merged theme style resources are left in
					// the window's resources.
					RsApplicationThemeEngine.ClearTheme(window.Resources);
				}
				else
				{
					Current.OnRequestedThemeChanged(source, newTheme);
				}
			}
		}

		/// <summary>
		/// Gets the equivalent application theme for this environment.
		/// </summary>
		/// <returns>
		/// The application theme that this environments theme is closest to.
		/// </returns>
		private ApplicationTheme GetEquivalentApplicationTheme()
		{
			return GetEquivalentApplicationTheme(this.CurrentTheme);
		}

		/// <summary>
		/// Called when the attached <see cref="RequestedThemeProperty"/> dependency property has
		/// been changed.
		/// </summary>
		/// <param name="source">
		/// The object that has the property applied.
		/// </param>
		/// <param name="newTheme">
		/// The new theme that should be applied to the target visual.
		/// </param>
		private void OnRequestedThemeChanged(DependencyObject source, Theme newTheme)
		{
			// For non-window elements, null removes the local base and actual theme, so they
			// inherit from the parent again.
			if (newTheme == null)
			{
				AttachedThemeProperties.ClearCurrentBaseTheme(source);
				_actualTheme.ClearValue(source);
			}
			else
			{
				AttachedThemeProperties.SetCurrentBaseTheme(source, newTheme.BaseTheme);
				_actualTheme.SetValue(source, newTheme);
			}

			FrameworkElement element;
			if ((element = source as FrameworkElement) != null)
			{
				if (newTheme == null)
				{
					_themeManager.RemoveThemeResources(element.Resources);
					RsApplicationThemeEngine.ClearTheme(element.Resources);
				}
				else
				{
					// Styles are merged before the engine theme is set, so both sit in the
					// element's own resources.
					_themeManager.MergeThemeStyleResources(element.Resources, newTheme);
					this.SyncThemingEngine(
						GetEquivalentApplicationTheme(newTheme),
						element.Resources);
				}
			}
		}

		/// <summary>
		/// Called when the current <see cref="Theme"/> gets changed.
		/// </summary>
		/// <param name="sender">
		/// The object that raised this event.
		/// </param>
		/// <param name="e">
		/// Information about the event.
		/// </param>
		private void OnThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			// The engine is synced first, at application level, before the windows are updated.
			this.SyncThemingEngine();

			Application app = System.Windows.Application.Current;
			if (app != null)
			{
				_themeManager.MergeThemeStyleResources(app.Resources, this.CurrentTheme);
				foreach (Window window in this.Windows)
				{
					// Windows that have their own requested theme are skipped, so a per-window
					// theme survives a global theme change.
					if (UIEnvironment.GetRequestedTheme(window) == null)
					{
						// With an Application, window-level theme copies are removed so the window
						// picks up the app-wide resources merged above.
						_themeManager.RemoveThemeResources(window.Resources);
						AttachedThemeProperties.SetCurrentBaseTheme(window, this.CurrentTheme.BaseTheme);
						_actualTheme.SetValue(window, this.CurrentTheme);
					}
				}
			}
			else
			{
				// Running inside command line mode most likely
				foreach (Window window in this.Windows)
				{
					if (UIEnvironment.GetRequestedTheme(window) == null)
					{
						// Without an Application, each window holds its own copy of the theme
						// resources.
						_themeManager.MergeThemeStyleResources(window.Resources, this.CurrentTheme);
						AttachedThemeProperties.SetCurrentBaseTheme(window, this.CurrentTheme.BaseTheme);
						_actualTheme.SetValue(window, this.CurrentTheme);
					}
				}
			}

			// Subscribers are notified last, after every window already shows the new theme.
			ThemeChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Synchronises the application theme engine with the current theme of the UI
		/// environment.
		/// </summary>
		private void SyncThemingEngine()
		{
			Application app = System.Windows.Application.Current;
			if (app != null)
			{
				this.SyncThemingEngine(this.GetEquivalentApplicationTheme(), app.Resources);
			}
		}

		/// <summary>
		/// Applies the specified application theme to the specified resource dictionary
		/// through the application theme engine.
		/// </summary>
		/// <param name="theme">
		/// The application theme that should be applied.
		/// </param>
		/// <param name="target">
		/// The target resource dictionary where the styled is applied to.
		/// </param>
		private void SyncThemingEngine(
			ApplicationTheme theme, ResourceDictionary target)
		{
			// The flag is inverted: only theming framework controls means the engine's "only
			// supported controls" argument is false.
			bool onlyThemeSupportedControls = !this.OnlyThemeEditorFrameworkControls;
			RsApplicationThemeEngine.SetTheme(
				target, theme, onlyThemeSupportedControls);
		}
		#endregion

		#region Nested Types
		/// <summary>
		/// Represents a single <see cref="Dispatcher"/> instance.
		/// </summary>
		private class BackgroundDispatcher
		{
			#region Constructors
			/// <summary>
			/// Initialises a new instance of the <see cref="BackgroundDispatcher"/> class
			/// using the specified name.
			/// </summary>
			/// <param name="name">
			/// The name of this background dispatcher.
			/// </param>
			public BackgroundDispatcher(string name)
			{
				this.Name = name;
				this.CreateDispatcher();
			}
			#endregion

			#region Properties
			/// <summary>
			/// Gets the dispatcher that this object represents.
			/// </summary>
			public Dispatcher Dispatcher { get; private set; }

			/// <summary>
			/// Gets the name of this dispatcher.
			/// </summary>
			public string Name { get; }
			#endregion

			#region Methods
			/// <summary>
			/// Creates the dispatcher by starting up a background thread.
			/// </summary>
			private void CreateDispatcher()
			{
				Thread thread = this.CreateDispatcherThread();
				this.StartDispatcherThread(thread);
				this.HookEvents();
			}

			/// <summary>
			/// Creates the dispatcher thread with the correct parameters.
			/// </summary>
			/// <returns>
			/// The background thread for this dispatcher.
			/// </returns>
			private Thread CreateDispatcherThread()
			{
				Thread thread = new Thread(this.ThreadProc);
				thread.IsBackground = true;
				// A new thread does not take the creating thread's culture here, so it is copied
				// so formatting matches the UI thread.
				thread.CurrentCulture = CultureInfo.CurrentCulture;
				thread.CurrentUICulture = CultureInfo.CurrentUICulture;
				thread.Name = this.Name;
				// WPF dispatchers and controls need an STA thread, and the apartment state must be
				// set before Start.
				thread.SetApartmentState(ApartmentState.STA);
				return thread;
			}

			/// <summary>
			/// Hooks up the application exit event and the dispatcher shutdown event so that
			/// the background thread is shut down together with the application.
			/// </summary>
			private void HookEvents()
			{
				Application app = System.Windows.Application.Current;
				if (app != null)
				{
					app.Exit += this.OnApplicationExit;
				}

				// This hooks the creating thread's dispatcher, normally the UI thread, not the
				// background one.
				Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
				if (dispatcher != null)
				{
					dispatcher.ShutdownStarted += this.OnDispatcherShutdownStarted;
				}
			}

			/// <summary>
			/// Called when the <see cref="System.Windows.Application"/> exits, we need to
			/// shutdown this background thread as well.
			/// </summary>
			/// <param name="sender">
			/// The object that sent this event.
			/// </param>
			/// <param name="e">
			/// The event arguments that describe the event.
			/// </param>
			private void OnApplicationExit(object sender, ExitEventArgs e)
			{
				if (this.Dispatcher != null)
				{
					this.Dispatcher.InvokeShutdown();
				}

				this.UnhookEvents();
			}

			/// <summary>
			/// Called when the dispatcher for the application is starting to shutdown, we
			/// need to shutdown this background thread as well.
			/// </summary>
			/// <param name="sender">
			/// The object that should use this event.
			/// </param>
			/// <param name="e">
			/// The event arguments for this event.
			/// </param>
			private void OnDispatcherShutdownStarted(object sender, EventArgs e)
			{
				if (this.Dispatcher != null)
				{
					this.Dispatcher.InvokeShutdown();
				}

				this.UnhookEvents();
			}

			/// <summary>
			/// Starts the thread passed in and waits until the <see cref="Dispatcher"/> for
			/// the background thread has been created.
			/// </summary>
			/// <param name="thread">
			/// The background thread to start up and initialise the dispatcher for.
			/// </param>
			private void StartDispatcherThread(Thread thread)
			{
				ManualResetEvent handle = new ManualResetEvent(false);
				thread.Start(handle);
				// Blocks until ThreadProc has published its Dispatcher, so the property is not
				// null when the constructor returns.
				handle.WaitOne();
			}

			/// <summary>
			/// The method that is executed on the background thread for getting the
			/// <see cref="Dispatcher"/> created and starting its main loop for the back
			/// ground thread.
			/// </summary>
			/// <param name="arg">
			/// The threading parameters that were passed in.
			/// </param>
			private void ThreadProc(object arg)
			{
				// Dispatcher must be assigned before Set, because the waiting thread reads it
				// right after WaitOne returns.
				this.Dispatcher = Dispatcher.CurrentDispatcher;
				(arg as ManualResetEvent).Set();
				// Blocks until InvokeShutdown is called, then clears the property so the shutdown
				// handlers skip it.
				Dispatcher.Run();
				this.Dispatcher = null;
			}

			/// <summary>
			/// Unhooks all of the hooked events in <see cref="HookEvents"/>.
			/// </summary>
			private void UnhookEvents()
			{
				Application app = System.Windows.Application.Current;
				if (app != null)
				{
					app.Exit -= this.OnApplicationExit;
				}

				// Assumed to run on the thread that hooked the events; on another thread
				// CurrentDispatcher gives a different dispatcher.
				Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
				if (dispatcher != null)
				{
					dispatcher.ShutdownStarted -= this.OnDispatcherShutdownStarted;
				}
			}
			#endregion
		}

		/// <summary>
		/// A private class that represents a collection of window that can be used within the
		/// <see cref="UIEnvironment"/> class.
		/// </summary>
		private class WindowCollection
		{
			#region Fields
			/// <summary>
			/// The list of windows that this collection represents. This is stored as weak
			/// references so the garbage collector can remove the windows.
			/// </summary>
			private readonly List<WeakReference<Window>> _windows;
			#endregion

			#region Constructors
			/// <summary>
			/// Initializes a new instance of the <see cref="WindowCollection"/> class.
			/// </summary>
			public WindowCollection()
			{
				_windows = new List<WeakReference<Window>>();
			}
			#endregion

			#region Methods
			/// <summary>
			/// Adds the specified window to this collection.
			/// </summary>
			/// <param name="window">
			/// The window to add to this collection.
			/// </param>
			public void Add(Window window)
			{
				_windows.Add(new WeakReference<Window>(window));
			}

			/// <summary>
			/// Gets the currently active window within this collection.
			/// </summary>
			/// <returns>
			/// The window that is currently active.
			/// </returns>
			public Window GetActiveWindow()
			{
				// Returns the first live window that is active, or null when none is active.
				return this.GetLivingWindows().FirstOrDefault(w => w.IsActive);
			}

			/// <summary>
			/// Gets the main window within this collection.
			/// </summary>
			/// <returns>
			/// The collections main window.
			/// </returns>
			public Window GetMainWindow()
			{
				Window[] windows = this.GetLivingWindows();
				if (windows.Length == 0)
				{
					// With no tracked windows, it falls back to the application's main window,
					// which may be null.
					return System.Windows.Application.Current?.MainWindow;
				}

				// A window of the main-window type is preferred; otherwise the first window added
				// that is still alive is used.
				return windows.FirstOrDefault(UIEnvironment.GetIsMainWindowType) ??
					windows[0];
			}

			/// <summary>
			/// Gets a collection of windows that are still alive.
			/// </summary>
			/// <returns>
			/// The collection of windows that are still alive.
			/// </returns>
			public IReadOnlyCollection<Window> GetWindows()
			{
				return new List<Window>(this.GetLivingWindows()).AsReadOnly();
			}

			/// <summary>
			/// Removes the specified window from this collection automatically purging dead
			/// weak references.
			/// </summary>
			/// <param name="window">
			/// The window to remove from this collection.
			/// </param>
			/// <returns>
			/// The number of active windows.
			/// </returns>
			public int Remove(Window window)
			{
				for (int i = 0; i < _windows.Count; i++)
				{
					Window current;
					// Only the first matching entry is removed, so a window added twice keeps its
					// second entry.
					if (_windows[i].TryGetTarget(out current) && window == current)
					{
						_windows.RemoveAt(i);
						break;
					}
				}

				// Get the living windows left in this collection to actually remove any
				// dead weak references.
				return this.GetLivingWindows().Length;
			}

			/// <summary>
			/// Gets the windows that are still alive and purges any dead weak references in
			/// the collection.
			/// </summary>
			/// <returns>
			/// An array containing the windows that are still alive.
			/// </returns>
			private Window[] GetLivingWindows()
			{
				// Get a list of indices that were not resolvable and then remove them from the
				// last one to the first one so the remaining indices stay valid.
				int count = _windows.Count;
				List<int> indicies = new List<int>(count);
				// The 25 is only the starting capacity; the list grows beyond it.
				List<Window> windows = new List<Window>(25);
				for (int i = 0; i < count; i++)
				{
					Window window;
					if (_windows[i].TryGetTarget(out window))
					{
						windows.Add(window);
					}
					else
					{
						indicies.Add(i);
					}
				}

				if (indicies.Count > 0)
				{
					// Removing from the highest index down keeps the lower indices valid; for dead
					// entries at 1 and 3, 3 goes first, then 1.
					for (int i = indicies.Count - 1; i >= 0; i--)
					{
						_windows.RemoveAt(indicies[i]);
					}
				}

				return windows.ToArray();
			}
			#endregion
		}
		#endregion
	}
}
