using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Controls.Commands
{
    /// <summary>
    /// Represents a location for a menu or sub menu.
    /// </summary>
    public struct ContainerLocation : IComparable, IComparable<ContainerLocation>, IEquatable<ContainerLocation>
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ContainerLocation"/> struct.
        /// </summary>
        /// <param name="id">
        /// The ID to be assigned to this container location.
        /// </param>
        public ContainerLocation(Guid id)
            : this()
        {
            Id = id;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the ID of this location.
        /// </summary>
        public Guid Id { get; }

        #endregion Properties

        #region  Methods

        /// <summary>
        /// Compares the current container location with the specified container location
        /// and returns an integer that indicates whether the current instance follows,
        /// is the same, or precedes the specified container instance in the sort order.
        /// </summary>
        /// <param name="other">
        /// The container instance to compare.
        /// </param>
        /// <returns>
        /// A signed integer that indicates whether the current instance follows, is the
        /// same, or precedes the specified container instance in the sort order.
        /// </returns>
        public int CompareTo(ContainerLocation other)
        {
            // Ordering and equality both depend only on the ID, so two locations with the same ID
            // are interchangeable as dictionary keys.
            return Id.CompareTo(other.Id);
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and
        /// returns an integer that indicates whether the current instance follows,
        /// is the same, or precedes the specified object in the sort order.
        /// </summary>
        /// <param name="value">
        /// An object to compare with this instance.
        /// </param>
        /// <returns>
        /// A signed integer that indicates whether the current instance follows, is the
        /// same, or precedes the object specified by the value parameter in the sort
        /// order.
        /// </returns>
        public int CompareTo(object value)
        {
            // A boxed location is compared by its ID; anything else is handed to the ID comparison
            // unchanged, so null and other types behave as they do for a Guid.
            if (value is ContainerLocation other)
            {
                return Id.CompareTo(other.Id);
            }

            return Id.CompareTo(value);
        }

        /// <summary>
        /// Indicates whether the current container location is equal to another container
        /// location.
        /// </summary>
        /// <param name="other">
        /// A container location to compare with this object.
        /// </param>
        /// <returns>
        /// True if the current object is equal to the container location parameter; otherwise
        /// false.
        /// </returns>
        public bool Equals(ContainerLocation other)
        {
            return this.Id == other.Id;
        }

        /// <summary>
        /// Indicates whether the current container location is equal to a specified object.
        /// </summary>
        /// <param name="o">
        /// An object to compare with this instance.
        /// </param>
        /// <returns>
        /// True if the current container location is equal to the specified object; otherwise
        /// false.
        /// </returns>
        public override bool Equals(object o)
        {
            // Any object that is not a location, including null, compares unequal.
            if (o is ContainerLocation other)
            {
                return Id == other.Id;
            }

            return false;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>
        /// The string representation of value of this instance.
        /// </returns>
        public override string ToString()
        {
            return Id.ToString();
        }

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Commands.ContainerLocation {Structure}

    /// <summary>
    /// Represents a item in a menu.
    /// </summary>
    public abstract class ContainerItem
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ContainerItem"/> class.
        /// </summary>
        /// <param name="text">
        /// The text of this container item.
        /// </param>
        protected ContainerItem(string text)
        {
            // Every item gets a fresh ID, so two items with the same text are still distinct.
            Id = Guid.NewGuid();
            // The order matters: literal underscores are doubled first so they stay literal in WPF
            // access-key text, and only then does each ampersand become the underscore that marks
            // the access key. For example "Save_&As" becomes "Save__As" and then "Save___As" is
            // not produced; it is "Save__As" with "&" turned into "_" giving "Save___As" only when
            // both appear, as in "A_&B" giving "A___B".
            Text = text.Replace("_", "__").Replace("&", "_");
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the ID of this container item.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the text displayed for this container item.
        /// </summary>
        public string Text { get; }

        #endregion Properties
    } // LORVIVIO.Editor.Controls.Commands.ContainerItem {Class}

    /// <summary>
    /// Represents a sub menu item that contains a command within a menu.
    /// </summary>
    public class ContainerExecutableItem : ContainerItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerExecutableItem"/> class.
        /// </summary>
        /// <param name="data">
        /// The data describing this container item.
        /// </param>
        internal ContainerExecutableItem(ExecutableItemData data)
            : base(data.Text)
        {
            Command = data.Command;
            CommandParameter = data.CommandParameter;
            Icon = data.Icon;
            Priority = data.Priority;
            StartsGroup = data.StartsGroup;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the command bound to this menu item.
        /// </summary>
        public System.Windows.Input.ICommand Command { get; }

        /// <summary>
        /// Gets the parameter value to pass to the command when it executed.
        /// </summary>
        public object CommandParameter { get; }

        /// <summary>
        /// Gets or sets the icon to display as part of this menu item.
        /// </summary>
        public LORVIVIO.Editor.Imaging.ImageMoniker? Icon { get; set; }

        /// <summary>
        /// Gets the priority for this executable item.
        /// </summary>
        public ushort Priority { get; }

        /// <summary>
        /// Gets a value indicating whether this executable item starts a group.
        /// </summary>
        public bool StartsGroup { get; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Determines whether this exeutable item maps onto the specified data.
        /// </summary>
        /// <param name="data">
        /// The data to compare to this instance.
        /// </param>
        /// <returns>
        /// True if they represent the same thing; otherwise, false.
        /// </returns>
        internal bool HasCommand(ExecutableItemData data)
        {
            // Items are matched on command and parameter only, so the same command registered
            // twice with different text is merged into the first item.
            return this.Command == data.Command
                && this.HasParameter(data);
        }

        /// <summary>
        /// Determines whether this exeutable item has the same command parameter.
        /// </summary>
        /// <param name="data">
        /// The data containing the parameter to compare to this instance.
        /// </param>
        /// <returns>
        /// True if they have the same parameter value; otherwise, false.
        /// </returns>
        private bool HasParameter(ExecutableItemData data)
        {
            // Parameters are compared by reference, so two equal boxed values or two equal but
            // separate strings count as different parameters.
            return this.CommandParameter == data.CommandParameter;
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Commands.ContainerExecutableItem {Class}

    /// <summary>
    /// Represents an item within a menu or sub menu that has it's own sub menu.
    /// </summary>
    public class ParentContainerItem : ContainerItem
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ParentContainerItem"/> class.
        /// </summary>
        /// <param name="text">
        /// The text displayed for this menu item.
        /// </param>
        internal ParentContainerItem(string text)
            : base(text)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the location to use when searching for children.
        /// </summary>
        internal ContainerLocation LocationForChildren { get; set; }
        #endregion Properties
    } // LORVIVIO.Editor.Controls.Commands.ParentContainerItem {Class}

    /// <summary>
    /// Represents a sub menu item within a menu.
    /// </summary>
    public class ContainerMenu : ParentContainerItem
    {
        #region Fields

        /// <summary>
        /// The display text for this container menu.
        /// </summary>
        private readonly string _displayText;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerMenu"/> class.
        /// </summary>
        /// <param name="data">
        /// The data describing this container menu.
        /// </param>
        internal ContainerMenu(MenuItemData data)
            : base(data.Text)
        {
            // The stored display text drops ampersands, so menus that differ only in access key
            // placement, such as "&File" and "Fi&le", are treated as the same menu.
            this._displayText = GetDisplayText(data.Text);
            Priority = data.Priority;
            StartsGroup = data.StartsGroup;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the priority of this container menu.
        /// </summary>
        public ushort Priority { get; }

        /// <summary>
        /// Gets a value indicating whether this menu starts a group.
        /// </summary>
        public bool StartsGroup { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Determines whether this menu has the same quick access key character.
        /// </summary>
        /// <param name="data">
        /// The data containing the quick access key to compare against.
        /// </param>
        /// <returns>
        /// True if they map onto the same display text; otherwise, false.
        /// </returns>
        internal bool HasDisplayText(MenuItemData data)
        {
            // Matching ignores case as well as ampersands, so "&file" merges into an existing
            // "&File" menu.
            string displayText = GetDisplayText(data.Text);
            return string.Equals(this._displayText, displayText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the display text for the specified text.
        /// </summary>
        /// <param name="text">
        /// The text to get the display text for.
        /// </param>
        /// <returns>
        /// The display text from the specified text.
        /// </returns>
        private static string GetDisplayText(string text)
        {
            // Only ampersands are removed; underscores are kept, so this text is compared in the
            // form the caller wrote it, not in the escaped form held by Text.
            return text.Replace("&", string.Empty);
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Commands.ContainerMenu {Class}

    /// <summary>
    /// Represents the data associated to a executable item within a menu.
    /// </summary>
    public class ExecutableItemData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the command bound to this menu item.
        /// </summary>
        public System.Windows.Input.ICommand Command { get; set; }

        /// <summary>
        /// Gets or sets the parameter value to pass to the command when it executed.
        /// </summary>
        public object CommandParameter { get; set; }

        /// <summary>
        /// Gets or sets the priority of this executable item.
        /// </summary>
        public ushort Priority { get; set; }

        /// <summary>
        /// Gets or sets the icon to display as part of this menu item.
        /// </summary>
        public LORVIVIO.Editor.Imaging.ImageMoniker? Icon { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this menu starts a group.
        /// </summary>
        public bool StartsGroup { get; set; }

        /// <summary>
        /// Gets or sets the text to display for this menu item.
        /// </summary>
        public string Text { get; set; }
        #endregion Properties
    } // LORVIVIO.Editor.Controls.Commands.ExecutableItemData {Class}

    /// <summary>
    /// Represents the data associated to a parent item within a menu.
    /// </summary>
    public class MenuItemData
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this menu starts a group.
        /// </summary>
        public bool StartsGroup { get; set; }

        /// <summary>
        /// Gets or sets the text to display for this menu item.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the priority of this menu item.
        /// </summary>
        public ushort Priority { get; set; }

        #endregion Properties
    } // LORVIVIO.Editor.Controls.Commands.MenuItemData {Class}

    /// <summary>
    /// Represents an ordered collection of items that can be used for custom access.
    /// </summary>
    public abstract class MenuContainerManager
    {
        #region Fields

        /// <summary>
        /// A private collection of lists linked to their ids.
        /// </summary>
        private readonly Dictionary<ContainerLocation, List<ContainerItem>> _items;

        /// <summary>
        /// The container location the entire container starts with.
        /// </summary>
        private readonly ContainerLocation _root;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="MenuContainerManager"/> class.
        /// </summary>
        protected MenuContainerManager(ContainerLocation root)
        {
            this._root = root;
            // The root list is created up front so that a container with no menus still answers
            // searches at the root with an empty list.
            this._items = new Dictionary<ContainerLocation, List<ContainerItem>>()
            {
                { this._root, new List<ContainerItem>() }
            };
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adds a menu to this container.
        /// </summary>
        /// <param name="data">
        /// The data representing the menu to add.
        /// </param>
        /// <returns>
        /// The container menu that was added to this container.
        /// </returns>
        public ContainerMenu Add(MenuItemData data)
        {
            // An existing root menu with the same display text is reused, so the first
            // registration decides the menu's priority and grouping and later data is ignored.
            ContainerMenu menu = this.Find(this._root, data);
            if (menu == null)
            {
                menu = new ContainerMenu(data);
                // The child location is assigned before the menu is added so that AddOverride
                // already sees a menu that can accept children.
                menu.LocationForChildren = this.CreateLocation(menu);
                this.Add(this._root, menu);
            }

            return menu;
        }

        /// <summary>
        /// Adds a sub menu to an existing menu to this container.
        /// </summary>
        /// <param name="menu">
        /// The parent menu to add the sub menu to.
        /// </param>
        /// <param name="data">
        /// The container menu to add to the specified menu.
        /// </param>
        /// <returns>
        /// The container menu that was added to this container.
        /// </returns>
        public ContainerMenu Add(ContainerMenu menu, MenuItemData data)
        {
            // Sub menus are merged by display text within the parent menu only, so the same text
            // under different parents gives separate menus.
            ContainerMenu existingMenu = this.Find(menu.LocationForChildren, data);
            if (existingMenu == null)
            {
                existingMenu = new ContainerMenu(data);
                existingMenu.LocationForChildren = this.CreateLocation(existingMenu);
                this.Add(menu.LocationForChildren, existingMenu);
            }

            return existingMenu;
        }

        /// <summary>
        /// Adds a executable item within a menu to this container.
        /// </summary>
        /// <param name="menu">
        /// The menu to add the executable item to.
        /// </param>
        /// <param name="data">
        /// The executable item to add to the specified menu.
        /// </param>
        public void Add(ContainerMenu menu, ExecutableItemData data)
        {
            // Duplicate commands within a menu are dropped without error, and nothing is returned,
            // so callers cannot tell whether an item was added or merged.
            ContainerExecutableItem command = this.Find(menu.LocationForChildren, data);
            if (command == null)
            {
                command = new ContainerExecutableItem(data);
                this.Add(menu.LocationForChildren, command);
            }
        }

        /// <summary>
        /// Performs implementation specific code directly after the item has been added to this
        /// container.
        /// </summary>
        /// <param name="location">
        /// The location that the specific item was added against.
        /// </param>
        /// <param name="item">
        /// The item that has been added to this collection at the specified location.
        /// </param>
        protected virtual void AddOverride(ContainerLocation location, ContainerItem item)
        {
        }

        /// <summary>
        /// When overridden in a derived class, creates a new instance of the <see cref="ContainerLocation"/>
        /// type that should be available to use by the specified menu.
        /// </summary>
        /// <returns>
        /// A new instance of the <see cref="ContainerLocation"/> type.
        /// </returns>
        protected abstract ContainerLocation CreateLocation(ContainerMenu menu);

        /// <summary>
        /// Adds the specified item with the specified key to this collection.
        /// </summary>
        /// <param name="location">
        /// The location that is to contain the specified item.
        /// </param>
        /// <param name="item">
        /// The container item to add to the collection.
        /// </param>
        private void Add(ContainerLocation location, ContainerItem item)
        {
            List<ContainerItem> items;
            // A location gets its list lazily the first time something is added to it, which is
            // why searches treat a missing list as "not found".
            if (!this._items.TryGetValue(location, out items))
            {
                items = new List<ContainerItem>();
                this._items.Add(location, items);
            }

            items.Add(item);

            // The override runs after the item is stored, so a derived class observing the
            // collection already sees the new item.
            this.AddOverride(location, item);
        }

        /// <summary>
        /// Gets the container menu with the specified text in the specified location.
        /// </summary>
        /// <param name="location">
        /// The location to search for menu with.
        /// </param>
        /// <param name="data">
        /// The data containing the text of the menu to get.
        /// </param>
        /// <returns>
        /// The container menu with the specified text in the specified location.
        /// </returns>
        private ContainerMenu Find(ContainerLocation location, MenuItemData data)
        {
            List<ContainerItem> items;
            if (!this._items.TryGetValue(location, out items))
            {
                return null;
            }

            // Only menus are considered; executable items at the same location with matching text
            // are skipped.
            foreach (ContainerItem item in items)
            {
                ContainerMenu menu = item as ContainerMenu;
                if (menu == null)
                {
                    continue;
                }

                if (menu.HasDisplayText(data))
                {
                    return menu;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the container executable item with the specified text and command the specified menu.
        /// </summary>
        /// <param name="location">
        /// The location to search for menu with.
        /// </param>
        /// <param name="data">
        /// The data containing the text and command of the executable item to get.
        /// </param>
        /// <returns>
        /// The execuatable item with the specified data in the specified location.
        /// </returns>
        private ContainerExecutableItem Find(ContainerLocation location, ExecutableItemData data)
        {
            List<ContainerItem> items;
            if (!this._items.TryGetValue(location, out items))
            {
                return null;
            }

            foreach (ContainerItem item in items)
            {
                // The first matching item in insertion order wins.
                if (item is ContainerExecutableItem executableItem && executableItem != null)
                {
                    if (executableItem.HasCommand(data))
                    {
                        return executableItem;
                    }
                }
            }

            return null;
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Commands.MenuContainerManager {Class}
    #region MenuBuilders

    /// <summary>
    /// Provides a mechanism for registering menu items in a fluent interface.
    /// </summary>
    public abstract class MenuBuilder
    {
        #region Fields

        /// <summary>
        /// A value indicating the next priority value that should be used when adding items without
        /// specifying the priority.
        /// </summary>
        private ushort _nextPriority;

        /// <summary>
        /// The container that is to be modified.
        /// </summary>
        private readonly IMenuContainer _container;

        /// <summary>
        /// The <see cref="ContainerMenu"/> that is to be modified.
        /// </summary>
        private ContainerMenu _menu;

        /// <summary>
        /// The menu data instance that this builder will be resolving against.
        /// </summary>
        private readonly MenuItemData _data;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuBuilder"/> class.
        /// </summary>
        protected MenuBuilder(IMenuContainer container, ushort priority, bool startsGroup, string text)
        {
            this._container = container;
            this._data = new MenuItemData
            {
                Priority = priority,
                StartsGroup = startsGroup,
                Text = text
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuBuilder"/> class.
        /// </summary>
        private MenuBuilder(IMenuContainer container, ContainerMenu menu)
        {
            this._container = container;
            this._menu = menu;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adds a sub menu to the current menu if it hasn't already been added.
        /// </summary>
        /// <param name="data">
        /// The data to use when creating the new sub menu.
        /// </param>
        /// <returns>
        /// A menu builder that this builder can use to create a fluent interface.
        /// </returns>
        public MenuBuilder Add(MenuItemData data)
        {
            // The next default priority is one above the priority just used, so following items
            // added without a priority sort directly after this one.
            this.ResolveNextPriority(data.Priority);
            // The builder's own menu is created in the container only on the first add, so a
            // builder that is never used registers nothing.
            ContainerMenu child = this._container.Add(this.GetMenu(), data);
            return new ChildBuilder(this._container, child);
        }

        /// <summary>
        /// Adds a command to the current menu with the specified command.
        /// </summary>
        /// <param name="data">
        /// The menu data to use when adding the item.
        /// </param>
        public void Add(ExecutableItemData data)
        {
            this.ResolveNextPriority(data.Priority);
            this._container.Add(this.GetMenu(), data);
        }

        /// <summary>
        /// Adds a command to the next menu priority with the specified command.
        /// </summary>
        /// <param name="data">
        /// The menu data to use when adding the item.
        /// </param>
        public void AddNext(ExecutableItemData data)
        {
            // A copy is made so that the caller's data keeps its own priority and can be reused.
            ExecutableItemData copy = new ExecutableItemData
            {
                Command = data.Command,
                CommandParameter = data.CommandParameter,
                Icon = data.Icon,
                Priority = _nextPriority,
                StartsGroup = data.StartsGroup,
                Text = data.Text
            };

            // Using the next priority and then advancing it lets consecutive AddNext calls fill 5,
            // 6, 7 after an item at priority 4.
            this.ResolveNextPriority(copy.Priority);
            this._container.Add(this.GetMenu(), copy);
        }

        /// <summary>
        /// Adds a sub menu to the current menu if it hasn't already been added.
        /// </summary>
        /// <param name="text">
        /// The text to display for the menu.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether or not the new sub menu signals the start of a group.
        /// </param>
        /// <returns>
        /// A menu builder that this builder can use to create a fluent interface.
        /// </returns>
        public MenuBuilder Add(string text, bool startsGroup = false)
        {
            // This uses the builder's running priority, which starts at zero before anything has
            // been added.
            return this.Add(new MenuItemData
            {
                Priority = this._nextPriority,
                Text = text,
                StartsGroup = startsGroup
            });
        }

        /// <summary>
        /// Adds a sub menu to the current menu if it hasn't already been added.
        /// </summary>
        /// <param name="text">
        /// The text to display for the menu.
        /// </param>
        /// <param name="priority">
        /// The priority of the menu.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether or not the new sub menu signals the start of a group.
        /// </param>
        /// <returns>
        /// A menu builder that this builder can use to create a fluent interface.
        /// </returns>
        public MenuBuilder Add(string text, ushort priority, bool startsGroup = false)
        {
            return this.Add(new MenuItemData
            {
                Priority = priority,
                Text = text,
                StartsGroup = startsGroup
            });
        }

        /// <summary>
        /// Adds a command to the current menu with the specified command.
        /// </summary>
        /// <param name="command">
        /// The command to assign to the new menu item.
        /// </param>
        /// <param name="text">
        /// The text to display for the menu item.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether or not the new menu item signals the start of a group.
        /// </param>
        public void Add(System.Windows.Input.ICommand command, string text, bool startsGroup = false)
        {
            // Without an explicit priority the item takes the running priority, which is zero on a
            // new builder.
            this.Add(new ExecutableItemData
            {
                Command = command,
                Priority = this._nextPriority,
                Text = text,
                StartsGroup = startsGroup
            });
        }

        /// <summary>
        /// Adds a command to the current menu with the specified command.
        /// </summary>
        /// <param name="command">
        /// The command to assign to the new menu item.
        /// </param>
        /// <param name="text">
        /// The text to display for the menu item.
        /// </param>
        /// <param name="priority">
        /// The priority of the item.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether or not the new menu item signals the start of a group.
        /// </param>
        public void Add(System.Windows.Input.ICommand command, string text, ushort priority, bool startsGroup = false)
        {
            this.Add(new ExecutableItemData
            {
                Command = command,
                Priority = priority,
                Text = text,
                StartsGroup = startsGroup
            });
        }

        /// <summary>
        /// Creates a new menu and adds it to the container.
        /// </summary>
        /// <returns>
        /// The new menu that was added to the container.
        /// </returns>
        private ContainerMenu CreateMenu()
        {
            // The result is cached, so every later add on this builder goes to the same menu even
            // if another builder merges into it.
            return this._menu = this._container.Add(this._data);
        }

        /// <summary>
        /// Gets the menu that is being modified in this builder.
        /// </summary>
        /// <returns>
        /// The menu that is being modified in this builder.
        /// </returns>
        private ContainerMenu GetMenu()
        {
            // Child builders are given their menu at construction and so never call CreateMenu,
            // whose data they do not have.
            return this._menu ?? this.CreateMenu();
        }

        /// <summary>
        /// Resolves the next priority value when adding a item.
        /// </summary>
        /// <param name="priority">
        /// The priority to resolve against.
        /// </param>
        private void ResolveNextPriority(ushort priority)
        {
            // The value saturates at the maximum instead of wrapping, so an item at 65535 keeps
            // following items at 65535 rather than jumping to 0.
            ushort next = ushort.MaxValue;
            if (priority != ushort.MaxValue)
            {
                // The cast is safe because the maximum was ruled out above; for example priority 3
                // gives 4.
                next = (ushort)(priority + 1);
            }

            this._nextPriority = next;
        }
        #endregion Methods

        #region Classes

        /// <summary>
        /// Provides a nested menu that can be used as part of creating a fluent interface.
        /// </summary>
        private class ChildBuilder : MenuBuilder
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="MenuBuilder.ChildBuilder"/> class.
            /// </summary>
            public ChildBuilder(IMenuContainer container, ContainerMenu menu)
                : base(container, menu)
            {
            }
            #endregion Constructors
        } // LORVIVIO.Editor.Controls.Commands.MenuBuilder.ChildBuilder {Class}
        #endregion Classes
    } // LORVIVIO.Editor.Controls.Commands.MenuBuilder {Class}

    /// <summary>
    /// Provides a mechanism for registering a file containing menu items in a fluent interface.
    /// </summary>
    public class FileMenuBuilder : MenuBuilder
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="FileMenuBuilder"/> class.
        /// </summary>
        public FileMenuBuilder(IMenuContainer container)
            : base(container, 0, false, "&File")
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Commands.FileMenuBuilder {Class}

    /// <summary>
    /// Provides a mechanism for registering a edit menu items in a fluent interface.
    /// </summary>
    public class EditMenuBuilder : MenuBuilder
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="EditMenuBuilder"/> class.
        /// </summary>
        public EditMenuBuilder(IMenuContainer container)
            : base(container, 1, false, "&Edit")
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Commands.EditMenuBuilder {Class}

    /// <summary>
    /// Provides a mechanism for registering a help menu items in a fluent interface.
    /// </summary>
    public class HelpMenuBuilder : MenuBuilder
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="HelpMenuBuilder"/> class.
        /// </summary>
        public HelpMenuBuilder(IMenuContainer container)
            : base(container, ushort.MaxValue, false, "&Help")
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Commands.HelpMenuBuilder {Class}

    /// <summary>
    /// Provides a mechanism for registering a window menu items in a fluent interface.
    /// </summary>
    public class WindowMenuBuilder : MenuBuilder
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="WindowMenuBuilder"/> class.
        /// </summary>
        public WindowMenuBuilder(IMenuContainer container)
            : base(container, ushort.MaxValue - 1, false, "&Window")
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Commands.WindowMenuBuilder {Class}

    /// <summary>
    /// Provides a mechanism for registering a menu items in the view menu of the current editor
    /// in a fluent interface.
    /// </summary>
    public class ViewMenuBuilder : MenuBuilder
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ViewMenuBuilder"/> class.
        /// </summary>
        public ViewMenuBuilder(IMenuContainer container)
            : base(container, 3, false, "&View")
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Commands.ViewMenuBuilder {Class}
    #endregion MenuBuilders
} // LORVIVIO.Editor.Controls.Commands namespace
