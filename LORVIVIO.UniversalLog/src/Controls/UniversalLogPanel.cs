using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

 namespace LORVIVIO.UniversalLog.Controls
{
    /// <summary>
    /// Control for displaying the content of a UniversalLog object as a list of entries
    /// </summary>
    public class UniversalLogPanel : ContentControl
    {
        #region Dependency Properties
        /// <summary>
        /// RefreshCommand dependency property
        /// </summary>
        internal static DependencyProperty RefreshCommandProperty = DependencyProperty.Register("RefreshCommand", typeof(ICommand), typeof(UniversalLogPanel), new UIPropertyMetadata(null));

        /// <summary>
        /// SendEmail dependency property
        /// </summary>
        internal static DependencyProperty SendEmailCommandProperty = DependencyProperty.Register("SendEmailCommand", typeof(ICommand), typeof(UniversalLogPanel), new UIPropertyMetadata(null));

        /// <summary>
        /// ShowProfileCommand dependency property
        /// </summary>
        internal static DependencyProperty ShowProfileCommandProperty = DependencyProperty.Register("ShowProfileCommand", typeof(ICommand), typeof(UniversalLogPanel), new UIPropertyMetadata(null));

        /// <summary>
        /// ShowErrors dependency property
        /// </summary>
        internal static DependencyProperty ShowErrorsProperty = DependencyProperty.Register("ShowErrors", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// ShowWarnings dependency property
        /// </summary>
        internal static DependencyProperty ShowWarningsProperty = DependencyProperty.Register("ShowWarnings", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// ShowDebugMessages dependency property
        /// </summary>
        internal static DependencyProperty ShowDebugMessagesProperty = DependencyProperty.Register("ShowDebugMessages", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// ShowMessages dependency property
        /// </summary>
        internal static DependencyProperty ShowMessagesProperty = DependencyProperty.Register("ShowMessages", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// ShowGrid dependency property
        /// </summary>
        internal static DependencyProperty ShowGridProperty = DependencyProperty.Register("ShowGrid", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// WordWrap dependency property
        /// </summary>
        internal static DependencyProperty WordWrapProperty = DependencyProperty.Register("WordWrap", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// ShowGridTextOption dependency property
        /// </summary>
        internal static DependencyProperty ShowGridTextOptionProperty = DependencyProperty.Register("ShowGridTextOption", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// ShowWordWrapOption dependency property
        /// </summary>
        internal static DependencyProperty ShowWordWrapOptionProperty = DependencyProperty.Register("ShowWordWrapOption", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// ShowRefreshOption dependency property
        /// </summary>
        internal static DependencyProperty ShowRefreshOptionProperty = DependencyProperty.Register("ShowRefreshOption", typeof(Boolean), typeof(UniversalLogPanel), new FrameworkPropertyMetadata(true));
        #endregion // Dependency Properties

        #region Constructor
        /// <summary>
        /// Static constructor
        /// </summary>
        static UniversalLogPanel()
        {
            // Tells WPF to look up the template from a style keyed by this type. Without it, the
            // panel renders with ContentControl's default style, and none of the switches or
            // command buttons appear.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UniversalLogPanel), new FrameworkPropertyMetadata(typeof(UniversalLogPanel)));
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// Command to refresh the log view
        /// </summary>
        public ICommand RefreshCommand
        {
            // Bindings and XAML read and write the registered property directly, not these
            // wrappers, so logic added to any getter or setter here is skipped for bound values.
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        /// <summary>
        /// Command for the creation of a new email to support concerning the errors in this log view
        /// </summary>
        public ICommand SendEmailCommand
        {
            // All three commands default to null. Each host must supply its own, because the panel
            // defines no behaviour for them.
            get { return (ICommand)GetValue(SendEmailCommandProperty); }
            set { SetValue(SendEmailCommandProperty, value); }
        }

        /// <summary>
        /// Command for the viewing of the recorded session profile recorded against this log
        /// </summary>
        public ICommand ShowProfileCommand
        {
            get { return (ICommand)GetValue(ShowProfileCommandProperty); }
            set { this.SetValue(ShowProfileCommandProperty, value); }
        }

        /// <summary>
        /// flag to indicate whether errors should be shown in this control
        /// </summary>
        public bool ShowErrors
        {
            // Unboxing is safe only because the property is registered as Boolean with a non-null
            // default. If the registered type changes, this cast and the wrapper type must change
            // with it.
            get { return (Boolean)GetValue(ShowErrorsProperty); }
            set { SetValue(ShowErrorsProperty, value); }
        }

        /// <summary>
        /// flag to indicate whether warnings should be shown in this control
        /// </summary>
        public bool ShowWarnings
        {
            // Each category flag defaults to true, so every kind of entry is listed until a caller
            // clears one.
            get { return (Boolean)GetValue(ShowWarningsProperty); }
            set { SetValue(ShowWarningsProperty, value); }
        }

        /// <summary>
        /// flag to indicate whether debug messages should be shown in this control
        /// </summary>
        public bool ShowDebugMessages
        {
            get { return (Boolean)GetValue(ShowDebugMessagesProperty); }
            set { this.SetValue(ShowDebugMessagesProperty, value); }
        }

        /// <summary>
        /// flag to indicate whether standard messages should be shown in this control
        /// </summary>
        public bool ShowMessages
        {
            get { return (bool)GetValue(ShowMessagesProperty); }
            set { SetValue(ShowMessagesProperty, value); }
        }

        /// <summary>
        /// flag to indicate whether the grid view should be shown in this control
        /// </summary>
        public bool ShowGrid
        {
            // True selects the grid display and false the text display. The default is true, so
            // the grid shows first.
            get { return (bool)GetValue(ShowGridProperty); }
            set { SetValue(ShowGridProperty, value); }
        }

        /// <summary>
        /// flag to indicate whether text with this control should wordwrap
        /// </summary>
        public bool WordWrap
        {
            // This is the only flag that defaults to false, so text does not wrap unless a caller
            // turns it on.
            get { return (bool)GetValue(WordWrapProperty); }
            set { SetValue(WordWrapProperty, value); }
        }
        
        /// <summary>
        /// flag to indicate whether grid/text option should be displayed with this control
        /// </summary>
        public bool ShowGridTextOption
        {
            // This decides only whether the grid/text switch is offered. ShowGrid keeps its value
            // even when the switch is hidden.
            get { return (bool)GetValue(ShowGridTextOptionProperty); }
            set { SetValue(ShowGridTextOptionProperty, value); }
        }

        /// <summary>
        /// flag to indicate whether word wrap option should be displayed with this control
        /// </summary>
        public bool ShowWordWrapOption
        {
            // This hides only the switch. WordWrap keeps whatever value it was given.
            get { return (bool)GetValue(ShowWordWrapOptionProperty); }
            set { SetValue(ShowWordWrapOptionProperty, value); }
        }

        /// <summary>
        /// flag to indicate whether the refresh option should be displayed with this control
        /// </summary>
        public bool ShowRefreshOption
        {
            // This hides only the refresh option. RefreshCommand may still be set and run by other
            // means.
            get { return (bool)GetValue(ShowRefreshOptionProperty); }
            set { SetValue(ShowRefreshOptionProperty, value); }
        }
        #endregion // Properties
    }
}
