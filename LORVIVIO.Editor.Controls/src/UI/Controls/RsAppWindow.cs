using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.Imaging;
using LORVIVIO.Editor.UI.Controls.Actions;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;
using LORVIVIO.Editor.UI.Shell;
using LORVIVIO.Editor.UI.Shell.Theming;
using RsWindows = System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Represents a window designed specially for main application usage.
	/// </summary>
	[TemplatePart(Name = MainMenuPartName, Type = typeof(Menu))]
	[TemplatePart(Name = ToolBarTrayPartName, Type = typeof(ToolBarTray))]
	public class RsAppWindow : Primitives.RsChromelessWindow, IHasMenuContainer, IHasToolBarContainer
	{
        /// <summary>
        /// Defines the <see cref="DeveloperMenuItems"/> dependency property.
        /// </summary>
		public static readonly DependencyProperty DeveloperMenuItemsProperty;

        /// <summary>
        /// Defines the <see cref="DeveloperMenuVisibility"/> dependency property.
        /// </summary>
		public static readonly DependencyProperty DeveloperMenuVisibilityProperty;

        /// <summary>
        /// Defines the <see cref="MenuItemsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MenuItemsSourceProperty;

        /// <summary>
        /// Defines the <see cref="MenuStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MenuStyleProperty;

        /// <summary>
        /// Defines the <see cref="ShowDeveloperMenuInDebug"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowDeveloperMenuInDebugProperty;

		/// <summary>
		/// The name of the template part that represents the main menu bar for this window.
		///
		/// The element is an optional template part.
		/// </summary>
		private const string MainMenuPartName = "PART_MainMenu";

        /// <summary>
        /// The name of the tool bar tray part used to represent the window tool bars.
        ///
        /// The element is optional template part.
        /// </summary>
        private const string ToolBarTrayPartName = "PART_ToolBarTray";

        /// <summary>
        /// The private reference to the <see cref="DeveloperMenuItems"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsAppWindow, IList<DeveloperMenuItem>> _developerMenuItems;

        /// <summary>
        /// The private reference to the <see cref="DeveloperMenuVisibility"/> dependency property
        /// </summary>
        private static readonly DependencyProperty<RsAppWindow, Visibility> _developerMenuVisibility;

        /// <summary>
        /// The private reference to the <see cref="MenuItemsSource"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsAppWindow, IEnumerable> _menuItemsSource;

        /// <summary>
        /// The private reference to the <see cref="MenuStyle"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsAppWindow, Style> _menuStyle;

        /// <summary>
        /// The private reference to the <see cref="ShowDeveloperMenuInDebug"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsAppWindow, bool> _showDeveloperMenuInDebug;

		/// <summary>
		/// The private <see cref="IHasMenuContainer" /> instance used for adding menu items to the
		/// main menu with this window.
		/// </summary>
		private readonly MenuContainer _mainMenuContainer;

        /// <summary>
        /// The private <see cref="IHasToolBarContainer"/> instance used for adding tool bar items
        /// to the main tool bar tray with this object.
        /// </summary>
        private readonly ToolBarTrayContainer _toolBarTrayContainer;

        /// <summary>
        /// Initialises static members of the <see cref="RsAppWindow"/> class.
        /// </summary>
        static RsAppWindow()
        {
            // DeveloperMenuItems is read-only to callers; only this class assigns the list,
            // through its private setter.
            _developerMenuItems.Initialise(nameof(DeveloperMenuItems), PropertyOptions.ReadOnly);
            DeveloperMenuItemsProperty = _developerMenuItems.Property;

            // The coerce callback decides the value, so it must run again, through CoerceValue,
            // whenever an input it might depend on changes.
            _developerMenuVisibility.Initialise(
                nameof(DeveloperMenuVisibility),
                new PropertyCoerceDelegate<Visibility>(CoerceDeveloperMenuVisibility),
                PropertyOptions.ReadOnly);
            DeveloperMenuVisibilityProperty = _developerMenuVisibility.Property;

            _showDeveloperMenuInDebug.Initialise(
                nameof(ShowDeveloperMenuInDebug),
                new PropertyChangedDelegate<bool>(OnShowDeveloperMenuInDebugChanged));
            ShowDeveloperMenuInDebugProperty = _showDeveloperMenuInDebug.Property;

            // Title is coerced so that an empty or whitespace title is replaced by a fallback
            // built from the caption and the product name.
            Window.TitleProperty.OverrideMetadata<RsAppWindow, string>(new PropertyCoerceDelegate<string>(CoerceTitle));
            _menuItemsSource.Initialise(nameof(MenuItemsSource), new PropertyChangedDelegate<IEnumerable>(OnMenuItemsSourceChanged));
            MenuItemsSourceProperty = _menuItemsSource.Property;

            _menuStyle.Initialise(nameof(MenuStyle));
            MenuStyleProperty = _menuStyle.Property;

            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsAppWindow>();
			// The window type given here is RsMainAppWindow, not RsAppWindow.
			UIEnvironment.SetupAsMainWindowType<RsMainAppWindow>();
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="RsAppWindow"/> class.
		/// </summary>
		public RsAppWindow()
		{
			// The list is created for each instance so that windows never share one developer menu
			// collection.
			this.DeveloperMenuItems = new List<DeveloperMenuItem>();
			_mainMenuContainer = new MainMenuContainer();
			_toolBarTrayContainer = new ToolBarTrayContainer();
			// MenuItems is created in the constructor, so it exists before any MenuItemsSource
			// change handler can run.
			this.MenuItems = new ItemsSourceCollection();

			// Command bars are built once after load, because the template parts they bind to only
			// exist after the template is applied.
			this.Loaded += new RsWindows.RoutedEventHandler(LoadedHandler);

			// Each action binds itself to this window, so the exit, close and theme commands are
			// handled for this window.
			ExitAction.Bind(this);
			CloseAction.Bind(this);
			RequestedThemeClearedAction.Bind(this);
			ThemeRequestedAction.Bind(this);

			// Coercion is forced here so the coerced visibility and the fallback title apply even
			// when no value was ever set.
			this.CoerceValue(DeveloperMenuVisibilityProperty);
			this.CoerceValue(RsWindows.Window.TitleProperty);
        }

        /// <summary>
        /// Gets or sets the collection of extra developer menu items to add to the Help menu.
        /// </summary>
        public IList<DeveloperMenuItem> DeveloperMenuItems
        {
            get { return _developerMenuItems.GetValue(this); }
            private set { _developerMenuItems.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether to show the developer menu item in the help menu.
        /// </summary>
        public Visibility DeveloperMenuVisibility
        {
            get { return _developerMenuVisibility.GetValue(this); }
        }

		/// <summary>
		/// Gets the unique identifier of the root location that represents the main menu bar on
		/// this window.
		/// </summary>
		public Guid MainMenuId
		{
			get
			{
				return _mainMenuContainer.RootLocation.Id;
			}
		}

        /// <summary>
        /// Gets the SolviTra specific command items for the current main menu.
        /// </summary>
        public ItemsSourceCollection MenuItems { get; }

        /// <summary>
        /// Gets or sets the enumerable object that is the source of the menu items that is
        /// displayed by this window.
        /// </summary>
        public IEnumerable MenuItemsSource
        {
            get { return _menuItemsSource.GetValue(this); }
            set { _menuItemsSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value defining the override menu style to use when displaying the
        /// menu bar of this window.
        /// </summary>
        public Style MenuStyle
        {
            get { return _menuStyle.GetValue(this); }
            set { _menuStyle.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the developer menu item in the help
        /// menu when the application is in debug mode.
        /// </summary>
        public bool ShowDeveloperMenuInDebug
        {
            get { return _showDeveloperMenuInDebug.GetValue(this); }
            set { _showDeveloperMenuInDebug.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the unique identifier of the tool bar tray.
        /// </summary>
        protected Guid ToolBarTrayId
        {
            get
            {
                return _toolBarTrayContainer.RootLocation.Id;
            }
        }

		/// <summary>
		/// Gets the root location that represents the main menu bar on this window.
		/// </summary>
		ContainerLocation IHasMenuContainer.RootLocation
		{
			get { return _mainMenuContainer.RootLocation; }
		}

		/// <summary>
		/// Gets the root location that represents the main tool bar tray on this window.
		/// </summary>
		ContainerLocation IHasToolBarContainer.RootLocation
		{
			get { return _toolBarTrayContainer.RootLocation; }
		}

		/// <summary>
		/// Adds the specified menu item into the main menu with this window.
		/// </summary>
		/// <param name="data">
		/// The menu item data containing information about how the new menu should be created.
		/// </param>
		/// <returns>
		/// The <see cref="ContainerSubMenu"/> representing the specified menu item data.
		/// </returns>
		public ContainerSubMenu Add(MenuItemData data)
		{
			return _mainMenuContainer.Add(data);
		}

		/// <summary>
		/// Adds the specified tool bar item into the main tool bar with this window.
		/// </summary>
		/// <param name="data">
		/// The tool bar item data containing information about how the new tool bar should be created.
		/// </param>
		/// <returns>
		/// The <see cref="ContainerToolBar"/> representing the specified tool bar item data.
		/// </returns>
		public ContainerToolBar Add(ToolBarItemData data)
		{
			return _toolBarTrayContainer.Add(data);
		}

		/// <summary>
		/// Adds the specified menu item as an item of a already created main menu item located by
		/// the specified <see cref="ContainerSubMenu"/> object.
		/// </summary>
		/// <param name="menu">
		/// An already added <see cref="ContainerSubMenu"/> object that represents the parent
		/// of the new item.
		/// </param>
		/// <param name="data">
		/// The menu item data containing information about how the new menu item should be created.
		/// </param>
		/// <returns>
		/// The <see cref="ContainerSubMenu"/> representing the specified menu item data.
		/// </returns>
		public ContainerSubMenu Add(ContainerSubMenu menu, MenuItemData data)
		{
			return _mainMenuContainer.Add(menu.Location, data);
		}

		/// <summary>
		/// Adds the specified executable item as an item of a already created main menu item
		/// located by the specified <see cref="ContainerSubMenu"/> object.
		/// </summary>
		/// <param name="menu">
		/// An already added <see cref="ContainerSubMenu"/> object that represents the parent
		/// of the new item.
		/// </param>
		/// <param name="data">
		/// The executable item data containing information about how the new item should be created.
		/// </param>
		public void Add(ContainerSubMenu menu, PrioritizedExecutableItemData data)
		{
			_mainMenuContainer.Add(menu.Location, data);
		}

		/// <summary>
		/// Adds the specified executable item as an item of a already created tool bar item
		/// located by the specified <see cref="ContainerToolBar"/> object.
		/// </summary>
		/// <param name="toolBar">
		/// An already added <see cref="ContainerToolBar"/> object that represents the parent
		/// of the new item.
		/// </param>
		/// <param name="data">
		/// The executable item data containing information about how the new item should be created.
		/// </param>
		public void Add(ContainerToolBar toolBar, PrioritizedExecutableItemData data)
		{
			_toolBarTrayContainer.Add(toolBar.Location, data);
		}

		/// <summary>
		/// Called when the template is applied.
		/// </summary>
		public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

			// The menu part is optional; a template without it, or with a part of another type, is
			// skipped without error.
			if (this.GetTemplateChild(MainMenuPartName) is Menu menu)
			{
				this.OnMenuBarFoundInTemplate(menu);
			}
		}

		/// <summary>
		/// Removes the command item that matches the specified identifier from the main menu
		/// with this window.
		/// </summary>
		/// <param name="id">
		/// The command item identifier that identifies what is to be removed.
		/// </param>
		public void Remove(MenuItemIdentifier id)
		{
			_mainMenuContainer.Remove(id);
		}

		/// <summary>
		/// Removes the specified sub menu item from the already created main menu submenu item
		/// object.
		/// </summary>
		/// <param name="menu">
		/// An already added <see cref="ContainerSubMenu"/> object that represents the parent
		/// of the new item.
		/// </param>
		/// <param name="id">
		/// The command item identifier that identifies what is to be removed.
		/// </param>
		public void Remove(ContainerSubMenu menu, MenuItemIdentifier id)
		{
			_mainMenuContainer.Remove(menu.Location, id);
		}

		/// <summary>
		/// Removes the specified executable item from the already created main menu item
		/// located by the specified <see cref="ContainerSubMenu"/> object.
		/// </summary>
		/// <param name="menu">
		/// An already added <see cref="ContainerSubMenu"/> object that represents the parent
		/// of the new item.
		/// </param>
		/// <param name="id">
		/// The command item identifier that identifies what is to be removed.
		/// </param>
		public void Remove(ContainerSubMenu menu, ExecutableItemIdentifier id)
		{
			_mainMenuContainer.Remove(menu.Location, id);
		}

		/// <summary>
		/// Called when the menu bar template part has been found when applying the template
		/// associated with this window.
		/// </summary>
		/// <param name="menu">
		/// The menu bar that was found.
		/// </param>
		protected virtual void OnMenuBarFoundInTemplate(Menu menu)
		{
			// Virtual method for derived classes to implement.
		}

        /// <summary>
        /// Coerces the <see cref="DeveloperMenuVisibility"/> dependency property value.
        /// </summary>
        /// <param name="source">
        /// The object on which the property value is coerced.
        /// </param>
        /// <param name="baseValue">
        /// The new value of the property, prior to any coercion attempt.
        /// </param>
        /// <returns>
        /// The coerced value.
        /// </returns>
        private static Visibility CoerceDeveloperMenuVisibility(DependencyObject source, Visibility baseValue)
        {
            // The result is always Collapsed, whatever the base value or ShowDeveloperMenuInDebug,
            // so the developer menu is never shown by this code.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Coerces the <see cref="RsWindows.Window.TitleProperty" /> dependency property value.
        /// </summary>
        /// <param name="source">
        /// The object on which the property value is coerced.
        /// </param>
        /// <param name="baseValue">
        /// The new value of the property, prior to any coercion attempt.
        /// </param>
        /// <returns>
        /// The coerced value.
        /// </returns>
        private static string CoerceTitle(DependencyObject source, string baseValue)
        {
            if (string.IsNullOrWhiteSpace(baseValue))
            {
                // For example, a caption "Editor" with product "Tools" gives "Editor - Tools", and
                // an empty caption gives just "Tools".
                return ((RsAppWindow)source).GetFallbackTitleValue();
            }

            return baseValue;
        }

        /// <summary>
        /// Gets a fallback title value for this window when the true title value is yet to be
        /// determined.
        /// </summary>
        /// <param name="caption">
        /// The string that represents the caption of the window.
        /// </param>
        /// <returns>
        /// The fallback title.
        /// </returns>
        private static string GetFallbackTitleValue(string caption)
        {
            string productName = GetProductName();
            string title = caption;
            if (!string.IsNullOrWhiteSpace(productName))
            {
                // The separator is added only when a product name exists, so a missing product
                // name leaves the caption alone, with no trailing dash.
                title = title + " - " + productName;
            }
            return title;
        }

        /// <summary>
        /// Gets the name of the product for the currently running application.
        /// </summary>
        /// <returns>
        /// The name of the product.
        /// </returns>
        private static string GetProductName()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly can be null, for example when the entry point is unmanaged, so
            // there is no product name to read.
            if (assembly == null)
            {
                return string.Empty;
            }

            // A missing ProductName becomes an empty string, so callers never receive null from
            // this method.
            return FileVersionInfo.GetVersionInfo(assembly.Location).ProductName ?? string.Empty;
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="MenuItemsSourceProperty" />
        /// dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the property value has changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property prior to the handlers being invoked.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property prior to the handlers being invoked.
        /// </param>
        private static void OnMenuItemsSourceChanged(DependencyObject source, IEnumerable oldValue, IEnumerable newValue)
        {
            ((RsAppWindow)source).OnMenuItemsSourceChanged(newValue);
        }

        /// <summary>
        /// Called when the value of the
        /// <see cref="ShowDeveloperMenuInDebugProperty" />
        /// dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the property value has changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property prior to the handlers being invoked.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property prior to the handlers being invoked.
        /// </param>
        private static void OnShowDeveloperMenuInDebugChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            // Only re-coercion happens here; the visibility is recomputed by
            // CoerceDeveloperMenuVisibility.
            source.CoerceValue(DeveloperMenuVisibilityProperty);
        }

		/// <summary>
		/// Builds all the command bars in this window.
		/// </summary>
		private void BuildCommandBars()
		{
            // The menu is built before the tool bar tray; each one is skipped on its own when its
            // template part is missing.
            this.BuildMenu();
            this.BuildToolBarTray();
		}

		/// <summary>
		/// Builds the main menu.
		/// </summary>
		private void BuildMenu()
		{
			if (this.GetTemplateChild(MainMenuPartName) is Menu menu)
			{
                this.BuildMenu(menu);
			}
		}

        /// <summary>
        /// Builds the main menu.
        /// </summary>
        /// <param name="menu">
        /// The template child representing the main <see cref="Menu"/> bar on this window.
        /// </param>
        private void BuildMenu(Menu menu)
        {
            // The view model is keyed by the root location id, so only items added under this
            // window's main menu appear in it.
            object viewModel = CommandBarItemViewModel.Create(this.MainMenuId);
            menu.SetDirectBinding(ItemsControl.ItemsSourceProperty, viewModel);
        }

        /// <summary>
        /// Builds the tool bar tray.
        /// </summary>
        private void BuildToolBarTray()
        {
            if (this.GetTemplateChild(ToolBarTrayPartName) is ToolBarTray toolBarTray)
            {
                this.BuildToolBarTray(toolBarTray);
            }
        }

        /// <summary>
        /// Builds the tool bar tray.
        /// </summary>
        /// <param name="toolBarTray">
        /// The template child representing the main <see cref="ToolBarTray"/> on this window.
        /// </param>
        private void BuildToolBarTray(ToolBarTray toolBarTray)
        {
            object viewModel = CommandBarItemViewModel.Create(this.ToolBarTrayId);
            toolBarTray.SetDirectBinding(ItemsControl.ItemsSourceProperty, viewModel);
        }

        /// <summary>
        /// Gets a fallback title value for this window when the true title value is yet to be
        /// determined.
        /// </summary>
        /// <returns>
        /// The fallback title.
        /// </returns>
        private string GetFallbackTitleValue()
        {
            string caption = this.Caption;
            if (string.IsNullOrWhiteSpace(caption))
            {
                return GetProductName();
            }

            return GetFallbackTitleValue(caption);
        }

		/// <summary>
		/// Handles the <see cref="RsWindows.FrameworkElement.Loaded" /> event for this window.
		/// </summary>
		/// <param name="sender">
		/// The object that has send the event.
		/// </param>
		/// <param name="e">
		/// The arguments for this event.
		/// </param>
		private void LoadedHandler(object sender, RsWindows.RoutedEventArgs e)
		{
			// The handler is removed first so that reloading the window, for example after
			// re-parenting, never builds the command bars twice.
			this.Loaded -= new RsWindows.RoutedEventHandler(this.LoadedHandler);

            Action action = this.BuildCommandBars;
            // The build is deferred at Render priority so that it runs after the current load work
            // has finished.
            this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Render);
		}

        /// <summary>
        /// Called when the <see cref="IEnumerable"/> object that is the source of the menu
        /// items that are display by this window changes.
        /// </summary>
        /// <param name="newValue">
        /// The new value of the property prior to the handlers being invoked.
        /// </param>
        private void OnMenuItemsSourceChanged(IEnumerable newValue)
        {
            // The new source is handed straight to the collection; the old value is not used.
            this.MenuItems.SetItemsSource(newValue);
        }

		/// <summary>
		/// Represents a menu container that is specific for the Solvitra command manager command
		/// set.
		/// </summary>
		private class MainMenuContainer : MenuContainer
		{
			/// <summary>
			/// Initialises a new instance of the <see cref="MainMenuContainer"/> class.
			/// </summary>
			public MainMenuContainer()
			{
			}

			/// <summary>
			/// Called when the specified new <see cref="CommandContainerItem"/> item is being added
			/// into the specified location in this container.
			/// </summary>
			/// <param name="location">
			/// The location that represents the parent of the new item being added.
			/// </param>
			/// <param name="item">
			/// The new item being added into the container.
			/// </param>
			protected override void OnAdd(ContainerLocation location, CommandContainerItem item)
			{
				// Only submenus and executable items are registered; any other kind of container
				// item is ignored without error.
				Guid parent = location.Id;
				CommandBarItem commandBarItem = null;
				if (item is ContainerSubMenu menuItem)
				{
					commandBarItem = new MenuItem(menuItem, parent);
				}
				else if (item is ContainerExecutableItem executableItem)
				{
					commandBarItem = new ExecutableItem(executableItem, parent);
				}

				if (commandBarItem != null)
				{
					SolvitraCommandManager.AddCommandBarItem(commandBarItem);
				}
			}

			/// <summary>
			/// Called when an item is being removed from the the specified location in this container.
			/// </summary>
			/// <param name="location">
			/// The location that represents the parent that is having the item removed from it.
			/// </param>
			/// <param name="item">
			/// The item being removed from the container.
			/// </param>
			protected override void OnRemove(ContainerLocation location, CommandContainerItem item)
			{
				// Only the first command under this parent with a matching id is removed; if no id
				// matches, nothing happens.
				foreach (CommandBarItem commandItem in SolvitraCommandManager.GetCommands(location.Id))
				{
					if (commandItem.Id == item.Id)
					{
						SolvitraCommandManager.RemoveCommandBarItem(commandItem);
						return;
					}
				}
			}

			/// <summary>
			/// Represents an executable command instance specific to Solvitra's command management.
			/// </summary>
			private class ExecutableItem : CommandInstance, ICommandWithParameter, ICommandWithMoniker
			{
				/// <summary>
				/// Initialises a new instance of the <see cref="ExecutableItem"/> class.
				/// </summary>
				/// <param name="item">
				/// The executable item that we are creating a instance for that can be put in
				/// the Solvitra command management system.
				/// </param>
				/// <param name="parent">
				/// The unique identifier of the location that is acting as the new parent for
				/// the new item.
				/// </param>
				public ExecutableItem(ContainerExecutableItem item, Guid parent)
					: base(Ensure(item), item.Priority, item.StartsGroup, item.Text, item.Id, parent)
				{
					this.CommandParameter = item.CommandParameter;
					if (item.Icon != null)
					{
						// An icon set on the item takes precedence over the icon of its command.
						this.Moniker = (ImageMoniker)item.Icon;
					}
					else if (item.Command is SolvitraRoutedCommand rsCommand)
					{
						this.Moniker = rsCommand.Moniker;
					}
				}

				/// <summary>
				/// Gets the parameter to pass to the command defined bu this instance.
				/// </summary>
				public object CommandParameter { get; }

				/// <summary>
				/// Gets the value that represents the icon for this instance.
				/// </summary>
				public ImageMoniker Moniker { get; }

				/// <summary>
				/// Ensures that the command associated with the specified executable item is a
				/// type of <see cref="SolvitraRoutedCommand"/> object and if it is not a new one
				/// is created and returned.
				/// </summary>
				/// <param name="item">
				/// The item to ensure the command is a <see cref="SolvitraRoutedCommand"/>.
				/// </param>
				/// <returns>
				/// The existing <see cref="SolvitraRoutedCommand"/>, or a new one if conversion
				/// was not possible.
				/// </returns>
				private static SolvitraRoutedCommand Ensure(ContainerExecutableItem item)
				{
					// A SolvitraRoutedCommand is reused as it is; any other command, or a null
					// one, gets a new wrapping command.
					if (item.Command is SolvitraRoutedCommand rs)
					{
						return rs;
					}

					CommandCreationArgs args = new CommandCreationArgs();
					args.Category = string.Empty;
					args.Description = string.Empty;
					// The name and owner come from a RoutedCommand when there is one; otherwise
					// the item id and MenuContainer are used.
					args.Name = (item.Command as System.Windows.Input.RoutedCommand)?.Name ??
						item.Id.ToString();
					args.Moniker = item.Icon;
					args.Owner =
						(item.Command as System.Windows.Input.RoutedCommand)?.OwnerType ??
						typeof(MenuContainer);
					return SolvitraRoutedCommand.Create(args);
				}
			}

			/// <summary>
			/// Represents an menu instance specific to Solvitra's command management.
			/// </summary>
			private class MenuItem : CommandMenu
			{
				/// <summary>
				/// Initialises a new instance of the <see cref="MenuItem"/> class.
				/// </summary>
				/// <param name="item">
				/// The submenu item that we are creating a instance for that can be put in the
				/// Solvitra command management system.
				/// </param>
				/// <param name="parent">
				/// The unique identifier of the location that is acting as the new parent for
				/// the new item.
				/// </param>
				public MenuItem(ContainerSubMenu item, Guid parent)
					: base(item.Priority, item.StartsGroup, item.Text, item.Id, parent)
				{
				}
			}
		}

        /// <summary>
        /// Represents a test developer menu item.
        /// </summary>
        private class TestDeveloperMenuItem : DeveloperMenuItem
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="TestDeveloperMenuItem"/> class.
            /// </summary>
            /// <param name="text">
            /// The text for the menu item.
            /// </param>
            public TestDeveloperMenuItem(string text)
                : base(text)
            {
            }

            /// <summary>
            /// Executes this developer menu item.
            /// </summary>
            public override void Execute()
            {
            }
        }

        /// <summary>
        /// Defines an action that will respond to the
        /// <see cref="WindowCommands.ClearRequestedThemeCmd"/> event by clearing the requested
        /// them for the application.
        /// </summary>
        private class RequestedThemeClearedAction : UI.Input.CommandAction<RsAppWindow>
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="RequestedThemeClearedAction"/> class.
            /// </summary>
            public RequestedThemeClearedAction()
                : base(Input.WindowCommands.ClearRequestedThemeCmd)
            {
            }

            /// <summary>
            /// Binds a instance of this action to the specified window.
            /// </summary>
            /// <param name="window">
            /// The window to bind the action to.
            /// </param>
            public static void Bind(RsAppWindow window)
            {
                Bind<RequestedThemeClearedAction>(window);
            }

            /// <summary>
            /// Called when the command for this action has been executed.
            /// </summary>
            /// <param name="e">
            /// The command event arguments containing information about the execution.
            /// </param>
            protected override void OnExecutedOverride(ICommandRoutedArgs e)
            {
                // Passing null clears the requested theme, which is the opposite of
                // ThemeRequestedAction.
                UIEnvironment.SetRequestedTheme(GetSender(e), null);
            }
        }

        /// <summary>
        /// Defines an action that will respond to the
        /// <see cref="WindowCommands.RequestThemeCmd"/> event by setting the requested theme
        /// for the application.
        /// </summary>
        private class ThemeRequestedAction : UI.Input.CommandAction<RsAppWindow>
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="ThemeRequestedAction"/> class.
            /// </summary>
            public ThemeRequestedAction()
                : base(Input.WindowCommands.RequestThemeCmd)
            {
            }

            /// <summary>
            /// Binds a instance of this action to the specified window.
            /// </summary>
            /// <param name="window">
            /// The window to bind the action to.
            /// </param>
            public static void Bind(RsAppWindow window)
            {
                Bind<ThemeRequestedAction>(window);
            }

            /// <summary>
            /// Called when the command for this action has been executed.
            /// </summary>
            /// <param name="e">
            /// The command event arguments containing information about the execution.
            /// </param>
            protected override void OnExecutedOverride(ICommandRoutedArgs e)
            {
                // The command parameter is read as the requested Theme.
                UIEnvironment.SetRequestedTheme(GetSender(e), GetParameter<Theme>(e));
            }
        }

		/// <summary>
		/// Represents a tool bar tray container that is specific for the Solvitra command manager
		/// command set.
		/// </summary>
		private class ToolBarTrayContainer : ToolBarContainer
		{
			/// <summary>
			/// Initialises a new instance of the <see cref="ToolBarTrayContainer"/> class.
			/// </summary>
			public ToolBarTrayContainer()
			{
			}

			/// <summary>
			/// Called when the specified new <see cref="CommandContainerItem"/> item is being
			/// added into the specified location in this container.
			/// </summary>
			/// <param name="location">
			/// The location that represents the parent of the new item being added.
			/// </param>
			/// <param name="item">
			/// The new item being added into the container.
			/// </param>
			protected override void OnAdd(ContainerLocation location, CommandContainerItem item)
			{
				Guid parent = location.Id;
				CommandBarItem commandBarItem = null;
				// Only tool bars and executable items are registered; other item kinds are
				// ignored.
				if (item is ContainerToolBar toolBarItem)
				{
					commandBarItem = new ToolBar(toolBarItem, parent);
				}
				else if (item is ContainerExecutableItem executableItem)
				{
					commandBarItem = new ExecutableItem(executableItem, parent);
				}

				if (commandBarItem != null)
				{
					SolvitraCommandManager.AddCommandBarItem(commandBarItem);
				}
			}

			/// <summary>
			/// Represents an executable command instance specific to Solvitra's command managemen.
			/// </summary>
			private class ExecutableItem : CommandInstance, ICommandWithParameter, ICommandWithMoniker
			{
				/// <summary>
				/// Initialises a new instance of the <see cref="ExecutableItem"/> class.
				/// </summary>
				/// <param name="item">
				/// The executable item that we are creating a instance for that can be put in
				/// the Solvitra command management system.
				/// </param>
				/// <param name="parent">
				/// The unique identifier of the location that is acting as the new parent for
				/// the new item.
				/// </param>
				public ExecutableItem(ContainerExecutableItem item, Guid parent)
					: base(Ensure(item), item.Priority, item.StartsGroup, item.Text, item.Id, parent)
				{
					this.CommandParameter = item.CommandParameter;
					if (item.Icon != null)
					{
						this.Moniker = (ImageMoniker)item.Icon;
					}
					else if (item.Command is SolvitraRoutedCommand rsCommand)
					{
						this.Moniker = rsCommand.Moniker;
					}
				}

				/// <summary>
				/// Gets the parameter to pass to the command defined bu this instance.
				/// </summary>
				public object CommandParameter { get; }

				/// <summary>
				/// Gets the value that represents the icon for this instance.
				/// </summary>
				public ImageMoniker Moniker { get; }

				/// <summary>
				/// Ensures that the command associated with the specified executable item is a
				/// type of <see cref="SolvitraRoutedCommand"/> object and if it is not a new one
				/// is created and returned.
				/// </summary>
				/// <param name="item">
				/// The item to ensure the command is a <see cref="SolvitraRoutedCommand"/>.
				/// </param>
				/// <returns>
				/// The existing <see cref="SolvitraRoutedCommand"/>, or a new one if conversion
				/// was not possible.
				/// </returns>
				private static SolvitraRoutedCommand Ensure(ContainerExecutableItem item)
				{
					if (item.Command is SolvitraRoutedCommand rs)
					{
						return rs;
					}

					CommandCreationArgs args = new CommandCreationArgs();
					args.Category = string.Empty;
					args.Description = string.Empty;
					args.Name = (item.Command as System.Windows.Input.RoutedCommand)?.Name ??
						item.Id.ToString();
					args.Moniker = item.Icon;
					args.Owner =
						(item.Command as System.Windows.Input.RoutedCommand)?.OwnerType ??
						typeof(MenuContainer);
					return SolvitraRoutedCommand.Create(args);
				}
			}

			/// <summary>
			/// Represents an tool bar instance specific to Solvitra's command management.
			/// </summary>
			private class ToolBar : CommandToolBar
			{
				/// <summary>
				/// Initialises a new instance of the <see cref="ToolBar"/> class.
				/// </summary>
				/// <param name="item">
				/// The tool bar item that we are creating a instance for that can be put in the
				/// Solvitra command management system.
				/// </param>
				/// <param name="parent">
				/// The unique identifier of the location that is acting as the new parent for
				/// the new item.
				/// </param>
				public ToolBar(ContainerToolBar item, Guid parent)
					: base(item.Band, item.BandIndex, item.Text, item.Id, parent)
				{
				}
			}
		}
	}
}
