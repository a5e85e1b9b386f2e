/*
 * Supplies the add-command dialog with the command categories and with the definitions of the
 * selected category. Each change to SelectedCategory raises a Definitions change and selects that
 * category's first definition, so the two selections stay in step.
 */
using System.Collections.Generic;
using System.Linq;


namespace LORVIVIO.Editor.Controls.Customisation
{
	internal class AddCommandWindowDataContext : NotifyPropertyChangedBase
	{
		#region Fields

		private string _selectedCategory;

		private CommandDefinition _selectedDefinition;

		#endregion // Fields

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the 
		/// <see cref="LORVIVIO.Editor.Controls.Customisation.AddCommandWindowDataContext"/>.
		/// </summary>
		public AddCommandWindowDataContext()
		{
			// Going through the setter also selects the category's first definition. With no
			// categories, SelectedCategory stays null.
			this.SelectedCategory = this.Categories.FirstOrDefault();
		}

		#endregion // Constructor

		#region Properties

		public IEnumerable<string> Categories
		{
			get { return SolvitraCommandManager.AllCategories; }
		}

		public IEnumerable<CommandDefinition> Definitions
		{
			// Recomputed on every read, so views see a new list only when the SelectedCategory
			// setter raises its Definitions notification.
			get { return SolvitraCommandManager.GetDefinitions(this.SelectedCategory); }
		}

		public string SelectedCategory
		{
			get
			{
				return _selectedCategory;
			}
			set
			{
				if (SetProperty(ref _selectedCategory, value, "SelectedCategory"))
				{
					this.NotifyPropertyChanged("Definitions");
					// Resetting here stops Confirm from acting on a definition left over from the
					// previous category.
					this.SelectedDefinition = this.Definitions.FirstOrDefault();
				}
			}
		}

		public CommandDefinition SelectedDefinition
		{
			get
			{
				return _selectedDefinition;
			}
			set
			{
				SetProperty(ref _selectedDefinition, value, "SelectedDefinition");
			}
		}

		#endregion // Properties
	} // LORVIVIO.Editor.Controls.Customisation.AddCommandWindowDataContext {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}
