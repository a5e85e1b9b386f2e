using System;
using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A login window helper class for showing one of the application's custom login windows.
    /// This class cannot be inherited.
    /// </summary>
    public static class RsLoginWindow
    {
        /// <summary>
        /// Shows this instance with a login delegate.
        /// </summary>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="loginDelegate">
        /// The delegate that will be used within the dialog to validate a users attempts at
        /// logging in.
        /// </param>
        /// <returns>
        /// A value indicating whether the dialog was accepted or not; otherwise, false if
        /// the user canceled the dialog.
        /// </returns>
        public static bool Show(String title, LoginAttemptDelegate loginDelegate)
        {
            // All shorter overloads forward here with a null owner, a null icon and empty
            // credentials, so behaviour differs only in what the caller supplies.
            return RsLoginWindow.Show(null, null, String.Empty, String.Empty, title, loginDelegate);
        }

        /// <summary>
        /// Shows this instance with a login delegate.
        /// </summary>
        /// <param name="icon">
        /// The icon to display on the title bar of the custom window.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="loginDelegate">
        /// The delegate that will be used within the dialog to validate a users attempts at
        /// logging in.
        /// </param>
        /// <returns>
        /// A value indicating whether the dialog was accepted or not; otherwise, false if
        /// the user canceled the dialog.
        /// </returns>
        public static bool Show(ImageSource icon, String title, LoginAttemptDelegate loginDelegate)
        {
            return RsLoginWindow.Show(null, icon, String.Empty, String.Empty, title, loginDelegate);
        }

        /// <summary>
        /// Shows this instance with a login delegate.
        /// </summary>
        /// <param name="owner">
        /// The window that will own this login dialog.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="loginDelegate">
        /// The delegate that will be used within the dialog to validate a users attempts at
        /// logging in.
        /// </param>
        /// <returns>
        /// A value indicating whether the dialog was accepted or not; otherwise, false if
        /// the user canceled the dialog.
        /// </returns>
        public static bool Show(Window owner, String title, LoginAttemptDelegate loginDelegate)
        {
            return RsLoginWindow.Show(owner, null, String.Empty, String.Empty, title, loginDelegate);
        }

        /// <summary>
        /// Shows this instance with a login delegate.
        /// </summary>
        /// <param name="owner">
        /// The window that will own this login dialog.
        /// </param>
        /// <param name="icon">
        /// The icon to display on the title bar of the custom window.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="loginDelegate">
        /// The delegate that will be used within the dialog to validate a users attempts at
        /// logging in.
        /// </param>
        /// <returns>
        /// A value indicating whether the dialog was accepted or not; otherwise, false if
        /// the user canceled the dialog.
        /// </returns>
        public static bool Show(Window owner, ImageSource icon, String title, LoginAttemptDelegate loginDelegate)
        {
            return RsLoginWindow.Show(owner, icon, String.Empty, String.Empty, title, loginDelegate);
        }

        /// <summary>
        /// Shows this instance with a login delegate.
        /// </summary>
        /// <param name="username">
        /// The username that is already in place for this call.
        /// </param>
        /// <param name="password">
        /// The password that is already in place for this call.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="loginDelegate">
        /// The delegate that will be used within the dialog to validate a users attempts at
        /// logging in.
        /// </param>
        /// <returns>
        /// A value indicating whether the dialog was accepted or not; otherwise, false if
        /// the user canceled the dialog.
        /// </returns>
        public static bool Show(
            String username, String password, String title, LoginAttemptDelegate loginDelegate)
        {
            // Credentials given here are placed in the dialog before it opens; the user can still
            // edit them before the delegate is asked to check them.
            return RsLoginWindow.Show(null, null, username, password, title, loginDelegate);
        }

        /// <summary>
        /// Shows this instance with a login delegate.
        /// </summary>
        /// <param name="icon">
        /// The icon to display on the title bar of the custom window.
        /// </param>
        /// <param name="username">
        /// The username that is already in place for this call.
        /// </param>
        /// <param name="password">
        /// The password that is already in place for this call.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="loginDelegate">
        /// The delegate that will be used within the dialog to validate a users attempts at
        /// logging in.
        /// </param>
        /// <returns>
        /// A value indicating whether the dialog was accepted or not; otherwise, false if
        /// the user canceled the dialog.
        /// </returns>
        public static bool Show(
            ImageSource icon, String username, String password, String title, LoginAttemptDelegate loginDelegate)
        {
            return RsLoginWindow.Show(null, icon, username, password, title, loginDelegate);
        }

        /// <summary>
        /// Shows this instance with a login delegate.
        /// </summary>
        /// <param name="owner">
        /// The window that will own this login dialog.
        /// </param>
        /// <param name="icon">
        /// The icon to display on the title bar of the custom window.
        /// </param>
        /// <param name="username">
        /// The username that is already in place for this call.
        /// </param>
        /// <param name="password">
        /// The password that is already in place for this call.
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="loginDelegate">
        /// The delegate that will be used within the dialog to validate a users attempts at
        /// logging in.
        /// </param>
        /// <returns>
        /// A value indicating whether the dialog was accepted or not; otherwise, false if
        /// the user canceled the dialog.
        /// </returns>
        public static bool Show(
            Window owner,
            ImageSource icon,
            String username,
            String password,
            String title,
            LoginAttemptDelegate loginDelegate)
        {
            // A new window is built for every call, so no state from a previous sign-in carries
            // over.
            RsLoginInternalWindow window = new RsLoginInternalWindow();
            window.Title = title;
            // The delegate is handed to the window before it is shown so that the first attempt
            // already has a check routine to run; nothing here guards against a null delegate.
            window.SetLoginDelegate(loginDelegate);
            // The icon is always requested at 32 by 32 units regardless of overload; overloads
            // without an icon pass null, so SetIcon must accept a null source.
            window.SetIcon(icon, 32.0, 32.0);
            // Prefilled credentials are set after the delegate and icon but before ShowDialog, so
            // the fields are populated when the window first appears; overloads without
            // credentials pass empty strings rather than null.
            window.SetUsername(username);
            window.SetPassword(password);
            // A null owner leaves the dialog unowned, so it is not kept above or centred on any
            // window; every overload without an owner passes null here.
            window.Owner = owner;
            // The help button is always shown on this dialog; no overload lets callers turn it
            // off.
            window.ShowHelpButton = true;
            // ShowDialog blocks the calling thread until the dialog closes, so this method must be
            // called on the UI thread, and every login attempt is checked through the delegate
            // while the call is still pending.
            bool? result = window.ShowDialog();
            // ShowDialog on a WPF window returns a nullable bool that is not null once the dialog
            // closes normally, so Value is read directly; a window closed without setting
            // DialogResult yields false, which callers see as a cancel.
            return result.Value;
        }
    } // LORVIVIO.Editor.Controls.RsLoginWindow {Class}
} // LORVIVIO.Editor.Controls {Namespace}
