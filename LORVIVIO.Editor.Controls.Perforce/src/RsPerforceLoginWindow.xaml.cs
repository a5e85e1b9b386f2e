using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Interaction logic for RsPerforceLoginWindow.xaml
    /// </summary>
    internal partial class RsPerforceLoginWindow : RsWindow
    {
        #region Fields
        /// <summary>
        /// The private field for the <see cref="AttemptCommand"/> property.
        /// </summary>
        private static RoutedCommand _attemptCommand;

        /// <summary>
        /// The number of times login has been attempted already. This field can't be constant
        /// due to being incremented each time a login is attempted.
        /// </summary>
        private int _attempts = 0;

        /// <summary>
        /// The private field used for the <see cref="LoginDelegate"/> property.
        /// </summary>
        private PerforceLoginAttemptDelegate _delegate;

        /// <summary>
        /// The private field used for the <see cref="PerforceObject"/> property.
        /// </summary>
        private LORVIVIO.Interop.Perforce.P4 _perforceObject;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsPerforceLoginWindow"/> class.
        /// </summary>
        static RsPerforceLoginWindow()
        {
            // Registered once per type, so every window instance shares this command and the XAML
            // button can bind to it by its static property.
            RsPerforceLoginWindow._attemptCommand = new RoutedCommand(
                "AttemptCommand", typeof(RsPerforceLoginWindow));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsPerforceLoginWindow"/> class.
        /// </summary>
        public RsPerforceLoginWindow()
        {
            // The template must be built before the Caps Lock check below, because it touches
            // CapsLockMessage.
            InitializeComponent();
            // Toggled reflects the lock state, not whether the key is held, so the warning shows
            // correctly even when the window opens with Caps Lock already on.
            KeyStates caps = Keyboard.GetKeyStates(Key.CapsLock);
            if ((caps & KeyStates.Toggled) == KeyStates.Toggled)
            {
                CapsLockMessage.Visibility = Visibility.Visible;
            }
            else
            {
                CapsLockMessage.Visibility = Visibility.Collapsed;
            }

            // The binding is per instance, so the Login button only runs against this window's
            // delegate and wrapper object.
            CommandBindings.Add(
                new CommandBinding(
                    AttemptCommand,
                    AttemptLogin,
                    CanAttemptLogin));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the command that gets call when a user attempts to login.
        /// </summary>
        public static RoutedCommand AttemptCommand
        {
            get { return RsPerforceLoginWindow._attemptCommand; }
        }

        /// <summary>
        /// Gets or sets the perforce client name.
        /// </summary>
        public string Client
        {
            get { return this.ClientTextBox.Text; }
            set { this.ClientTextBox.Text = value; }
        }

        /// <summary>
        /// The delegate that is used to process the login attempt.
        /// </summary>
        public PerforceLoginAttemptDelegate LoginDelegate
        {
            // Write-only; while it is null, CanAttemptLogin keeps the Login button disabled.
            set { this._delegate = value; }
        }

        /// <summary>
        /// Gets the password for the user.
        /// </summary>
        public string Password
        {
            get { return this.PasswordBox.Password; }
        }

        /// <summary>
        /// Sets the object that's used for performing the login.
        /// </summary>
        public LORVIVIO.Interop.Perforce.P4 PerforceObject
        {
            // Must be set before Login is pressed; AttemptLogin throws if it is still null.
            set { _perforceObject = value; }
        }

        /// <summary>
        /// Gets or sets the perforce server to login to.
        /// </summary>
        public string Port
        {
            get { return this.PortTextBox.Text; }
            set { this.PortTextBox.Text = value; }
        }

        /// <summary>
        /// Gets or sets the username that will be used to establish the connection.
        /// </summary>
        public string Username
        {
            get { return this.UsernameTextBox.Text; }
            set { this.UsernameTextBox.Text = value; }
        }
        #endregion

        #region Event Handling
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Caps Lock may have been toggled while another window had focus, so the warning is
            // refreshed when focus returns.
            KeyStates caps = Keyboard.GetKeyStates(Key.CapsLock);
            if ((caps & KeyStates.Toggled) == KeyStates.Toggled)
            {
                CapsLockMessage.Visibility = Visibility.Visible;
            }
            else
            {
                CapsLockMessage.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Runs after every key press, including Caps Lock itself, so the warning follows the
            // toggle at once.
            KeyStates caps = Keyboard.GetKeyStates(Key.CapsLock);
            if ((caps & KeyStates.Toggled) == KeyStates.Toggled)
            {
                CapsLockMessage.Visibility = Visibility.Visible;
            }
            else
            {
                CapsLockMessage.Visibility = Visibility.Collapsed;
            }
        }
        #endregion Event Handling

        #region Command callback methods
        /// <summary>
        /// Called when the <see cref="AttemptCommand"/> is executed.
        /// </summary>
        /// <param name="s">
        /// The source that executed the command.
        /// </param>
        /// <param name="e">
        /// A event args object containing any extra parameters about the event.
        /// </param>
        private async void AttemptLogin(object s, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The spinner is shown before the checks so the finally block always has a visible
                // spinner to hide, even when a check throws.
                SpinControl.IsSpinning = true;
                SpinControl.Visibility = Visibility.Visible;

                if (_delegate == null)
                {
                    throw new MissingMethodException(
                        "Unable to attempt a login without a login delegate");
                }

                if (_perforceObject == null)
                {
                    throw new ArgumentNullException(
                        "PerforceObject",
                        "Unable to attempt a login without a perforce wrapper object");
                }

                // Post-increment: the first attempt reports 0 previous attempts, the second 1, and
                // so on. Retry starts as true so the handler can set it to false to close the
                // dialog.
                PerforceLoginAttemptData args = new PerforceLoginAttemptData(
                    this.UsernameTextBox.Text,
                    this.PasswordBox.Password,
                    true,
                    this._attempts++,
                    _perforceObject);
                // The delegate runs on a thread-pool thread so the spinner keeps animating. It
                // must not touch the window's controls, and all later lines resume on the UI
                // thread.
                bool result =
                    await
                        System.Threading.Tasks.Task.Factory.StartNew(() => this._delegate.Invoke(args));
                if (result)
                {
                    // Setting DialogResult closes the window and returns true from ShowDialog.
                    this.DialogResult = true;
                }
                else
                {
                    // A failed attempt shows the handler's message and keeps the dialog open
                    // unless the handler cleared Retry.
                    this.ErrorMessage.Text = args.ErrorMessage;
                    if (!args.Retry)
                    {
                        this.DialogResult = false;
                    }
                }
            }
            finally
            {
                // Runs on success, failure and exceptions alike, so the spinner never stays
                // visible after an attempt.
                this.SpinControl.Visibility = Visibility.Collapsed;
                this.SpinControl.IsSpinning = false;
            }
        }

        /// <summary>
        /// Determines whether the <see cref="AttemptLogin"/> command can be executed.
        /// </summary>
        /// <param name="s">
        /// The source that is trying to execute the command.
        /// </param>
        /// <param name="e">
        /// A event args object containing any extra parameters about the event.
        /// </param>
        private void CanAttemptLogin(object s, CanExecuteRoutedEventArgs e)
        {
            // Login stays disabled until a delegate is set and both the username and password
            // contain more than whitespace.
            if (this._delegate == null)
            {
                e.CanExecute = false;
            }
            else if (String.IsNullOrWhiteSpace(this.UsernameTextBox.Text))
            {
                e.CanExecute = false;
            }
            else if (String.IsNullOrWhiteSpace(this.PasswordBox.Password))
            {
                e.CanExecute = false;
            }
            else e.CanExecute = true;
        }
        #endregion
    } // RsPerforceLoginWindow {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
