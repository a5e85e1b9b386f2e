using System.Windows;

namespace LORVIVIO.Base.Windows.Dialogs
{

    /// <summary>
    /// Login dialog; shows a LoginViewModel and hands the password back to it on OK.
    /// </summary>
    public partial class LoginWindow : Window
    {
        #region Constructor
        public LoginWindow(LoginViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            this.Owner = viewModel.Owner;
        }
        #endregion // Constructor

        #region Event Handlers
        private void OnOk(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)this.DataContext).Password = this.PasswordBox.Password;
            this.DialogResult = true;
        }
        #endregion // Event Handlers
    }

} // LORVIVIO.Base.Windows.Dialogs namespace
