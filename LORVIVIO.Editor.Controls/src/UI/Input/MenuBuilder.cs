using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a context for adding items to a menu.
    /// </summary>
    /// <remarks>
    /// This is a base class due to the priority system so to compensate for this we provide a
    /// mechanism to check against the last priority so priority = Next will actually contain the
    /// ordering throughout that menu.
    /// </remarks>
    public abstract class MenuBuilder
    {
        /// <summary>
        /// The container that contains the menu this builder works on.
        /// </summary>
        private readonly IHasMenuContainer _container;

        /// <summary>
        /// The priority that will be used when the next item is to be added; this is used when
        /// passing <see cref="ushort.MaxValue"/>.
        /// </summary>
        private ushort _nextPriority;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains the menu this builder works on.
        /// </param>
        protected MenuBuilder(IHasMenuContainer container)
        {
            // The next-default priority starts at 0, so the first item added without a priority
            // gets 0.
            _container = container;
        }

        /// <summary>
        /// Adds a sub menu item to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the new sub menu.
        /// </param>
        /// <returns>
        /// A new menu builder that will add items into the new sub menu.
        /// </returns>
        public MenuBuilder Add(MenuItemData data)
        {
            // The priority is resolved before the sub menu is added, so the counter moves on even
            // when the sub menu merges into an existing one.
            ResolveNextPriority(data.Priority);
            // Every call returns a new child builder whose own counter starts at 0, independent of
            // this builder's counter.
            return AddToContainer(data);
        }

        /// <summary>
        /// Adds a non-prioritized sub menu item to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the new sub menu.
        /// </param>
        /// <returns>
        /// A new menu builder that will add items into the new sub menu.
        /// </returns>
        public MenuBuilder Add(NonPrioritizedMenuItemData data)
        {
            // Uses the running counter, and the called overload then moves it one past, e.g. a
            // counter at 4 gives this sub menu 4 and leaves 5.
            return Add(new MenuItemData(_nextPriority, data));
        }

        /// <summary>
        /// Adds an executable item to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the executable item.
        /// </param>
        public void Add(PrioritizedExecutableItemData data)
        {
            // After an item at priority 10, the next item added without a priority gets 11, then
            // 12.
            ResolveNextPriority(data.Priority);
            AddToContainer(data);
        }

        /// <summary>
        /// Adds an executable item to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the executable item.
        /// </param>
        public void Add(ExecutableItemData data)
        {
            // Icon, parameter, text and grouping come from data; only the priority is filled in
            // from the counter.
            Add(new PrioritizedExecutableItemData(_nextPriority, data));
        }

        /// <summary>
        /// Adds a sub menu item to the container.
        /// </summary>
        /// <param name="text">
        /// The string to display on this item.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this item starts a new group.
        /// </param>
        /// <returns>
        /// A new menu builder that will add items into the new sub menu.
        /// </returns>
        public MenuBuilder Add(string text, bool startsGroup = false)
        {
            return Add(new MenuItemData(text, _nextPriority, startsGroup));
        }

        /// <summary>
        /// Adds a executable item to the container.
        /// </summary>
        /// <param name="command">
        /// The command this menu item will execute.
        /// </param>
        /// <param name="text">
        /// The text to display on this item.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this item starts a new group.
        /// </param>
        public void Add(ICommand command, string text, bool startsGroup = false)
        {
            // Parameter and icon stay null, so this item is identified by the command with a null
            // parameter.
            PrioritizedExecutableItemData data = new PrioritizedExecutableItemData
            {
                Command = command,
                Priority = _nextPriority,
                StartsGroup = startsGroup,
                Text = text
            };

            Add(data);
        }

        /// <summary>
        /// Removes a given menu item.
        /// </summary>
        /// <param name="text">
        /// The text that would have been displayed on the menu item.
        /// </param>
        public void Remove(string text)
        {
            // Only sub menus match a text key; executable items with the same text are left alone.
            Remove(_container, new MenuItemIdentifier(text));
        }

        /// <summary>
        /// Removes a given menu item.
        /// </summary>
        /// <param name="command">
        /// The command that the item originally has been set with.
        /// </param>
        public void Remove(ICommand command)
        {
            // Removes every item for the command, whatever its parameter.
            Remove(_container, new ExecutableItemIdentifier(command));
        }

        /// <summary>
        /// Removes a given menu item.
        /// </summary>
        /// <param name="command">
        /// The command that the item originally has been set with.
        /// </param>
        /// <param name="parameter">
        /// The command parameter that the item originally has been set with.
        /// </param>
        public void Remove(ICommand command, object parameter)
        {
            // Removes only items whose parameter Object.Equals the given one; null matches only
            // null parameters.
            Remove(_container, new ExecutableItemIdentifier(command, parameter));
        }

        /// <summary>
        /// Sets the next priority to the specified value, this is used for
        /// <see cref="ushort.MaxValue"/> priority items.
        /// </summary>
        /// <param name="priority">
        /// The new value.
        /// </param>
        public void SetNextPriority(int priority)
        {
            // The next item added without a priority gets this value, and the counter moves on
            // from there.
            _nextPriority = (ushort)priority;
        }

        /// <summary>
        /// When overridden in a derived class adds a sub menu item to the container.
        /// </summary>
        /// <param name="container">
        /// The container to be added to.
        /// </param>
        /// <param name="data">
        /// The block of information that represents the new sub menu.
        /// </param>
        /// <returns>
        /// The sub menu that has been added.
        /// </returns>
        protected abstract ContainerSubMenu Add(IHasMenuContainer container, MenuItemData data);

        /// <summary>
        /// When overridden in a derived class adds an item to the container.
        /// </summary>
        /// <param name="container">
        /// The container to be added to.
        /// </param>
        /// <param name="data">
        /// The block of information that represents the new item.
        /// </param>
        protected abstract void Add(IHasMenuContainer container, PrioritizedExecutableItemData data);

        /// <summary>
        /// When overridden in a derived class removes a given menu item.
        /// </summary>
        /// <param name="container">
        /// The container to remove the data for.
        /// </param>
        /// <param name="id">
        /// The identifier that would have been used to constructed the menu item.
        /// </param>
        protected abstract void Remove(IHasMenuContainer container, MenuItemIdentifier id);

        /// <summary>
        /// When overridden in a derived class removes a given menu item.
        /// </summary>
        /// <param name="container">
        /// The container to remove the data for.
        /// </param>
        /// <param name="id">
        /// The identifier that would have been used to constructed the menu item.
        /// </param>
        protected abstract void Remove(IHasMenuContainer container, ExecutableItemIdentifier id);

        /// <summary>
        /// Adds a sub menu item to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the new sub menu.
        /// </param>
        /// <returns>
        /// A new menu builder that will add items into the new sub menu.
        /// </returns>
        private MenuBuilder AddToContainer(MenuItemData data)
        {
            // The container may return an existing sub menu with the same text, in which case the
            // child builder adds into that one and the two menus merge.
            ContainerSubMenu child = Add(_container, data);
            return new ChildBuilder(_container, child);
        }

        /// <summary>
        /// Adds an item to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the new item.
        /// </param>
        private void AddToContainer(PrioritizedExecutableItemData data)
        {
            Add(_container, data);
        }

        /// <summary>
        /// If the specified priority is <see cref="ushort.MaxValue"/> this will switch
        /// the priority to the next item.
        /// </summary>
        /// <param name="priority">
        /// The current priority value.
        /// </param>
        private void ResolveNextPriority(ushort priority)
        {
            // MaxValue is sticky: after an item at 65535 every later default item also gets 65535
            // until a priority is given or SetNextPriority is called.
            ushort newPriority = ushort.MaxValue;
            if (priority != ushort.MaxValue)
            {
                // The MaxValue case is excluded above, so this never wraps: 65534 gives 65535,
                // which then stays.
                newPriority = (ushort)(priority + 1);
            }

            _nextPriority = newPriority;
        }

        /// <summary>
        /// Represents a menu builder that adds items into a sub menu.
        /// </summary>
        private class ChildBuilder : MenuBuilder
        {
            /// <summary>
            /// The menu that everything is being added to.
            /// </summary>
            private readonly ContainerSubMenu _menu;

            /// <summary>
            /// Initializes a new instance of the <see cref="ChildBuilder"/> class.
            /// </summary>
            /// <param name="container">
            /// The container that contains the menu this builder works on.
            /// </param>
            /// <param name="menu">
            /// The menu that everything is being added to.
            /// </param>
            public ChildBuilder(IHasMenuContainer container, ContainerSubMenu menu)
                : base(container)
            {
                _menu = menu;
            }

            /// <summary>
            /// Adds a sub menu item to the container.
            /// </summary>
            /// <param name="container">
            /// The container to be added to.
            /// </param>
            /// <param name="data">
            /// The block of information that represents the new sub menu.
            /// </param>
            /// <returns>
            /// A new menu builder that will add items into the new sub menu.
            /// </returns>
            protected override ContainerSubMenu Add(IHasMenuContainer container, MenuItemData data)
            {
                // Sub menus added through a child builder go under this builder's menu, not the
                // root.
                return container.Add(_menu, data);
            }

            /// <summary>
            /// Adds an item to the container.
            /// </summary>
            /// <param name="container">
            /// The container to be added to.
            /// </param>
            /// <param name="data">
            /// The block of information that represents the new item.
            /// </param>
            protected override void Add(IHasMenuContainer container, PrioritizedExecutableItemData data)
            {
                // Executable items likewise go under the child's menu.
                container.Add(_menu, data);
            }

            /// <summary>
            /// Removes a given menu item.
            /// </summary>
            /// <param name="container">
            /// The container to remove the data for.
            /// </param>
            /// <param name="key">
            /// The key that would have been used to constructed the menu item.
            /// </param>
            protected override void Remove(IHasMenuContainer container, MenuItemIdentifier key)
            {
                // Removal is limited to this builder's menu; matching entries elsewhere stay.
                container.Remove(_menu, key);
            }

            /// <summary>
            /// Removes a given menu item.
            /// </summary>
            /// <param name="container">
            /// The container to remove the data for.
            /// </param>
            /// <param name="key">
            /// The key that would have been used to constructed the menu item.
            /// </param>
            protected override void Remove(IHasMenuContainer container, ExecutableItemIdentifier key)
            {
                container.Remove(_menu, key);
            }
        }
    }
}
