/*
 * Closes the window from either button, and only the exit path sets StartupCancelled on the view
 * model, so that flag is what distinguishes an exit from a launch.
 */
using System.Windows;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.Launcher.UI.ViewModel;
using LORVIVIO.TechArt.UI.Utilities;

namespace LORVIVIO.TechArt.Launcher.UI.Windows
{
	/// <summary>
	/// Interaction logic for ProfileBuildSelectionWindow.xaml
	/// </summary>
	public partial class ProfileBuildSelectionWindow : RsWindow
	{
		public ProfileBuildSelectionWindow()
		{
			InitializeComponent();
		}

		private void ExitClick(object sender, RoutedEventArgs e)
		{
			ProfileBuildSelectionViewModel vm = DataContextUtilities.Extract<ProfileBuildSelectionViewModel>(sender);
			// Set before Close so the flag is already in place when the window closes.
			vm.StartupCancelled = true;
			this.Close();
		}

		private void LaunchClick(object sender, RoutedEventArgs e)
		{
			// Leaves StartupCancelled as it was.
			this.Close();
		}
	}
} // LORVIVIO.TechArt.Launcher.UI.Windows
