using System;
using System.Collections.Generic;
using System.Windows.Input;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.Controls.Commands
{
    /// <summary>
    /// Represents the data associated to a executable item within a tool bar.
    /// </summary>
    public class ToolBarItemData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the band that this toolbar will appear on.
        /// </summary>
        public int Band { get; set; }

        /// <summary>
        /// Gets or sets the zero-based index (relative to the top) on the band where the tool
        /// bar appears.
        /// </summary>
        public int BandIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the toolbar.
        /// </summary>
        public string Name { get; set; }
        #endregion Properties
    } // LORVIVIO.Editor.Controls.Commands.ToolBarItemData {Class}

    /// <summary>
    /// Represents a menu item that contains a tool bar within a menu.
    /// </summary>
    public class ContainerToolBar : ParentContainerItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerToolBar"/> class.
        /// </summary>
        internal ContainerToolBar(ToolBarItemData data)
            : base(data.Name)
        {
            Band = data.Band;
            BandIndex = data.BandIndex;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the band that this toolbar will appear on.
        /// </summary>
        public int Band { get; }

        /// <summary>
        /// Gets the zero-based index (relative to the top) on the band where the tool bar appears.
        /// </summary>
        public int BandIndex { get; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Determines whether this toolbar has the same name.
        /// </summary>
        /// <param name="data">
        /// The data containing the name to compare against.
        /// </param>
        /// <returns>
        /// True if they map onto the same name; otherwise, false.
        /// </returns>
        internal bool HasDisplayName(ToolBarItemData data)
        {
            // Tool bars are merged by name ignoring case, and unlike menus ampersands are not
            // removed, although Text has already had them escaped.
            return string.Equals(this.Text, data.Name, StringComparison.OrdinalIgnoreCase);
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Commands.ContainerToolBar {Class}

    /// <summary>
    /// Represents an ordered collection of items that can be used for custom access.
    /// </summary>
    public abstract class ToolBarTrayContainerManager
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
        /// Initialises a new instance of the <see cref="ToolBarTrayContainerManager"/> class.
        /// </summary>
        protected ToolBarTrayContainerManager(ContainerLocation root)
        {
            this._root = root;
            // The root list is created up front so that a tray with no tool bars still answers
            // searches at the root with an empty list.
            this._items = new Dictionary<ContainerLocation, List<ContainerItem>>()
            {
                { this._root, new List<ContainerItem>() }
            };
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adds a tool bar to this container.
        /// </summary>
        /// <param name="data">
        /// The data representing the tool bar to add.
        /// </param>
        /// <returns>
        /// The container tool bar that was added to this container.
        /// </returns>
        public ContainerToolBar Add(ToolBarItemData data)
        {
            // An existing tool bar with the same name is reused, so the first registration decides
            // its band and band index.
            ContainerToolBar toolBar = this.Find(this._root, data);
            if (toolBar == null)
            {
                toolBar = new ContainerToolBar(data);
                // The child location is assigned before the tool bar is added so that AddOverride
                // already sees a tool bar that can accept children.
                toolBar.LocationForChildren = this.CreateLocation(toolBar);
                this.Add(this._root, toolBar);
            }

            return toolBar;
        }

        /// <summary>
        /// Adds a executable item within a tool bar to this container.
        /// </summary>
        /// <param name="toolBar">
        /// The tool bar to add the executable item to.
        /// </param>
        /// <param name="data">
        /// The executable item to add to the specified tool bar.
        /// </param>
        public void Add(ContainerToolBar toolBar, ExecutableItemData data)
        {
            // Duplicate commands on a tool bar are dropped without error; an item is a duplicate
            // when its command and parameter match, whatever its text.
            ContainerExecutableItem command = this.Find(toolBar.LocationForChildren, data);
            if (command == null)
            {
                command = new ContainerExecutableItem(data);
                this.Add(toolBar.LocationForChildren, command);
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
        /// type that should be available to use by the specified tool bar.
        /// </summary>
        /// <returns>
        /// A new instance of the <see cref="ContainerLocation"/> type.
        /// </returns>
        protected abstract ContainerLocation CreateLocation(ContainerToolBar menu);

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
        /// Gets the container tool bar with the specified name in the specified location.
        /// </summary>
        /// <param name="location">
        /// The location to search for the tool bar with.
        /// </param>
        /// <param name="data">
        /// The data containing the name of the tool bar to get.
        /// </param>
        /// <returns>
        /// The container tool bar with the specified name in the specified location.
        /// </returns>
        private ContainerToolBar Find(ContainerLocation location, ToolBarItemData data)
        {
            List<ContainerItem> items;
            if (!this._items.TryGetValue(location, out items))
            {
                return null;
            }

            foreach (ContainerItem item in items)
            {
                // Only tool bars are considered, and the first match in insertion order wins.
                if (item is ContainerToolBar toolBar && toolBar != null)
                {
                    if (toolBar.HasDisplayName(data))
                    {
                        return toolBar;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the container executable item with the specified text and command the specified tool bar.
        /// </summary>
        /// <param name="location">
        /// The location to search for the item with.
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
    } // LORVIVIO.Editor.Controls.Commands.ToolBarTrayContainerManager {Class}
    #region ToolBarBuilders

    /// <summary>
    /// Provides a mechanism for registering toolbar items in a fluent interface.
    /// </summary>
    public abstract class ToolBarBuilder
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
        private readonly IToolBarContainer _container;

        /// <summary>
        /// The <see cref="ContainerToolBar"/> that is to be modified.
        /// </summary>
        private ContainerToolBar _toolBar;

        /// <summary>
        /// The tool bar data instance that this builder will be resolving against.
        /// </summary>
        private readonly ToolBarItemData _data;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBarBuilder"/> class.
        /// </summary>
        protected ToolBarBuilder(IToolBarContainer container, string name, int band, int bandIndex)
        {
            this._container = container;
            this._data = new ToolBarItemData
            {
                Band = band,
                BandIndex = bandIndex,
                Name = name
            };
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adds a command to the current tool bar with the specified command.
        /// </summary>
        /// <param name="data">
        /// The item data to use when adding the item.
        /// </param>
        public void Add(ExecutableItemData data)
        {
            // The next default priority is one above the priority just used, so items added
            // without a priority sort directly after this one.
            this.ResolveNextPriority(data.Priority);
            // The tool bar is registered in the container only on the first add, so an unused
            // builder registers nothing.
            this._container.Add(this.GetToolBar(), data);
        }

        /// <summary>
        /// Adds a command to the next tool bar priority with the specified command.
        /// </summary>
        /// <param name="data">
        /// The item data to use when adding the item.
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

            // Using the next priority and then advancing it lets consecutive AddNext calls take 5,
            // 6, 7 after an item at priority 4.
            this.ResolveNextPriority(copy.Priority);
            this._container.Add(this.GetToolBar(), copy);
        }

        /// <summary>
        /// Adds a command to the next tool bar priority with the specified command.
        /// </summary>
        /// <param name="command">
        /// The command to assign to the new item.
        /// </param>
        /// <param name="text">
        /// The text to display for the item.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether or not the new item signals the start of a group.
        /// </param>
        public void Add(ICommand command, string text, bool startsGroup = false)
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
        /// Adds a command to the current tool bar with the specified command.
        /// </summary>
        /// <param name="command">
        /// The command to assign to the new item.
        /// </param>
        /// <param name="text">
        /// The text to display for the item.
        /// </param>
        /// <param name="priority">
        /// The priority of the item.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether or not the new item signals the start of a group.
        /// </param>
        public void Add(ICommand command, string text, ushort priority, bool startsGroup = false)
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
        /// Creates a new tool bar and adds it to the container.
        /// </summary>
        /// <returns>
        /// The new tool bar that was added to the container.
        /// </returns>
        private ContainerToolBar CreateToolBar()
        {
            // The result is cached, so every later add on this builder goes to the same tool bar.
            return this._toolBar = this._container.Add(this._data);
        }

        /// <summary>
        /// Gets the tool bar that is being modified in this builder.
        /// </summary>
        /// <returns>
        /// The tool bar that is being modified in this builder.
        /// </returns>
        private ContainerToolBar GetToolBar()
        {
            return this._toolBar ?? this.CreateToolBar();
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
                // The cast is safe because the maximum was ruled out above; for example priority 9
                // gives 10.
                next = (ushort)(priority + 1);
            }

            this._nextPriority = next;
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Commands.ToolBarBuilder {Class}

    /// <summary>
    /// Provides a mechanism for registering a standard items in a fluent interface.
    /// </summary>
    public class StandardToolBarBuilder : ToolBarBuilder
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="StandardToolBarBuilder"/> class.
        /// </summary>
        public StandardToolBarBuilder(IToolBarContainer container)
            : base(container, "Standard", 0, 0)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Commands.StandardToolBarBuilder {Class}

    /// <summary>
    /// Provides a mechanism for registering menu items in the help toolbar of the current editor
    /// in a fluent interface.
    /// </summary>
    public class HelpToolBarBuilder : ToolBarBuilder
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="HelpToolBarBuilder"/> class.
        /// </summary>
        public HelpToolBarBuilder(IToolBarContainer container)
            : base(container, "Help", 0, int.MaxValue)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Commands.HelpToolBarBuilder {Class}
    #endregion ToolBarBuilders
} // LORVIVIO.Editor.Controls.Commands namespace
