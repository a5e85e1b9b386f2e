/*
 * Lists the command icons and ties each member to a resource folder through its IconResources
 * attribute, with the path 'UI/Resources/Icons/Commands/' followed by the member's own name and a
 * closing slash. Every member here uses the one-argument form of the attribute, while the
 * platform, studio and system icon enums also pass a true or false flag. Members are in
 * alphabetical order and take implicit values from 0 (Add) to 30 (Undo).
 */
using LORVIVIO.Base.Collections;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Defines the list of command icons that are available.
    /// </summary>
    public enum CommandIcon
    {
        /// <summary>
        /// Values are implicit, so inserting a member anywhere changes the number of every member
        /// after it.
        /// </summary>
        [IconResources("UI/Resources/Icons/Commands/Add/")]
        Add,

        [IconResources("UI/Resources/Icons/Commands/CloseWindow/")]
        CloseWindow,

        [IconResources("UI/Resources/Icons/Commands/Collapse/")]
        Collapse,

        [IconResources("UI/Resources/Icons/Commands/CollapseAll/")]
        CollapseAll,

        [IconResources("UI/Resources/Icons/Commands/Copy/")]
        Copy,

        [IconResources("UI/Resources/Icons/Commands/Cut/")]
        Cut,

        [IconResources("UI/Resources/Icons/Commands/Delete/")]
        Delete,

        [IconResources("UI/Resources/Icons/Commands/Duplicate/")]
        Duplicate,

        [IconResources("UI/Resources/Icons/Commands/Expand/")]
        Expand,

        [IconResources("UI/Resources/Icons/Commands/ExpandAll/")]
        ExpandAll,

        /// <summary>
        /// The folder name repeats the member name exactly; the path is a literal string, so
        /// renaming a member does not move its folder.
        /// </summary>
        [IconResources("UI/Resources/Icons/Commands/Find/")]
        Find,

        [IconResources("UI/Resources/Icons/Commands/FindInFiles/")]
        FindInFiles,

        [IconResources("UI/Resources/Icons/Commands/FindNext/")]
        FindNext,

        [IconResources("UI/Resources/Icons/Commands/FindPrevious/")]
        FindPrevious,

        [IconResources("UI/Resources/Icons/Commands/MaximizeWindow/")]
        MaximizeWindow,

        [IconResources("UI/Resources/Icons/Commands/MinimizeWindow/")]
        MinimizeWindow,

        [IconResources("UI/Resources/Icons/Commands/MoveDown/")]
        MoveDown,

        [IconResources("UI/Resources/Icons/Commands/MoveUp/")]
        MoveUp,

        [IconResources("UI/Resources/Icons/Commands/NewFile/")]
        NewFile,

        [IconResources("UI/Resources/Icons/Commands/OpenFile/")]
        OpenFile,

        [IconResources("UI/Resources/Icons/Commands/Paste/")]
        Paste,

        [IconResources("UI/Resources/Icons/Commands/Redo/")]
        Redo,

        [IconResources("UI/Resources/Icons/Commands/Refresh/")]
        Refresh,

        [IconResources("UI/Resources/Icons/Commands/Rename/")]
        Rename,

        [IconResources("UI/Resources/Icons/Commands/RestoreWindow/")]
        RestoreWindow,

        [IconResources("UI/Resources/Icons/Commands/Run/")]
        Run,

        [IconResources("UI/Resources/Icons/Commands/Save/")]
        Save,

        [IconResources("UI/Resources/Icons/Commands/SaveAll/")]
        SaveAll,

        [IconResources("UI/Resources/Icons/Commands/SaveAs/")]
        SaveAs,

        [IconResources("UI/Resources/Icons/Commands/ShowWindowHelp/")]
        ShowWindowHelp,

        /// <summary>
        /// A member added after Undo takes 31 without shifting any existing value.
        /// </summary>
        [IconResources("UI/Resources/Icons/Commands/Undo/")]
        Undo
    }
}
