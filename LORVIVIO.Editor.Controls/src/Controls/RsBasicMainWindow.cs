using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Reflection;
using LORVIVIO.Editor.Controls.Customisation;
using LORVIVIO.Editor.Controls.Themes;
using LORVIVIO.Editor.Controls.Commands;
using LORVIVIO.Editor.Controls.Resources;
using LORVIVIO.Interop.Bugstar.Application;
using LORVIVIO.Interop.Microsoft.Office.Outlook;
using LORVIVIO.Interop.Microsoft.Windows;
using OI = LORVIVIO.Interop.Microsoft.Office.Outlook;
using static LORVIVIO.Interop.Microsoft.Office.COMWrapper;
using LORVIVIO.Editor.SharedCommands;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Microsoft;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using LORVIVIO.Editor.Controls.RsCommentWindow;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides a base implementation for the <see cref="Window"/> that acts as the main window of
    /// an desktop application in the Solvitra Editor appearance style.
    /// </summary>
    public abstract class RsBasicMainWindow : RsWindow, IStatusBarServiceTarget
    {
        #region Dependency Properties

        #region MainMenuIconSize

        public static readonly DependencyProperty MainMenuIconSizeProperty =
            DependencyProperty.Register("MainMenuIconSize", typeof(Double), typeof(RsBasicMainWindow),
            new FrameworkPropertyMetadata(16.0));

        #endregion // MainMenuIconSize

        #region StatusContent

        public static readonly DependencyProperty StatusContentProperty =
            DependencyProperty.Register("StatusContent", typeof(Object), typeof(RsBasicMainWindow));

        #endregion // StatusContent

        #region StatusBarColor

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the <see cref="StatusBarColor"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty StatusBarColorProperty =
            DependencyProperty.Register(
                "StatusBarColor",
                typeof(Brush),
                typeof(RsBasicMainWindow),
                new PropertyMetadata(null, StatusBarColorPropertyChanged, CoerceStatusBarColor));

        #endregion // StatusBarColor

        #region StatusText

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the <see cref="StatusText"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register(
                "StatusText",
                typeof(string),
                typeof(RsBasicMainWindow),
                new PropertyMetadata(null, null, CoerceStatusText));

        #endregion // StatusText

        #region ProgressText

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the <see cref="ProgressText"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty ProgressTextProperty =
            DependencyProperty.Register(
                "ProgressText",
                typeof(string),
                typeof(RsBasicMainWindow));

        #endregion // ProgressText

        #region ShowMainMenu

        public static readonly DependencyProperty ShowMainMenuProperty =
            DependencyProperty.Register("ShowMainMenu", typeof(Boolean), typeof(RsBasicMainWindow),
            new PropertyMetadata(true));

        #endregion // ShowMainMenu

        #region ShowToolBarTray

        public static readonly DependencyProperty ShowToolBarTrayProperty =
            DependencyProperty.Register("ShowToolBarTray", typeof(Boolean), typeof(RsBasicMainWindow),
            new PropertyMetadata(true));

        #endregion // ShowToolBarTray

        #region ShowStatusBar

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the <see cref="ShowStatusBar"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty ShowStatusBarProperty =
            DependencyProperty.Register(
                "ShowStatusBar",
                typeof(Boolean),
                typeof(RsBasicMainWindow),
                new PropertyMetadata(true));

        #endregion // ShowStatusBar

        #region ShowStatusText

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the <see cref="ShowStatusText"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty ShowStatusTextProperty =
            DependencyProperty.Register(
                "ShowStatusText",
                typeof(Boolean),
                typeof(RsBasicMainWindow),
                new PropertyMetadata(false));

        #endregion // ShowStatusText

        #region ShowProgressText

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the <see cref="ShowProgressText"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty ShowProgressTextProperty =
            DependencyProperty.Register(
                "ShowProgressText",
                typeof(Boolean),
                typeof(RsBasicMainWindow),
                new PropertyMetadata(false));

        #endregion // ShowProgressText

        #region ShowProgressBar

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the <see cref="ShowProgressBar"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowProgressBarProperty =
            DependencyProperty.Register(
                "ShowProgressBar",
                typeof(Boolean),
                typeof(RsBasicMainWindow),
                new PropertyMetadata(false));

        #endregion // ShowProgressBar

        #region ProgressBarIsIndeterminate

        /// <summary>
        /// The backing <see cref="DependencyProperty"/> for the <see cref="ProgressBarIsIndeterminate"/> property.
        /// </summary>
        public static readonly DependencyProperty ProgressBarIsIndeterminateProperty =
            DependencyProperty.Register(
                nameof(ProgressBarIsIndeterminate),
                typeof(Boolean),
                typeof(RsBasicMainWindow),
                new PropertyMetadata(false));

        #endregion // ProgressBarIsIndeterminate

        #region ToolBarIconSize

        public static readonly DependencyProperty ToolBarIconSizeProperty =
            DependencyProperty.Register("ToolBarIconSize", typeof(Double), typeof(RsBasicMainWindow),
            new FrameworkPropertyMetadata(16.0));

        #endregion // ToolBarIconSize

        #region IsInMenuMode

        /// <summary>
        /// The private backing key for the <see cref="IsInMenuModeProperty"/> dependency property
        /// </summary>
        private static readonly DependencyPropertyKey _isInMenuModePropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "IsInMenuMode",
                typeof(Boolean),
                typeof(RsBasicMainWindow),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsInMenuMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInMenuModeProperty =
            _isInMenuModePropertyKey.DependencyProperty;
        #endregion // IsInMenuMode

        #region IsShowingDebugOptions

        /// <summary>
        /// The private backing key for the <see cref="IsShowingDebugOptionsProperty"/> dependency
        /// property
        /// </summary>
        private static readonly DependencyPropertyKey _isShowingDebugOptionsPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "IsShowingDebugOptions",
                typeof(Boolean),
                typeof(RsBasicMainWindow),
                new FrameworkPropertyMetadata(Debugger.IsAttached));

        /// <summary>
        /// Identifies the <see cref="IsShowingDebugOptions"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsShowingDebugOptionsProperty =
            _isShowingDebugOptionsPropertyKey.DependencyProperty;
        #endregion // IsShowingDebugOptions

        #endregion // Dependency Properties

        #region Member Variables

        private Boolean _onlyCloseWindow;
        private String _toolBarLayout;
        private bool _isComposingBug;

        #endregion // Member Variables

        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="RsBasicMainWindow"/> class.
        /// </summary>
        static RsBasicMainWindow()
        {
            // Adding the range Value property lets this window carry a progress value that the
            // template's progress bar can bind to.
            RangeBase.ValueProperty.AddOwner(typeof(RsBasicMainWindow));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsBasicMainWindow), new FrameworkPropertyMetadata(typeof(RsBasicMainWindow)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsBasicMainWindow"/> class.
        /// </summary>
        protected RsBasicMainWindow()
        {
            this.SupportCoerceTitle = true;
            // Coercing in the constructor applies the property's coercion to the initial status
            // content before any template binds to it.
            this.CoerceValue(StatusContentProperty);
            InputManager.Current.EnterMenuMode += this.OnEnterMenuMode;
            InputManager.Current.LeaveMenuMode += this.OnLeaveMenuMode;

            // Bind the application image library to the image constants
            Imaging.ImageLibrary il = new Imaging.ImageLibrary();
            Binding b = new Binding() { Source = il, BindsDirectlyToSource = true };
            // The image library is bound on the window itself, so crisp images in the visual tree
            // below can find it through the bound property.
            this.SetBinding(RsCrispImage.ImageLibraryProperty, b);
        }

        #endregion // Constructor

        #region Properties

        #region IsInMenuMode

        /// <summary>
        /// Gets a value indicating whether this <see cref="RsBasicMainWindow"/> is currently in "menu"
        /// mode.
        /// </summary>
        public bool IsInMenuMode
        {
            get
            {
                return (bool)this.GetValue(IsInMenuModeProperty);
            }
            private set
            {
                this.SetValue(_isInMenuModePropertyKey, value);
            }
        }
        #endregion // IsInMenuMode

        #region IsShowingDebugOptions

        public bool IsShowingDebugOptions
        {
            get
            {
                return (bool)this.GetValue(IsShowingDebugOptionsProperty);
            }
            private set
            {
                this.SetValue(_isShowingDebugOptionsPropertyKey, value);
            }
        }
        #endregion // IsShowingDebugOptions

        #region MainSystemMenuIconSize

        public double MainMenuIconSize
        {
            get
            {
                return (Double)GetValue(MainMenuIconSizeProperty);
            }
            set
            {
                SetValue(MainMenuIconSizeProperty, value);
            }
        }

        #endregion // MainSystemMenuIconSize

        /// <summary>
        /// Specifies whether the main window should just close the window when the 'Exit' button
        /// on the main file menu has been clicked OR it should call shutdown on the application.
        /// </summary>
        /// <remarks>
        /// In some cases where a main window has it's own outer viewmodel it's nicer to only close
        /// the window when the main file menu has an 'Exit' button.
        /// </remarks>
        public bool OnlyCloseWindow
        {
            get
            {
                return _onlyCloseWindow;
            }
            set
            {
                // The command manager is told only when the value really changes.
                if (_onlyCloseWindow == value)
                {
                    return;
                }

                _onlyCloseWindow = value;
                this.OnOnlyCloseWindowChanged();
            }
        }

        #region ShowMainMenu

        /// <summary>
        /// Gets or sets a value indicating whether the main menu should be made visible on the main
        /// window or not.
        /// </summary>
        public Boolean ShowMainMenu
        {
            get
            {
                return (Boolean)GetValue(ShowMainMenuProperty);
            }
            set
            {
                SetValue(ShowMainMenuProperty, value);
            }
        }

        #endregion // ShowMainMenu

        #region ShowToolBarTray

        /// <summary>
        /// Gets or sets a value indicating whether the toolbar tray should be made
        /// visible on the main window or not.
        /// </summary>
        public Boolean ShowToolBarTray
        {
            get
            {
                return (Boolean)GetValue(ShowToolBarTrayProperty);
            }
            set
            {
                SetValue(ShowToolBarTrayProperty, value);
            }
        }

        #endregion // ShowToolBarTray

        #region ShowProgressBar

        /// <summary>
        /// Gets or sets a value indicating whether the progress bar for this window is visible or not.
        /// </summary>
        public Boolean ShowProgressBar
        {
            get
            {
                return (Boolean)GetValue(ShowProgressBarProperty);
            }
            set
            {
                SetValue(ShowProgressBarProperty, value);
            }
        }

        #endregion // ShowProgressBar

        #region ProgressBarIsIndeterminate

        /// <summary>
        /// Gets or sets a value indicating whether the progress bar for this window should be indeterminate or not.
        /// </summary>
        public Boolean ProgressBarIsIndeterminate
        {
            get { return (Boolean)GetValue(ProgressBarIsIndeterminateProperty); }
            set { SetValue(ProgressBarIsIndeterminateProperty, value); }
        }

        #endregion // ProgressBarIsIndeterminate

        #region StatusBarVisible

        /// <summary>
        /// Gets or sets a value indicating whether the status bar for this window is visible or not.
        /// </summary>
        public Boolean ShowStatusBar
        {
            get
            {
                return (Boolean)GetValue(ShowStatusBarProperty);
            }
            set
            {
                SetValue(ShowStatusBarProperty, value);
            }
        }

        #endregion // StatusBarVisible

        #region StatusBarColor

        /// <summary>
        /// Gets or sets the status bar color for this window.
        /// </summary>
        public Brush StatusBarColor
        {
            get { return (Brush)GetValue(StatusBarColorProperty); }
            set { SetValue(StatusBarColorProperty, value); }
        }

        #endregion // StatusBarColor

        #region ShowStatusText

        /// <summary>
        /// Gets or sets a value indicating whether the status bar text section for this window is
        /// visible or not.
        /// </summary>
        public Boolean ShowStatusText
        {
            get
            {
                return (Boolean)GetValue(ShowStatusTextProperty);
            }
            set
            {
                SetValue(ShowStatusTextProperty, value);
            }
        }

        #endregion // ShowStatusText

        #region ShowProgressText

        /// <summary>
        /// Gets or sets a value indicating whether the progress bar text for this window is
        /// visible or not.
        /// </summary>
        public Boolean ShowProgressText
        {
            get
            {
                return (Boolean)GetValue(ShowProgressTextProperty);
            }
            set
            {
                SetValue(ShowProgressTextProperty, value);
            }
        }

        #endregion // ShowProgressText

        #region StatusContent

        /// <summary>
        /// Gets or sets the content that gets displayed on the status bar, next to the text
        /// message for this window.
        /// </summary>
        public object StatusContent
        {
            get
            {
                return GetValue(StatusContentProperty);
            }
            set
            {
                SetValue(StatusContentProperty, value);
            }
        }

        #endregion // StatusContent

        #region StatusText

        /// <summary>
        /// Gets or sets the message that gets displayed on the status bar for this part.
        /// </summary>
        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        #endregion // StatusText

        #region ProgressText

        /// <summary>
        /// Gets or sets the message that gets displayed on the status bar next to the progress for
        /// this part.
        /// </summary>
        public string ProgressText
        {
            get { return (string)GetValue(ProgressTextProperty); }
            set { SetValue(ProgressTextProperty, value); }
        }

        #endregion // ProgressText

        #region ToolBarIconSize

        public double ToolBarIconSize
        {
            get
            {
                return (Double)GetValue(ToolBarIconSizeProperty);
            }
            set
            {
                SetValue(ToolBarIconSizeProperty, value);
            }
        }

        #endregion // ToolBarIconSize

        #region Value

        public double Value
        {
            get
            {
                return (double)GetValue(RangeBase.ValueProperty);
            }
            set
            {
                SetValue(RangeBase.ValueProperty, value);
            }
        }

        #endregion // Value

        #region Command Bar Ids

        /// <summary>
        /// Gets the unique identifier to use for the default file menu.
        /// </summary>
        protected virtual Guid FileMenuId
        {
            get { return SolvitraCommandManager.FileMenuId; }
        }

        /// <summary>
        /// Gets the unique identifier to use for the default help menu.
        /// </summary>
        protected virtual Guid HelpMenuId
        {
            get { return SolvitraCommandManager.HelpMenuId; }
        }

        /// <summary>
        /// Gets the unique identifier to use for the default tools menu.
        /// </summary>
        protected virtual Guid ToolsMenuId
        {
            get { return SolvitraCommandManager.ToolsMenuId; }
        }

        /// <summary>
        /// Gets the unique identifier to use for the default help toolbar.
        /// </summary>
        protected virtual Guid HelpToolBarId
        {
            get { return SolvitraCommandManager.HelpToolBarId; }
        }

        protected virtual string HelpUrl
        {
            get
            {
                return AssemblyInfo.GetHelpLink(this.GetType().Assembly);
            }
        }

        /// <summary>
        /// Gets the unique identifier to use for the root main window command bar instance.
        /// </summary>
        protected virtual Guid MainMenuId
        {
            get { return SolvitraCommandManager.MainMenuId; }
        }

        /// <summary>
        /// Gets the unique identifier to use for the root main window command bar instance.
        /// </summary>
        protected virtual Guid ToolBarTrayId
        {
            get { return SolvitraCommandManager.ToolBarTrayId; }
        }

        #endregion // Command Bar Ids

        /// <summary>
        /// Gets the url to the release notes for the currently running application.
        /// </summary>
        protected virtual string ReleaseNotesUrl => (Application.Current as RsBasicApplication)?.ReleaseNotesUrl;

        /// <summary>
        /// Gets the url to the telemetry site for the currently running application.
        /// </summary>
        protected virtual string TelemetryUrl => (Application.Current as RsBasicApplication)?.TelemetryUrl;

        private CommandBarItemViewModelCollection RootMenuCommands
        {
            get
            {
                return CommandBarItemViewModel.Create(this.MainMenuId);
            }
        }

        private CommandBarItemViewModelCollection ToolBarTrayMenuCommands
        {
            get
            {
                return CommandBarItemViewModel.Create(this.ToolBarTrayId);
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Deserialises the Main-Window specific layout state that has been saved before calling the
        /// base instance to deserialise the docking window layout state.
        /// </summary>
        /// <param name="reader">The Xml reader that the layout should be deserialised from.</param>
        /// <param name="provider">
        /// The provided object that defines the culture to use for the deserialisation.
        /// </param>
        public override void DeserialiseLayout(XmlReader reader, IFormatProvider provider)
        {
            string iconSizeString = String.Empty;

            // The base layout is read first, so this loop only sees the elements that follow it in
            // the layout.
            base.DeserialiseLayout(reader, provider);
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (!reader.IsStartElement())
                {
                    reader.Read();
                    continue;
                }

                // The whole ToolBars element is kept as raw XML, because the toolbar view models
                // it describes do not exist until OnContentRendered; LoadToolBarLayout applies it
                // then.
                if (String.CompareOrdinal("ToolBars", reader.Name) == 0)
                {
                    iconSizeString = reader.GetAttribute("IconSize") ?? String.Empty;
                    // ReadOuterXml moves the reader past the element, so the loop continues
                    // without any further Read.
                    _toolBarLayout = reader.ReadOuterXml();
                    continue;
                }

                // Each remaining element is handed over as its own sub-reader, so an override of
                // DeserialiseLayoutNode cannot read past its node into the rest of the layout.
                using (XmlReader subReader = XNode.ReadFrom(reader).CreateReader())
                {
                    this.DeserialiseLayoutNode(subReader, provider);
                }
            }

            RsBasicApplication rsApp = Application.Current as RsBasicApplication;
            int defaultToolBarIconSize = rsApp == null ? 16 : (int)rsApp.DefaultToolBarIconSize;
            bool allowedToUpdateSize = rsApp?.AllowToolBarIconResize ?? false;

            // A saved IconSize is honoured only when the application allows resizing; otherwise
            // the application default, or 16 with no RsBasicApplication, always wins, so a size
            // saved earlier is ignored.
            if (allowedToUpdateSize)
            {
                // A missing or non-numeric attribute leaves an empty or bad string, and TryParse
                // then falls back to the default; for example "24" gives 24 and "" gives the
                // default.
                if (!int.TryParse(iconSizeString, out int iconsize))
                {
                    iconsize = defaultToolBarIconSize;
                }

                this.ToolBarIconSize = iconsize;
            }
            else
            {
                this.ToolBarIconSize = defaultToolBarIconSize;
            }
        }

        /// <summary>
        /// Overrides the <see cref="FrameworkElement.OnApplyTemplate"/> method to update the visual tree and any
        /// related properties.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            RsBasicApplication app = Application.Current as RsBasicApplication;
            if (app == null)
            {
                return;
            }

            // The skin picker is wired up only while a debugger is attached.
            if (Debugger.IsAttached)
            {
                this.ApplySkinPickerTemplate(app);
            }
        }

        /// <summary>
        /// Serialises the window-specific layout.
        /// </summary>
        /// <param name="writer">The Xml writer that the layout should be serialised into.</param>
        /// <param name="provider">
        /// The provided object that defines the culture to use for the serialisation.
        /// </param>
        public override void SerialiseLayout(XmlWriter writer, IFormatProvider provider)
        {
            base.SerialiseLayout(writer, provider);
            writer.WriteStartElement("ToolBars");
            // IconSize is written with the invariant culture so that DeserialiseLayout, which
            // parses it with int.TryParse under the current culture, reads a plain number back.
            if ((Application.Current as RsBasicApplication)?.AllowToolBarIconResize == true)
            {
                writer.WriteAttributeString("IconSize", this.ToolBarIconSize.ToString(CultureInfo.InvariantCulture));
            }

            RsToolBarTray toolbarTray = this.GetTemplateChild("PART_ToolBarTray") as RsToolBarTray;
            if (toolbarTray != null)
            {
                foreach (ToolBar toolbar in toolbarTray.ToolBars)
                {
                    // Toolbars that are not backed by a command bar view model have no id to key
                    // them by, so they are left out of the layout.
                    CommandBarItemViewModel barVm = toolbar.DataContext as CommandBarItemViewModel;
                    if (barVm == null)
                    {
                        continue;
                    }

                    writer.WriteStartElement("ToolBar");
                    // The id is written in "D" format because LoadToolBarLayout parses it with
                    // TryParseExact in that same format; any other format would make the entry be
                    // skipped.
                    String formattedId = barVm.CommandBarItem.Id.ToString("D", provider);
                    writer.WriteAttributeString("id", formattedId);
                    writer.WriteAttributeString("visible", barVm.IsVisible.ToString(provider));
                    writer.WriteAttributeString("band", barVm.Band.ToString(provider));
                    writer.WriteAttributeString("bandindex", barVm.BandIndex.ToString(provider));
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        protected virtual bool CanToggleToolBarIconSize(CanExecuteCommandData data)
        {
            return false;
        }

        protected virtual Task CustomiseApplicationBugAsync(PendingBug bug)
        {
            return EmptyTask.CompletedTask;
        }

        /// <summary>
        /// Deserialises a single level 2 layout node defined within the layout that has been passed
        /// in.
        /// </summary>
        /// <param name="reader">The Xml reader that the layout should be deserialised from.</param>
        /// <param name="provider">
        /// The provided object that defines the culture to use for the deserialisation.
        /// </param>
        protected virtual void DeserialiseLayoutNode(XmlReader reader, IFormatProvider provider)
        {
        }

        /// <summary>
        /// Handles a context help request by opening the help url of this window, if there is one.
        /// </summary>
        protected override void HandleContextHelp()
        {
            if (!string.IsNullOrWhiteSpace(this.HelpUrl))
            {
                Process.Start(this.HelpUrl);
            }
        }

        /// <summary>
        /// Raises the <see cref="Window.Closed"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            // The InputManager is shared by the whole application, so the handlers are removed on
            // close to stop it keeping the window alive.
            InputManager.Current.EnterMenuMode -= this.OnEnterMenuMode;
            InputManager.Current.LeaveMenuMode -= this.OnLeaveMenuMode;
            base.OnClosed(e);
        }

        /// <summary>
        /// Adds any built-in command bindings to this window.
        /// </summary>
        protected virtual void AddBuiltInCommandBindings()
        {
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.ViewHelp, this.OnViewHelp);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.ViewReleaseNotes, this.OnViewReleaseNotes, this.CanExecuteViewReleaseNotes);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.ViewTelemetry, this.OnViewTelemetry, this.CanExecuteViewTelemetry);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.ReportBug, this.OnReportBug, this.CanExecuteReportBug);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.ViewAbout, this.OnViewAbout);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.ViewApplicationLog, this.OnViewApplicationLog);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.ViewApplicationLogFolder, this.OnViewApplicationLogFolder);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.EmailApplicationLog, this.OnEmailApplicationLog);
            SolvitraCommandManager.AddBinding(this, SolvitraCommands.ViewSettings, this.OnViewSettings);
            SolvitraCommandManager.AddBinding<bool>(this, SolvitraCommands.ToggleToolBarIconSize, this.OnToggleToolBarIconSize, this.CanToggleToolBarIconSize);
        }

        /// <summary>
        /// Overrides the <see cref="Window.OnContentRendered"/> method to run the initialisation needed
        /// when the window starts up.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            // Bindings and command bar instances are registered before the menu and toolbar are
            // bound below, so the view model collections built from these ids already contain the
            // window's default menus and toolbars.
            this.AddBuiltInCommandBindings();
            SolvitraCommandManager.AddMainWindowCommandBarInstances(
                this.MainMenuId, this.FileMenuId, this.HelpMenuId, this.ToolsMenuId);
            // This is called here as well as from the setter, so a value set before rendering
            // still reaches the command manager once the main window menus exist.
            this.OnOnlyCloseWindowChanged();
            SolvitraCommandManager.AddMainWindowToolBarTrayInstances(this.ToolBarTrayId, this.HelpToolBarId);
            base.OnContentRendered(e);
            // The status bar colour is coerced again once resources are reachable, so a null value
            // resolves to the theme's window border colour and feeds the glow colour.
            this.CoerceValue(StatusBarColorProperty);

            RsMenu mainMenu = this.GetTemplateChild("PART_MainMenu") as RsMenu;
            List<RsMenuItem> smallChoices = new List<RsMenuItem>();
            List<RsMenuItem> largeChoices = new List<RsMenuItem>();

            if (mainMenu != null)
            {
                // Items added by the template are cleared first, because ItemsSource cannot be
                // bound while Items already holds entries.
                mainMenu.Items.Clear();
                Binding menuSource = new Binding();
                menuSource.Source = this.RootMenuCommands;
                menuSource.BindsDirectlyToSource = true;
                menuSource.Mode = BindingMode.OneWay;
                menuSource.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                mainMenu.SetBinding(RsMenu.ItemsSourceProperty, menuSource);

                ContextMenu mainMenuContext = mainMenu.ContextMenu;
                if (mainMenuContext != null)
                {
                    CompositeCollection contextList = new CompositeCollection();
                    CollectionContainer container = new CollectionContainer();
                    // The context menu lists the tray's toolbars in order of their text, so each
                    // toolbar can be shown or hidden from there.
                    container.Collection =
                        this.ToolBarTrayMenuCommands.OrderBy(i => i.Text);
                    contextList.Add(container);

                    if ((Application.Current as RsBasicApplication)?.AllowToolBarIconResize == true)
                    {
                        contextList.Add(new Separator());
                        LORVIVIO.Editor.Controls.Commands.RsMenuItem smallOption = new LORVIVIO.Editor.Controls.Commands.RsMenuItem
                        {
                            Header = "Small",
                            IsCheckable = true,
                            IsChecked = (int)this.ToolBarIconSize == 16
                        };

                        LORVIVIO.Editor.Controls.Commands.RsMenuItem largeOption = new LORVIVIO.Editor.Controls.Commands.RsMenuItem
                        {
                            Header = "Large",
                            IsCheckable = true,
                            IsChecked = (int)this.ToolBarIconSize == 24
                        };

                        smallOption.Click += this.OnSmallIconChoiceItemClicked;
                        largeOption.Click += this.OnLargeIconOptionItemClicked;

                        smallChoices.Add(smallOption);
                        largeChoices.Add(largeOption);

                        LORVIVIO.Editor.Controls.Commands.RsMenuItem sizeMenuParent = new LORVIVIO.Editor.Controls.Commands.RsMenuItem
                        {
                            Header = "Icon Size"
                        };

                        sizeMenuParent.Items.Add(smallOption);
                        sizeMenuParent.Items.Add(largeOption);
                        contextList.Add(sizeMenuParent);
                    }

                    mainMenuContext.ItemsSource = contextList;
                }
            }

            RsToolBarTray toolbarTray = this.GetTemplateChild("PART_ToolBarTray") as RsToolBarTray;
            if (toolbarTray != null)
            {
                toolbarTray.ToolBars.Clear();
                Binding menuSource = new Binding();
                menuSource.Source = this.ToolBarTrayMenuCommands;
                menuSource.BindsDirectlyToSource = true;
                menuSource.Mode = BindingMode.OneWay;
                menuSource.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                toolbarTray.SetBinding(RsToolBarTray.ItemsSourceProperty, menuSource);

                ContextMenu toolbarContext = toolbarTray.ContextMenu;
                if (toolbarContext != null)
                {
                    CompositeCollection contextList = new CompositeCollection();
                    CollectionContainer container = new CollectionContainer();
                    container.Collection = this.ToolBarTrayMenuCommands.OrderBy(i => i.Text);
                    contextList.Add(container);

                    if ((Application.Current as RsBasicApplication)?.AllowToolBarIconResize == true)
                    {
                        contextList.Add(new Separator());
                        LORVIVIO.Editor.Controls.Commands.RsMenuItem smallOption = new LORVIVIO.Editor.Controls.Commands.RsMenuItem
                        {
                            Header = "Small",
                            IsCheckable = true,
                            IsChecked = (int)this.ToolBarIconSize == 16
                        };

                        LORVIVIO.Editor.Controls.Commands.RsMenuItem largeOption = new LORVIVIO.Editor.Controls.Commands.RsMenuItem
                        {
                            Header = "Large",
                            IsCheckable = true,
                            IsChecked = (int)this.ToolBarIconSize == 24
                        };

                        smallOption.Click += this.OnSmallIconChoiceItemClicked;
                        largeOption.Click += this.OnLargeIconOptionItemClicked;

                        smallChoices.Add(smallOption);
                        largeChoices.Add(largeOption);

                        LORVIVIO.Editor.Controls.Commands.RsMenuItem sizeMenuParent = new LORVIVIO.Editor.Controls.Commands.RsMenuItem
                        {
                            Header = "Icon Size"
                        };

                        sizeMenuParent.Items.Add(smallOption);
                        sizeMenuParent.Items.Add(largeOption);
                        contextList.Add(sizeMenuParent);
                    }

                    toolbarContext.ItemsSource = contextList;
                }
            }

            // The menu and toolbar context menus each get their own Small/Large pair; every item
            // carries both lists in its Tag so that one click updates the check marks in both
            // menus. Item1 holds the large items and Item2 the small ones.
            Tuple<List<RsMenuItem>, List<RsMenuItem>> sizeChoices = new Tuple<List<RsMenuItem>, List<RsMenuItem>>(largeChoices, smallChoices);
            foreach (RsMenuItem smallChoice in smallChoices)
            {
                smallChoice.Tag = sizeChoices;
            }

            foreach (RsMenuItem largeChoice in largeChoices)
            {
                largeChoice.Tag = sizeChoices;
            }

            // Load in any persisted toolbar layout.
            this.LoadToolBarLayout();
        }

        /// <summary>
        /// Sets the 24 size and then checks every large item and unchecks every small one in both
        /// context menus, using the lists stored in the Tag.
        /// </summary>
        private void OnLargeIconOptionItemClicked(Object sender, RoutedEventArgs e)
        {
            this.ToolBarIconSize = 24;
            Tuple<List<RsMenuItem>, List<RsMenuItem>> parent = ((FrameworkElement)sender).Tag as Tuple<List<RsMenuItem>, List<RsMenuItem>>;
            if (parent == null)
            {
                return;
            }
            
            foreach (RsMenuItem small in parent.Item2 ?? Enumerable.Empty<RsMenuItem>())
            {
                small.IsChecked = false;
            }

            foreach (RsMenuItem large in parent.Item1 ?? Enumerable.Empty<RsMenuItem>())
            {
                large.IsChecked = true;
            }
        }

        /// <summary>
        /// Sets the 16 size and then checks every small item and unchecks every large one in both
        /// context menus.
        /// </summary>
        private void OnSmallIconChoiceItemClicked(Object sender, RoutedEventArgs e)
        {
            this.ToolBarIconSize = 16;
            Tuple<List<RsMenuItem>, List<RsMenuItem>> parent = ((FrameworkElement)sender).Tag as Tuple<List<RsMenuItem>, List<RsMenuItem>>;
            if (parent == null)
            {
                return;
            }

            foreach (RsMenuItem large in parent.Item1 ?? Enumerable.Empty<RsMenuItem>())
            {
                large.IsChecked = false;
            }

            foreach (RsMenuItem small in parent.Item2 ?? Enumerable.Empty<RsMenuItem>())
            {
                small.IsChecked = true;
            }
        }

        /// <summary>
        /// Called to display the about window to the user when the user selects the "About" item
        /// from the menu.
        /// </summary>
        /// <param name="data">The data object associated with this command invocation.</param>
        protected virtual void OnViewAbout(ExecuteCommandData data)
        {
            var assembly = GetType().Assembly;
            // A null service provider or config service still opens the about window, passing a
            // null config.
            IConfigProvider config = this.GetServiceProvider()?.GetService<IConfigProvider>();
            new RsAboutWindow(assembly, config?.Config) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner }
                .ShowDialog();
        }

        /// <summary>
        /// Called to view the application log when the user selects the "View Application Log"
        /// item from the menu.
        /// </summary>
        /// <param name="data">The data object associated with this command invocation.</param>
        protected virtual void OnViewApplicationLog(ExecuteCommandData data)
        {
            try
            {
                LogFactory.FlushApplicationLog();
                // The log is flushed first so the opened file holds every entry; a null file name
                // becomes empty, makes Process.Start throw, and leads to the failure message.
                Process.Start(LogFactory.ApplicationLogFilename ?? "");
            }
            catch (Exception)
            {
                RsMessageBox.Show(WindowResources.ViewApplicationLogFailedMsg);
            }
        }

        /// <summary>
        /// Called to view the folder the application log resides in when the user selects the
        /// "View Application Log" item from the menu.
        /// </summary>
        /// <param name="data">The data object associated with this command invocation.</param>
        protected virtual void OnViewApplicationLogFolder(ExecuteCommandData data)
        {
            try
            {
                LogFactory.FlushApplicationLog();
                // The select switch opens Explorer on the folder with the log file highlighted;
                // the path is quoted so spaces in it survive.
                Process.Start("explorer.exe", "/select,\"" + LogFactory.ApplicationLogFilename + "\"");
            }
            catch (Exception)
            {
                RsMessageBox.Show(WindowResources.ViewApplicationLogFolderFailedMsg);
            }
        }

        /// <summary>
        /// Called to email the application log to the developer when the user selects the
        /// "Email Application Log" item from the menu.
        /// </summary>
        /// <param name="data">The data object associated with this command invocation.</param>
        protected virtual void OnEmailApplicationLog(ExecuteCommandData data)
        {
            try
            {
                ITypedServiceProvider provider = this.GetServiceProvider();
                RsCommentWindow.RsCommentWindow rsCommentWindow = RsCommentWindowFactory.GetEmailCommentWindow();
                // Cancelling the comment window ends the command without creating any mail.
                if (rsCommentWindow.ShowDialog() != true)
                {
                    return;
                }

                string comment = rsCommentWindow.Comment;

                IBasicApplicationInfoProvider infoProvider = provider.GetService<IBasicApplicationInfoProvider>();
                // Both address lists are split on semicolons, so several recipients can be set in
                // one setting.
                string[] toRecipients = infoProvider.AuthorEmailAddress.SafeSplit(';', true);
                string[] ccRecipients = infoProvider.CCMailRecipients.SafeSplit(';', true);
                using (OI.IApplication outlook = OutlookApplication.Create())
                using (IMailItem mail = (IMailItem)Wrap(
                    outlook.CreateItem(OlItemType.olMailItem), typeof(IMailItem)))
                {
                    foreach (String to in toRecipients)
                    {
                        IRecipient recip = mail.Recipients.Add(to);
                        recip.Type = (int)OlMailRecipientType.olTo;
                    }

                    foreach (String cc in ccRecipients)
                    {
                        IRecipient recip = mail.Recipients.Add(cc);
                        recip.Type = (int)OlMailRecipientType.olCC;
                    }

                    // The recipients are resolved before the mail is shown, so the addresses are
                    // checked against the address book first.
                    mail.Recipients.ResolveAll();

                    mail.Subject = infoProvider.ProductName + " Application Log";
                    mail.Body = "Additional information: " + comment;

                    LogFactory.FlushApplicationLog();
                    string filename = Path.GetFileName(LogFactory.ApplicationLogFilename);
                    // The attachment position is one past the end of the body text, so the log
                    // file is placed after the comment.
                    mail.Attachments.Add(LogFactory.ApplicationLogFilename, 
                        (int)OlAttachmentType.olByValue, mail.Body.Length + 1, filename);

                    // Display mail for the user to edit
                    mail.Save();
                    mail.Display(false);
                }
            }
            catch (Exception)
            {
                RsMessageBox.Show(WindowResources.EmailApplicationLogFailedMsg);
            }
        }

        protected virtual void OnViewSettings(ExecuteCommandData data)
        {
            (Application.Current as RsBasicApplication)?.ShowSettingsWindow(this);
        }

        /// <summary>
        /// Called to report a problem for a bug to Bugstar when the user selects the "Report Bug"
        /// item from the menu.
        /// </summary>
        /// <param name="data">The data object associated with this command invocation.</param>
        protected virtual async void OnReportBug(ExecuteCommandData data)
        {
            // Without a service provider there is no product name or Bugstar information to fill
            // the bug with, so the command does nothing.
            ITypedServiceProvider provider = this.GetServiceProvider();
            if (provider == null)
            {
                return;
            }
            // Nothing is gathered unless Bugstar is already running, so the user is told at once
            // instead of after the screenshot and log work.
            var app = new BugstarApplication();
            if (!app.IsBugstarRunning())
            {
                RsMessageBox.Show(WindowResources.BugstarNotRunningMessage,
                    WindowResources.BugstarNotRunningCaption);
                return;
            }

            IBugstarInfoProvider bugstarInfo = provider.GetService<IBugstarInfoProvider>();
            IBasicApplicationInfoProvider applicationInfo = provider.GetService<IBasicApplicationInfoProvider>();
            try
            {
                // While this flag is set CanExecuteReportBug returns false, so a second report
                // cannot start during the await on CustomiseApplicationBugAsync below.
                this._isComposingBug = true;
                PendingBug bug = new PendingBug();
                // The summary starts as the product name and a dash, ready for the user to finish
                // the text.
                bug.Summary = String.Format("{0} - ", applicationInfo.ProductName);

                // When no Bugstar info service is registered the bug keeps empty CC and tag lists
                // and no default owner or component.
                if (bugstarInfo != null)
                {
                    bugstarInfo.DefaultBugCCList.ForEach(cc => bug.CCList.Add(cc));
                    bugstarInfo.BugstarTags.ForEach(cc => bug.Tags.Add(cc));
                    bug.Owner = bugstarInfo.DefaultBugOwner;
                    bug.ComponentId = bugstarInfo.BugstarComponentId;
                }

                // The log is flushed first so the attached file holds every entry written up to
                // the moment of the report.
                LogFactory.FlushApplicationLog();
                bug.FileAttachments.Add(LogFactory.ApplicationLogFilename);

                // The stream is declared outside the inner try so it survives a failed capture as
                // null; the bug is still filed without a screenshot and only a logged exception
                // records the loss.
                MemoryStream screenshotStream = null;
                try
                {
                    var screenshot = CaptureScreenshot();
                    screenshotStream = new MemoryStream();
                    PngBitmapEncoder bitmapEncoder = new PngBitmapEncoder();
                    bitmapEncoder.Frames.Add(BitmapFrame.Create(screenshot));
                    bitmapEncoder.Save(screenshotStream);
                    // The encoder leaves the position at the end of the written data; rewinding to
                    // zero lets the attachment be read from the start.
                    screenshotStream.Position = 0;
                    bug.AddStreamedAttachment("MainWindowScreenshot.png", screenshotStream);
                }
                catch (Exception e)
                {
                    var log = LogFactory.ApplicationLog;
                    log.ToolException(e, "An exception occurred while attempting to capture a screen shot to attach to the bug.");
                }

                // Derived windows may add to the bug here, and the await runs on the UI thread, so
                // the window stays responsive while the report flag blocks re-entry.
                await CustomiseApplicationBugAsync(bug);

                // The flag is cleared before CreateBug so the Report Bug command becomes available
                // again as soon as the bug is handed over; the finally block clears it again for
                // the failure paths.
                this._isComposingBug = false;
                app.CreateBug(bug);
                if (screenshotStream != null)
                {
                    screenshotStream.Dispose();
                }
            }
            catch (Exception)
            {
                RsMessageBox.Show(WindowResources.CreateBugFailedMsg);
            }
            finally
            {
                this._isComposingBug = false;
            }
        }

        protected virtual bool CanExecuteReportBug(CanExecuteCommandData canExecuteCommandData)
        {
            return !_isComposingBug;
        }

        /// <summary>
        /// True selects 28 and false selects 16; neither the Small nor the Large context menu item
        /// is checked for 28.
        /// </summary>
        private void OnToggleToolBarIconSize(ExecuteCommandData<bool> data)
        {
            if (data.Parameter)
            {
                this.ToolBarIconSize = 28;
            }
            else
            {
                this.ToolBarIconSize = 16;
            }
        }

        private void OnToolbarCommandCustomiseItemClicked(Object sender, RoutedEventArgs e)
        {
            RsCustomiseWindow customiseDialog = new RsCustomiseWindow();
            customiseDialog.Owner = this;
            customiseDialog.ShowDialog();
        }

        /// <summary>
        /// Called to view the help file for this window when the user clicks on the help
        /// system button.
        /// </summary>
        /// <param name="data">The data object associated with this command invocation.</param>
        protected virtual void OnViewHelp(ExecuteCommandData data)
        {
            // The command value is sent as the wParam of a system-command message to this window's
            // own handle, so context help is raised through the normal system-command path and
            // reaches HandleContextHelp, which opens HelpUrl when it is not blank.
            IntPtr contextHelpCommand = (IntPtr)61824;
            User32.SendMessage(this.Handle, WindowMessage.SystemCommand, contextHelpCommand, IntPtr.Zero);
        }

        protected virtual void OnViewReleaseNotes(ExecuteCommandData data)
        {
            Process.Start(ReleaseNotesUrl);
        }

        protected virtual bool CanExecuteViewReleaseNotes(CanExecuteCommandData data)
        {
            return !string.IsNullOrWhiteSpace(ReleaseNotesUrl);
        }

        protected virtual void OnViewTelemetry(ExecuteCommandData data)
        {
            Process.Start(TelemetryUrl);
        }

        protected virtual bool CanExecuteViewTelemetry(CanExecuteCommandData data)
        {
            return !string.IsNullOrWhiteSpace(TelemetryUrl);
        }

        /// <summary>
        /// A null or non-string value is shown as "Ready", so StatusText never reads back as null.
        /// </summary>
        private static object CoerceStatusText(DependencyObject s, object baseValue)
        {
            return baseValue as string ?? "Ready";
        }

        /// <summary>
        /// Any value that is not a brush is replaced by a solid brush built from the theme's window
        /// border colour resource.
        /// </summary>
        private static object CoerceStatusBarColor(DependencyObject s, object baseValue)
        {
            RsBasicMainWindow window = s as RsBasicMainWindow;
            Brush brush = baseValue as Brush;
            if (baseValue is Brush == false)
                brush = new SolidColorBrush((Color)window?.FindResource(ThemeBrushes.WindowBorderKey));

            return brush;
        }

        /// <summary>
        /// Only solid brushes feed the window's active glow colour; other brush types leave the
        /// glow unchanged.
        /// </summary>
        private static void StatusBarColorPropertyChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            RsBasicMainWindow window = dependencyObject as RsBasicMainWindow;
            SolidColorBrush brush = window?.StatusBarColor as SolidColorBrush;

            if (brush != null)
            {
                window.ActiveGlowColour = brush.Color;
            }
        }

        private void ApplySkinPickerTemplate(RsBasicApplication app)
        {
            ComboBox skinPicker = this.GetTemplateChild("PART_SkinPicker") as ComboBox;
            if (skinPicker != null)
            {
                skinPicker.ItemsSource = RsApplicationBase.AvailableThemes;
                skinPicker.SelectedItem = app.CurrentTheme;
                // The handler captures the combo box and applies whichever theme is selected at
                // once.
                skinPicker.SelectionChanged += (a, b) => app.SetTheme((ApplicationTheme)skinPicker.SelectedItem);
            }
        }

        [Conditional("DEBUG")]
        private void ApplyDebugChromeTemplate(RsBasicApplication app)
        {
            CheckBox debugChrome = this.GetTemplateChild("PART_DebugChrome") as CheckBox; 
            if (debugChrome != null)
            {
                debugChrome.IsChecked = !Debugger.IsAttached;
                debugChrome.Click += (a, b) => this.SetDebugChrome(app, debugChrome.IsChecked.Value);

                if (!Debugger.IsAttached)
                {
                    this.SetDebugChrome(app, true);
                }
            }
        }

        private void LoadToolBarLayout()
        {
            if (_toolBarLayout == null)
            {
                return;
            }

            using (StringReader reader = new StringReader(_toolBarLayout))
            using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings() { CloseInput = true }))
            {
                // The stored text is a single ToolBars element, so the loop walks its child
                // elements until the end of input.
                while (xmlReader.MoveToContent() != XmlNodeType.None)
                {
                    if (!xmlReader.IsStartElement())
                    {
                        xmlReader.Read();
                        continue;
                    }

                    // Non-ToolBar start elements, the ToolBars wrapper included, are stepped into
                    // with Read so their children are still visited.
                    if (String.CompareOrdinal("ToolBar", xmlReader.Name) != 0)
                    {
                        xmlReader.Read();
                        continue;
                    }

                    Guid id;
                    // An entry with a missing or malformed id is skipped as a whole; Skip moves
                    // past the element and its children.
                    if (!Guid.TryParseExact(xmlReader.GetAttribute("id"), "D", out id))
                    {
                        xmlReader.Skip();
                        continue;
                    }

                    // Entries whose id matches no current toolbar are ignored, so a layout saved
                    // with toolbars that no longer exist loads without error.
                    foreach (CommandBarItemViewModel itemVm in this.ToolBarTrayMenuCommands)
                    {
                        if (itemVm.CommandBarItem == null || itemVm.CommandBarItem.Id != id)
                        {
                            continue;
                        }

                        Boolean isVisible;
                        // Each attribute is applied only if it parses, so a damaged value leaves
                        // that one setting at its current value.
                        if (Boolean.TryParse(xmlReader.GetAttribute("visible"), out isVisible))
                        {
                            itemVm.IsVisible = isVisible;
                        }

                        int band;
                        if (Int32.TryParse(xmlReader.GetAttribute("band"), out band))
                        {
                            itemVm.Band = band;
                        }

                        int index;
                        if (!Int32.TryParse(xmlReader.GetAttribute("bandindex"), out index))
                        {
                            break;
                        }

                        itemVm.BandIndex = index;
                        break;
                    }

                    xmlReader.Skip();
                }
            }

            // The layout is cleared after use so it is applied only once, even if the content is
            // rendered again.
            _toolBarLayout = null;
        }

        /// <summary>
        /// Called when this window has entered menu mode. This is primarily used to switch 'ourselves'
        /// into the enabled state whilst the user is in menu mode.
        /// </summary>
        /// <param name="s">The sender of the event.</param>
        /// <param name="e">The event args associated with this event.</param>
        private void OnEnterMenuMode(object s, EventArgs e)
        {
            this.IsInMenuMode = true;
        }

        /// <summary>
        /// Called when this window leaves menu mode. This is primarily used to switch back off the
        /// 'special' mode that was triggered when the user entered menu mode.
        /// </summary>
        /// <param name="s">The sender of the event.</param>
        /// <param name="e">The event args associated with this event.</param>
        private void OnLeaveMenuMode(object s, EventArgs e)
        {
            this.IsInMenuMode = false;
        }

        private void OnOnlyCloseWindowChanged()
        {
            SolvitraCommandManager.OnlyCloseMainWindow(_onlyCloseWindow);
        }

        private void SetDebugChrome(RsBasicApplication app, Boolean enabled)
        {
            // The theme key objects are compared by reference, so only the exact key instance
            // counts as present.
            object border = ThemeBrushes.WindowBorderKey;
            object foreground = ThemeBrushes.WindowStatusTextKey;
            Boolean found = false;
            foreach (object key in app.Resources.Keys)
            {
                if (key != border)
                    continue;

                found = true;
                break;
            }

            // Adding only when absent and removing only when present keeps repeated toggles from
            // adding the same key twice.
            if (!found && enabled)
            {
                app.Resources.Add(border, Colors.Pink);
                app.Resources.Add(foreground, Brushes.Black);
            }
            else if (found && !enabled)
            {
                app.Resources.Remove(border);
                app.Resources.Remove(foreground);
            }
        }

        private ITypedServiceProvider GetServiceProvider()
        {
            return Application.Current as ITypedServiceProvider;
        }

        /// <summary>
        /// When overridden in a derived class returns the the window handle hook to use when processing
        /// a window message.
        /// </summary>
        /// <param name="window">
        /// The window handle that is associated with this message (could be the handle of a child window).
        /// </param>
        /// <param name="msg">The message.</param>
        /// <param name="wordParam">Specifies additional message-specific information.</param>
        /// <param name="longParam">Specifies additional message-specific information.</param>
        /// <param name="handled">
        /// A value indicating whether the message was handled or not. This parameter is passed by reference
        /// and can be changed within the method to indicate whether the message has been processed or not.
        /// </param>
        /// <returns>The result of processing the message.</returns>
        protected override IntPtr MessageHook(IntPtr window, int msg, IntPtr wordParam, IntPtr longParam, ref bool handled)
        {
            // Only messages defined in RsWindowMessage are handled here; other defined values
            // return zero without going to the base hook, and all remaining messages go to the
            // base hook.
            if (Enum.IsDefined(typeof(RsWindowMessage), msg) == true)
            {
                RsWindowMessage rsMessage = (RsWindowMessage)msg;
                switch (rsMessage)
                {
                    case RsWindowMessage.RequestExit:
                        {
                            RsBasicApplication app = Application.Current as RsBasicApplication;
                            // Shutdown is skipped while the application is already exiting, so a
                            // repeated exit request does not start a second shutdown.
                            if (app != null && app.Exiting == false)
                            {
                                app.Shutdown();
                            }

                            handled = true;
                        }
                        break;
                    default:
                        return IntPtr.Zero;
                }
            }

            return base.MessageHook(window, msg, wordParam, longParam, ref handled);
        }

        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsBasicMainWindow {Class}
} // LORVIVIO.Editor.Controls {Namespace}
