namespace LORVIVIO.TechArt.UI.ViewModels
{
    /// <summary>
    /// A user shown by the user view: name, user name and email.
    /// </summary>
    public class UserViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// The view models made so far, by user name.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, UserViewModel> Users =
            new System.Collections.Concurrent.ConcurrentDictionary<string, UserViewModel>(System.StringComparer.OrdinalIgnoreCase);

        private string _name;
        private string _username;
        private string _email;
        #endregion

        #region Properties
        /// <summary>
        /// The display name.
        /// </summary>
        public string Name { get => this._name; set => this.SetProperty(ref this._name, value); }

        /// <summary>
        /// The account name.
        /// </summary>
        public string Username { get => this._username; set => this.SetProperty(ref this._username, value); }

        /// <summary>
        /// The email address; null when unknown.
        /// </summary>
        public string Email { get => this._email; set => this.SetProperty(ref this._email, value); }
        #endregion

        #region Methods
        /// <summary>
        /// The view model of the named user, made on first request and shared after that.
        /// </summary>
        public static UserViewModel Get(string username)
        {
            return Users.GetOrAdd(username ?? string.Empty, name => new UserViewModel { Name = name, Username = name });
        }
        #endregion
    }
}
