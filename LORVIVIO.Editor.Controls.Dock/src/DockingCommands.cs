using System;
using System.Diagnostics;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Dock.Resources;

namespace LORVIVIO.Editor.Controls.Dock
{
    /// <summary>
    /// The routed commands of the docking controls; their names, categories, descriptions and key
    /// gestures come from the <see cref="CommandStringTable"/>.
    /// </summary>
    public static class DockingCommands
    {
        #region Fields
        /// <summary>
        /// Closes the document tab the command is raised on.
        /// </summary>
        public static readonly SolvitraRoutedCommand CloseItem = Create(
            "CloseItem", CommandStringTable.CloseItemName, CommandStringTable.CloseItemCategory,
            CommandStringTable.CloseItemDescription, CommandStringTable.CloseItemKeyGestures);

        /// <summary>
        /// Copies the full path of the active document to the clipboard.
        /// </summary>
        public static readonly SolvitraRoutedCommand CopyFullPath = Create(
            "CopyFullPath", CommandStringTable.CopyFullPathName, CommandStringTable.CopyFullPathCategory,
            CommandStringTable.CopyFullPathDescription, CommandStringTable.CopyFullPathKeyGestures);

        /// <summary>
        /// Moves the document tab the command is raised on one place to the left.
        /// </summary>
        public static readonly SolvitraRoutedCommand MoveItemLeft = Create(
            "MoveItemLeft", CommandStringTable.MoveItemLeftName, CommandStringTable.MoveItemLeftCategory,
            CommandStringTable.MoveItemLeftDescription, CommandStringTable.MoveItemLeftKeyGestures);

        /// <summary>
        /// Moves the document tab the command is raised on one place to the right.
        /// </summary>
        public static readonly SolvitraRoutedCommand MoveItemRight = Create(
            "MoveItemRight", CommandStringTable.MoveItemRightName, CommandStringTable.MoveItemRightCategory,
            CommandStringTable.MoveItemRightDescription, CommandStringTable.MoveItemRightKeyGestures);

        /// <summary>
        /// Opens the folder that holds the active document.
        /// </summary>
        public static readonly SolvitraRoutedCommand OpenContainingFolder = Create(
            "OpenContainingFolder", CommandStringTable.OpenContainingFolderName,
            CommandStringTable.OpenContainingFolderCategory, CommandStringTable.OpenContainingFolderDescription,
            CommandStringTable.OpenContainingFolderKeyGestures);

        /// <summary>
        /// Shows the hidden tab before the first visible one.
        /// </summary>
        public static readonly SolvitraRoutedCommand ShiftLeft = Create(
            "ShiftLeft", CommandStringTable.ShiftLeftName, CommandStringTable.ShiftLeftCategory,
            CommandStringTable.ShiftLeftDescription, CommandStringTable.ShiftLeftKeyGestures);

        /// <summary>
        /// Shows the hidden tab after the last visible one.
        /// </summary>
        public static readonly SolvitraRoutedCommand ShiftRight = Create(
            "ShiftRight", CommandStringTable.ShiftRightName, CommandStringTable.ShiftRightCategory,
            CommandStringTable.ShiftRightDescription, CommandStringTable.ShitRightKeyGestures);
        #endregion Fields

        #region Methods
        /// <summary>
        /// Creates a command; the gestures are separated by semicolons and one that does not
        /// parse is skipped.
        /// </summary>
        private static SolvitraRoutedCommand Create(
            string id, string name, string category, string description, string gestures)
        {
            InputGestureCollection gestureCollection = new InputGestureCollection();
            KeyGestureConverter converter = new KeyGestureConverter();
            foreach (string gesture in (gestures ?? String.Empty).Split(
                new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    KeyGesture keyGesture = converter.ConvertFromInvariantString(gesture) as KeyGesture;
                    if (keyGesture != null)
                    {
                        gestureCollection.Add(keyGesture);
                    }
                }
                catch (Exception)
                {
                    Debug.Assert(false, "Unable to create the key gesture", "{0}\n", gesture);
                }
            }

            return new SolvitraRoutedCommand(
                String.IsNullOrEmpty(name) ? id : name, typeof(DockingCommands), gestureCollection, category, description);
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Dock.DockingCommands {Class}
} // LORVIVIO.Editor.Controls.Dock {Namespace}
