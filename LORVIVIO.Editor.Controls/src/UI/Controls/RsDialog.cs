using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a control whose content is shown inside a modal dialog window together with
    /// a set of options the user can choose from.
    /// </summary>
    [TemplatePart(Name = "PART_OptionsControl", Type = typeof(ItemsControl))]
    public class RsDialog : ContentControl
    {
        /// <summary>
        /// The backing store for the <see cref="CompositeOptions"/> property.
        /// 
        /// This property is read-only.
        /// </summary>
        public static readonly DependencyProperty CompositeOptionsProperty;
        /// <summary>
        /// The backing store for the <see cref="Options"/> property.
        /// 
        /// This property is read-only.
        /// </summary>
        public static readonly DependencyProperty OptionsProperty;
        /// <summary>
        /// The backing store for the <see cref="OverlayVisibility"/> property.
        /// 
        /// This property is read-only.
        /// </summary>
        public static readonly DependencyProperty OverlayVisibilityProperty;

        /// <summary>
        /// The default text used for the automatic cancel option.
        /// </summary>
        private const string CancelTextDefault = "Cancel";

        /// <summary>
        /// The name of the part that represents the content control.
        /// </summary>
        private const string ContentControlsPartName = "PART_ContentControl";

        /// <summary>
        /// The name of the part that represents the items control for the dialog options.
        /// </summary>
        private const string OptionControlsPartName = "PART_OptionsControl";

        /// <summary>
        /// The private reference to the dependency property object that represents the
        /// <see cref="CompositeOptions"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsDialog, IList> _compositeOptions;

        /// <summary>
        /// The private reference to the dependency property object that represents the
        /// <see cref="Options"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsDialog, Collection<DialogOptionBase>> _options;

        /// <summary>
        /// The private reference to the dependency property object that represents the
        /// <see cref="OverlayVisibility"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsDialog, Visibility> _overlayVisibility;

        /// <summary>
        /// The <see cref="DispatcherTimer"/> that is being used to track when to execute the
        /// auto execute dialog options.
        /// </summary>
        private AutoExecuteTimer _autoExecuteTimer;

        /// <summary>
        /// A value indicating whether the cancel option should be set to a default option.
        /// </summary>
        private bool _cancelByDefault;

        /// <summary>
        /// The amount of time the cancel option should count down from before cancelling.
        /// </summary>
        private TimeSpan _cancelCountdown;

        /// <summary>
        /// The option that is to be executed by default.
        /// </summary>
        private DialogOptionBase _defaultOption;

        /// <summary>
        /// The reference counting representing the number of executing dialog options.
        /// </summary>
        private int _executionCount;

        #region Constructors
        /// <summary>
        /// Initializes static members of the
        /// <see cref="RsDialog"/> class.
        /// </summary>
        static RsDialog()
        {
            _compositeOptions.Initialise("CompositeOptions", PropertyOptions.ReadOnly);
            CompositeOptionsProperty = _compositeOptions.Property;
            _options.Initialise("Options", PropertyOptions.ReadOnly);
            OptionsProperty = _options.Property;
            _overlayVisibility.Initialise(
                "OverlayVisibility", VisibilityBoxes.Collapsed, PropertyOptions.ReadOnly);
            OverlayVisibilityProperty = _overlayVisibility.Property;
            // The default style is looked up by this type, which the PART_ContentControl and
            // PART_OptionsControl template parts depend on.
            DefaultStyleKeyProperty.OverrideDefaultValue<RsDialog>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDialog"/> class.
        /// </summary>
        public RsDialog()
        {
            // The collection is created once per instance and the property setter is private, so
            // callers can only add options to it and never replace it.
            Options = new Collection<DialogOptionBase>();

            CanCancel = true;
            CancelText = CancelTextDefault;
            // NaN here means that no size has been set. The width and height are then taken from
            // the owner's fallback values, or, when there is no owner, the window sizes itself.
            WindowHeight = Double.NaN;
            WindowWidth = Double.NaN;
            // Infinity leaves the window with no upper size limit until a maximum is set.
            WindowMaxHeight = Double.PositiveInfinity;
            WindowMaxWidth = Double.PositiveInfinity;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            ModalHandling = ModalBehaviour.ReturnToActivePrior;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the dialog can be cancelled by pressing the 'X',
        /// (close) button.
        /// </summary>
        public bool CanCancel { get; set; }

        /// <summary>
        /// Gets or sets the text that is applied to the 'Cancel' button.
        /// </summary>
        public string CancelText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the window is allowed to be resized.
        /// </summary>
        public bool CanResize { get; set; }

        /// <summary>
        /// Gets the list of composite options for this dialog where the complete collection of
        /// the user's options and the auto generated 'Cancel' option is contained.
        /// </summary>
        public IList CompositeOptions
        {
            get { return _compositeOptions.GetValue(this); }
            private set { _compositeOptions.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the context that the dialog title should include (this will get
        /// prefixed with the title).
        /// </summary>
        public string Context { get; set; }

        /// <summary>
        /// Gets a value indicating whether the dialog is currently executing the action on one
        /// of its options.
        /// </summary>
        public bool IsExecutingOption
        {
            get { return _executionCount > 0; }
        }

        /// <summary>
        /// Gets or sets a value indicating the way the owner window is chosen to be the modal
        /// parent of the new window that will be created.
        /// </summary>
        public ModalBehaviour ModalHandling { get; set; }

        /// <summary>
        /// Gets the collection of options that this dialog can execute.
        /// </summary>
        public Collection<DialogOptionBase> Options
        {
            get { return _options.GetValue(this); }
            private set { _options.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the visibility state of the overlay background that is used to prevent input to
        /// the content while one of the options are executing.
        /// </summary>
        public Visibility OverlayVisibility
        {
            get { return _overlayVisibility.GetValue(this); }
            private set { _overlayVisibility.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the size of the dialog should be set to
        /// automatic by the WPF shell.
        /// </summary>
        /// <remarks>
        /// By default this property is set to <c>false</c>.
        /// </remarks>
        public bool SizeWindowToContent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the topmost flag on the window should be
        /// used.
        /// </summary>
        public bool TopMost { get; set; }

        /// <summary>
        /// Gets or sets the height for the dialog window.
        /// </summary>
        public double WindowHeight { get; set; }

        /// <summary>
        /// Gets or sets an object that handles the invocation of the context help when it is
        /// requested.
        /// </summary>
        public WindowContextHelpHandler WindowHelpHandler { get; set; }

        /// <summary>
        /// Gets or sets the maximum height for the dialog window.
        /// </summary>
        public double WindowMaxHeight { get; set; }

        /// <summary>
        /// Gets or sets the maximum width for the dialog window.
        /// </summary>
        public double WindowMaxWidth { get; set; }

        /// <summary>
        /// Gets or sets the minimum height for the dialog window.
        /// </summary>
        public double WindowMinHeight { get; set; }

        /// <summary>
        /// Gets or sets the minimum width for the dialog window.
        /// </summary>
        public double WindowMinWidth { get; set; }

        /// <summary>
        /// Gets or sets the width for the dialog window.
        /// </summary>
        public double WindowWidth { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Adds the specified dialog option to the <see cref="Options"/> collection.
        /// </summary>
        /// <param name="option">
        /// The dialog option.
        /// </param>
        public void Add(DialogOptionBase option)
        {
            Options.Add(option);
        }

        /// <summary>
        /// Adds a collection of dialog options to the <see cref="Options"/> collection.
        /// </summary>
        /// <param name="options">
        /// A collection of dialog options.
        /// </param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Release")]
        public void Add(DialogOptionBase[] options)
        {
            foreach (DialogOptionBase option in options)
            {
                Options.Add(option);
            }
        }

        /// <summary>
        /// Creates an option that is identified by the specified text and executes the
        /// specified action when the option is clicked.
        /// </summary>
        /// <param name="text">
        /// The text that identifies the option.
        /// </param>
        /// <param name="action">
        /// The action that is to be executed.
        /// </param>
        public void Add(string text, Func<bool?> action)
        {
            Options.Add(new SimpleDialogOption(text, action));
        }

        /// <summary>
        /// Creates an async option that is identified by the specified text and executes the
        /// specified action when the option is clicked.
        /// </summary>
        /// <param name="text">
        /// The text that identifies the async option.
        /// </param>
        /// <param name="action">
        /// The async action that is to be executed.
        /// </param>
        public void Add(string text, Func<Task<bool?>> action)
        {
            Options.Add(new SimpleDialogAsyncOption(text, action));
        }

        /// <summary>
        /// Creates an option that is identified by the specified text and executes the
        /// specified action when the option is clicked with the specified countdown attached.
        /// </summary>
        /// <param name="text">
        /// The text that identifies the option.
        /// </param>
        /// <param name="action">
        /// The action that is to be executed.
        /// </param>
        /// <param name="countdown">
        /// The <see cref="TimeSpan"/> that specifies the amount of time available to the option
        /// being executed.
        /// </param>
        public void Add(string text, Func<bool?> action, TimeSpan countdown)
        {
            Options.Add(new SimpleDialogOption(text, countdown, action));
        }

        /// <summary>
        /// Creates an async option that is identified by the specified text and executes the
        /// specified action when the option is clicked with the specified countdown attached.
        /// </summary>
        /// <param name="text">
        /// The text that identifies the option.
        /// </param>
        /// <param name="action">
        /// The async action that is to be executed.
        /// </param>
        /// <param name="countdown">
        /// The <see cref="TimeSpan"/> that specifies the amount of time available to the option
        /// being executed.
        /// </param>
        public void Add(string text, Func<Task<bool?>> action, TimeSpan countdown)
        {
            Options.Add(new SimpleDialogAsyncOption(text, countdown, action));
        }

        /// <summary>
        /// Specifies that the automatic cancelling option should be used as the default option
        /// without a countdown.
        /// </summary>
        public void SetCancelAsDefaultOption()
        {
            SetCancelAsDefaultOption(TimeSpan.Zero);
        }

        /// <summary>
        /// Specifies that the automatic cancelling option after the specified period of time
        /// should be used as the default option to execute (this will override
        /// <see cref="SetDefaultOption"/>).
        /// </summary>
        /// <param name="countdown">
        /// The span of time to wait before executing the option.
        /// </param>
        public void SetCancelAsDefaultOption(TimeSpan countdown)
        {
            _cancelByDefault = true;
            _cancelCountdown = countdown;
            // Clearing the explicit default means the cancel option is the only one chosen because
            // of a setting. An option that has a countdown can still take the default flag if it
            // comes after the cancel option in the list.
            _defaultOption = null;
        }

        /// <summary>
        /// Specifies the option that should be used as the default option of the dialog.
        /// </summary>
        /// <param name="option">
        /// The option that is to be the default option.
        /// </param>
        public void SetDefaultOption(DialogOptionBase option)
        {
            _defaultOption = option;
            // Choosing an explicit default removes the cancel countdown, so the generated cancel
            // option no longer runs by itself.
            _cancelCountdown = TimeSpan.Zero;
            _cancelByDefault = false;
        }

        /// <summary>
        /// Display the window modally, with the owner determined by the current
        /// <see cref="ModalHandling"/> state.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the user dismissed the dialog by selecting the OK option; otherwise,
        /// <c>false</c>.
        /// </returns>
        public bool Show()
        {
            return ShowCore(GetOwnerConfig());
        }

        /// <summary>
        /// Display the window modally, in the context of the specified <see cref="Window"/>.
        /// </summary>
        /// <param name="owner">
        /// The <see cref="Window"/> instance to use as the dialog owner.
        /// </param>
        /// <returns>
        /// <c>true</c> if the user dismissed the dialog by selecting the OK option; otherwise,
        /// <c>false</c>.
        /// </returns>
        public bool Show(Window owner)
        {
            return ShowCore(GetOwnerConfig(owner));
        }

        /// <summary>
        /// Display the window modally, in the context of the window with the specified native
        /// handle.
        /// </summary>
        /// <param name="owner">
        /// The native handle that represents a window instance that should be used as the dialog
        /// owner.
        /// </param>
        /// <returns>
        /// <c>true</c> if the user dismissed the dialog by selecting the OK option; otherwise,
        /// <c>false</c>.
        /// </returns>
        public bool Show(IntPtr owner)
        {
            return ShowCore(GetOwnerConfig(owner));
        }
        #endregion

        /// <summary>
        /// Increments the execution count and mark the window from closing while the
        /// option is executing.
        /// </summary>
        /// <returns>
        /// A <see cref="IDisposable"/> object that decrements the counter when disposed.
        /// </returns>
        internal IDisposable CreateExecutionScope()
        {
            return new ExecutionScope(this);
        }

        /// <summary>
        /// Determines whether the root visual of the specified presentation source can act as
        /// the default owner of a dialog window.
        /// </summary>
        /// <param name="source">
        /// The source to check.
        /// </param>
        /// <returns>
        /// <c>true</c> if the root of the presentation source can be an owner; otherwise,
        /// <c>false</c>.
        /// </returns>
        private static bool CanRootVisualBeDialogOwner(PresentationSource source)
        {
            return CanWindowBeDialogOwner(source.RootVisual as Window);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Window"/> can act as the owner for a
        /// newly created dialog window.
        /// </summary>
        /// <param name="window">
        /// The window to determine whether it can be the owner for a dialog.
        /// </param>
        /// <returns>
        /// <c>true</c> if the <see cref="Window"/> can be used as the owner window for a dialog;
        /// otherwise, <c>false</c>.
        /// </returns>
        private static bool CanWindowBeDialogOwner(Window window)
        {
            if (window == null)
            {
                return false;
            }

            // Only a window that has a native handle and is visible can be the owner.
            IntPtr dialogOwner = NativeMethods.GetHandle(window);
            // A window that has not been shown yet has no handle, and a hidden window would make a
            // modal dialog impossible to see. Neither of these is accepted as an owner.
            return dialogOwner != IntPtr.Zero &&
                   NativeMethods.IsWindowVisible(dialogOwner);
        }

        /// <summary>
        /// Determines the owner window which would be used by default for dialogs.
        /// </summary>
        /// <returns>
        /// The window that will be used as default owner for dialogs; or <c>null</c> if none
        /// could be found.
        /// </returns>
        private static Window DetermineWindowOwner()
        {
            Window owner = TryDetermineWindowOwner();
            // The focused window is tried first, then the main window of the environment, and
            // finally any visible WPF root window.
            return owner != null ? owner : GetFallbackWindowOwner();
        }

        /// <summary>
        /// Determines the owner window which would be used by default for dialogs.
        /// </summary>
        /// <param name="environment">
        /// The object that represents the global UI environment for the process such as the UI
        /// framework that is currently being used, the main window, etc.
        /// </param>
        /// <returns>
        /// The window that will be used as default owner for dialogs.
        /// </returns>
        private static Window DetermineWindowOwner(UIEnvironment environment)
        {
            return CanWindowBeDialogOwner(environment.MainWindow) ?
                environment.MainWindow : null;
        }

        /// <summary>
        /// Gets a window that is currently active in the WPF environment.
        /// </summary>
        /// <returns>
        /// The window that is currently active in the WPF environment; or <c>null</c> if nothing
        /// is currently active.
        /// </returns>
        private static Window GetFallbackWindowOwner()
        {
            IEnumerable<PresentationSource> sources = UIEnvironment.GetCurrentSources();
            foreach (PresentationSource source in sources)
            {
                if (CanRootVisualBeDialogOwner(source))
                {
                    // This cast is safe because CanRootVisualBeDialogOwner has just confirmed that
                    // the root is a Window.
                    return (Window)source.RootVisual;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines which window is currently being activated by the keyboard.
        /// </summary>
        /// <returns>
        /// The window that is currently being activated by the keyboard; or null otherwise.
        /// </returns>
        private static Window GetKeyboardFocusedWindow()
        {
            DependencyObject focusedElement = Keyboard.FocusedElement as DependencyObject;
            return GetKeyboardFocusedWindow(focusedElement);
        }

        /// <summary>
        /// Gets the <see cref="Window" /> that a dependency object is inside of, or that is the
        /// dependency object itself.
        /// </summary>
        /// <param name="element">
        /// The element whose parent window is being returned.
        /// </param>
        /// <returns>
        /// The Windows that contains the dependency object; or null otherwise.
        /// </returns>
        private static Window GetKeyboardFocusedWindow(DependencyObject element)
        {
            return element != null ? Window.GetWindow(element) : null;
        }

        /// <summary>
        /// Determines the window which would be used by default for dialog creation owner.
        /// </summary>
        /// <returns>
        /// The window that will be used as the default owner for dialog window created. If this
        /// method returns <c>null</c> the window will try and find a suitable owner although
        /// its behaviour is unspecified.
        /// </returns>
        private static Window TryDetermineWindowOwner()
        {
            Window owner = GetKeyboardFocusedWindow();
            if (CanWindowBeDialogOwner(owner))
            {
                return owner;
            }

            UIEnvironment environment = UIEnvironment.Current;
            if (environment != null)
            {
                // When there is an environment, its main window is the last candidate considered
                // here. If it is not suitable, DetermineWindowOwner goes on to look through the
                // presentation sources.
                return DetermineWindowOwner(environment);
            }

            return null;
        }

        /// <summary>
        /// Adds the command bindings from the options to the specified window.
        /// </summary>
        /// <param name="window">
        /// The window the options' command bindings are being added to.
        /// </param>
        private void AddCommandBindingsFromTheOptions(Window window)
        {
            foreach (DialogOptionBase option in CompositeOptions)
            {
                option.Bind(window);
            }
        }

        /// <summary>
        /// Cleans up and stops the timer that times the execution of the timed option.
        /// </summary>
        private void CleanupAutoExecuteTimer()
        {
            _autoExecuteTimer?.Cleanup();
            _autoExecuteTimer = null;
        }

        /// <summary>
        /// Creates the cancel option that automatically gets generated for the dialog.
        /// </summary>
        /// <returns>
        /// The newly  cancel option that automatically gets generated for the dialog.
        /// </returns>
        private DialogOptionBase CreateCancelOption()
        {
            return new CancelDialogOption(this);
        }

        /// <summary>
        /// Creates the composite option collection. From the users options collection and the
        /// auto-generate cancel option.
        /// </summary>
        /// <returns>
        /// The newly created list of options.
        /// </returns>
        private IList CreateCompositeOptions()
        {
            if (ShouldShowCancelOption())
            {
                // A copy is made so that the generated cancel option never becomes part of the
                // user's Options collection. Calling Show more than once therefore never stacks up
                // several cancel options.
                var options = new List<DialogOptionBase>(Options);
                options.Add(CreateCancelOption());
                return options;
            }

            // Without a cancel option the live Options collection is returned itself rather than a
            // copy.
            return Options;
        }

        /// <summary>
        /// Creates the window that will be used by this content control as the dialog.
        /// </summary>
        /// <param name="config">
        /// The object that represents the configuration to use when determining the ownership
        /// of the newly created window object.
        /// </param>
        /// <returns>
        /// The window to use for this dialog.
        /// </returns>
        private RsDialogWindow CreateWindow(OwnerConfig config)
        {
            RsDialogWindow window = new RsDialogWindow
            {
                ResizeMode = DetermineResizeMode(),
                CanMaximizeWindow = false,
                CanMinimizeWindow = false,
                HideIcon = true,
                Content = this,
                ContextHelp = WindowHelpHandler,
                MaxHeight = WindowMaxHeight,
                MaxWidth = WindowMaxWidth,
                MinWidth = WindowMinWidth,
                MinHeight = WindowMinHeight,
                Width = ResolveWindowWidth(config),
                Height = ResolveWindowHeight(config),
                SizeToContent = DetermineSizeToContentValue(),
                Title = Context ?? String.Empty,
                Topmost = TopMost || config.SuggestChildIsTopMost,
                CanCloseWindowWithButton = DetermineWhetherWindowCanClose(),
                WindowStartupLocation = config.ChildStartupLocation,
                ShowInTaskbar = config.ChildAppearsInTaskBar
            };

            config.SetOwnership(window);
            return window;
        }

        /// <summary>
        /// Determines the resize mode that is to be used for the window.
        /// </summary>
        /// <returns>
        /// The <see cref="ResizeMode"/> for the window.
        /// </returns>
        private ResizeMode DetermineResizeMode()
        {
            return CanResize ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize;
        }

        /// <summary>
        /// Determines what value to use for the window's size to content property.
        /// </summary>
        /// <returns>
        /// The <see cref="SizeToContent"/> enumeration representing what the window is set to.
        /// </returns>
        private SizeToContent DetermineSizeToContentValue()
        {
            if (!SizeWindowToContent)
            {
                return SizeToContent.Manual;
            }

            return SizeToContent.WidthAndHeight;
        }

        /// <summary>
        /// Determines whether the window can be closed with the top right close (x) button.
        /// </summary>
        /// <returns>
        /// A value indicating whether the window can be closed by user interaction.
        /// </returns>
        private bool DetermineWhetherWindowCanClose()
        {
            // A dialog with no options of its own can always be closed with the close button, even
            // when CanCancel is false, so that it never becomes impossible to dismiss.
            return this.CanCancel || this.Options.Count == 0;
        }

        /// <summary>
        /// Allows the window to be closed again and hides the overlay once no option is
        /// executing.
        /// </summary>
        private void EndExecutionScope()
        {
            // The close button is not simply re-enabled. CanCancel and the option count are
            // evaluated again, so a dialog that could not be closed before the option ran stays
            // that way.
            RefreshAllowingWindowToClosing();
            OverlayVisibility = Visibility.Collapsed;
            // This asks WPF to re-query CanExecute, so that buttons disabled during execution
            // become enabled again without waiting for input.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Decrements the execution count and ends the execution scope once it reaches 0.
        /// </summary>
        private void EndSingleExecutionScope()
        {
            // The overlay and the close button are restored only when the last running option
            // finishes. For example, with two async options running, the first one to finish
            // leaves the count at 1 and the dialog stays blocked.
            _executionCount--;
            if (_executionCount == 0)
            {
                EndExecutionScope();
            }
        }

        /// <summary>
        /// Gets the default dialog option to display in this object.
        /// </summary>
        /// <returns>
        /// The default dialog option to display in this object.
        /// </returns>
        private DialogOptionBase GetDefaultOption()
        {
            // Composite options needs to be set if this is used before the dialog is shown
            for (int i = 0; i < CompositeOptions.Count; i++)
            {
                // The cast depends on every item in the composite list being a DialogOptionBase,
                // which holds because both Options and the copied list contain only that type.
                DialogOptionBase option = (DialogOptionBase)CompositeOptions[i];
                if (option.IsDefault)
                {
                    return option;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the configuration to use when setting a window's owner when needed.
        /// </summary>
        /// <returns>
        /// The configuration to use for setting the window's owner and fallback sizes.
        /// </returns>
        private OwnerConfig GetOwnerConfig()
        {
            // If the implicit owner flag is specified we don't need to determine the parent
            // window here. We just create the config with a null pointer for the native handle.
            if (HasImplicitOwner())
            {
                // A zero handle is passed on purpose here. The window is left to take the active
                // window as its owner rather than having one given to it.
                return new NativeOwnerConfig(IntPtr.Zero);
            }

            Window owner = DetermineWindowOwner();
            return owner == null ? (OwnerConfig)new NoOwnerConfig() : new WpfOwnerConfig(owner);
        }

        /// <summary>
        /// Gets the configuration to use when setting a window's owner when needed.
        /// </summary>
        /// <param name="owner">
        /// The owner of the dialog window.
        /// </param>
        /// <returns>
        /// The configuration to use for setting the window's owner and fallback sizes.
        /// </returns>
        private OwnerConfig GetOwnerConfig(Window owner)
        {
            if (owner == null)
            {
                // A null owner still honours the implicit-owner mode before falling back to having
                // no owner at all.
                if (HasImplicitOwner())
                {
                    return new NativeOwnerConfig(IntPtr.Zero);
                }

                return new NoOwnerConfig();
            }

            return new WpfOwnerConfig(owner);
        }

        /// <summary>
        /// Gets the configuration to use when setting a window's owner when needed.
        /// </summary>
        /// <param name="owner">
        /// The native handle that represents the owner window of the dialog window.
        /// </param>
        /// <returns>
        /// The configuration to use for setting the window's owner and fallback sizes.
        /// </returns>
        private OwnerConfig GetOwnerConfig(IntPtr owner)
        {
            // A zero handle with no implicit owner cannot own the window, so the dialog is shown
            // without an owner: centred on the screen, topmost, and shown in the taskbar.
            if (owner == IntPtr.Zero && !HasImplicitOwner())
            {
                return new NoOwnerConfig();
            }

            return new NativeOwnerConfig(owner);
        }

        /// <summary>
        /// Gets the dialog option that has the shortest amount of of it's AutoTimeSpan
        /// property set; this dialog option is used to when the dialog is set to auto execute a
        /// specific option after a period of time.
        /// </summary>
        /// <returns>
        /// The dialog option with the shortest AutoTimeSpan.
        /// </returns>
        private DialogOptionBase GetTimedOptionOrNull()
        {
            DialogOptionBase timedOption = null;
            foreach (DialogOptionBase option in CompositeOptions)
            {
                // A zero AutoTimeSpan means the option has no countdown. Such an option is never
                // timed, even if it is the default.
                if (option.AutoTimeSpan == TimeSpan.Zero)
                {
                    continue;
                }

                bool firstOption = timedOption == null;
                // The comparison is strict, so when two options have equal countdowns the earlier
                // one in the list is kept.
                bool shorterOption = !firstOption && option.AutoTimeSpan < timedOption.AutoTimeSpan;
                if (firstOption || shorterOption)
                {
                    timedOption = option;
                }
            }

            return timedOption;
        }

        /// <summary>
        /// Gets a value indicating whether the native owner configuration is being used to set
        /// the implicit owner of the window.
        /// </summary>
        /// <returns>
        /// A value indicating whether the implicit owner behaviour should be used.
        /// </returns>
        private bool HasImplicitOwner()
        {
            // The implicit owner is used only when the flag is present and there is also an active
            // window. Otherwise an owner is searched for explicitly.
            return ((ModalHandling & ModalBehaviour.UseActiveAsOwner) == ModalBehaviour.UseActiveAsOwner) &&
                 (NativeMethods.GetActiveWindow() != IntPtr.Zero);
        }

        /// <summary>
        /// Check if the specified option is default (as in which option will get executed
        /// when the user hits enter).
        /// </summary>
        /// <param name="option">
        /// The dialog option.
        /// </param>
        /// <returns>
        /// True if the specified option is default.
        /// </returns>
        private bool IsDefaultOption(DialogOptionBase option)
        {
            if (option.HasAutoTimeSpan || option == _defaultOption)
            {
                return true;
            }

            return _cancelByDefault && (option as CancelDialogOption) != null;
        }

        /// <summary>
        /// Determines whether the dialog to be shown should be automatically sized by WPF.
        /// </summary>
        /// <returns>
        /// A value indicating whether the dialog should be sized automatically by WPF.
        /// </returns>
        private bool IsSizeAutomatic()
        {
            return this.SizeWindowToContent;
        }

        /// <summary>
        /// Called when the dialog is loaded into the visual tree.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DialogOptionBase option = GetTimedOptionOrNull();
            if (option != null)
            {
                // The timer is started only on Loaded, which happens after CompositeOptions has
                // been set in ShowCore. If no option has a countdown, no timer is created at all.
                _autoExecuteTimer = AutoExecuteTimer.StartNew(option, this);
            }
        }

        /// <summary>
        /// Called when the dialog is removed from the visual tree.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer on Unloaded prevents an option from being executed after the
            // dialog has left the window.
            CleanupAutoExecuteTimer();
        }

        /// <summary>
        /// Refreshes the window the dialog content is being hosted in to allow the dialog to be
        /// closed by UI interaction.
        /// </summary>
        private void RefreshAllowingWindowToClosing()
        {
            RsDialogWindow window = Window.GetWindow(this) as RsDialogWindow;
            if (window != null)
            {
                window.CanCloseWindowWithButton = DetermineWhetherWindowCanClose();
            }
        }

        /// <summary>
        /// Resolves the command bindings that the window should have inherited from the specified
        /// window.
        /// </summary>
        /// <param name="window">
        /// The window any command binding should be added to.
        /// </param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "Checked")]
        private void ResolveCommandBindingsWithContent(RsDialogWindow window)
        {
            UIElement element = this.Content as UIElement;
            if (element != null)
            {
                window.CopyBindingsFrom(element);
            }
        }

        /// <summary>
        /// Resolves the height of the window that will be used to host the dialog content.
        /// </summary>
        /// <param name="config">
        /// The configuration dictating what default values will be used.
        /// </param>
        /// <returns>
        /// The height of the window that will be used to host the dialog content.
        /// </returns>
        private double ResolveWindowHeight(OwnerConfig config)
        {
            if (!ShouldUseWindowSize(this.WindowHeight))
            {
                return config.FallbackDialogHeight(this);
            }

            return this.WindowHeight;
        }

        /// <summary>
        /// Resolves the width of the window that will be used to host the dialog content.
        /// </summary>
        /// <param name="config">
        /// The configuration dictating what default values will be used.
        /// </param>
        /// <returns>
        /// The width of the window that will be used to host the dialog content.
        /// </returns>
        private double ResolveWindowWidth(OwnerConfig config)
        {
            if (!ShouldUseWindowSize(this.WindowWidth))
            {
                return config.FallbackDialogWidth(this);
            }

            return this.WindowWidth;
        }

        /// <summary>
        /// Refreshes the composite options.
        /// </summary>
        private void SetCompositeOptions()
        {
            CompositeOptions = CreateCompositeOptions();
        }

        /// <summary>
        /// Sets the default composite option.
        /// </summary>
        private void SetDefaultCompositeOption()
        {
            DialogOptionBase defaultOption = null;
            foreach (DialogOptionBase option in CompositeOptions)
            {
                // Every flag is cleared first so that repeated Show calls never leave more than
                // one option marked as the default.
                option.IsDefault = false;
                // The first option is accepted without any check, so that when nothing else
                // qualifies the first option in the list becomes the default. After that, each
                // option that qualifies replaces the one held before, so the last qualifying
                // option wins. For example, with options A, B(timed) and Cancel when cancel is the
                // default, the flag goes to Cancel, not to B.
                if (defaultOption == null || IsDefaultOption(option))
                {
                    defaultOption = option;
                }
            }

            if (defaultOption != null)
            {
                defaultOption.IsDefault = true;
            }
        }

        /// <summary>
        /// Determine whether or not to automatically generate the cancel option that will be
        /// appended to the options collection.
        /// </summary>
        /// <returns>
        /// True if the cancel option should be automatically generated; otherwise, false.
        /// </returns>
        private bool ShouldShowCancelOption()
        {
            return this.CanCancel;
        }

        /// <summary>
        /// Determines whether the specified size should be used for the window that will be used
        /// to host the dialog's content.
        /// </summary>
        /// <param name="size">
        /// The size to check against.
        /// </param>
        /// <returns>
        /// <c>true</c> if the specified size should be used for the window that will be used to
        /// host this dialogs content; otherwise, <c>false</c>.
        /// </returns>
        private bool ShouldUseWindowSize(double size)
        {
            // When SizeWindowToContent is set, the stored size is returned even if it is NaN. WPF
            // then computes the size itself and the owner's fallback size is never used.
            return this.IsSizeAutomatic() || !DoubleUtil.IsNaN(size);
        }

        /// <summary>
        /// Initiates the show of this dialog with the specified configuration.
        /// </summary>
        /// <param name="config">
        /// The object that represents the configuration to use when determining the ownership
        /// of the newly created window object.
        /// </param>
        /// <returns>
        /// <c>true</c> if the user dismissed the dialog by selecting the OK option; otherwise,
        /// <c>false</c>.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Release")]
        private bool ShowCore(OwnerConfig config)
        {
            IModalStrategy strategy = ModalStrategyFactory.GetModalStrategy(this.ModalHandling);
            // CreateWindow sets the dialog as the window's content before SetOwnership runs. It
            // also uses the owner's ActualWidth and ActualHeight for the fallback sizes, because
            // the new window has not been measured yet.
            RsDialogWindow window = CreateWindow(config);
            UIEnvironment.SynchronizeWindowThemeWithOwner(window);
            ResolveCommandBindingsWithContent(window);
            // The composite list has to be built before the default is chosen and the bindings are
            // added, because both of those steps enumerate CompositeOptions. If this call is moved
            // later, they read the list left over from an earlier Show, or a null value on the
            // first Show.
            SetCompositeOptions();
            // This must run after SetCompositeOptions so that the generated cancel option can take
            // part in the choice. If it is moved after the bindings are added, the option bindings
            // would see stale IsDefault flags.
            SetDefaultCompositeOption();
            AddCommandBindingsFromTheOptions(window);
            using (new WindowFocusManager(window, this))
            {
                // ShowDialog can return null, for example when the window is closed without a
                // dialog result being set, and null is reported as false. The focus manager is
                // disposed only after the modal loop returns, so its ContentRendered handler stays
                // attached for the whole time the window is shown.
                return strategy.ShowDialog(window) ?? false;
            }
        }

        /// <summary>
        /// Marks the dialog as being executed while also setting the window so that it cannot
        /// be closed through user interaction.
        /// </summary>
        private void StartExecutionScope()
        {
            // The counter makes overlapping scopes work: the overlay and the close lock stay in
            // place until the last scope has been disposed. Each scope must be disposed exactly
            // once, or the count never returns to zero.
            _executionCount++;
            StopWindowFromClosing();
            OverlayVisibility = Visibility.Visible;
            // This asks WPF to re-query CanExecute, so that command-bound buttons update their
            // enabled state at once and do not wait for the next input event.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Disables the window from being closed by UI interactions.
        /// </summary>
        private void StopWindowFromClosing()
        {
            RsDialogWindow window = Window.GetWindow(this) as RsDialogWindow;
            if (window != null)
            {
                window.CanCloseWindowWithButton = false;
            }
        }
        #region AutoExecuteTimer Class
        /// <summary>
        /// Represents the dispatcher timer that times the execution of the option that will
        /// be executed after a period of time.
        /// </summary>
        private class AutoExecuteTimer : DispatcherTimer
        {
            /// <summary>
            /// Represents the frequency the timer needs to tick at in milliseconds.
            /// </summary>
            private const int Frequency = 10;

            /// <summary>
            /// The reference to the dialog hosting the object being timed.
            /// </summary>
            private readonly RsDialog _dialog;

            /// <summary>
            /// The length of time to execute this option.
            /// </summary>
            private readonly TimeSpan _duration;

            /// <summary>
            /// The reference to the option being timed.
            /// </summary>
            private readonly DialogOptionBase _option;

            /// <summary>
            /// The stopwatch that times the duration that should pass before executing.
            /// </summary>
            private readonly Stopwatch _stopwatch;

            /// <summary>
            /// Initializes a new instance of the <see cref="AutoExecuteTimer"/> class.
            /// </summary>
            /// <param name="option">
            /// The option being timed.
            /// </param>
            /// <param name="dialog">
            /// The dialog hosting the specified dialog option.
            /// </param>
            public AutoExecuteTimer(DialogOptionBase option, RsDialog dialog)
            {
                _dialog = dialog;
                _duration = option.AutoTimeSpan;
                _option = option;
                // Ticks about every 10 ms keep the countdown label current. The actual firing time
                // is measured with the stopwatch, not by counting ticks.
                Interval = TimeSpan.FromMilliseconds(Frequency);
                this.Tick += OnTick;
                _stopwatch = Stopwatch.StartNew();
                // The text is updated right away so that the full countdown is shown before the
                // first tick, which comes about 10 ms later.
                UpdateOptionText();
            }

            /// <summary>
            /// Creates a new timer and starts it before returning the reference to the caller.
            /// </summary>
            /// <param name="option">
            /// The option being timed.
            /// </param>
            /// <param name="dialog">
            /// The dialog hosting the specified dialog option.
            /// </param>
            /// <returns>
            /// The newly started timer.
            /// </returns>
            public static AutoExecuteTimer StartNew(DialogOptionBase option, RsDialog dialog)
            {
                AutoExecuteTimer timer = new AutoExecuteTimer(option, dialog);
                timer.Start();
                return timer;
            }

            /// <summary>
            /// Cleans up and stops the timer that times the execution of the timed option.
            /// </summary>
            public void Cleanup()
            {
                this.Stop();
                this.Tick -= OnTick;
                _stopwatch.Stop();
            }

            /// <summary>
            /// Executes the dialog option this timer was wrapping after cleaning up the
            /// resources being used to track the execution time.
            /// </summary>
            private void ExecuteOption()
            {
                // The timer is cleaned up before the command runs, so that another tick raised
                // during a long-running or re-entrant command cannot execute the option a second
                // time.
                Cleanup();
                RoutedCommand command = _option.Command as RoutedCommand;
                if (command != null)
                {
                    // A routed command needs a target in order to find its CommandBinding, and the
                    // dialog is used as that target. Other commands are executed without a target.
                    command.Execute(null, _dialog);
                }
                else
                {
                    _option.Command.Execute(null);
                }
            }

            /// <summary>
            /// Executes the dialog option to be timed if the length of time this timer has been open
            /// for has exceeded the specified duration for the dialog option.
            /// </summary>
            private void ExecuteOptionIfDurationHasElapsed()
            {
                // The check is against the measured elapsed time rather than the number of ticks,
                // because dispatcher ticks can be delayed or merged when the UI thread is busy.
                if (_stopwatch.Elapsed >= _duration)
                {
                    ExecuteOption();
                }
            }

            /// <summary>
            /// Performs the main execution of this timer which updates the dialog options text while
            /// counting down and executes the option if enough time has passed.
            /// </summary>
            /// <param name="sender">
            /// The object that triggered this event handler.
            /// </param>
            /// <param name="e">
            /// The arguments to attach to the event.
            /// </param>
            private void OnTick(object sender, EventArgs e)
            {
                UpdateOptionText();
                ExecuteOptionIfDurationHasElapsed();
            }

            /// <summary>
            /// Updates the text displayed on the dialog option based off the remaining time.
            /// </summary>
            private void UpdateOptionText()
            {
                // The remaining time is clamped at zero, so the label never shows a negative time
                // even when a tick arrives late. For example, a 5 s countdown with 5.012 s elapsed
                // gives 0 ms rather than -12 ms.
                double remaining =
                    Math.Max((_duration - _stopwatch.Elapsed).TotalMilliseconds, 0);
                UpdateOptionText(remaining);
            }

            /// <summary>
            /// Update the text on the specified dialog option by applying the time remaining to it.
            /// </summary>
            /// <param name="remaining">
            /// The remaining time until being performed.
            /// </param>
            private void UpdateOptionText(double remaining)
            {
                _option.UpdateText(TimeSpan.FromMilliseconds(remaining));
            }
        }
        #endregion

        #region CancelDialogOption Class
        /// <summary>
        /// Represents the cancel option for a dialog; each dialog has its own cancel command
        /// that is separate from a system wide cancel command.
        /// </summary>
        private class CancelDialogOption : DialogOption
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CancelDialogOption"/> class.
            /// </summary>
            /// <param name="control">
            /// The reference back to the parent dialog this option is being added to.
            /// </param>
            public CancelDialogOption(RsDialog control)
                : base(control.CancelText, control._cancelCountdown)
            {
            }

            /// <summary>
            /// Gets a value indicating whether this dialog option is share the same behaviour as
            /// the system wide cancel command.
            /// </summary>
            internal override bool IsCancelCore
            {
                get { return true; }
            }

            /// <summary>
            /// Performs the action belonging to this item when the command attached is executed.
            /// </summary>
            /// <param name="e">
            /// The context class containing the details relating to the command execution.
            /// </param>
            /// <returns>
            /// The result of the execution which is false by default.
            /// </returns>
            protected override bool? OnExecutedOverride(IDialogOptionContext e)
            {
                // Cancelling always produces a false result. Together with the null-to-false
                // mapping in ShowCore, Show therefore returns false whenever the dialog is
                // cancelled.
                return false;
            }
        }
        #endregion

        #region ExecutionScope Class
        /// <summary>
        /// Represents the scope that the dialog is in when executing an option; when the object
        /// is disposed it leaves this scope.
        /// </summary>
        private class ExecutionScope : IDisposable
        {
            /// <summary>
            /// The dialog that entering this scope.
            /// </summary>
            private readonly RsDialog _dialog;

            /// <summary>
            /// Initializes a new instance of the <see cref="ExecutionScope"/> class.
            /// </summary>
            /// <param name="dialog">
            /// The dialog that is entering this scope.
            /// </param>
            public ExecutionScope(RsDialog dialog)
            {
                _dialog = dialog;
                dialog.StartExecutionScope();
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting
            /// unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                _dialog.EndSingleExecutionScope();
            }
        }
        #endregion

        #region OwnerConfig Class
        /// <summary>
        /// Represents a base class for the object that determines how the owner of a dialog
        /// window should be set.
        /// </summary>
        private abstract class OwnerConfig
        {
            /// <summary>
            /// When overridden in a derived class; gets a value indicating whether the dialog
            /// should appear in the Windows task bar.
            /// </summary>
            public virtual bool ChildAppearsInTaskBar
            {
                get { return false; }
            }

            /// <summary>
            /// When overridden in a derived class; gets a value that identifies the startup
            /// location of the dialog.
            /// </summary>
            public virtual WindowStartupLocation ChildStartupLocation
            {
                get { return WindowStartupLocation.CenterOwner; }
            }

            /// <summary>
            /// When overridden in a derived class; gets a value indicating whether the dialog
            /// should show above all other windows (even ones in other applications).
            /// </summary>
            public virtual bool SuggestChildIsTopMost
            {
                get { return false; }
            }

            /// <summary>
            /// When overridden in a derived class; determines what height the dialog should
            /// automatically be set to when no height has been specified.
            /// </summary>
            /// <param name="dialogSpec">
            /// The specification for the dialog.
            /// </param>
            /// <returns>
            /// The height that should be set for the dialog.
            /// </returns>
            public virtual double FallbackDialogHeight(RsDialog dialogSpec)
            {
                // NaN means that no fallback size is given, and the window is left to size itself.
                return Double.NaN;
            }

            /// <summary>
            /// When overridden in a derived class; determines what width the dialog should
            /// automatically be set to when no width has been specified.
            /// </summary>
            /// <param name="dialogSpec">
            /// The specification for the dialog.
            /// </param>
            /// <returns>
            /// The width that should be set for the dialog.
            /// </returns>
            public virtual double FallbackDialogWidth(RsDialog dialogSpec)
            {
                return Double.NaN;
            }

            /// <summary>
            /// When implemented in a derived class; sets the owner of the specified window
            /// to the specified parent.
            /// </summary>
            /// <param name="dialog">
            /// The dialog window object to be set.
            /// </param>
            public abstract void SetOwnership(RsDialogWindow dialog);
        }
        #endregion

        #region SimpleDialogAsyncOption Class
        /// <summary>
        /// Represents a simple dialog option where the action to take is specified at run time
        /// and not by deriving from the base class.
        /// </summary>
        private class SimpleDialogAsyncOption : DialogAsyncOption
        {
            /// <summary>
            /// The action that is to be executed.
            /// </summary>
            private readonly Func<Task<bool?>> _action;

            /// <summary>
            /// Initializes a new instance of the <see cref="SimpleDialogAsyncOption"/> class.
            /// </summary>
            /// <param name="text">
            /// The text that identifies the option.
            /// </param>
            /// <param name="action">
            /// The action that is to be executed.
            /// </param>
            public SimpleDialogAsyncOption(string text, Func<Task<bool?>> action)
                : base(text)
            {
                _action = action;
            }
            public SimpleDialogAsyncOption(string text, TimeSpan countdown,
                                      Func<Task<bool?>> action)
                : base(text, countdown)
            {
                _action = action;
            }

            /// <summary>
            /// Performs the action belonging to this item when the command attached is executed.
            /// </summary>
            /// <param name="e">
            /// The context class containing the details relating to the command execution.
            /// </param>
            /// <returns>
            /// The result of the execution which is performed by the action given.
            /// </returns>
            protected override Task<Nullable<bool>> OnExecutedOverride(IDialogOptionContext e)
            {
                return _action.Invoke();
            }
        }
        #endregion

        #region SimpleDialogOption Class
        /// <summary>
        /// Represents a simple dialog option where the action to take is specified at run time
        /// and not by deriving from the base class.
        /// </summary>
        private class SimpleDialogOption : DialogOption
        {
            /// <summary>
            /// The action that is to be executed.
            /// </summary>
            private readonly Func<bool?> _action;

            /// <summary>
            /// Initializes a new instance of the <see cref="SimpleDialogOption"/> class.
            /// </summary>
            /// <param name="text">
            /// The text that identifies the option.
            /// </param>
            /// <param name="action">
            /// The action that is to be executed.
            /// </param>
            public SimpleDialogOption(string text, Func<bool?> action)
                : base(text)
            {
                _action = action;
            }
            public SimpleDialogOption(string text, TimeSpan countdown, Func<bool?> action)
                : base(text, countdown)
            {
                _action = action;
            }

            /// <summary>
            /// Performs the action belonging to this item when the command attached is executed.
            /// </summary>
            /// <param name="e">
            /// The context class containing the details relating to the command execution.
            /// </param>
            /// <returns>
            /// The result of the execution which is performed by the action given.
            /// </returns>
            protected override bool? OnExecutedOverride(IDialogOptionContext e)
            {
                return _action.Invoke();
            }
        }
        #endregion

        #region WindowFocusManager Class
        /// <summary>
        /// Manages the process of focussing the appropriate element when the dialog is being shown.
        /// </summary>
        private class WindowFocusManager : IDisposable
        {
            /// <summary>
            /// The dialog we are watching for.
            /// </summary>
            private readonly RsDialog _dialog;

            /// <summary>
            /// The dialog window that will be shown by the dialog control.
            /// </summary>
            private readonly RsDialogWindow _window;

            /// <summary>
            /// Initializes a new instance of the <see cref="WindowFocusManager"/> class.
            /// </summary>
            /// <param name="window">
            /// The dialog window that is being shown.
            /// </param>
            /// <param name="dialog">
            /// The dialog that is hosted in the specified window.
            /// </param>
            public WindowFocusManager(RsDialogWindow window, RsDialog dialog)
            {
                _dialog = dialog;
                _window = window;
                // Focus can only be moved once the template parts exist, and ContentRendered is
                // the first point at which the shown window has rendered them.
                _window.ContentRendered += this.OnWindowContentRendered;
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting
            /// unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // The handler is removed so that the window does not keep this manager alive after
                // the modal loop has ended.
                _window.ContentRendered -= this.OnWindowContentRendered;
            }

            /// <summary>
            /// Makes sure that if its a selector the focused element is selected also.
            /// </summary>
            private static void MakeSureFocusedElementIsSelectedIfItem()
            {
                FrameworkElement element = Keyboard.FocusedElement as FrameworkElement;
                if (element != null && TreeNavigation.IsInItemsHost(element) && !Selector.GetIsSelected(element))
                {
                    Selector.SetIsSelected(element, true);
                }
            }

            /// <summary>
            /// Focuses the specified option.
            /// </summary>
            /// <param name="itemsControl">
            /// The items control the dialog option is part of.
            /// </param>
            /// <param name="option">
            /// The option that is to be focussed.
            /// </param>
            /// <returns>
            /// True if the specified option was focussed.
            /// </returns>
            private bool FocusOption(ItemsControl itemsControl, DialogOptionBase option)
            {
                int index = ControlExtensions.IndexFromItem(itemsControl, option);
                bool result = false;
                if (index != -1)
                {
                    // The items control receives focus only if the option is actually one of its
                    // items. An index of -1 means it is not, and nothing is focused.
                    result = itemsControl.Focus();
                }

                if (result)
                {
                    // Simulate tabbing over to the option so that the visual state indicates
                    // that the option is the current focussed item.
                    SimulateTabKeyPress(index + 1);
                }

                return result;
            }

            /// <summary>
            /// Gets the content control within the dialog.
            /// </summary>
            /// <returns>
            /// The content control within the dialog.
            /// </returns>
            private FrameworkElement GetContentControl()
            {
                return _dialog.GetTemplateChild(ContentControlsPartName) as FrameworkElement;
            }

            /// <summary>
            /// Gets the reference to the options control that is a named part of this template.
            /// </summary>
            /// <returns>
            /// The reference to the options control that is a named part of this template.
            /// </returns>
            private ItemsControl GetOptionsControl()
            {
                return _dialog.GetTemplateChild(OptionControlsPartName) as ItemsControl;
            }

            /// <summary>
            /// Moves focus to the default button which is the option that is assigned to default
            /// in the dialog options collection.
            /// </summary>
            /// <param name="itemsControl">
            /// The items control that the option buttons are attached to.
            /// </param>
            /// <returns>
            /// True if the focus could be moved to the default option; otherwise, false.
            /// </returns>
            private bool MoveFocusToDefaultButton(ItemsControl itemsControl)
            {
                DialogOptionBase defaultOption = _dialog.GetDefaultOption();
                return (defaultOption != null) && FocusOption(itemsControl, defaultOption);
            }

            /// <summary>
            /// Moves focus to the default option button of the specified items control; if no
            /// default button is found; move focus to the first focusable element.
            /// </summary>
            /// <param name="itemsControl">
            /// The items control that the option buttons are attached to.
            /// </param>
            private void MoveFocusToFirstButtonOrFocusableElement(ItemsControl itemsControl)
            {
                if (!MoveFocusToDefaultButton(itemsControl))
                {
                    MoveFocusToFirstFocusableElement();
                }
            }

            /// <summary>
            /// Entices the keyboard to move to the first focusable element, which will look inside
            /// the content element of the window.
            /// </summary>
            /// <returns>
            /// True if the keyboard moved to a focusable element; otherwise, false.
            /// </returns>
            private bool MoveFocusToFirstFocusableElement()
            {
                FrameworkElement contentControl = GetContentControl();
                if (contentControl != null)
                {
                    return KeyboardInput.MoveFocusToFirst(contentControl);
                }

                return KeyboardInput.MoveFocusToFirst(_window);
            }

            /// <summary>
            /// Called when the content of the dialog window has first been rendered.
            /// </summary>
            /// <param name="sender">
            /// The object that triggered this call.
            /// </param>
            /// <param name="e">
            /// Some arguments relating to this call, which is not used.
            /// </param>
            private void OnWindowContentRendered(object sender, EventArgs e)
            {
                // Focus goes to the content first. The options are considered only when the
                // content has nothing that can take focus.
                if (!MoveFocusToFirstFocusableElement())
                {
                    ItemsControl optionsControl = GetOptionsControl();
                    if (optionsControl != null)
                    {
                        MoveFocusToFirstButtonOrFocusableElement(optionsControl);
                    }
                }

                // When focus ends on an item inside an items host, that item is also selected, so
                // that the selection and the focus agree.
                MakeSureFocusedElementIsSelectedIfItem();
            }

            /// <summary>
            /// Simulates the tab key-down windows system message count times to simulate tabbing
            /// through the specified number of times.
            /// </summary>
            /// <param name="count">
            /// The number of times to simulate tab key-down window message.
            /// </param>
            private void SimulateTabKeyPress(int count)
            {
                for (int i = 0; i < count; i++)
                {
                    NativeMethods.SendTabKeyDownMessage(_window.Handle);
                }
            }
        }
        #endregion

        #region NativeOwnerConfig Class
        /// <summary>
        /// Represents the configuration to use when using a native window handle as the parent
        /// of a dialog.
        /// </summary>
        private class NativeOwnerConfig : OwnerConfig
        {
            /// <summary>
            /// The native handle for the parent window.
            /// </summary>
            private readonly IntPtr _owner;

            /// <summary>
            /// Initializes a new instance of the <see cref="NativeOwnerConfig"/> class.
            /// </summary>
            /// <param name="owner">
            /// The native handle for the parent window.
            /// </param>
            public NativeOwnerConfig(IntPtr owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Sets the owner of the specified dialog to the window represented by the native
            /// handle.
            /// </summary>
            /// <param name="dialog">
            /// The dialog window object to be set.
            /// </param>
            public override void SetOwnership(RsDialogWindow dialog)
            {
                NativeMethods.SetOwner(dialog, _owner);
            }
        }
        #endregion

        #region NoOwnerConfig Class
        /// <summary>
        /// Represents the configuration used when there is no window that can act as an owner to
        /// the dialog being created.
        /// </summary>
        private class NoOwnerConfig : OwnerConfig
        {
            /// <summary>
            /// Gets a value indicating whether the dialog should appear in the Windows task bar.
            /// </summary>
            public override bool ChildAppearsInTaskBar
            {
                get { return true; }
            }

            /// <summary>
            /// Gets a value that identifies the startup location of the dialog.
            /// </summary>
            public override WindowStartupLocation ChildStartupLocation
            {
                get { return WindowStartupLocation.CenterScreen; }
            }

            /// <summary>
            /// Gets a value indicating whether the dialog should show above all other windows
            /// (even ones in other applications).
            /// </summary>
            public override bool SuggestChildIsTopMost
            {
                get { return true; }
            }

            /// <summary>
            /// Leaves the specified window without an owner.
            /// </summary>
            /// <param name="dialog">
            /// The dialog window object.
            /// </param>
            public override void SetOwnership(RsDialogWindow dialog)
            {
            }
        }
        #endregion

        #region WpfOwnerConfig Class
        /// <summary>
        /// Represents the configuration to use when using a Windows presentation foundation
        /// window as the parent of a dialog.
        /// </summary>
        private class WpfOwnerConfig : OwnerConfig
        {
            /// <summary>
            /// A reference to the window that is to be the parent of the dialog window.
            /// </summary>
            private readonly Window _owner;

            /// <summary>
            /// Initializes a new instance of the <see cref="WpfOwnerConfig"/> class.
            /// </summary>
            /// <param name="owner">
            /// The reference to the window that is to be the parent of the dialog window.
            /// </param>
            public WpfOwnerConfig(Window owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Determines what height the dialog should automatically be set to when no height
            /// has been specified.
            /// </summary>
            /// <param name="dialogSpec">
            /// The specification for the dialog.
            /// </param>
            /// <returns>
            /// The height that should be set for the dialog.
            /// </returns>
            public override double FallbackDialogHeight(RsDialog dialogSpec)
            {
                // The fallback height is half of the owner window's height.
                return _owner.ActualHeight * 0.5;
            }

            /// <summary>
            /// Determines what width the dialog should automatically be set to when no width
            /// has been specified.
            /// </summary>
            /// <param name="dialogSpec">
            /// The specification for the dialog.
            /// </param>
            /// <returns>
            /// The width that should be set for the dialog.
            /// </returns>
            public override double FallbackDialogWidth(RsDialog dialogSpec)
            {
                // The fallback width is 55% of the owner window's width. For example, an
                // actual width of 800 gives 440.
                return _owner.ActualWidth * 0.55;
            }

            /// <summary>
            /// Sets the owner of the specified dialog window to the specified reference.
            /// </summary>
            /// <param name="dialog">
            /// The dialog window object to be set.
            /// </param>
            public override void SetOwnership(RsDialogWindow dialog)
            {
                dialog.Owner = _owner;
            }
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Controls namespace
