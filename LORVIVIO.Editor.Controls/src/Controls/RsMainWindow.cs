using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Reflection;
using LORVIVIO.Configuration;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.Commands;
using LORVIVIO.Editor.Controls.Customisation;
using LORVIVIO.Editor.Controls.Resources;
using LORVIVIO.Editor.Controls.RsCommentWindow;
using LORVIVIO.Editor.Controls.Themes;
using LORVIVIO.Editor.Imaging;
using LORVIVIO.Editor.SharedCommands;
using LORVIVIO.Interop.Microsoft;
using LORVIVIO.Interop.Microsoft.Office;
using LORVIVIO.Interop.Microsoft.Office.Outlook;
using LORVIVIO.Interop.Microsoft.Windows;

using ContextMenu = System.Windows.Controls.ContextMenu;
using EditorApplication = LORVIVIO.Editor.SharedCommands.SolvitraCommands;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a window that can be used within editor applications.
    /// </summary>
    public abstract class RsMainWindow : RsWindow, IStatusBarServiceTarget
    {
        /// <summary>
        /// <para>Represents the dependency property that controls the icon size that is used when the
        /// application is displaying a menu.</para>
        /// </summary>
        public static readonly DependencyProperty MainMenuIconSizeProperty;

        /// <summary>
        /// <para>Represents the dependency property that controls the content that is shown as the
        /// status for this window.</para>
        /// </summary>
        public static readonly DependencyProperty StatusContentProperty;

        /// <summary>
        /// The dependency property backing the <see cref="StatusBarColor"/> property.
        /// </summary>
        public static readonly DependencyProperty StatusBarColorProperty;

        /// <summary>
        /// The dependency property backing the <see cref="StatusText"/> property.
        /// </summary>
        public static readonly DependencyProperty StatusTextProperty;

        /// <summary>
        /// The dependency property backing the <see cref="ProgressText"/> property.
        /// </summary>
        public static readonly DependencyProperty ProgressTextProperty;

        /// <summary>
        /// <para>Represents the dependency property that controls whether the main menu is visible
        /// with this window.</para>
        /// </summary>
        public static readonly DependencyProperty ShowMainMenuProperty;

        /// <summary>
        /// <para>Represents the dependency property that controls whether the window should show the
        /// tool bar tray as part of its template.</para>
        /// </summary>
        public static readonly DependencyProperty ShowToolBarTrayProperty;

        /// <summary>
        /// <para>Represents the dependency property that controls whether the window should show the
        /// progress bar as part of its template.</para>
        /// </summary>
        public static readonly DependencyProperty ShowProgressBarProperty;

        /// <summary>
        /// <para>Represents the dependency property that controls whether the progress bar is currently
        /// using the default behaviour or if its the marquee style.</para>
        /// </summary>
        public static readonly DependencyProperty ProgressBarIsIndeterminateProperty;

        /// <summary>
        /// The dependency property backing the <see cref="ShowBugstarEntryDialog"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowBugstarEntryDialogProperty;

        /// <summary>
        /// <para>Represents the dependency property that controls whether the status bar or footer
        /// should be shown as part of the window template.</para>
        /// </summary>
        public static readonly DependencyProperty ShowStatusBarProperty;

        /// <summary>
        /// The dependency property backing the <see cref="ShowProjectIdentifier"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowProjectIdentifierProperty;

        /// <summary>
        /// <para>Represents the dependency property that controls whether the status text is visible on
        /// the status bar.</para>
        /// </summary>
        public static readonly DependencyProperty ShowStatusTextProperty;

        /// <summary>
        /// The dependency property backing the <see cref="ShowProgressText"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowProgressTextProperty;

        /// <summary>
        /// <para>Represents the dependency property that controls the icon size that is used when the
        /// showing tool bars withing a tool bar tray with this window.</para>
        /// </summary>
        public static readonly DependencyProperty ToolBarIconSizeProperty;

        /// <summary>
        /// The dependency property key of the <see cref="IsInMenuMode"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey _isInMenuModePropertyKey;

        /// <summary>
        /// The dependency property backing the <see cref="IsInMenuMode"/> property.
        /// </summary>
        public static readonly DependencyProperty IsInMenuModeProperty;

        /// <summary>
        /// The dependency property key of the <see cref="IsShowingDebugOptions"/> property.
        /// </summary>
        private static readonly DependencyPropertyKey _isShowingDebugOptionsPropertyKey;

        /// <summary>
        /// The dependency property backing the <see cref="IsShowingDebugOptions"/> property.
        /// </summary>
        public static readonly DependencyProperty IsShowingDebugOptionsProperty;

        #region Fields

        /// <summary>
        /// Determines whether this window is only the out most window.
        /// </summary>
        private bool _onlyCloseWindow;

        /// <summary>
        /// The layout to set the tool bar tray.
        /// </summary>
        /// <remarks>
        /// We have to set this layout at a later time because of the way the tool bar tray
        /// control is built.
        /// </remarks>
        private string _toolBarLayout;

        /// <summary>
        /// A value indicating whether a bug is being composed; used to prevent bug report spamming.
        /// </summary>
        private bool _isComposingBug;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises static members of the <see cref="RsMainWindow"/> class.
        /// </summary>
        static RsMainWindow()
        {
            MainMenuIconSizeProperty =
                DependencyProperty.Register(
                "MainMenuIconSize",
                typeof(double),
                typeof(RsMainWindow),
                new FrameworkPropertyMetadata(16.0));

            StatusContentProperty =
                DependencyProperty.Register(
                "StatusContent",
                typeof(Object),
                typeof(RsMainWindow));

            StatusBarColorProperty =
                DependencyProperty.Register(
                "StatusBarColor",
                typeof(Brush),
                typeof(RsMainWindow),
                new PropertyMetadata(null, StatusBarColorPropertyChanged, CoerceStatusBarColor));

            StatusTextProperty =
                DependencyProperty.Register(
                "StatusText",
                typeof(String),
                typeof(RsMainWindow),
                new PropertyMetadata(null, null, CoerceStatusText));

            ProgressTextProperty =
                DependencyProperty.Register(
                "ProgressText",
                typeof(String),
                typeof(RsMainWindow));

            ShowMainMenuProperty =
                DependencyProperty.Register(
                "ShowMainMenu",
                typeof(Boolean),
                typeof(RsMainWindow),
                new PropertyMetadata(true));

            ShowToolBarTrayProperty =
                DependencyProperty.Register(
                "ShowToolBarTray",
                typeof(Boolean),
                typeof(RsMainWindow),
                new PropertyMetadata(true));

            ShowStatusBarProperty =
                DependencyProperty.Register(
                "ShowStatusBar",
                typeof(Boolean),
                typeof(RsMainWindow),
                new PropertyMetadata(true));

            ShowProjectIdentifierProperty =
                DependencyProperty.Register(
                "ShowProjectIdentifier",
                typeof(Boolean),
                typeof(RsMainWindow),
                new PropertyMetadata(true));

            ShowStatusTextProperty =
                DependencyProperty.Register(
                "ShowStatusText",
                typeof(Boolean),
                typeof(RsMainWindow),
                new PropertyMetadata(false));

            ShowProgressTextProperty =
                DependencyProperty.Register(
                "ShowProgressText",
                typeof(Boolean),
                typeof(RsMainWindow),
                new PropertyMetadata(false));

            ShowProgressBarProperty =
                DependencyProperty.Register(
                "ShowProgressBar",
                typeof(Boolean),
                typeof(RsMainWindow),
                new PropertyMetadata(false));

            ShowBugstarEntryDialogProperty =
                DependencyProperty.Register(
                "ShowBugstarEntryDialog",
                typeof(bool),
                typeof(RsMainWindow),
                new PropertyMetadata(true));

            ProgressBarIsIndeterminateProperty =
                DependencyProperty.Register(
                "ProgressBarIsIndeterminate",
                typeof(Boolean),
                typeof(RsMainWindow),
                new PropertyMetadata(false));

            ToolBarIconSizeProperty =
                DependencyProperty.Register(
                "ToolBarIconSize",
                typeof(double),
                typeof(RsMainWindow),
                new FrameworkPropertyMetadata(16.0));

            // Debugger.IsAttached is read once, when the type is first used. Attaching a debugger
            // later does not change the default.
            _isShowingDebugOptionsPropertyKey =
                DependencyProperty.RegisterAttachedReadOnly(
                "IsShowingDebugOptions",
                typeof(bool),
                typeof(RsMainWindow),
                new FrameworkPropertyMetadata(Debugger.IsAttached));

            _isInMenuModePropertyKey =
                DependencyProperty.RegisterAttachedReadOnly(
                "IsInMenuMode",
                typeof(bool),
                typeof(RsMainWindow),
                new FrameworkPropertyMetadata(false));

            IsShowingDebugOptionsProperty = _isShowingDebugOptionsPropertyKey.DependencyProperty;
            IsInMenuModeProperty = _isInMenuModePropertyKey.DependencyProperty;

            // AddOwner lets Value use RangeBase.ValueProperty, so a progress bar in the template
            // can bind to it directly.
            RangeBase.ValueProperty.AddOwner(typeof(RsMainWindow));

            // Without this, the window would use the base class style instead of the RsMainWindow
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsMainWindow),
                new FrameworkPropertyMetadata(typeof(RsMainWindow)));
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsMainWindow"/> class.
        /// </summary>
        protected RsMainWindow()
            : base()
        {
            SupportCoerceTitle = true;
            this.CoerceValue(StatusContentProperty);

            // These events track menu mode across the whole application, not only this window's
            // menus.
            InputManager.Current.EnterMenuMode += OnEnterMenuMode;
            InputManager.Current.LeaveMenuMode += OnLeaveMenuMode;

            // Each window gets its own ImageLibrary, bound directly so the crisp images in its
            // visual tree can find it.
            BindingOperations.SetBinding(
                this,
                RsCrispImage.ImageLibraryProperty,
                new Binding()
                {
                    Source = new ImageLibrary(),
                    BindsDirectlyToSource = true
                });
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this application is in menu mode or not.
        /// </summary>
        public bool IsInMenuMode
        {
            get { return (bool)GetValue(IsInMenuModeProperty); }
            private set { SetValue(_isInMenuModePropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this window is currently showing debug options and
        /// controls.
        /// </summary>
        public bool IsShowingDebugOptions
        {
            get { return (bool)GetValue(IsShowingDebugOptionsProperty); }
            private set { SetValue(_isShowingDebugOptionsPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the icon size that is used by image in the main menu.
        /// </summary>
        public double MainMenuIconSize
        {
            get { return (double)GetValue(MainMenuIconSizeProperty); }
            set { SetValue(MainMenuIconSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is the only window in use.
        /// </summary>
        public bool OnlyCloseWindow
        {
            get { return _onlyCloseWindow; }
            set
            {
                // Setting the same value again does not notify the command manager.
                if (_onlyCloseWindow == value)
                {
                    return;
                }

                _onlyCloseWindow = value;
                OnOnlyCloseWindowChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this window shows the main menu.
        /// </summary>
        public bool ShowMainMenu
        {
            get { return (Boolean)GetValue(ShowMainMenuProperty); }
            set { SetValue(ShowMainMenuProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this window shows the tool bar tray
        /// as part of its template.
        /// </summary>
        public bool ShowToolBarTray
        {
            get { return (Boolean)GetValue(ShowToolBarTrayProperty); }
            set { SetValue(ShowToolBarTrayProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this window shows the progress bar as
        /// part of its template.
        /// </summary>
        public bool ShowProgressBar
        {
            get { return (Boolean)GetValue(ShowProgressBarProperty); }
            set { SetValue(ShowProgressBarProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the progress bar should use the default
        /// behaviour or the marquee style.
        /// </summary>
        public bool ProgressBarIsIndeterminate
        {
            get { return (Boolean)GetValue(ProgressBarIsIndeterminateProperty); }
            set { SetValue(ProgressBarIsIndeterminateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show the footer or not.
        /// </summary>
        public bool ShowStatusBar
        {
            get { return (Boolean)GetValue(ShowStatusBarProperty); }
            set { SetValue(ShowStatusBarProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this window's footer object shows the
        /// project identifier.
        /// </summary>
        public bool ShowProjectIdentifier
        {
            get { return (Boolean)GetValue(ShowProjectIdentifierProperty); }
            set { SetValue(ShowProjectIdentifierProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a created bug should be entered
        /// using the Bugstar entry dialog.
        /// </summary>
        public bool ShowBugstarEntryDialog
        {
            get { return (bool)GetValue(ShowBugstarEntryDialogProperty); }
            set { SetValue(ShowBugstarEntryDialogProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color the status bar will have.
        /// </summary>
        public Brush StatusBarColor
        {
            get { return (Brush)GetValue(StatusBarColorProperty); }
            set { SetValue(StatusBarColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this window's footer object shows the
        /// status text.
        /// </summary>
        public bool ShowStatusText
        {
            get { return (Boolean)GetValue(ShowStatusTextProperty); }
            set { SetValue(ShowStatusTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this window's footer object shows the
        /// progress text.
        /// </summary>
        public bool ShowProgressText
        {
            get { return (Boolean)GetValue(ShowProgressTextProperty); }
            set { SetValue(ShowProgressTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content that is shown as part of the status line for this
        /// window.
        /// </summary>
        public Object StatusContent
        {
            get { return (Object)GetValue(StatusContentProperty); }
            set { SetValue(StatusContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the status text that should be shown on the status
        /// bar.
        /// </summary>
        public String StatusText
        {
            get { return (String)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the progress text that should be shown on the status
        /// bar.
        /// </summary>
        public String ProgressText
        {
            get { return (String)GetValue(ProgressTextProperty); }
            set { SetValue(ProgressTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon size to use by the tool bars in the tool bar tray.
        /// </summary>
        public double ToolBarIconSize
        {
            get { return (double)GetValue(ToolBarIconSizeProperty); }
            set { SetValue(ToolBarIconSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current value of this window's progress bar.
        /// </summary>
        public Double Value
        {
            get { return (Double)GetValue(RangeBase.ValueProperty); }
            set { SetValue(RangeBase.ValueProperty, value); }
        }

        /// <summary>
        /// Gets the command bar id for the file menu.
        /// </summary>
        protected virtual Guid FileMenuId
        {
            get { return SolvitraCommandManager.FileMenuId; }
        }

        /// <summary>
        /// Gets the command bar id for the help menu.
        /// </summary>
        protected virtual Guid HelpMenuId
        {
            get { return SolvitraCommandManager.HelpMenuId; }
        }

        /// <summary>
        /// Gets the command bar id for the tools menu.
        /// </summary>
        protected virtual Guid ToolsMenuId
        {
            get { return SolvitraCommandManager.ToolsMenuId; }
        }

        /// <summary>
        /// Gets the command bar id for the help tool bar.
        /// </summary>
        protected virtual Guid HelpToolBarId
        {
            get { return SolvitraCommandManager.HelpToolBarId; }
        }

        /// <summary>
        /// Gets the url to the help link.
        /// </summary>
        protected virtual String HelpUrl
        {
            get
            {
                RsApplication app = Application.Current as RsApplication;
                // The configured help link wins; otherwise the link comes from the assembly of the
                // concrete window type.
                if (app?.ApplicationConfig != null && !String.IsNullOrEmpty(app.ApplicationConfig.HelpLink))
                {
                    return app.ApplicationConfig.HelpLink;
                }

                return AssemblyInfo.GetHelpLink(GetType().Assembly);
            }
        }

        /// <summary>
        /// Gets the command bar id for the main menu.
        /// </summary>
        protected virtual Guid MainMenuId
        {
            get { return SolvitraCommandManager.MainMenuId; }
        }

        /// <summary>
        /// Gets the tool bar tray guid that is being used by this window. This is only used
        /// when the extended tool bar manager is being used.
        /// </summary>
        protected virtual Guid ToolBarTrayId
        {
            get { return SolvitraCommandManager.ToolBarTrayId; }
        }

        /// <summary>
        /// Gets the url to the release notes for this application.
        /// </summary>
        protected virtual String ReleaseNotesUrl
        {
            get
            {
                RsApplication app = Application.Current as RsApplication;
                // Null signals no release notes; CanExecuteViewReleaseNotes uses it to disable the
                // command.
                if (app?.ApplicationConfig == null || String.IsNullOrEmpty(app.ApplicationConfig.ReleaseNotesLink))
                {
                    return null;
                }

                return app.ApplicationConfig.ReleaseNotesLink;
            }
        }

        /// <summary>
        /// Gets the url to the telemetry link.
        /// </summary>
        protected virtual String TelemetryUrl
        {
            get
            {
                RsApplication app = Application.Current as RsApplication;
                if (app?.ApplicationConfig == null || String.IsNullOrEmpty(app.ApplicationConfig.TelemetryLink))
                {
                    return null;
                }

                return app.ApplicationConfig.TelemetryLink;
            }
        }
        
        /// <summary>
        /// Gets the commands that need to be put on the first main menu.
        /// </summary>
        private CommandBarItemViewModelCollection RootMenuCommands
        {
            get { return CommandBarItemViewModel.Create(MainMenuId); }
        }

        /// <summary>
        /// Gets the commands required for the tool bar tray context menu.
        /// </summary>
        private CommandBarItemViewModelCollection ToolBarTrayMenuCommands
        {
            get { return CommandBarItemViewModel.Create(ToolBarTrayId); }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Deserialises an "external" third party custom xml element.
        /// </summary>
        /// <param name="reader">
        /// A xml reader containing the serialised data.
        /// </param>
        /// <param name="provider">
        /// The object that provides culture specific formatting information.
        /// </param>
        /// <remarks>
        /// You __must__ return back control upon completion with the reader indicating end of
        /// the node or a fatal exception will be thrown.
        /// </remarks>
        public override void DeserialiseLayout(XmlReader reader, IFormatProvider provider)
        {
            String iconSize = String.Empty;

            base.DeserialiseLayout(reader, provider);
            // The loop stops at the first non-element content, normally the parent's end tag. This
            // leaves the reader on the end of the node, as the caller requires.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (!reader.IsStartElement())
                {
                    reader.Read();
                    continue;
                }

                if (String.CompareOrdinal("ToolBars", reader.Name) == 0)
                {
                    // A missing attribute becomes an empty string. That fails Int32.TryParse below
                    // and falls back to the default size.
                    iconSize = reader.GetAttribute("IconSize") ?? String.Empty;
                    // ReadOuterXml moves the reader past the whole ToolBars element, so the loop
                    // continues without another Read. The raw XML is kept because the tray items
                    // it refers to do not exist until the command bars are built in
                    // OnContentRendered.
                    _toolBarLayout = reader.ReadOuterXml();
                    continue;
                }

                // XNode.ReadFrom consumes the whole element, so the loop always moves forward. The
                // override gets its own subtree reader, so it cannot read past its element into
                // the outer document.
                using (XmlReader subTreeReader = System.Xml.Linq.XNode.ReadFrom(reader).CreateReader())
                {
                    DeserialiseLayoutNode(subTreeReader, provider);
                }
            }

            RsApplication app = Application.Current as RsApplication;
            // The fallback is 16 when the application is not an RsApplication. The stored size is
            // used only when resizing is allowed; otherwise the default always wins.
            int defaultIconSize = (int)(app?.DefaultToolBarIconSize ?? 16);

            if (app?.AllowToolBarIconResize == true)
            {
                int parsedIconSize;
                // TryParse accepts whole numbers only. A stored "24" restores 24, but "24.5" falls
                // back to the default.
                if (!Int32.TryParse(iconSize, out parsedIconSize))
                {
                    parsedIconSize = defaultIconSize;
                }

                ToolBarIconSize = parsedIconSize;
            }
            else
            {
                ToolBarIconSize = defaultIconSize;
            }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass)
        /// call ApplyTemplate. In simplest terms, this means the method is called just before a UI
        /// element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            RsApplication app = Application.Current as RsApplication;
            if (app == null)
            {
                return;
            }

            // The skin picker is filled in only while a debugger is attached. Otherwise the
            // template part stays empty.
            if (Debugger.IsAttached)
            {
                ApplySkinPickerTemplate(app);
            }
        }

        /// <summary>
        /// Serialises the "external" third party custom xml element. Third party serialisers should
        /// always write to a sub element.
        /// </summary>
        /// <param name="writer">
        /// An xml writer containing the serialised data.
        /// </param>
        /// <param name="provider">
        /// The object that provides culture specific formatting information.
        /// </param>
        public override void SerialiseLayout(XmlWriter writer, IFormatProvider provider)
        {
            base.SerialiseLayout(writer, provider);
            writer.WriteStartElement("ToolBars");
            if ((Application.Current as RsApplication)?.AllowToolBarIconResize == true)
            {
                // Invariant culture keeps the saved value readable in every locale. A size of 24.0
                // is written as "24".
                String propertyValue = ToolBarIconSize.ToString(CultureInfo.InvariantCulture);
                writer.WriteAttributeString("IconSize", propertyValue);
            }

            // When the template has no tray part, only an empty ToolBars element is written. The
            // icon size attribute is still saved when allowed.
            RsToolBarTray toolBarTray = GetTemplateChild("PART_ToolBarTray") as RsToolBarTray;
            if (toolBarTray != null)
            {
                foreach (ToolBar toolBar in toolBarTray.ToolBars)
                {
                    // Tool bars with no command bar view model have no id to restore by, so they
                    // are left out of the layout.
                    CommandBarItemViewModel memberToBeSerialised = toolBar.DataContext as CommandBarItemViewModel;
                    if (memberToBeSerialised == null)
                    {
                        continue;
                    }

                    writer.WriteStartElement("ToolBar");

                    // The "D" format must match the Guid.TryParseExact format used in
                    // LoadToolBarLayout, or saved tool bars will never match on reload.
                    String idValue = memberToBeSerialised.CommandBarItem.Id.ToString("D", provider);
                    writer.WriteAttributeString("id", idValue);

                    // This writes "True" or "False", which bool.TryParse reads back regardless of
                    // case.
                    String visibleValue = memberToBeSerialised.IsVisible.ToString(provider);
                    writer.WriteAttributeString("visible", visibleValue);

                    String bandValue = memberToBeSerialised.Band.ToString(provider);
                    writer.WriteAttributeString("band", bandValue);

                    String bandIndexValue = memberToBeSerialised.BandIndex.ToString(provider);
                    writer.WriteAttributeString("bandindex", bandIndexValue);

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Determines whether a command that toggles the tool bar icon size can be executed.
        /// </summary>
        /// <param name="data">
        /// The data that describes the command arguments.
        /// </param>
        /// <returns>
        /// This method always returns false.
        /// </returns>
        protected virtual bool CanToggleToolBarIconSize(CanExecuteCommandData data)
        {
            // The toggle command is disabled unless a derived window overrides this.
            return false;
        }

        /// <summary>
        /// Customises the specified application bug to make sure it has all the information it needs.
        /// </summary>
        /// <param name="bug">
        /// The bug to be customised.
        /// </param>
        protected virtual Task CustomiseApplicationBugAsync(LORVIVIO.Interop.Bugstar.Application.PendingBug bug)
        {
            return EmptyTask.CompletedTask;
        }

        /// <summary>
        /// Deserialises an "external" third party custom xml element.
        /// </summary>
        /// <param name="reader">
        /// A xml reader containing the serialised data.
        /// </param>
        /// <param name="provider">
        /// The object that provides culture specific formatting information.
        /// </param>
        protected virtual void DeserialiseLayoutNode(XmlReader reader, IFormatProvider provider)
        {
        }

        /// <summary>
        /// Called when the window is executing the "opening help" routed command.
        /// </summary>
        protected override void HandleContextHelp()
        {
            // Help does nothing, with no message, when no link is set.
            if (!String.IsNullOrWhiteSpace(HelpUrl))
            {
                Process.Start(HelpUrl);
            }
        }

        /// <summary>
        /// Called when the window has been closed but not destroyed.
        /// </summary>
        /// <param name="e">
        /// An <see cref="EventArgs"/> that contains the event data.
        /// </param>
        protected override void OnClosed(EventArgs e)
        {
            // InputManager.Current is process-wide, so these handlers must be removed or the
            // closed window would stay reachable and keep updating.
            InputManager.Current.EnterMenuMode -= OnEnterMenuMode;
            InputManager.Current.LeaveMenuMode -= OnLeaveMenuMode;

            base.OnClosed(e);
        }
        
        /// <summary>
        /// Adds the built in command bindings.
        /// </summary>
        protected virtual void AddBuiltInCommandBindings()
        {
            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.ViewHelp,
                OnViewHelp);

            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.ViewReleaseNotes,
                OnViewReleaseNotes,
                CanExecuteViewReleaseNotes);

            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.ViewTelemetry,
                OnViewTelemetry,
                CanExecuteViewTelemetry);

            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.ReportBug,
                OnReportBug,
                CanExecuteReportBug);

            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.ViewAbout,
                OnViewAbout);

            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.ViewApplicationLog,
                OnViewApplicationLog);

            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.ViewApplicationLogFolder,
                OnViewApplicationLogFolder);

            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.EmailApplicationLog,
                OnEmailApplicationLog);

            SolvitraCommandManager.AddBinding(
                this,
                EditorApplication.ViewSettings,
                OnViewSettings);

            SolvitraCommandManager.AddBinding<Boolean>(
                this,
                EditorApplication.ToggleToolBarIconSize,
                OnToggleToolBarIconSize,
                CanToggleToolBarIconSize);
        }

        /// <summary>
        /// Called when the application has finished loading or restoring its layout. This is
        /// used to build up the command instances.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected override void OnContentRendered(EventArgs e)
        {
            // Command bindings and command bar instances are set up here, after content is
            // rendered, not in the constructor.
            AddBuiltInCommandBindings();
            SolvitraCommandManager.AddMainWindowCommandBarInstances(
                MainMenuId,
                FileMenuId,
                HelpMenuId,
                ToolsMenuId);

            // The current value is sent again once the main window command bars exist, since
            // setting the property earlier has nothing to update yet.
            OnOnlyCloseWindowChanged();
            SolvitraCommandManager.AddMainWindowToolBarTrayInstances(ToolBarTrayId, HelpToolBarId);

            base.OnContentRendered(e);
            // The colour is coerced again once content is rendered, so the default can be taken
            // from the theme resources.
            this.CoerceValue(StatusBarColorProperty);
            RsMenu setMenu = GetTemplateChild("PART_MainMenu") as RsMenu;
            List<RsMenuItem> largeMenuItems = new List<RsMenuItem>();
            List<RsMenuItem> smallMenuItems = new List<RsMenuItem>();

            if (setMenu != null)
            {
                // Items must be empty before ItemsSource can be set; WPF throws if items were
                // added directly.
                setMenu.Items.Clear();
                Binding rootMenuBinding = new Binding();
                rootMenuBinding.Source = RootMenuCommands;
                rootMenuBinding.BindsDirectlyToSource = true;
                rootMenuBinding.Mode = BindingMode.OneWay;
                // With an Explicit trigger on a OneWay binding, the collection set here is the one
                // shown.
                rootMenuBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                setMenu.SetBinding(ItemsControl.ItemsSourceProperty, rootMenuBinding);

                ContextMenu contextMenu = setMenu.ContextMenu;
                if (contextMenu != null)
                {
                    CompositeCollection contextMenuItems = new CompositeCollection();

                    CollectionContainer trayVisibilityItems = new CollectionContainer();
                    // The tray commands are listed by their text, so the menu order does not
                    // depend on registration order.
                    trayVisibilityItems.Collection = ToolBarTrayMenuCommands.OrderBy(i => i.Text);
                    contextMenuItems.Add(trayVisibilityItems);
                    // The icon size choices exist only when resizing is allowed, matching what
                    // SerialiseLayout saves.
                    if ((Application.Current as RsApplication)?.AllowToolBarIconResize == true)
                    {
                        contextMenuItems.Add(new Separator());
                        RsMenuItem smallIcons = new RsMenuItem()
                        {
                            Header = "Small",
                            IsCheckable = true,
                            IsChecked = ((Int32)ToolBarIconSize == 16)
                        };

                        RsMenuItem largeIcons = new RsMenuItem()
                        {
                            Header = "Large",
                            IsCheckable = true,
                            IsChecked = ((Int32)ToolBarIconSize == 24)
                        };

                        smallIcons.Click += OnSmallIconChoiceItemClicked;
                        largeIcons.Click += OnLargeIconOptionItemClicked;
                        smallMenuItems.Add(smallIcons);
                        largeMenuItems.Add(largeIcons);

                        RsMenuItem iconSizeChoices = new RsMenuItem() { Header = "Icon Size" };
                        iconSizeChoices.Items.Add(smallIcons);
                        iconSizeChoices.Items.Add(largeIcons);

                        contextMenuItems.Add(iconSizeChoices);
                    }

                    contextMenu.ItemsSource = contextMenuItems;
                }
            }

            // This builds the same context menu as the main menu's. Both sets of size items go
            // into the shared lists, so their checks stay in step.
            RsToolBarTray trayControl = GetTemplateChild("PART_ToolBarTray") as RsToolBarTray;
            if (trayControl != null)
            {
                // Existing tool bars are cleared so the tray can take its items from the bound
                // command collection.
                trayControl.ToolBars.Clear();
                Binding trayMenuBinding = new Binding();
                trayMenuBinding.Source = ToolBarTrayMenuCommands;
                trayMenuBinding.BindsDirectlyToSource = true;
                trayMenuBinding.Mode = BindingMode.OneWay;
                trayMenuBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                trayControl.SetBinding(ItemsControl.ItemsSourceProperty, trayMenuBinding);

                ContextMenu contextMenu = trayControl.ContextMenu;
                if (contextMenu != null)
                {
                    CompositeCollection contextMenuItems = new CompositeCollection();

                    CollectionContainer trayVisibilityItems = new CollectionContainer();
                    trayVisibilityItems.Collection = ToolBarTrayMenuCommands.OrderBy(i => i.Text);
                    contextMenuItems.Add(trayVisibilityItems);
                    if ((Application.Current as RsApplication)?.AllowToolBarIconResize == true)
                    {
                        contextMenuItems.Add(new Separator());
                        RsMenuItem smallIcons = new RsMenuItem()
                        {
                            Header = "Small",
                            IsCheckable = true,
                            IsChecked = ((Int32)ToolBarIconSize == 16)
                        };

                        RsMenuItem largeIcons = new RsMenuItem()
                        {
                            Header = "Large",
                            IsCheckable = true,
                            IsChecked = ((Int32)ToolBarIconSize == 24)
                        };

                        smallIcons.Click += OnSmallIconChoiceItemClicked;
                        largeIcons.Click += OnLargeIconOptionItemClicked;
                        smallMenuItems.Add(smallIcons);
                        largeMenuItems.Add(largeIcons);

                        RsMenuItem iconSizeChoices = new RsMenuItem() { Header = "Icon Size" };
                        iconSizeChoices.Items.Add(smallIcons);
                        iconSizeChoices.Items.Add(largeIcons);

                        contextMenuItems.Add(iconSizeChoices);
                    }

                    contextMenu.ItemsSource = contextMenuItems;
                }
            }

            // Item1 holds every "Large" item and Item2 every "Small" item from both context menus.
            // The click handlers use this to update all of them together.
            Tuple<List<RsMenuItem>, List<RsMenuItem>> sharedTag = new Tuple<List<RsMenuItem>, List<RsMenuItem>>(largeMenuItems, smallMenuItems);

            foreach (RsMenuItem item in smallMenuItems)
            {
                item.Tag = sharedTag;
            }

            foreach (RsMenuItem item in largeMenuItems)
            {
                item.Tag = sharedTag;
            }

            // This must run after the tray's ItemsSource is bound, because the layout is applied
            // to the view models in ToolBarTrayMenuCommands.
            LoadToolBarLayout();
        }

        /// <summary>
        /// Handles when the large icon option item is clicked; the user would like to switch the tool bar icon size to 24 pixels in width.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void OnLargeIconOptionItemClicked(object sender, RoutedEventArgs e)
        {
            ToolBarIconSize = 24;
            // The size is set before the Tag check, so it changes even for a sender without the
            // shared tuple.
            Tuple<List<RsMenuItem>, List<RsMenuItem>> menuList = ((FrameworkElement)sender).Tag as Tuple<List<RsMenuItem>, List<RsMenuItem>>;
            if (menuList == null)
            {
                return;
            }

            // Item2 holds the small items; they are unchecked and the large ones are checked, so
            // only one choice shows as selected.
            foreach (RsMenuItem item in menuList.Item2 ?? Enumerable.Empty<RsMenuItem>())
            {
                item.IsChecked = false;
            }

            foreach (RsMenuItem item in menuList.Item1 ?? Enumerable.Empty<RsMenuItem>())
            {
                item.IsChecked = true;
            }
        }

        /// <summary>
        /// Handles when the small icon option item is clicked; the user would like to switch the tool bar icon size to 16 pixels in width.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void OnSmallIconChoiceItemClicked(object sender, RoutedEventArgs e)
        {
            ToolBarIconSize = 16;
            Tuple<List<RsMenuItem>, List<RsMenuItem>> menuList = ((FrameworkElement)sender).Tag as Tuple<List<RsMenuItem>, List<RsMenuItem>>;
            if (menuList == null)
            {
                return;
            }

            // This mirrors the large handler: Item1, the large items, is unchecked and Item2, the
            // small items, is checked.
            foreach (RsMenuItem item in menuList.Item1 ?? Enumerable.Empty<RsMenuItem>())
            {
                item.IsChecked = false;
            }

            foreach (RsMenuItem item in menuList.Item2 ?? Enumerable.Empty<RsMenuItem>())
            {
                item.IsChecked = true;
            }
        }

        /// <summary>
        /// Invoked when the view about window command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual void OnViewAbout(ExecuteCommandData data)
        {
            Assembly entryAssembly = GetType().Assembly;
            // The config may be null when no service provider or config provider is available; the
            // about window is still shown.
            RsAboutWindow aboutWindow = new RsAboutWindow(entryAssembly, GetServiceProvider()?.GetService<IConfigProvider>()?.Config);
            aboutWindow.Owner = this;
            // Owning the dialog keeps it centred over and above this window.
            aboutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Invoked when the view application log command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual void OnViewApplicationLog(ExecuteCommandData data)
        {
            try
            {
                LogFactory.FlushApplicationLog();
                // A null log name becomes "" so that Process.Start fails and the catch shows the
                // message.
                Process.Start(LogFactory.ApplicationLogFilename ?? "");
            }
            catch (System.Exception)
            {
                RsMessageBox.Show(WindowResources.ViewApplicationLogFailedMsg);
            }
        }

        /// <summary>
        /// Invoked when the view application log folder command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual void OnViewApplicationLogFolder(ExecuteCommandData data)
        {
            try
            {
                LogFactory.FlushApplicationLog();
                // The /select switch opens the folder with the log file highlighted.
                Process.Start("explorer.exe", "/select,\"" + LogFactory.ApplicationLogFilename + "\"");
            }
            catch (System.Exception)
            {
                RsMessageBox.Show(WindowResources.ViewApplicationLogFolderFailedMsg);
            }
        }

        /// <summary>
        /// Invoked when the email application log command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual void OnEmailApplicationLog(ExecuteCommandData data)
        {
            try
            {
                ITypedServiceProvider provider = GetServiceProvider();
                // A missing service provider or config throws here, and the catch below turns it
                // into the failure message.
                RsCommentWindow.RsCommentWindow commentWindow = RsCommentWindowFactory.GetEmailCommentWindow(provider.GetService<LORVIVIO.Configuration.IConfigProvider>().HubConfig);
                // Cancelling the comment window sends nothing and shows no error.
                if (commentWindow.ShowDialog() != true)
                {
                    return;
                }

                String comment = commentWindow.Comment;

                IApplicationInfoProvider appInfoProvider = provider.GetService<IApplicationInfoProvider>();
                // The address lists are split on ';', and empty entries are dropped by SafeSplit's
                // second argument.
                string[] primaryRecipients = appInfoProvider.AuthorEmailAddress.SafeSplit(';', true);
                string[] ccRecipients = appInfoProvider.CCMailRecipients
                    .SafeSplit(';', true);
                using (LORVIVIO.Interop.Microsoft.Office.Outlook.IApplication app = OutlookApplication.Create())
                using (IMailItem item = (IMailItem)COMWrapper.Wrap(app.CreateItem(OlItemType.olMailItem), typeof(IMailItem)))
                {
                    foreach (String recipient in primaryRecipients)
                    {
                        item.Recipients.Add(recipient).Type = (int)OlMailRecipientType.olTo;
                    }

                    foreach (String ccRecipient in ccRecipients)
                    {
                        item.Recipients.Add(ccRecipient).Type = (int)OlMailRecipientType.olCC;
                    }

                    // Names are resolved before the mail is shown, so bad addresses are flagged in
                    // the mail client.
                    item.Recipients.ResolveAll();

                    String projectName = appInfoProvider.CommandOptions.Project.FriendlyName;
                    String branch = appInfoProvider.CommandOptions.Branch.Name;
                    item.Subject = "[" + projectName + " - " + branch + "] " + appInfoProvider.ProductName + " Application Log";
                    item.Body = "Additional information: " + comment;
                    // The log is flushed right before attaching, so the mail carries the latest
                    // entries.
                    LogFactory.FlushApplicationLog();
                    string logFileName = Path.GetFileName(LogFactory.ApplicationLogFilename);

                    // The attachment goes at position Body.Length + 1, just after the body text.
                    // For a 30 character body, that is 31.
                    item.Attachments.Add(LogFactory.ApplicationLogFilename, (int)OlAttachmentType.olByValue, item.Body.Length + 1, logFileName);
                    item.Save();
                    // Display(false) opens the mail without blocking, so the user can edit and
                    // send it themselves.
                    item.Display(false);
                }
            }
            catch (System.Exception)
            {
                RsMessageBox.Show(WindowResources.EmailApplicationLogFailedMsg);
            }
        }

        /// <summary>
        /// Invoked when the view settings command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual void OnViewSettings(ExecuteCommandData data)
        {
            (Application.Current as RsApplication)?.ShowSettingsWindow(this);
        }
        #endregion Methods

        #region Property Callback Functions

        /// <summary>
        /// Coerce value callback for the <see cref="StatusText"/> dependency property.
        /// </summary>
        private static object CoerceStatusText(DependencyObject s, object baseValue)
        {
            String value = baseValue as String;
            if (value == null)
            {
                // Only null becomes "Ready". An empty string is kept and shows blank.
                return "Ready";
            }

            return value;
        }

        /// <summary>
        /// Coerce value callback for the <see cref="StatusBarColor"/> dependency property.
        /// </summary>
        private static object CoerceStatusBarColor(DependencyObject s, object baseValue)
        {
            RsMainWindow mainWindow = s as RsMainWindow;
            Brush value = baseValue as Brush;
            if (!(baseValue is Brush))
            {
                // Null or any non-brush value is replaced by a solid brush of the theme's window
                // border colour. FindResource throws if that key is missing, and the cast needs
                // the resource to be a Color.
                value = new SolidColorBrush((Color)mainWindow?.FindResource(ThemeBrushes.WindowBorderKey));
            }

            return value;
        }

        /// <summary>
        /// Property changed callback for the <see cref="StatusBarColor"/> dependency property.
        /// </summary>
        private static void StatusBarColorPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            RsMainWindow window = dependencyObject as RsMainWindow;
            // The value read here has already been coerced. Only solid brushes can drive the glow;
            // other brush kinds leave it unchanged.
            SolidColorBrush newValue = window?.StatusBarColor as SolidColorBrush;
            if (newValue != null)
            {
                window.ActiveGlowColour = newValue.Color;
            }
        }
        #endregion Property Callback Functions

        #region Private Methods

        /// <summary>
        /// Applies information to the debug only skin picker template item.
        /// </summary>
        /// <param name="app">
        /// The application this window is associated with.
        /// </param>
        private void ApplySkinPickerTemplate(RsApplication app)
        {
            ComboBox skinPicker = GetTemplateChild("PART_SkinPicker") as ComboBox;
            if (skinPicker != null)
            {
                skinPicker.ItemsSource = RsApplicationBase.AvailableThemes;
                skinPicker.SelectedItem = app.CurrentTheme;
                // The handler keeps the application reference from when the template was applied.
                skinPicker.SelectionChanged += (a, b) => app.SetTheme((ApplicationTheme)skinPicker.SelectedItem);
            }
        }

        /// <summary>
        /// Applies information to the debug only chrome template item.
        /// </summary>
        /// <param name="app">
        /// The application this window is associated with.
        /// </param>
        [Conditional("DEBUG")]
        private void ApplyDebugChromeTemplate(RsApplication app)
        {
            CheckBox debugChrome = GetTemplateChild("PART_DebugChrome") as CheckBox;
            if (debugChrome != null)
            {
                // The debug chrome starts on when no debugger is attached.
                debugChrome.IsChecked = !Debugger.IsAttached;
                debugChrome.Click += (a, b) => SetDebugChrome(app, debugChrome.IsChecked.Value);
                if (!Debugger.IsAttached)
                {
                    SetDebugChrome(app, true);
                }
            }
        }

        /// <summary>
        /// Loads the pending tool bar layout.
        /// </summary>
        private void LoadToolBarLayout()
        {
            if (_toolBarLayout == null)
            {
                return;
            }

            using (StringReader stringReader = new StringReader(_toolBarLayout))
            using (XmlReader reader = XmlReader.Create(stringReader, new XmlReaderSettings() { CloseInput = true }))
            {
                // Unlike DeserialiseLayout, this reader holds only the stored ToolBars fragment,
                // so it runs until the input is exhausted.
                while (reader.MoveToContent() != XmlNodeType.None)
                {
                    if (!reader.IsStartElement())
                    {
                        reader.Read();
                        continue;
                    }

                    // The ToolBars wrapper and any unknown elements are stepped into or over one
                    // node at a time, so nested ToolBar elements are still reached.
                    if (String.CompareOrdinal("ToolBar", reader.Name) != 0)
                    {
                        reader.Read();
                        continue;
                    }

                    Guid idValue;
                    if (!Guid.TryParseExact(reader.GetAttribute("id"), "D", out idValue))
                    {
                        // An entry whose id is missing or not in "D" format is skipped whole, so
                        // the rest of the layout still loads.
                        reader.Skip();
                        continue;
                    }

                    foreach (CommandBarItemViewModel trayItem in ToolBarTrayMenuCommands)
                    {
                        // Stored ids with no matching tray item are ignored. A tool bar that no
                        // longer exists leaves no trace.
                        if (trayItem.CommandBarItem == null || trayItem.CommandBarItem.Id != idValue)
                        {
                            continue;
                        }

                        bool isVisible;
                        // Each attribute is applied on its own. A missing or unreadable value
                        // keeps the item's current setting.
                        if (bool.TryParse(reader.GetAttribute("visible"), out isVisible))
                        {
                            trayItem.IsVisible = isVisible;
                        }

                        int band;
                        if (Int32.TryParse(reader.GetAttribute("band"), out band))
                        {
                            trayItem.Band = band;
                        }

                        int bandIndex;
                        // If bandindex is missing, the visibility and band read above still stay
                        // applied.
                        if (!Int32.TryParse(reader.GetAttribute("bandindex"), out bandIndex))
                        {
                            break;
                        }

                        trayItem.BandIndex = bandIndex;
                        break;
                    }

                    // Skip moves past the ToolBar element whether or not a match was found.
                    reader.Skip();
                }
            }

            // The pending layout is cleared so it is applied only once, even if content is
            // rendered again.
            _toolBarLayout = null;
        }

        /// <summary>
        /// Called when the application enters menu mode.
        /// </summary>
        /// <param name="s">
        /// The sender of this event.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void OnEnterMenuMode(object s, EventArgs e)
        {
            IsInMenuMode = true;
        }

        /// <summary>
        /// Called when the application leaves menu mode.
        /// </summary>
        /// <param name="s">
        /// The sender of this event.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void OnLeaveMenuMode(object s, EventArgs e)
        {
            IsInMenuMode = false;
        }

        /// <summary>
        /// Occur when only the out most window has been set.
        /// </summary>
        private void OnOnlyCloseWindowChanged()
        {
            SolvitraCommandManager.OnlyCloseMainWindow(_onlyCloseWindow);
        }
        #endregion Private Methods

        #region Reporting Bugs

        /// <summary>
        /// Invoked should we need to create a bug using the console tool function.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual async void OnReportBug(ExecuteCommandData data)
        {
            // An async void handler: any exception escaping CreateBugAsync would be raised on the
            // dispatcher, which is why CreateBugAsync catches its own failures.
            await CreateBugAsync();
        }

        /// <summary>
        /// Creates the bug using Bugstar.
        /// </summary>
        protected async Task CreateBugAsync()
        {
            ITypedServiceProvider provider = GetServiceProvider();
            // When the application is not a typed service provider, reporting does nothing and
            // gives no message.
            if (provider == null)
            {
                return;
            }

            LORVIVIO.Interop.Bugstar.Application.BugstarApplication app = new LORVIVIO.Interop.Bugstar.Application.BugstarApplication();
            // Nothing is composed unless the bug tracking application is running, so the user is
            // told at once.
            if (!app.IsBugstarRunning())
            {
                RsMessageBox.Show(
                    WindowResources.BugstarNotRunningMessage,
                    WindowResources.BugstarNotRunningCaption);

                return;
            }

            IBugstarInfoProvider bugInfoProvider = provider.GetService<IBugstarInfoProvider>();
            IApplicationInfoProvider appInfoProvider = provider.GetService<IApplicationInfoProvider>();
            // This and the calls below throw if a service is missing. That happens before the try
            // block, so it is not turned into the failure message.
            IToolsVersion toolsVersion = provider.GetService<IConfigProvider>().Config.Version;
            try
            {
                // While this is set, CanExecuteReportBug returns false. This stops a second report
                // from starting during the awaits and the modal dialog.
                _isComposingBug = true;
                Boolean createBug = true;
                LORVIVIO.Interop.Bugstar.Application.PendingBug bug = new LORVIVIO.Interop.Bugstar.Application.PendingBug();
                bug.Project = bugInfoProvider.BugstarProjectName;
                bug.Summary = String.Format("{0} - ", appInfoProvider.ProductName);
                bugInfoProvider.DefaultBugCCList.ForEach(cc => bug.CCList.Add(cc));
                bugInfoProvider.BugstarTags.ForEach(cc => bug.Tags.Add(cc));

                bug.Owner = bugInfoProvider.DefaultBugOwner;
                bug.ComponentId = bugInfoProvider.BugstarComponentId;
                bug.FoundIn = toolsVersion.ExpectedToolsVersion.Label + " - All";

                // The log is flushed first so the attached file holds everything logged up to this
                // report.
                LogFactory.FlushApplicationLog();
                bug.FileAttachments.Add(LogFactory.ApplicationLogFilename);

                MemoryStream screenshotStream = null;
                try
                {
                    BitmapSource appScreenshot = CaptureScreenshot();
                    screenshotStream = new MemoryStream();
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(appScreenshot));
                    encoder.Save(screenshotStream);
                    // The stream is rewound so the attachment is read from its first byte, not
                    // from the end where the encoder stopped.
                    screenshotStream.Position = 0;

                    bug.AddStreamedAttachment("MainWindowScreenshot.png", screenshotStream);
                }
                catch (Exception ex)
                {
                    // A failed screenshot is only logged. The bug is still created with the log
                    // attached.
                    LogFactory.ApplicationLog.ToolException(ex, "An exception occurred while attempting to capture a screen shot to attach to the bug.");
                }

                // Derived windows can add to the bug here before the user sees the dialog.
                await CustomiseApplicationBugAsync(bug);

                RsBugstarEntryDialog dlg;
                // With the dialog turned off, the bug is sent with the default "<product> - "
                // summary and no description.
                if (ShowBugstarEntryDialog)
                {
                    dlg = new RsBugstarEntryDialog(appInfoProvider.ProductName);
                    // A dialog closed without a result counts as cancel, so no bug is created.
                    createBug = dlg.ShowDialog() ?? false;
                    if (createBug)
                    {
                        bug.Summary = dlg.Summary;
                        bug.Description = dlg.Description;
                    }
                }

                // The flag is cleared before the bug is sent. The finally block clears it again on
                // every other path, including exceptions.
                _isComposingBug = false;
                if (createBug)
                {
                    app.CreateBug(bug);
                }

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
                _isComposingBug = false;
            }
        }

        /// <summary>
        /// Invoked when we need to check whether the report bug command can be executed or not.
        /// </summary>
        /// <param name="canExecuteCommandData">
        /// The data used in the evaluation.
        /// </param>
        protected virtual bool CanExecuteReportBug(CanExecuteCommandData canExecuteCommandData)
        {
            return !_isComposingBug;
        }
        #endregion Reporting Bugs

        #region Tool Bar Tray Options

        /// <summary>
        /// Invoked when the toggle tool bar icon size command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        private void OnToggleToolBarIconSize(ExecuteCommandData<Boolean> data)
        {
            if (data.Parameter)
            {
                // The toggle uses 28 for large, not the 24 used by the context menu. After
                // toggling, neither "Small" nor "Large" shows as checked.
                ToolBarIconSize = 28;
            }
            else
            {
                ToolBarIconSize = 16;
            }
        }

        /// <summary>
        /// Happens when the user pressed the configure buttons command in the tool bar tray context menu.
        /// </summary>
        /// <param name="sender">
        /// The sender that invoked this routed event.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private void OnToolbarCommandCustomiseItemClicked(object sender, RoutedEventArgs e)
        {
            RsCustomiseWindow window = new RsCustomiseWindow();
            window.Owner = this;
            window.ShowDialog();
        }
        #endregion // Tool Bar Tray Options

        #region Help

        /// <summary>
        /// Invoked when the view help command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual void OnViewHelp(ExecuteCommandData data)
        {
            IntPtr help = new IntPtr(0xF180);
            User32.SendMessage(Handle, WindowMessage.SYSCOMMAND, help, IntPtr.Zero);
        }
        #endregion // Help

        #region Release Notes

        /// <summary>
        /// Invoked when the view release notes command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual void OnViewReleaseNotes(ExecuteCommandData data)
        {
            Process.Start(ReleaseNotesUrl);
        }

        /// <summary>
        /// Determines whether the view release notes command can be executed.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual bool CanExecuteViewReleaseNotes(CanExecuteCommandData data)
        {
            // Disabling the command on a blank URL keeps OnViewReleaseNotes from passing null to
            // Process.Start.
            return !String.IsNullOrWhiteSpace(ReleaseNotesUrl);
        }
        #endregion // Release Notes

        #region Telemetry

        /// <summary>
        /// Invoked when the view telemetry command is invoked.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual void OnViewTelemetry(ExecuteCommandData data)
        {
            Process.Start(TelemetryUrl);
        }

        /// <summary>
        /// Determines whether the view telemetry command can be executed.
        /// </summary>
        /// <param name="data">
        /// The data that was passed with the command that was executed.
        /// </param>
        protected virtual bool CanExecuteViewTelemetry(CanExecuteCommandData data)
        {
            // Disabling the command on a blank URL keeps OnViewTelemetry from passing null to
            // Process.Start.
            return !String.IsNullOrWhiteSpace(TelemetryUrl);
        }
        #endregion // Telemetry

        #region Private Methods

        /// <summary>
        /// Toggles the debug chrome in the application style.
        /// </summary>
        /// <param name="app">
        /// The application whose resources are used to switch the debug chrome on and off.
        /// </param>
        /// <param name="enabled">
        /// True if enabling the debug chrome; otherwise, false.
        /// </param>
        private void SetDebugChrome(RsApplication app, Boolean enabled)
        {
            Object glowKey = ThemeBrushes.WindowBorderKey;
            Object textKey = ThemeBrushes.WindowStatusTextKey;
            Boolean alreadySetup = false;
            // Keys are compared by reference, so only the exact theme key object counts as set up.
            foreach (Object key in app.Resources.Keys)
            {
                if (key == glowKey)
                {
                    alreadySetup = true;
                    break;
                }
            }

            // Resources are added only if missing and removed only if present, so toggling twice
            // in a row does not throw on duplicate keys.
            if (!alreadySetup & enabled)
            {
                app.Resources.Add(glowKey, Colors.Pink);
                app.Resources.Add(textKey, Brushes.Black);
            }
            else if (alreadySetup && !enabled)
            {
                // Remove the debug chrome.
                app.Resources.Remove(glowKey);
                app.Resources.Remove(textKey);
            }
        }

        /// <summary>
        /// Attempts to convert the current application object to a typed service provider.
        /// </summary>
        /// <returns>
        /// The object that describes the type service provider for the current application instance.
        /// </returns>
        private ITypedServiceProvider GetServiceProvider()
        {
            // Null when the application object does not implement the provider interface; callers
            // must check.
            return Application.Current as ITypedServiceProvider;
        }
        #endregion // Private Methods

        /// <summary>
        /// The function that is used to handle the incoming windows messages.
        /// </summary>
        /// <param name="window">
        /// The handle of the window that this message belongs to.
        /// </param>
        /// <param name="msg">
        /// The id of the message.
        /// </param>
        /// <param name="wordParam">
        /// Additional message-dependent data. Word Param.
        /// </param>
        /// <param name="longParam">
        /// Additional message-dependent data. Long Param.
        /// </param>
        /// <param name="handled">
        /// A value indicating whether the current message has been handles.
        /// </param>
        /// <returns>
        /// Zero if the message has been handled; otherwise the value the message handler for this
        /// window should return.
        /// </returns>
        protected override IntPtr MessageHook(IntPtr window, Int32 msg, IntPtr wordParam, IntPtr longParam, ref bool handled)
        {
            // Only RsWindowMessage values are intercepted. Values other than Exit return zero
            // without reaching the base hook, and handled stays as it was.
            if (Enum.IsDefined(typeof(RsWindowMessage), msg))
            {
                RsWindowMessage rsMsg = (RsWindowMessage)msg;
                if (rsMsg == RsWindowMessage.Exit)
                {
                    var app = Application.Current as RsApplication;
                    // Shutdown is skipped if the application is already exiting, so a repeated
                    // Exit message does not start it twice.
                    if (app != null && !app.Exiting)
                    {
                        app.Shutdown();
                    }

                    // Exit is marked handled even when the application is not an RsApplication.
                    handled = true;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }

            return base.MessageHook(window, msg, wordParam, longParam, ref handled);
        }
    }
}
