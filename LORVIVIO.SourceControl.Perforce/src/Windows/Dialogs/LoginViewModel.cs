using System;
using System.ComponentModel;
using System.Windows;

namespace LORVIVIO.Base.Windows.Dialogs
{

    /// <summary>
    /// View model of the login dialog: title, message and image shown, the user name and the password entered.
    /// </summary>
    public class LoginViewModel : INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Window the dialog is shown over; may be null.
        /// </summary>
        public Window Owner { get; private set; }

        public String Title { get; private set; }

        public String Message { get; private set; }

        /// <summary>
        /// Image shown beside the message (pack URI).
        /// </summary>
        public Uri Image { get; private set; }

        public String Username
        {
            get { return m_username; }
            set { m_username = value; OnPropertyChanged("Username"); }
        }
        private String m_username;

        public bool IsUsernameReadOnly
        {
            get { return m_isUsernameReadOnly; }
            set { m_isUsernameReadOnly = value; OnPropertyChanged("IsUsernameReadOnly"); }
        }
        private bool m_isUsernameReadOnly;

        /// <summary>
        /// Password entered; set by the window when the user accepts.
        /// </summary>
        public String Password { get; set; }
        #endregion // Properties

        #region Constructor
        public LoginViewModel(Window owner, String title, String message, Uri image)
        {
            this.Owner = owner;
            this.Title = title;
            this.Message = message;
            this.Image = image;
        }
        #endregion // Constructor

        #region Private Methods
        private void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(name));
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Base.Windows.Dialogs namespace
