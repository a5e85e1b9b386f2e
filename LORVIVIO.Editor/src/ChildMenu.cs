using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a menu that shows up as a child of other menus.
    /// </summary>
    public sealed class ChildMenu : CommandMenu
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChildMenu"/> class.
        /// </summary>
        /// <param name="priority">
        /// The priority amongst its peers.
        /// </param>
        /// <param name="startsGroup">
        /// Determines whether the command begins a new category of commands.
        /// </param>
        /// <param name="text">
        /// An optional title for the menu. When this value is null, the title of the command is
        /// used.
        /// </param>
        /// <param name="id">
        /// The unique identifier for this item.
        /// </param>
        /// <param name="parentId">
        /// The unique identifier for the parent that owns this item.
        /// </param>
        public ChildMenu(
            ushort priority, bool startsGroup, string text, Guid id, Guid parentId)
            : base(priority, startsGroup, text, id, parentId)
        {
        }
        #endregion
    } // LORVIVIO.Editor.ChildMenu {Class}
} // LORVIVIO.Editor {Namespace}
