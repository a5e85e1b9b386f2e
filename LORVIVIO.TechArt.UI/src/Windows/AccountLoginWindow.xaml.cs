/*
 * Shows a modal dialog that asks for a password and hands it back as a SecureString. GetPassword
 * creates the window on the application's dispatcher, owned by the main window and bound to a
 * UserViewModel for the configured user name, with an optional message shown above the password
 * box. The caller blocks until the dialog closes. Return and Escape run the same commands as the
 * Login and Cancel buttons.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor;
using IConfigProvider = LORVIVIO.Configuration.IConfigProvider;
using LORVIVIO.TechArt.UI.ViewModels;

namespace LORVIVIO.TechArt.UI.Windows
{
    /// <summary>
    /// Interaction logic for AccountLoginWindow.xaml
    /// </summary>
    public partial class AccountLoginWindow : RsWindow
    {
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Returns fixed placeholder text for every user; the window does not look up a name here.
        /// </summary>
        public string FullName
        {
            get { return "Retriving..."; }
        }

        public string JobTitle
        {
            get { return "Retriving..."; }
        }

        public ICommand LoginCommand { get; }
        
        internal AccountLoginWindow()
        {
            InitializeComponent();
            
            this.CancelCommand = new RelayCommand(_ =>
            {
                // The password is cleared before closing because GetPassword treats an empty
                // password as cancel.
                PasswordBox.Password = String.Empty;
                Close();
            });
            this.CancelButton.Command = this.CancelCommand;
            InputBindings.Add(new InputBinding(CancelCommand, new KeyGesture(Key.Escape)));

            this.LoginCommand = new RelayCommand(_ => Close());
            this.LoginButton.Command = this.LoginCommand;
            InputBindings.Add(new InputBinding(LoginCommand, new KeyGesture(Key.Return)));
            // Hidden rather than Collapsed keeps the label's layout space, so the box does not
            // move as the user types.
            PasswordBox.PasswordChanged += (sender, args) =>
            {
                PasswordBoxLabel.Visibility = String.IsNullOrEmpty(PasswordBox.Password)
                    ? Visibility.Visible
                    : Visibility.Hidden;
            };
        }

        public static SecureString GetPassword(IConfigProvider configProvider, string message = null)
        {
            System.Windows.Application application = System.Windows.Application.Current;
            if (application == null)
            {
                // Thrown before any window is made, so a missing Application never reaches the
                // dispatcher call.
                throw new InvalidOperationException("Account Login must be invoked from an EditorFramework based tool.");
            }

            SecureString password = null;
            // Invoke is synchronous, so a caller on a worker thread waits here until ShowDialog
            // returns; the closure sets the outer password variable.
            application.Dispatcher.Invoke(() =>
            {
                AccountLoginWindow loginWindow = new AccountLoginWindow();
                loginWindow.Owner = System.Windows.Application.Current.MainWindow;
                // Config.Username is read inside the dispatcher call, so configProvider must not
                // be null.
                loginWindow.DataContext = UserViewModel.Get(configProvider.Config.Username);

                if (String.IsNullOrEmpty(message))
                {
                    loginWindow.MessageTextBox.Visibility = Visibility.Collapsed;
                }
                else
                {
                    loginWindow.MessageTextBox.Text = message;
                }

                // Focus is set before ShowDialog so typing goes straight into the password box.
                loginWindow.PasswordBox.Focus();
                loginWindow.ShowDialog();
                // Login and Cancel both just close the window; an empty password gives null, and
                // the caller gets the SecureString still held by the password box.
                password = (loginWindow.PasswordBox.SecurePassword.Length == 0) ? null : loginWindow.PasswordBox.SecurePassword;
            });

            return password;
        }
    }
}
