using System;
using System.Collections.ObjectModel;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Defines the members required for providing the Mru lists functionality.
    /// </summary>
    public interface IHasMruList
    {
        /// <summary>
        /// Adds the specified name, value and additional data to the Mru list.
        /// </summary>
        /// <param name="name">
        /// The name that identifies the Mru list to add to; if this name doesn't exist it is created.
        /// </param>
        /// <param name="value">
        /// The value to add to the list.
        /// </param>
        /// <param name="additionalData">
        /// An array containing data that will be associated with this item.
        /// </param>
        void AddToMruList(string name, string value, string[] additionalData);

        /// <summary>
        /// Removes the specified name and value from the Mru list.
        /// </summary>
        /// <param name="name">
        /// The name that identifies the Mru list to remove the value from.
        /// </param>
        /// <param name="value">
        /// The value to remove from the list.
        /// </param>
        void RemoveFromMruList(string name, string value);

        /// <summary>
        /// Gets the collection containing all the items for the Mru list that corresponds with the
        /// name given.
        /// </summary>
        /// <param name="name">
        /// The name that identifies the Mru list whose collection should be get.
        /// </param>
        /// <returns>
        /// The collection containing all the items for the Mru list that corresponds with the name given.
        /// </returns>
        ReadOnlyObservableCollection<IMultiCommandItem> GetMruList(string name);

        /// <summary>
        /// Registers an Mru list with a certain name and command id. Each item in the list has the
        /// same command id as the one specified by <paramref name="command"/> and can be browsed
        /// within the application by its settings. (Individual items in the list can be activated
        /// by the use of wild cards)
        /// </summary>
        /// <param name="name">
        /// The name that identifies this Mru list; if this name doesn't exist it is created.
        /// </param>
        /// <param name="showInFileMenu">
        /// A value indicating whether this Mru list should show up in the application file menu.
        /// </param>
        /// <param name="command">
        /// The command to use for each item in the list.
        /// </param>
        /// <param name="menuId">
        /// The id used to identify the menu this mru list will sit inside.
        /// </param>
        /// <param name="listId">
        /// The id used to identify the list inside the menu.
        /// </param>
        /// <param name="clearId">
        /// The id used to identify the clear command for the mru list inside the menu.
        /// </param>
        /// <param name="maxLength">
        /// The maximum number of items the list can contain.
        /// </param>
        void RegisterMruList(string name, bool showInFileMenu, SolvitraRoutedCommand command, Guid menuId, Guid listId,
            Guid clearId, int maxLength);

        /// <summary>
        /// Registers an Mru list with a certain name and command id. Each item in the list has the
        /// same command id as the one specified by <paramref name="command"/> and can be browsed
        /// within the application by its settings. (Individual items in the list can be activated
        /// by the use of wild cards)
        /// </summary>
        /// <param name="name">
        /// The name that identifies this Mru list; if this name doesn't exist it is created.
        /// </param>
        /// <param name="showInFileMenu">
        /// A value indicating whether this Mru list should show up in the application file menu.
        /// </param>
        /// <param name="command">
        /// The command to use for each item in the list.
        /// </param>
        /// <param name="menuId">
        /// The id used to identify the menu this mru list will sit inside.
        /// </param>
        /// <param name="listId">
        /// The id used to identify the list inside the menu.
        /// </param>
        /// <param name="clearId">
        /// The id used to identify the clear command for the mru list inside the menu.
        /// </param>
        void RegisterMruList(string name, bool showInFileMenu, SolvitraRoutedCommand command, Guid menuId, Guid listId,
            Guid clearId);
    } // LORVIVIO.Editor.Controls.IHasMruList {Interface}
} // LORVIVIO.Editor.Controls {Namespace}
