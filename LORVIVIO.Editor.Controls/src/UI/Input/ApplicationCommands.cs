using System.Windows.Input;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Define a set of application level commands.
    /// </summary>
    public static class ApplicationCommands
    {
        #region Fields
        /// <summary>
        /// The add command instance.
        /// </summary>
        public static readonly RoutedCommand AddCmd =
            CommandHelper.CreateUI("Add", CommandIcon.Add);

        /// <summary>
        /// The clear selection command instance.
        /// </summary>
        public static readonly RoutedCommand ClearSelectionCmd =
            CommandHelper.CreateUI("Clear Selection");

        /// <summary>
        /// The collapse all command instance.
        /// </summary>
        public static readonly RoutedCommand CollapseAllCmd =
           CommandHelper.CreateUI("Collapse All", CommandIcon.CollapseAll);

        /// <summary>
        /// The collapse command instance.
        /// </summary>
        public static readonly RoutedCommand CollapseCmd =
            CommandHelper.CreateUI("Collapse", CommandIcon.Collapse);

        /// <summary>
        /// The copy command instance.
        /// </summary>
        public static readonly RoutedCommand CopyCmd =
            CommandHelper.CreateUI("Copy", CommandIcon.Copy,
            new InputGestures(new string[] { "Ctrl+C" }));

        /// <summary>
        /// The cut command instance.
        /// </summary>
        public static readonly RoutedCommand CutCmd =
            CommandHelper.CreateUI("Cut", CommandIcon.Cut,
            new InputGestures(new string[] { "Ctrl+X" }));

        /// <summary>
        /// The delete command instance.
        /// </summary>
        public static readonly RoutedCommand DeleteCmd =
            CommandHelper.CreateUI("Delete", CommandIcon.Delete,
            new InputGestures(new string[] { "Delete" }));

        /// <summary>
        /// The duplicate command instance.
        /// </summary>
        public static readonly RoutedCommand DuplicateCmd =
            CommandHelper.CreateUI("Duplicate", CommandIcon.Duplicate,
            new InputGestures(new string[] { "Ctrl+D" }));

        /// <summary>
        /// The expand all command instance.
        /// </summary>
        public static readonly RoutedCommand ExpandAllCmd =
            CommandHelper.CreateUI("Expand All", CommandIcon.ExpandAll);

        /// <summary>
        /// The expand command instance.
        /// </summary>
        public static readonly RoutedCommand ExpandCmd =
            CommandHelper.CreateUI("Expand", CommandIcon.Expand);

        /// <summary>
        /// The find command instance.
        /// </summary>
        public static readonly RoutedCommand FindCmd =
            CommandHelper.CreateUI("Find", CommandIcon.Find,
            new InputGestures(new string[] { "Ctrl+F" }));

        /// <summary>
        /// The find in files command instance.
        /// </summary>
        public static readonly RoutedCommand FindInFilesCmd =
            CommandHelper.CreateUI("Find in Files", CommandIcon.FindInFiles,
            new InputGestures(new string[] { "Ctrl+Shift+F" }));

        /// <summary>
        /// The find next command instance.
        /// </summary>
        public static readonly RoutedCommand FindNextCmd =
            CommandHelper.CreateUI("Find Next", CommandIcon.FindNext,
            new InputGestures(new string[] { "F3" }));

        /// <summary>
        /// The find previous command instance.
        /// </summary>
        public static readonly RoutedCommand FindPreviousCmd =
            CommandHelper.CreateUI("Find Previous", CommandIcon.FindPrevious,
            new InputGestures(new string[] { "Shift+F3" }));

        /// <summary>
        /// The invert selection command instance.
        /// </summary>
        public static readonly RoutedCommand InvertSelectionCmd =
            CommandHelper.CreateUI("Invert Selection",
            new InputGestures(new string[] { "Ctrl+I" }));

        /// <summary>
        /// The move down command instance.
        /// </summary>
        public static readonly RoutedCommand MoveDownCmd =
            CommandHelper.CreateUI("Move Down", CommandIcon.MoveDown,
            new InputGestures(new string[] { "Alt+Down" }));

        /// <summary>
        /// The move up command instance.
        /// </summary>
        public static readonly RoutedCommand MoveUpCmd =
            CommandHelper.CreateUI("Move Up", CommandIcon.MoveUp,
            new InputGestures(new string[] { "Alt+Up" }));

        /// <summary>
        /// The new file command instance.
        /// </summary>
        public static readonly RoutedCommand NewFileCmd =
            CommandHelper.CreateUI("New File...", CommandIcon.NewFile,
            new InputGestures(new string[] { "Ctrl+N" }));

        /// <summary>
        /// The not a command instance.
        /// </summary>
        public static readonly RoutedCommand NotACommand =
            System.Windows.Input.ApplicationCommands.NotACommand;

        /// <summary>
        /// The open file command instance.
        /// </summary>
        public static readonly RoutedCommand OpenFileCmd =
            CommandHelper.CreateUI("Open File...", CommandIcon.OpenFile,
            new InputGestures(new string[] { "Ctrl+O" }));

        /// <summary>
        /// The paste command instance.
        /// </summary>
        public static readonly RoutedCommand PasteCmd =
            CommandHelper.CreateUI("Paste", CommandIcon.Paste,
            new InputGestures(new string[] { "Ctrl+V" }));

        /// <summary>
        /// The redo command instance.
        /// </summary>
        public static readonly RoutedCommand RedoCmd =
            CommandHelper.CreateUI("Redo", CommandIcon.Redo,
            new InputGestures(new string[] { "Ctrl+Y" }));

        /// <summary>
        /// The refresh command instance.
        /// </summary>
        public static readonly RoutedCommand RefreshCmd =
            CommandHelper.CreateUI("Refresh", CommandIcon.Refresh,
            new InputGestures(new string[] { "F5" }));

        /// <summary>
        /// The rename command instance.
        /// </summary>
        public static readonly RoutedCommand RenameCmd =
            CommandHelper.CreateUI("Rename", CommandIcon.Rename,
            new InputGestures(new string[] { "F2" }));

        /// <summary>
        /// The restart command instance.
        /// </summary>
        public static readonly RoutedCommand RestartCmd =
            CommandHelper.CreateUI("Restart");

        /// <summary>
        /// The run command instance.
        /// </summary>
        public static readonly RoutedCommand RunCmd =
            CommandHelper.CreateUI("Run", CommandIcon.Run);

        /// <summary>
        /// The save all command instance.
        /// </summary>
        public static readonly RoutedCommand SaveAllCmd =
            CommandHelper.CreateUI("Save All", CommandIcon.SaveAll,
            new InputGestures(new string[] { "Ctrl+Shift+S" }));

        /// <summary>
        /// The save as command instance.
        /// </summary>
        public static readonly RoutedCommand SaveAsCmd =
            CommandHelper.CreateUI("Save As...", CommandIcon.SaveAs,
            new InputGestures(new string[] { "Ctrl+Alt+S" }));

        /// <summary>
        /// The save command instance.
        /// </summary>
        public static readonly RoutedCommand SaveCmd =
            CommandHelper.CreateUI("Save", CommandIcon.Save,
            new InputGestures(new string[] { "Ctrl+S" }));

        /// <summary>
        /// The select all command instance.
        /// </summary>
        public static readonly RoutedCommand SelectAllCmd =
            CommandHelper.CreateUI("Select All",
            new InputGestures(new string[] { "Ctrl+A" }));

        /// <summary>
        /// The undo command instance.
        /// </summary>
        public static readonly RoutedCommand UndoCmd =
            CommandHelper.CreateUI("Undo", CommandIcon.Undo,
            new InputGestures(new string[] { "Ctrl+Z" }));
        #endregion // Fields
    } // LORVIVIO.Editor.UI.Input.ApplicationCommands {Class}
} // LORVIVIO.Editor.UI.Input {Namespace}
