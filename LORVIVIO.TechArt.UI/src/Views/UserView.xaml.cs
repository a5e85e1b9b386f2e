/*
 * Code-behind for a user details view with picture size and visibility properties, which default
 * to 120 high, 90 wide and shown. Its click handlers open a button's context menu beneath it,
 * start a mailto link for the view model's email, open a hyperlink's target, and copy the email or
 * username to the clipboard. Handlers read the data from DataContext cast to UserViewModel. The
 * email-sending handler logs any exception it catches, while the clipboard handlers discard
 * theirs.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.UI.Utilities;
using LORVIVIO.TechArt.UI.ViewModels;

namespace LORVIVIO.TechArt.UI.Views
{
    /// <summary>
    /// Interaction logic for UserView.xaml
    /// </summary>
    public partial class UserView : RsUserControl
    {
        #region Picture Dependency Properties 
        public static readonly DependencyProperty PictureHeightProperty =
            DependencyProperty.Register(
                "PictureHeight", 
                typeof(int), 
                typeof(UserView),
                new PropertyMetadata(120));

        public static readonly DependencyProperty PictureWidthProperty =
            DependencyProperty.Register(
                "PictureWidth",
                typeof(int),
                typeof(UserView),
                new PropertyMetadata(90));

        public static readonly DependencyProperty ShowPictureProperty =
            DependencyProperty.Register(
                "ShowPicture",
                typeof(bool), 
                typeof(UserView),
                new PropertyMetadata(true));

        /// <summary>
        /// Picture Height
        /// </summary>
        public int PictureHeight
        {
            get => (int)GetValue(PictureHeightProperty);
            set => SetValue(PictureHeightProperty, value);
        }

        /// <summary>
        /// Picture Width
        /// </summary>
        public int PictureWidth
        {
            get => (int)GetValue(PictureWidthProperty);
            set => SetValue(PictureWidthProperty, value);
        }

        /// <summary>
        /// Guide to render the image or not.
        /// </summary>
        public bool ShowPicture
        {
            get => (bool)GetValue(ShowPictureProperty);
            set => SetValue(ShowPictureProperty, value);
        }

        #endregion // Picture Dependency Properties

        /// <summary>
        /// Accessor to the ViewModel that this View presumably binds to; given we're
        /// a UserControl it is possible that we don't always have one.
        /// </summary>
        private UserViewModel UserViewModel => DataContext as UserViewModel;

        public UserView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Opens the clicked button's own context menu instead of waiting for a right-click; a
        /// button without a menu is left alone.
        /// </summary>
        private void ButtonBase_CopyOnClick(object sender, RoutedEventArgs e)
        {
            Button buttonBase = sender as Button;
            if (buttonBase.ContextMenu != null)
            {
                // The menu is anchored to the button and set to Bottom placement so it drops down
                // under it before IsOpen shows it.
                buttonBase.ContextMenu.PlacementTarget = buttonBase;
                buttonBase.ContextMenu.Placement = PlacementMode.Bottom;
                buttonBase.ContextMenu.Visibility = Visibility.Visible;
                buttonBase.ContextMenu.IsOpen = true;
            }
        }
        
        private void ButtonBase_SendEmailOnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The address is prefixed with the mailto scheme and passed to Process.Start; a
                // null address skips the call entirely.
                if (UserViewModel.Email != null)
                    Process.Start("mailto:" + this.UserViewModel.Email);
            }
            catch (Exception ex)
            {
                // Any failure to launch is logged rather than shown to the user.
                ApplicationUtilities.Log.ToolException(ex, "Failed to send email from userview");
            }
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Only Hyperlink senders are handled, and the link's original URI text is passed to
            // Process.Start.
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink != null)
                Process.Start(hyperlink.NavigateUri.OriginalString);
        }

        private void MenuItem_CopyEmailAddressOnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copying is skipped when there is no address, and clipboard exceptions are caught
                // and ignored.
                if (UserViewModel.Email != null)
                    Clipboard.SetDataObject(UserViewModel.Email);
            }
            catch (Exception)
            {
            }
        }

        private void MenuItem_CopyUserNameOnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the email copy, the username has no null check, and any exception here is
                // also caught and ignored.
                Clipboard.SetDataObject(UserViewModel.Username);
            }
            catch (Exception)
            {
            }
        }
    } // LORVIVIO.TechArt.UI.Views.UserView
} // LORVIVIO.TechArt.UI.Views
