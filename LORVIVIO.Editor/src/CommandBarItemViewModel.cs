using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor.Imaging;
using LORVIVIO.Editor.Resources;
using LORVIVIO.Editor.View;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor
{
	/// <summary>
	/// A view model that represents a <see cref="CommandBarItem"/> object.
	/// </summary>
	public class CommandBarItemViewModel : NotifyPropertyChangedBase
	{
		#region Fields
		/// <summary>
		/// The command instance that represents no action.
		/// </summary>
		private static readonly RoutedCommand _emptyCommand;

		/// <summary>
		/// The object used to synchronise access to the static caches.
		/// </summary>
		private static readonly object _syncRoot;

		/// <summary>
		/// A dictionary holding references to view models that have been
		/// created to represent command bar items keyed by their id.
		/// </summary>
		private static Dictionary<Guid, CommandBarItemViewModelCollection> _creationCache;

		/// <summary>
		/// A list of commands ids that need to resort their contents due to a 
		/// priority change.
		/// </summary>
		private static List<Guid> _delayedPriorityChanges;

		/// <summary>
		/// A flag indicating whether we are in the process of resetting all
		/// items.
		/// </summary>
		private static bool _resettingItems;

		/// <summary>
		/// A stored count of definitions that are yet to be resolved on the
		/// view models.
		/// </summary>
		private static int _unresolvedDefinitions;

		/// <summary>
		/// The command item this view model represents.
		/// </summary>
		private CommandBarItem _commandBarItem;

		/// <summary>
		/// The command definition this command item references.
		/// </summary>
		private CommandDefinition _commandDefinition;

		/// <summary>
		/// A value indicating what display type of command this is.
		/// </summary>
		private CommandItemDisplayType _displayType;

		/// <summary>
		/// The view model collection of combo items associated with this command.
		/// </summary>
		private ComboItemsCollection _comboItems;

		/// <summary>
		/// A list of dynamic menu items that rely on the ViewModel instance that is wrapping
		/// the dynamic menu.
		/// </summary>
		private DynamicMenuChildren _dynamicChildren;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes static members of the
		///  <see cref="CommandBarItemViewModel" /> class.
		/// </summary>
		static CommandBarItemViewModel()
		{
			_creationCache = new Dictionary<Guid, CommandBarItemViewModelCollection>();
			_delayedPriorityChanges = new List<Guid>();
			_syncRoot = new object();

			_emptyCommand = new RoutedCommand("Empty", typeof(CommandBarItemViewModel));
		}

		/// <summary>
		/// Initializes a new instance of the
		///  <see cref="CommandBarItemViewModel" /> class.
		/// </summary>
		/// <param name="item">
		/// The command bar item this view model represents.
		/// </param>
		internal CommandBarItemViewModel(CommandBarItem item)
		{
			// If this is null then this item is a separator.
			if (item == null)
			{
				_displayType = CommandItemDisplayType.Separator;
			}
			else
			{
				this.CommandBarItem = item;

				// Attempt to resolve the actual item.
				CommandInstance instance = item as CommandInstance;
				if (instance != null)
				{
					ICommand command = instance.Command;
					this.CommandDefinition = SolvitraCommandManager.GetDefinition(command);

					if (this.CommandDefinition == null)
					{
						// No definition is registered for this command yet. The item is counted so
						// that OnDefinitionAdded can attach the definition later, and until then
						// it is shown as a plain button.
						_unresolvedDefinitions++;
						_displayType = CommandItemDisplayType.Button;
					}
					else
					{
						if (_commandDefinition is ToggleButtonCommand)
						{
							_displayType = CommandItemDisplayType.Toggle;
						}
						else if (_commandDefinition is ButtonCommand)
						{
							_displayType = CommandItemDisplayType.Button;
						}
						else if (_commandDefinition is ComboCommand)
						{
							_displayType = CommandItemDisplayType.Combo;
						}
						else if (_commandDefinition is FilterCommand)
						{
							_displayType = CommandItemDisplayType.FilterCombo;
						}
						else if (_commandDefinition is SearchCommand)
						{
							_displayType = CommandItemDisplayType.Search;
						}
						else if (_commandDefinition is DynamicMenuCommand)
						{
							_displayType = CommandItemDisplayType.DynamicMenu;
							// The dynamic children are built from the definition, so this must
							// come after the definition is assigned.
							InitialiseDynamicMenu();
						}
						else
						{
							_displayType = CommandItemDisplayType.Separator;
						}
					}
				}
				else if (item is CommandMenu)
				{
					_displayType = CommandItemDisplayType.Menu;
				}
				else if (item is CommandToolBar)
				{
					_displayType = CommandItemDisplayType.ToolBar;
				}
				else
				{
					_displayType = CommandItemDisplayType.Separator;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the
		///  <see cref="CommandBarItemViewModel" /> class.
		/// </summary>
		/// <param name="item">
		/// The multi command item this view model represents.
		/// </param>
		/// <param name="instance">
		/// The command instance the multi command item belongs to.
		/// </param>
		internal CommandBarItemViewModel(IMultiCommandItem item, CommandInstance instance)
		{
			// Each multi command item gets its own instance and definition that wrap the parent
			// command, so it can be bound like any other entry.
			this.CommandBarItem = new MultiCommandItemInstance(instance, item);
			MultiCommand parentCommand = SolvitraCommandManager.GetDefinition(instance.Command) as MultiCommand;
			this.CommandDefinition = new MultiCommandItemDefinition(item, parentCommand);

			if (item.ParentDefinition.CanItemsBeSelected)
			{
				_displayType = CommandItemDisplayType.Toggle;
			}
			else
			{
				_displayType = CommandItemDisplayType.Button;
			}
		}

		/// <summary>
		/// Initializes a new instance of the
		///  <see cref="CommandBarItemViewModel" /> class.
		/// </summary>
		/// <param name="dynamicItem">
		/// The dynamic menu item this view model represents.
		/// </param>
		private CommandBarItemViewModel(IDynamicMenuItem dynamicItem)
		{
			// Dynamic menu entries have no parent or id of their own, because empty ids are passed
			// to the instance. Their Children is therefore always null.
			this.CommandBarItem = new DynamicCommandInstance(dynamicItem.ParentDefinition.Command, dynamicItem.Text, dynamicItem.CommandParameter);
			_displayType = CommandItemDisplayType.Button;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets a value indicating whether the dynamic sub menu should always be shown.
		/// </summary>
		public bool AlwaysShowDynamicSubMenu
		{
			get
			{
				DynamicMenuCommand command = this._commandDefinition as DynamicMenuCommand;
				if (command != null)
				{
					return command.AlwaysShowSubMenu;
				}
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the ribbon band this tool bar should be positioned in.
		/// </summary>
		public int Band
		{
			get
			{
				CommandToolBar toolBar = this._commandBarItem as CommandToolBar;
				if (toolBar == null)
				{
					return 0;
				}

				return toolBar.Band;
			}

			set
			{
				CommandToolBar toolBar = this._commandBarItem as CommandToolBar;
				if (toolBar == null)
				{
					return;
				}

				toolBar.Band = value;
			}
		}

		/// <summary>
		/// Gets or sets the ribbon band index this tool bar should be positioned
		/// at (at within the selected band).
		/// </summary>
		public int BandIndex
		{
			get
			{
				CommandToolBar toolBar = this._commandBarItem as CommandToolBar;
				if (toolBar == null)
				{
					return 0;
				}

				return toolBar.BandIndex;
			}

			set
			{
				CommandToolBar toolBar = this._commandBarItem as CommandToolBar;
				if (toolBar == null)
				{
					return;
				}

				toolBar.BandIndex = value;
			}
		}

		/// <summary>
		/// Gets the collection of children command bar items that should be shown
		/// as descendants of this command bar item view model.
		/// </summary>
		public CommandBarItemViewModelCollection Children
		{
			get
			{
				if (this._commandBarItem == null)
				{
					return null;
				}

				return Create(this._commandBarItem.Id);
			}
		}

		/// <summary>
		/// Gets the collection of combo items associated with this command.
		/// </summary>
		public ComboItemsCollection ComboItems
		{
			get
			{
				if (this._comboItems == null)
				{
					// This uses a double check: the field is tested again inside the lock so two
					// threads cannot each build a separate combo collection.
					lock (_syncRoot)
					{
						if (this._comboItems == null)
						{
							ObservableCollection<IMultiCommandItem> items = null;
							MultiCommand multiCommand = _commandDefinition as MultiCommand;
							// A definition that is not a multi command gets an empty list, so
							// bindings never see null.
							if (multiCommand == null)
							{
								items = new ObservableCollection<IMultiCommandItem>();
							}
							else
							{
								items = multiCommand.Items;
							}

							this._comboItems = new ComboItemsCollection(items, this);
						}
					}
				}

				return this._comboItems;
			}
		}

		/// <summary>
		/// Gets the command object this command item represents.
		/// </summary>
		public ICommand Command
		{
			get
			{
				if (_commandDefinition != null)
				{
					return _commandDefinition.Command;
				}
				else
				{
					CommandInstance instance = _commandBarItem as CommandInstance;
					if (instance != null)
					{
						return instance.Command;
					}
					else
					{
						return _emptyCommand;
					}
				}
			}
		}

		/// <summary>
		/// Gets the command bar item this view model represents.
		/// </summary>
		public CommandBarItem CommandBarItem
		{
			get { return _commandBarItem; }
			private set
			{
				if (_commandBarItem != null)
				{
					// Handlers go through the weak event manager, and the old source is unhooked
					// first so a replaced model no longer raises changes on this view model.
					PropertyChangedEventManager.RemoveHandler(_commandBarItem, SourcePropertyChanged, String.Empty);
				}

				_commandBarItem = value;
				if (_commandBarItem != null)
				{
					PropertyChangedEventManager.AddHandler(_commandBarItem, SourcePropertyChanged, String.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the command definition this view model references.
		/// </summary>
		public CommandDefinition CommandDefinition
		{
			get { return _commandDefinition; }
			private set
			{
				if (_commandDefinition != null)
				{
					PropertyChangedEventManager.RemoveHandler(_commandDefinition, SourcePropertyChanged, String.Empty);
				}

				_commandDefinition = value;
				if (_commandDefinition != null)
				{
					PropertyChangedEventManager.AddHandler(_commandDefinition, SourcePropertyChanged, String.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the command parameter this command item represents.
		/// </summary>
		public Object CommandParameter
		{
			get
			{
				ICommandWithParameter withParameters = _commandBarItem as ICommandWithParameter;
				if (withParameters != null)
				{
					return withParameters.CommandParameter;
				}
				else
				{
					ICommandWithParameter defWithParameters = _commandDefinition as ICommandWithParameter;
					if (defWithParameters != null)
					{
						return defWithParameters.CommandParameter;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how this command instance should be displayed.
		/// </summary>
		public CommandItemDisplayStyle DisplayStyle
		{
			get
			{
				CommandInstance instance = _commandBarItem as CommandInstance;
				if (instance != null)
				{
					// An unresolved command with no icon falls back to text only, so the entry is
					// never drawn as an empty button.
					if (_commandDefinition == null && Icon == null)
					{
						return CommandItemDisplayStyle.TextOnly;
					}

					return instance.DisplayStyle;
				}

				return CommandItemDisplayStyle.Default;
			}

			set
			{
				CommandInstance instance = _commandBarItem as CommandInstance;
				if (instance == null)
				{
					return;
				}

				instance.DisplayStyle = value;
			}
		}

		/// <summary>
		/// Gets a value indicating what type of command contol should display this command.
		/// </summary>
		public CommandItemDisplayType DisplayType
		{
			get { return _displayType; }
		}

		/// <summary>
		/// Gets the collection of children that are part of a dynamic menu.
		/// </summary>
		public IReadOnlyViewModelCollection<CommandBarItemViewModel> DynamicChildren
		{
			get { return _dynamicChildren; }
		}

		/// <summary>
		/// Gets the text showing how many filter items are selected out of the total.
		/// </summary>
		public String FilterCount
		{
			get
			{
				FilterCommand filterCommand = _commandDefinition as FilterCommand;
				if (filterCommand == null)
				{
					return null;
				}

				const String TemplateKey = "({0} of {1})";
				int selected = 0;
				int total = 0;
				// This counts every combo item, for example three toggled out of eight gives "(3
				// of 8)".
				foreach (MultiCommandItemViewModel item in ComboItems)
				{
					total++;
					if (item.IsToggled)
					{
						++selected;
					}
				}

				return TemplateKey.FormatCurrent(selected, total);
			}
		}

		/// <summary>
		/// Gets the icon to display for this command item.
		/// </summary>
		public Object Icon
		{
			get
			{
				ICommandWithIcon withIcon = _commandBarItem as ICommandWithIcon;
				if (withIcon != null)
				{
					// See if it has the custom icon to be set.
					return withIcon.Icon;
				}
				else
				{
					ICommandWithMoniker withMoniker = _commandBarItem as ICommandWithMoniker;
					if (withMoniker != null)
					{
						// See if it has the custom moniker to be set.
						return withMoniker.Moniker;
					}
					else if (_commandDefinition != null)
					{
						MultiCommandItemDefinition multiDefinition = _commandDefinition as MultiCommandItemDefinition;
						if (multiDefinition != null && multiDefinition.UsingMoniker)
						{
							return multiDefinition.Moniker;
						}
						else if (_commandDefinition.Command.UsingMoniker)
						{
							return _commandDefinition.Command.Moniker;
						}

						return _commandDefinition.Icon;
					}

					CommandInstance instance = _commandBarItem as CommandInstance;
					if (instance != null)
					{
						// Get the command definition that it represents.
						if (instance.Command.UsingMoniker)
						{
							return instance.Command.Moniker;
						}

						return instance.Command.Icon;
					}

					return null;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the icon is an image source or an image moniker.
		/// </summary>
		public bool ValidIcon
		{
			get
			{
				Object icon = Icon;
				if (icon is ImageSource || icon is ImageMoniker)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this command item is currently
		/// enabled or not.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				CommandMenu menu = this._commandBarItem as CommandMenu;
				if (menu == null)
				{
					if (_commandDefinition == null)
					{
						return true;
					}

					return this._commandDefinition.IsEnabled;
				}

				// A menu is enabled only while it has at least one child entry.
				return Children.Count > 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this command item is currently
		/// toggled or not.
		/// </summary>
		public bool IsToggled
		{
			get
			{
				ICommandWithToggle withToggle = _commandDefinition as ICommandWithToggle;
				if (withToggle != null)
				{
					return withToggle.IsToggled;
				}
				else
				{
					return false;
				}
			}

			set
			{
				ICommandWithToggle withToggle = _commandDefinition as ICommandWithToggle;
				if (withToggle != null)
				{
					withToggle.IsToggled = value;
				}
			}
		}

		/// <summary>
		/// Gets the text to display as the shortcut key for this command
		/// item.
		/// </summary>
		public string KeyGestureText
		{
			get
			{
				KeyGesture gesture = null;
				if (_commandDefinition != null)
				{
					gesture = _commandDefinition.KeyGesture;
				}

				if (gesture == null)
				{
					RoutedCommand routedCommand = this.Command as RoutedCommand;
					if (routedCommand != null)
					{
						InputGestureCollection collection = routedCommand.InputGestures;
						if (collection != null && collection.Count > 0)
						{
							// Only the first input gesture is used, and only when it is a key
							// gesture; a mouse gesture gives no shortcut text.
							gesture = collection[0] as KeyGesture;
						}
					}
				}

				if (gesture != null)
				{
					KeyGestureConverter converter = new KeyGestureConverter();
					string keyText = converter.ConvertToInvariantString(gesture);
					// If it is a delete key we display a different shorter text
					if (String.Equals(keyText, "Delete"))
					{
						return "Del";
					}
					else
					{
						keyText = keyText.Replace("Return", "Enter");
						return keyText;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the collection of scopes associated with this control. If this is
		/// null or empty then the control is not scoped.
		/// </summary>
		public ObservableCollection<String> Scopes
		{
			get
			{
				ICommandWithScopes withScopes = _commandDefinition as ICommandWithScopes;
				if (withScopes == null)
				{
					return new ObservableCollection<String>();
				}

				return withScopes.Scopes;
			}
		}

		/// <summary>
		/// Gets the search parameters of the command definition, if it has any.
		/// </summary>
		public ICommandWithSearchParameters SearchParameters
		{
			get
			{
				ICommandWithSearchParameters withSearchParameters = _commandDefinition as ICommandWithSearchParameters;
				if (withSearchParameters == null)
				{
					return null;
				}

				return withSearchParameters;
			}
		}

		/// <summary>
		/// Gets or sets the currently selected combo item.
		/// </summary>
		public IMultiCommandItem SelectedItem
		{
			get
			{
				MultiCommand multiCommand = _commandDefinition as MultiCommand;
				if (multiCommand == null)
				{
					return null;
				}

				// The selected item may already be a view model set through the setter; otherwise
				// the combo item wrapping the model is looked up.
				MultiCommandItemViewModel result = (multiCommand.SelectedItem) as MultiCommandItemViewModel;
				if (result != null)
				{
					return result;
				}

				foreach (MultiCommandItemViewModel option in this.ComboItems)
				{
					if (option.Model == multiCommand.SelectedItem)
					{
						return option;
					}
				}

				return null;
			}

			set
			{
				MultiCommand multiCommand = _commandDefinition as MultiCommand;
				if (multiCommand == null)
				{
					return;
				}

				// Only combo item view models are accepted, so the model stored on the command
				// always comes from ComboItems.
				MultiCommandItemViewModel newItem = value as MultiCommandItemViewModel;
				if (newItem == null)
				{
					throw new NotSupportedException(
						"This should be bound to a combobox using combo items as its source");
				}

				multiCommand.SelectedItem = newItem.Model;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the separator before
		/// this item.
		/// </summary>
		public bool StartsGroup
		{
			get
			{
				if (this.CommandBarItem == null)
				{
					return false;
				}

				return this._commandBarItem.StartsGroup;
			}

			set
			{
				if (this.CommandBarItem == null)
				{
					return;
				}

				this._commandBarItem.StartsGroup = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the catagory count label.
		/// </summary>
		public bool ShowFilterCount
		{
			get
			{
				if (this._commandBarItem == null)
				{
					return false;
				}

				return this._commandBarItem.ShowFilterCount;
			}

			set
			{
				if (this._commandBarItem == null)
				{
					return;
				}

				this._commandBarItem.ShowFilterCount = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the label should be shown at
		/// all times.
		/// </summary>
		public bool ShowLabel
		{
			get
			{
				if (this._commandBarItem == null)
				{
					return false;
				}

				return this._commandBarItem.ShowLabel;
			}

			set
			{
				if (this._commandBarItem == null)
				{
					return;
				}

				this._commandBarItem.ShowLabel = value;
			}
		}

		/// <summary>
		/// The label to display for this command item view model.
		/// </summary>
		public String Text
		{
			get
			{
				if (this.CommandBarItem == null)
				{
					return null;
				}

				return this._commandBarItem.Text;
			}

			set
			{
				if (this.CommandBarItem == null)
				{
					return;
				}

				this._commandBarItem.Text = value;
			}
		}

		/// <summary>
		/// Gets the tool tip text to show when the user moves the mouse over
		/// the command item this view model represents.
		/// </summary>
		public string ToolTip
		{
			get
			{
				string toolTipText = null;
				if (_commandDefinition != null)
				{
					toolTipText = _commandDefinition.Description;
				}

				// The item's text takes precedence over the definition's description whenever an
				// item is present, even when that text is null.
				if (_commandBarItem != null)
				{
					toolTipText = _commandBarItem.Text;
				}

				if (toolTipText == null)
				{
					return null;
				}

				String keyText = KeyGestureText;
				if (!String.IsNullOrWhiteSpace(keyText))
				{
					return StringTable.ToolTipTemplate.FormatCurrent(toolTipText, keyText);
				}

				return toolTipText;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this command bar item is currently
		/// visible.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				// Separators have no item and are always visible.
				if (this._commandBarItem == null)
				{
					return true;
				}

				return this._commandBarItem.IsVisible;
			}
			set
			{
				if (this._commandBarItem == null)
				{
					return;
				}

				this._commandBarItem.IsVisible = value;
			}
		}

		/// <summary>
		/// Gets the width of this command item.
		/// </summary>
		public double Width
		{
			get
			{
				if (this._commandBarItem != null)
				{
					return this._commandBarItem.Width;
				}

				// Separators have no item and use this fixed default width.
				return 160d;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets or creates the cached collection of view models for the children of the
		/// specified command id.
		/// </summary>
		public static CommandBarItemViewModelCollection Create(Guid id)
		{
			// An empty id means no parent, so there is never a child collection for it.
			if (id == Guid.Empty)
			{
				return null;
			}

			lock (_syncRoot)
			{
				CommandBarItemViewModelCollection result = null;
				if (_creationCache.TryGetValue(id, out result))
				{
					return result;
				}

				// New collections are sealed at once; every later edit in this class unseals,
				// changes and reseals, so outside code cannot alter the cached lists.
				result = new CommandBarItemViewModelCollection(id);
				result.Seal();
				_creationCache.Add(id, result);
				// A weak event manager is used so the static cache's subscription does not stop a
				// collection from being collected once it leaves the cache.
				CollectionChangedEventManager.AddHandler(result, OnChildrenChanged);
				return result;
			}
		}

		/// <summary>
		/// Commits any priority changes that have been stored.
		/// </summary>
		internal static void CommitPriorityChanges()
		{
			// Each recorded parent is rebuilt once here. The list is not cleared, so ids stay
			// recorded and are rebuilt again on every later commit. ResetItems modifies only the
			// collection, never this list, so the enumeration stays valid.
			foreach (Guid id in _delayedPriorityChanges)
			{
				ResetItems(id);
			}
		}

		/// <summary>
		/// Informs the list of create ViewModels that a new command definition has
		/// been added.
		/// </summary>
		internal static void OnDefinitionAdded(CommandDefinition definition)
		{
			lock (_syncRoot)
			{
				// The counter counts view models built without a definition; at zero no cached
				// item can match, so walking every collection is skipped.
				if (_unresolvedDefinitions == 0)
				{
					return;
				}

				foreach (CommandBarItemViewModelCollection collection in _creationCache.Values)
				{
					bool resolvedAnItem = false;
					foreach (CommandBarItemViewModel viewModel in collection)
					{
						// Every item is tried rather than stopping at the first match, because the
						// same command may appear under several parents or several times under one
						// parent.
						if (viewModel.ResolveDefinition(definition))
						{
							resolvedAnItem = true;
						}
					}

					if (resolvedAnItem)
					{
						try
						{
							// The flag is raised before the collection is rebuilt so that priority
							// notifications raised during the rebuild are not treated as changes
							// outside a delay block, and the finally block clears it even if the
							// reset throws.
							_resettingItems = true;
							collection.Unseal();
							collection.ResetItems(true, true);
							collection.Seal();
						}
						finally
						{
							_resettingItems = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates any command bar item view models when an item is added to the manager.
		/// </summary>
		internal static void OnItemAdded(CommandBarItem addedItem)
		{
			lock (_syncRoot)
			{
				Guid parentId = addedItem.ParentId;

				CommandBarItemViewModelCollection parentCollection = null;
				if (!_creationCache.TryGetValue(parentId, out parentCollection))
				{
					return;
				}

				List<CommandBarItem> items = SolvitraCommandManager.GetCommands(parentId).ToList();
				int index = items.IndexOf(addedItem);
				// The parent's collection exists but the manager does not list the item under it,
				// so there is no position to insert at.
				if (index == -1)
				{
					return;
				}

				// The new item is placed directly after the view model of its preceding sibling in
				// the manager's order. GetIndexAfter is used instead of the raw index because the
				// collection may hold separators that the manager's list does not; at index 0 the
				// item goes first.
				if (index != 0)
				{
					index = parentCollection.GetIndexAfter(items[index - 1]);
				}

				parentCollection.Unseal();
				parentCollection.Insert(index, addedItem);
				parentCollection.Seal();

				// Find all the main view models which have references to both collections.
				CommandBarItemViewModel extendParent = _creationCache.SelectMany(c => c.Value, (c, vm) => new { c, vm }).Where(b => b.vm != null && b.vm._commandBarItem != null && b.vm._commandBarItem.Id == parentId).Select(b => b.vm).FirstOrDefault();
				if (extendParent != null)
				{
					extendParent.NotifyPropertyChanged("IsEnabled");
				}
			}
		}

		/// <summary>
		/// Removes the specific item from the view model creation cache.
		/// </summary>
		internal static void OnItemRemoved(CommandBarItem removedItem, bool sendEvent)
		{
			lock (_syncRoot)
			{
				CommandBarItemViewModelCollection childCollection = null;
				if (_creationCache.TryGetValue(removedItem.ParentId, out childCollection))
				{
					childCollection.Unseal();
					childCollection.Remove(removedItem);
					childCollection.Seal();
				}

				CommandBarItemViewModelCollection collection = null;
				if (_creationCache.TryGetValue(removedItem.Id, out collection))
				{
					// The entry is taken out of the cache before the recursion so a later Create
					// for this id builds a fresh collection instead of returning the emptied one.
					_creationCache.Remove(removedItem.Id);
					CollectionChangedEventManager.RemoveHandler(collection, OnChildrenChanged);
					foreach (CommandBarItemViewModel viewModel in collection)
					{
						if (viewModel != null && viewModel.CommandBarItem != null)
						{
							// Descendants are removed recursively with sendEvent false; their
							// parent collection was just taken out of the cache, so there is no
							// parent left to notify.
							OnItemRemoved(viewModel.CommandBarItem, false);
						}
					}

					collection.Unseal();
					// The collection is emptied after the children are visited, because the loop
					// above enumerates it.
					collection.Clear();
					collection.Seal();
				}

				if (!sendEvent)
				{
					return;
				}

				CommandBarItemViewModel parentExtend = _creationCache.SelectMany(c => c.Value, (c, vm) => new { c, vm }).Where(b => b.vm != null && b.vm._commandBarItem != null && b.vm._commandBarItem.Id == removedItem.ParentId).Select(b => b.vm).FirstOrDefault();
				if (parentExtend != null)
				{
					parentExtend.NotifyPropertyChanged("IsEnabled");
				}
			}
		}

		/// <summary>
		/// An event handler called when a sources children has changed such that we
		/// can update the sources enabled state.
		/// </summary>
		private static void OnChildrenChanged(object s, NotifyCollectionChangedEventArgs e)
		{
			CommandBarItemViewModelCollection sourceCollection = s as CommandBarItemViewModelCollection;
			if (sourceCollection == null)
			{
				return;
			}

			// This runs on any change to a cached collection, which keeps a menu's enabled state
			// in step with its child count. Unlike the other cache walks it does not take the
			// lock.
			CommandBarItemViewModel parentExtend = _creationCache.SelectMany(c => c.Value, (c, vm) => new { c, vm }).Where(b => b.vm != null && b.vm._commandBarItem != null && b.vm._commandBarItem.Id == sourceCollection.Id).Select(b => b.vm).FirstOrDefault();
			if (parentExtend != null)
			{
				parentExtend.NotifyPropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// Records a priority change of the specified item so that its siblings get
		/// resorted once the delay block is committed.
		/// </summary>
		private static void OnPriorityChanged(CommandBarItem item)
		{
			lock (_syncRoot)
			{
				if (SolvitraCommandManager.DelayingPriorityChanges)
				{
					// One entry per parent id, so a parent whose children change priority several
					// times in a block is resorted only once on commit.
					if (!_delayedPriorityChanges.Contains(item.ParentId))
					{
						_delayedPriorityChanges.Add(item.ParentId);
					}

					return;
				}

				// Resetting a collection can raise Priority notifications on its items; this flag
				// lets those pass silently instead of throwing.
				if (_resettingItems)
				{
					return;
				}

				// Reaching here means the priority changed outside a delay block and outside a
				// reset, so the resort of siblings would otherwise be lost; such a change is
				// rejected rather than ignored.
				throw new NotSupportedException(
				"Unable to change a priority outside of a delay block");
			}
		}

		/// <summary>
		/// Adds or removes the separator in front of the specified item.
		/// </summary>
		private static void OnStartsGroupChanged(CommandBarItem item)
		{
			lock (_syncRoot)
			{
				CommandBarItemViewModelCollection parentCollection = null;
				if (!_creationCache.TryGetValue(item.ParentId, out parentCollection))
				{
					return;
				}

				int index = parentCollection.IndexOf(item);
				// At index 0 no separator is added or removed before the item, since a group
				// cannot start before the first entry.
				if (index == -1 || index == 0)
				{
					return;
				}

				if (item.StartsGroup)
				{
					parentCollection.Unseal();
					parentCollection.AddSeparator(index);
					parentCollection.Seal();
				}
				else
				{
					parentCollection.Unseal();
					// When grouping is turned off, the separator sits directly before the item, at
					// index minus one.
					parentCollection.RemoveSeparator(index - 1);
					parentCollection.Seal();
				}
			}
		}

		/// <summary>
		/// Reset all the existing view models that come under the specified command id.
		/// </summary>
		private static void ResetItems(Guid id)
		{
			CommandBarItemViewModelCollection collection = null;
			if (!_creationCache.TryGetValue(id, out collection))
			{
				return;
			}

			try
			{
				// Same guard as in OnDefinitionAdded: priority notifications raised while
				// rebuilding must not throw.
				_resettingItems = true;
				collection.Unseal();
				collection.ResetItems(true, true);
				collection.Seal();
			}
			finally
			{
				_resettingItems = false;
			}
		}

		/// <summary>
		/// Creates the _dynamicChildren collection using the potential dynamic command.
		/// </summary>
		private void InitialiseDynamicMenu()
		{
			DynamicMenuCommand command = this._commandDefinition as DynamicMenuCommand;
			if (command == null)
			{
				// This is only reached if a caller sets the DynamicMenu type without a dynamic
				// menu definition.
				Debug.Assert(false, "Unable to initialise a dynamic menu without a dynamic menu.");
				return;
			}

			this._dynamicChildren = new DynamicMenuChildren(command.Items);
			// The flag is read from the dynamic menu definition, so bindings are told it may have
			// changed once that definition is known.
			this.NotifyPropertyChanged("AlwaysShowDynamicSubMenu");
		}

		/// <summary>
		/// Attempts to resolve this unresolved view model with the specified definition.
		/// </summary>
		private bool ResolveDefinition(CommandDefinition definition)
		{
			if (_commandDefinition != null)
			{
				return false;
			}

			CommandInstance instance = _commandBarItem as CommandInstance;
			if (instance == null)
			{
				return false;
			}

			ICommand command = instance.Command;
			if (definition.Command != command)
			{
				return false;
			}

			// This decrement balances the increment made when the view model was built without a
			// definition. The check above leaves an already resolved item alone, so one item is
			// never counted down twice.
			_unresolvedDefinitions--;
			this.CommandDefinition = definition;
			// The icon and command are read through the definition when one exists, so bindings
			// are told to read them again now that it has been attached.
			this.NotifyPropertyChanged("Icon");
			this.NotifyPropertyChanged("ValidIcon");
			this.NotifyPropertyChanged("Command");
			// This mirrors the type selection in the constructor; a definition type added there
			// must also be added here, or late-resolved items show a different control.
			if (_commandDefinition is ToggleButtonCommand)
			{
				_displayType = CommandItemDisplayType.Toggle;
			}
			else if (_commandDefinition is ButtonCommand)
			{
				_displayType = CommandItemDisplayType.Button;
			}
			else if (_commandDefinition is ComboCommand)
			{
				_displayType = CommandItemDisplayType.Combo;
			}
			else if (_commandDefinition is FilterCommand)
			{
				_displayType = CommandItemDisplayType.FilterCombo;
			}
			else if (_commandDefinition is SearchCommand)
			{
				_displayType = CommandItemDisplayType.Search;
			}
			else if (_commandDefinition is DynamicMenuCommand)
			{
				_displayType = CommandItemDisplayType.DynamicMenu;
				InitialiseDynamicMenu();
			}
			else
			{
				_displayType = CommandItemDisplayType.Separator;
			}

			return true;
		}

		/// <summary>
		/// An event handler called when the source model property changed.
		/// </summary>
		private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			CommandBarItem item = sender as CommandBarItem;
			string propertyName = e.PropertyName;
			if (item != null)
			{
				if (propertyName == "Text")
				{
					NotifyPropertyChanged("ToolTip");
				}

				if (propertyName == "StartsGroup")
				{
					OnStartsGroupChanged(item);
				}

				if (propertyName == "Priority")
				{
					OnPriorityChanged(item);
				}

				// A change to a property such as TextOverride on the item is reported under the
				// plain name, here Text, that the view binds to.
				propertyName = propertyName.Replace("Override", String.Empty);
			}

			// A change to a definition's description is reported as ToolTip, since the tooltip
			// text is built from it.
			if (propertyName == "Description")
			{
				propertyName = "ToolTip";
			}

			NotifyPropertyChanged(propertyName);
		}
		#endregion

		/// <summary>
		/// Converts the items of a dynamic menu into command bar item view models.
		/// </summary>
		private class DynamicMenuChildren : CollectionConverter<IDynamicMenuItem, CommandBarItemViewModel>
		{
			/// <summary>
			/// Initializes a new instance of the
			///  <see cref="DynamicMenuChildren" /> class.
			/// </summary>
			public DynamicMenuChildren(ObservableCollection<IDynamicMenuItem> source)
				: base(source)
			{
			}

			/// <summary>
			/// Returns the item that should be placed into the converted collection.
			/// </summary>
			protected override CommandBarItemViewModel ConvertItem(IDynamicMenuItem item)
			{
				return new CommandBarItemViewModel(item);
			}
		}

		/// <summary>
		/// A command instance created for a single dynamic menu item.
		/// </summary>
		private class DynamicCommandInstance : CommandInstance, ICommandWithParameter
		{
			private object _commandParameter;

			public DynamicCommandInstance(SolvitraRoutedCommand command, String text, Object commandParameter)
				: base(command, 0, false, text, Guid.Empty, Guid.Empty)
			{
				_commandParameter = commandParameter;
			}

			#region Properties
			public object CommandParameter
			{
				get
				{
					return this._commandParameter;
				}
			}
			#endregion
		}
	}
}
