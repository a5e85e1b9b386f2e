/*
 * Hosts a dialog for picking a command. Cancel sets DialogResult to false and Confirm sets it to
 * true. Confirm is enabled only while the DataContext is an AddCommandWindowDataContext with a
 * non-null SelectedDefinition.
 */
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls.Customisation
{
	/// <summary>
	/// Interaction logic for AddCommandWindow.xaml
	/// </summary>
	public partial class AddCommandWindow : RsWindow
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="LORVIVIO.Editor.Controls.Customisation.AddCommandWindow"/> class.
		/// </summary>
		public AddCommandWindow()
		{
			InitializeComponent();

			// The bindings sit on the window, so routed commands raised by controls inside it
			// bubble up to these handlers.
			this.CommandBindings.Add(new CommandBinding(
				CustomViewCommands.CancelCommandSelection, OnCancelCommandSelectionExecuted));
			this.CommandBindings.Add(new CommandBinding(
				CustomViewCommands.ConfirmCommandSelection,
				OnConfirmCommandSelectionExecuted,
				CanConfirmCommandSelection));
		}

		#endregion // Constructor

		#region Command Handlers

		private void CanConfirmCommandSelection(object s, CanExecuteRoutedEventArgs e)
		{
			AddCommandWindowDataContext dataContext = this.DataContext as AddCommandWindowDataContext;
			// A missing DataContext, or one of another type, disables Confirm instead of throwing.
			if (dataContext == null)
			{
				e.CanExecute = false;
				return;
			}

			e.CanExecute = dataContext.SelectedDefinition != null;
		}

		private void OnCancelCommandSelectionExecuted(object s, ExecutedRoutedEventArgs e)
		{
			// Setting DialogResult on a window opened with ShowDialog closes it and makes
			// ShowDialog return this value.
			this.DialogResult = false;
		}

		private void OnConfirmCommandSelectionExecuted(object s, ExecutedRoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		#endregion // Command Handlers
	} // LORVIVIO.Editor.Controls.Customisation.AddCommandWindow {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}
