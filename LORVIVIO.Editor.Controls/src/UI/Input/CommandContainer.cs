using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a container that contains the command information for processing input items.
    /// </summary>
    public class CommandContainer
    {
        /// <summary>
        /// The container for each location.
        /// </summary>
        private readonly Dictionary<ContainerLocation, CommandContainerItems> _items;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandContainer"/> class.
        /// </summary>
        protected CommandContainer()
        {
            // Each container gets its own random root location, so the root items of two
            // containers never share a list.
            RootLocation = new ContainerLocation(Guid.NewGuid());
            // Item lists are created per location on first add; a location that never had an item
            // has no entry here.
            _items = new Dictionary<ContainerLocation, CommandContainerItems>();
        }

        /// <summary>
        /// Gets the location of the root.
        /// </summary>
        public ContainerLocation RootLocation { get; }

        /// <summary>
        /// Adds the specified item if it hasn't already been added. If it has the existing
        /// instance is returned.
        /// </summary>
        /// <typeparam name="T">
        /// The type of item that is being added.
        /// </typeparam>
        /// <param name="location">
        /// The location identifier to add the item to.
        /// </param>
        /// <param name="item">
        /// The item to add to the collection.
        /// </param>
        /// <returns>
        /// The instance of the item that is contained within this collection.
        /// </returns>
        protected T FindOrAdd<T>(ContainerLocation location, T item)
            where T : CommandContainerItem
        {
            // Adding to an unknown location creates its list, so a sub menu or tool bar location
            // becomes usable the first time something is added into it.
            CommandContainerItems items = EnsureItems(location);
            return items.FindOrAdd(item);
        }

        /// <summary>
        /// When overridden in a derived class this marks that a container item has been added.
        /// </summary>
        /// <param name="location">
        /// The location identifier that the item was added to.
        /// </param>
        /// <param name="item">
        /// The item that has been added.
        /// </param>
        protected virtual void OnAdd(ContainerLocation location, CommandContainerItem item)
        {
        }

        /// <summary>
        /// When overridden in a derived class this marks that a container item has been removed.
        /// </summary>
        /// <param name="location">
        /// The location identifier that the item was removed from.
        /// </param>
        /// <param name="item">
        /// The item that has been removed.
        /// </param>
        protected virtual void OnRemove(ContainerLocation location, CommandContainerItem item)
        {
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="location">
        /// The location identifier to remove the item from.
        /// </param>
        /// <param name="key">
        /// The item to remove from the collection.
        /// </param>
        protected void Remove(ContainerLocation location, CommandContainerItemKey key)
        {
            // Removing from a location with no list returns without creating one.
            CommandContainerItems items = GetItems(location);
            if (items == null)
            {
                return;
            }

            // items.Remove is an iterator; nothing leaves the list until it is enumerated, so the
            // foreach below is what performs the removal.
            IEnumerable<CommandContainerItem> removedItems = items.Remove(key);
            foreach (CommandContainerItem removedItem in removedItems)
            {
                // OnRemove runs once per matching item, after that item has already left the list;
                // a key that matches nothing raises no callbacks.
                OnRemove(location, removedItem);
            }
        }

        /// <summary>
        /// Ensures that a container exists for the specified location; creating one if
        /// necessary.
        /// </summary>
        /// <param name="location">
        /// The location identifier of the container to return.
        /// </param>
        /// <returns>
        /// The container for the specified location.
        /// </returns>
        private CommandContainerItems EnsureItems(ContainerLocation location)
        {
            CommandContainerItems items;
            if (_items.TryGetValue(location, out items))
            {
                return items;
            }

            // The assignment expression yields the new list, so the map and the caller hold the
            // same instance.
            return _items[location] = new CommandContainerItems(this, location);
        }

        /// <summary>
        /// Gets the container for the specified location.
        /// </summary>
        /// <param name="location">
        /// The location identifier of the container to return.
        /// </param>
        /// <returns>
        /// The container for the specified location.
        /// </returns>
        private CommandContainerItems GetItems(ContainerLocation location)
        {
            // Returns null for an unknown location instead of throwing.
            _items.TryGetValue(location, out CommandContainerItems result);
            return result;
        }

        /// <summary>
        /// Represents a collection of command container items at any location.
        /// </summary>
        private class CommandContainerItems
        {
            /// <summary>
            /// The container that contains this collection.
            /// </summary>
            private readonly CommandContainer _container;

            /// <summary>
            /// The location identifier this collection is contained within.
            /// </summary>
            private readonly ContainerLocation _location;

            /// <summary>
            /// The collection of items that are contained in this collection.
            /// </summary>
            private readonly List<CommandContainerItem> _items;

            /// <summary>
            /// Initializes a new instance of the <see cref="CommandContainerItems"/> class.
            /// </summary>
            /// <param name="container">
            /// The container that contains this collection.
            /// </param>
            /// <param name="location">
            /// The location identifier this collection is contained within.
            /// </param>
            public CommandContainerItems(CommandContainer container, ContainerLocation location)
            {
                _container = container;
                _items = new List<CommandContainerItem>();
                _location = location;
            }

            /// <summary>
            /// Adds the specified item if it hasn't already been added. If it has the
            /// existing instance is returned.
            /// </summary>
            /// <typeparam name="T">
            /// The type of item that is being added.
            /// </typeparam>
            /// <param name="item">
            /// The item to add to the collection.
            /// </param>
            /// <returns>
            /// The instance of the item that is contained within this collection.
            /// </returns>
            public T FindOrAdd<T>(T item)
                where T : CommandContainerItem
            {
                // Only an existing item of the same type T that reports equivalence is reused; on
                // a match the passed item is dropped and OnAdd is not raised.
                T result = Find(item);
                if (result == null)
                {
                    // Items are kept in insertion order; priority is carried on the items and is
                    // not used to order this list.
                    Add(item);
                    result = item;
                }

                return result;
            }

            /// <summary>
            /// Removes a item from the collection.
            /// </summary>
            /// <param name="key">
            /// The item to remove from the collection.
            /// </param>
            public IEnumerable<CommandContainerItem> Remove(CommandContainerItemKey key)
            {
                // Walking backwards keeps RemoveAt from shifting the indices still to be visited,
                // so all matches go in one pass, e.g. matches at 1 and 3 are removed as 3 then 1.
                for (int i = _items.Count - 1; i >= 0; i--)
                {
                    if (!_items[i].IsMatch(key))
                    {
                        continue;
                    }

                    CommandContainerItem item = _items[i];
                    _items.RemoveAt(i);

                    // Yielding after RemoveAt means the caller only sees each item once it is out
                    // of the list.
                    yield return item;
                }
            }

            /// <summary>
            /// Adds the specified item to the container.
            /// </summary>
            /// <param name="item">
            /// The item to add.
            /// </param>
            private void Add(CommandContainerItem item)
            {
                _items.Add(item);
                // The item is in the list before OnAdd runs, so an override already sees it there.
                _container.OnAdd(_location, item);
            }

            /// <summary>
            /// Finds an item that is equivalent to the specified one.
            /// </summary>
            /// <typeparam name="T">
            /// Represents the type of item that is to be found.
            /// </typeparam>
            /// <param name="item">
            /// The item to find the equivalent of.
            /// </param>
            /// <returns>
            /// An item that is equivalent to the specified one if found; otherwise, null.
            /// </returns>
            private T Find<T>(T item)
                where T : CommandContainerItem
            {
                // OfType limits the search to items of the requested type, so a sub menu and an
                // executable item are never merged with each other.
                return _items.OfType<T>().FirstOrDefault(x => x.IsEquivalent(item));
            }
        }
    }
}
