using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Resources;
using LORVIVIO.Editor.Imaging;
using LORVIVIO.Editor.Images;
using SR = LORVIVIO.Editor.Resources.CommandStringTable;

namespace LORVIVIO.Editor.SharedCommands
{
    /// <summary>
    /// Provides the shared routed commands used by the editor applications.
    /// </summary>
    public static class SolvitraCommands
    {
        #region Static Properties
        /// <summary>
        /// Lazily created on first access through EnsureCommandExists, so every caller gets the
        /// same instance for the life of the process.
        /// </summary>
        public static SolvitraRoutedCommand Close
        {
            get
            {
                return EnsureCommandExists(Id.Close, CommonIcons.Close);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.CloseWindowInsteadOfExit"/> property.
        /// </summary>
        public static SolvitraRoutedCommand CloseWindowInsteadOfExit
        {
            get
            {
                // Shares the Exit moniker with Exit but is a separate command with its own slot,
                // name and gestures.
                return EnsureCommandExists(Id.CloseWindowInsteadOfExit, CommonMonikers.Exit);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Collapse"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Collapse
        {
            get
            {
                return EnsureCommandExists(Id.Collapse, CommonMonikers.Collapse);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.CollapseAll"/> property.
        /// </summary>
        public static SolvitraRoutedCommand CollapseAll
        {
            get
            {
                return EnsureCommandExists(Id.CollapseAll, CommonMonikers.CollapseAll);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Copy"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Copy
        {
            get
            {
                return EnsureCommandExists(Id.Copy, CommonMonikers.Copy);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Cut"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Cut
        {
            get
            {
                return EnsureCommandExists(Id.Cut, CommonMonikers.Cut);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Delete"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Delete
        {
            get
            {
                return EnsureCommandExists(Id.Delete, CommonMonikers.Delete);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Exit"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Exit
        {
            get
            {
                return EnsureCommandExists(Id.Exit, CommonMonikers.Exit);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Expand"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Expand
        {
            get
            {
                return EnsureCommandExists(Id.Expand, CommonMonikers.Expand);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ExpandAll"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ExpandAll
        {
            get
            {
                return EnsureCommandExists(Id.ExpandAll, CommonMonikers.ExpandAll);
            }
        }

        public static SolvitraRoutedCommand EmailApplicationLog
        {
            get
            {
                return EnsureCommandExists(Id.EmailApplicationLog, CommonMonikers.MailApplicationLog);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Find"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Find
        {
            get
            {
                // No icon is passed, so the ImageMoniker overload is not chosen; the plain
                // overload builds the command through the BitmapSource path with a null icon.
                return EnsureCommandExists(Id.Find);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.FindInFiles"/> property.
        /// </summary>
        public static SolvitraRoutedCommand FindInFiles
        {
            get
            {
                return EnsureCommandExists(Id.FindInFiles, CommonMonikers.FindInFiles);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.FindNext"/> property.
        /// </summary>
        public static SolvitraRoutedCommand FindNext
        {
            get
            {
                return EnsureCommandExists(Id.FindNext, CommonIcons.FindNext);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.FindPrevious"/> property.
        /// </summary>
        public static SolvitraRoutedCommand FindPrevious
        {
            get
            {
                return EnsureCommandExists(Id.FindPrevious, CommonIcons.FindPrevious);
            }
        }

        /// <summary>
        /// InvertSelection and SelectInvert are distinct enum members, so they are two separate
        /// command instances with separate string table keys.
        /// </summary>
        public static SolvitraRoutedCommand InvertSelection
        {
            get
            {
                return EnsureCommandExists(Id.InvertSelection);
            }
        }

        public static SolvitraRoutedCommand MoveDown
        {
            get
            {
                return EnsureCommandExists(Id.MoveDown, CommonMonikers.MoveDown);
            }
        }

        public static SolvitraRoutedCommand MoveUp
        {
            get
            {
                return EnsureCommandExists(Id.MoveUp, CommonMonikers.MoveUp);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.NewFile"/> property.
        /// </summary>
        public static SolvitraRoutedCommand NewFile
        {
            get
            {
                return EnsureCommandExists(Id.NewFile, CommonIcons.NewFile);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.OpenFile"/> property.
        /// </summary>
        public static SolvitraRoutedCommand OpenFile
        {
            get
            {
                return EnsureCommandExists(Id.OpenFile, CommonIcons.OpenFile);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.OpenContainingFolder"/> property.
        /// </summary>
        public static SolvitraRoutedCommand OpenContainingFolder
        {
            get
            {
                return EnsureCommandExists(Id.OpenContainingFolder, CommonIcons.OpenedFolder);
            }
        }

        public static SolvitraRoutedCommand OpenFileFromMru
        {
            get
            {
                return EnsureCommandExists(Id.OpenFileFromMru);
            }
        }

        public static SolvitraRoutedCommand OpenProjectFromMru
        {
            get
            {
                return EnsureCommandExists(Id.OpenProjectFromMru);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Paste"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Paste
        {
            get
            {
                return EnsureCommandExists(Id.Paste, CommonMonikers.Paste);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.QuickFind"/> property.
        /// </summary>
        public static SolvitraRoutedCommand QuickFind
        {
            get
            {
                return EnsureCommandExists(Id.QuickFind);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.QuickReplace"/> property.
        /// </summary>
        public static SolvitraRoutedCommand QuickReplace
        {
            get
            {
                return EnsureCommandExists(Id.QuickReplace);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Redo"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Redo
        {
            get
            {
                return EnsureCommandExists(Id.Redo, CommonMonikers.Redo);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Rename"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Rename
        {
            get
            {
                return EnsureCommandExists(Id.Rename, CommonIcons.Rename);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ReplaceInFiles"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ReplaceInFiles
        {
            get
            {
                return EnsureCommandExists(Id.ReplaceInFiles);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ReportBug"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ReportBug
        {
            get
            {
                return EnsureCommandExists(Id.ReportBug, CommonMonikers.ReportBug);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Restart"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Restart
        {
            get
            {
                return EnsureCommandExists(Id.Restart, CommonIcons.Restart);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Save"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Save
        {
            get
            {
                return EnsureCommandExists(Id.Save, CommonMonikers.Save);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.SaveAll"/> property.
        /// </summary>
        public static SolvitraRoutedCommand SaveAll
        {
            get
            {
                return EnsureCommandExists(Id.SaveAll, CommonMonikers.SaveAll);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.SaveAs"/> property.
        /// </summary>
        public static SolvitraRoutedCommand SaveAs
        {
            get
            {
                return EnsureCommandExists(Id.SaveAs);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.SelectAll"/> property.
        /// </summary>
        public static SolvitraRoutedCommand SelectAll
        {
            get
            {
                return EnsureCommandExists(Id.SelectAll, CommonIcons.SelectAll);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.SelectInvert"/> property.
        /// </summary>
        public static SolvitraRoutedCommand SelectInvert
        {
            get
            {
                return EnsureCommandExists(Id.SelectInvert);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.SelectNone"/> property.
        /// </summary>
        public static SolvitraRoutedCommand SelectNone
        {
            get
            {
                return EnsureCommandExists(Id.SelectNone);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ShellExecute"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ShellExecute
        {
            get
            {
                return EnsureCommandExists(Id.ShellExecute);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ToggleToolBarIconSize"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ToggleToolBarIconSize
        {
            get
            {
                return EnsureCommandExists(Id.ToggleToolBarIconSize);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Undo"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Undo
        {
            get
            {
                return EnsureCommandExists(Id.Undo, CommonMonikers.Undo);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ViewAbout"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ViewAbout
        {
            get
            {
                return EnsureCommandExists(Id.ViewAbout);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ViewApplicationLog"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ViewApplicationLog
        {
            get
            {
                return EnsureCommandExists(Id.ViewApplicationLog, CommonMonikers.ViewApplicationLog);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ViewApplicationLogFolder"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ViewApplicationLogFolder
        {
            get
            {
                return EnsureCommandExists(Id.ViewApplicationLogFolder, CommonMonikers.OpenedFolder);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ViewHelp"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ViewHelp
        {
            get
            {
                return EnsureCommandExists(Id.ViewHelp, CommonMonikers.ViewHelp);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ViewReleaseNotes"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ViewReleaseNotes
        {
            get
            {
                return EnsureCommandExists(Id.ViewReleaseNotes);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ViewTelemetry"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ViewTelemetry
        {
            get
            {
                return EnsureCommandExists(Id.ViewTelemetry);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.ViewSettings"/> property.
        /// </summary>
        public static SolvitraRoutedCommand ViewSettings
        {
            get
            {
                return EnsureCommandExists(Id.ViewSettings);
            }
        }

        /// <summary>
        /// Gets the static value for the <see cref="SolvitraCommands.Refresh"/> property.
        /// </summary>
        public static SolvitraRoutedCommand Refresh
        {
            get
            {
                return EnsureCommandExists(Id.Refresh, CommonMonikers.Refresh);
            }
        }
        #endregion Static Properties

        #region Static Methods
        /// <summary>
        /// Resolves a key to a name of this string table.
        /// </summary>
        /// <param name="id">Resource identifier.</param>
        /// <returns>Resolved string or the identifier itself if the string doesn't exist.</returns>
        public static string GetName(string id)
        {
            // A missing name resource falls back to the raw identifier, so an untranslated command
            // still shows a readable label such as "Copy".
            return GetStringValue(id, StringValue.Name) ?? id;
        }
        #endregion

        #region Create Command Methods
        /// <summary>
        /// Builds a command from the string table entries keyed by the enum name, e.g. "Copy" reads
        /// "CopyName", "CopyCategory", "CopyDescription" and "CopyKeyGestures".
        /// </summary>
        private static SolvitraRoutedCommand CreateCommand(string id, BitmapSource icon)
        {
            string name = GetName(id);
            string category = GetStringValue(id, StringValue.Category);
            string description = GetStringValue(id, StringValue.Description);
            InputGestureCollection gestures = GetGestures(id);

            return new SolvitraRoutedCommand(
                name, typeof(SolvitraCommands), gestures, category, description, icon);
        }

        /// <summary>
        /// Same lookups as the BitmapSource overload, but routed through CommandCreationArgs so a
        /// moniker can be carried; a null moniker is passed through as-is.
        /// </summary>
        private static SolvitraRoutedCommand CreateCommand(string id, ImageMoniker? moniker)
        {
            CommandCreationArgs args = new CommandCreationArgs()
            {
                Name = GetName(id),
                Category = GetStringValue(id, StringValue.Category),
                Description = GetStringValue(id, StringValue.Description),
                Owner = typeof(SolvitraCommands),
                Gestures = GetGestures(id),
                Moniker = moniker
            };
            return SolvitraRoutedCommand.Create(args);
        }
        #endregion Create Command Methods

        #region Ensure Command Methods
        /// <summary>
        /// All three EnsureCommandExists overloads share one slot per Id, so whichever overload
        /// runs first decides the icon for that command.
        /// </summary>
        private static SolvitraRoutedCommand EnsureCommandExists(Id id)
        {
            // The enum is byte-backed, so the index is always 0 to 255; the bounds check only
            // matters if the enum grows past the array built at type initialisation.
            int identifier = (byte)id;
            if (identifier < -1 || identifier >= InternalCommands.Length)
            {
                return null;
            }

            // The lock makes creation and storage of a command one step, so two threads asking for
            // the same command still receive a single instance.
            lock (InternalCommands)
            {
                SolvitraRoutedCommand command = InternalCommands[identifier];
                if (command == null)
                {
                    // The cast to BitmapSource picks the icon overload; a bare null would be
                    // ambiguous between the BitmapSource and ImageMoniker? overloads.
                    command = CreateCommand(id.ToString(), (BitmapSource)null);
                    InternalCommands[identifier] = command;
                }
                return command;
            }
        }

        private static SolvitraRoutedCommand EnsureCommandExists(Id id, BitmapSource icon)
        {
            int identifier = (byte)id;
            if (identifier < -1 || identifier >= InternalCommands.Length)
            {
                return null;
            }

            lock (InternalCommands)
            {
                SolvitraRoutedCommand command = InternalCommands[identifier];
                if (command == null)
                {
                    command = CreateCommand(id.ToString(), icon);
                    InternalCommands[identifier] = command;
                }
                return command;
            }
        }

        private static SolvitraRoutedCommand EnsureCommandExists(Id id, ImageMoniker? moniker)
        {
            int identifier = (byte)id;
            if (identifier < -1 || identifier >= InternalCommands.Length)
            {
                return null;
            }

            lock (InternalCommands)
            {
                SolvitraRoutedCommand command = InternalCommands[identifier];
                if (command == null)
                {
                    command = CreateCommand(id.ToString(), moniker);
                    InternalCommands[identifier] = command;
                }
                return command;
            }
        }
        #endregion Ensure Command Methods

        #region Gestures
        /// <summary>
        /// Gestures are stored as one string separated by semicolons, e.g. "Ctrl+C;Ctrl+Insert"
        /// gives two KeyGestures; an empty or whitespace entry gives an empty collection.
        /// </summary>
        private static InputGestureCollection GetGestures(string id)
        {
            InputGestureCollection gestures = new InputGestureCollection();
            string gestureString = GetStringValue(id, StringValue.KeyGestures);
            if (String.IsNullOrWhiteSpace(gestureString))
            {
                return gestures;
            }

            KeyGestureConverter converter = new KeyGestureConverter();
            // Each pass removes one segment, so the loop ends once the remainder is empty; a
            // trailing ";" leaves an empty remainder and stops without an extra gesture.
            while (!String.IsNullOrEmpty(gestureString))
            {
                // Seperate the string into its individual key gestures for an easier time.
                int currentIndex = gestureString.IndexOf(";", StringComparison.Ordinal);
                string currentGesture;
                if (currentIndex >= 0)
                {
                    currentGesture = gestureString.Substring(0, currentIndex);
                    gestureString = gestureString.Substring(currentIndex + 1);
                }
                else
                {
                    currentGesture = gestureString;
                    gestureString = String.Empty;
                }

                // Convert the string into a gesture and skip it if its not valid.
                KeyGesture gesture;
                try
                {
                    // The invariant culture is used so that key names in the resource parse the
                    // same whatever the current UI culture is.
                    gesture = converter.ConvertFromInvariantString(currentGesture) as KeyGesture;
                }
                catch (Exception)
                {
                    // An unparsable gesture only asserts in debug builds; in release it is skipped
                    // and the remaining gestures are still added.
                    Debug.Assert(false, "Unable to create the key gesture", "{0}\n", currentGesture);
                    continue;
                }

                if (gesture != null)
                {
                    gestures.Add(gesture);
                }
            }
            return gestures;
        }
        #endregion Gestures

        #region String Values
        /// <summary>
        /// Gets a particular value from the command string table.
        /// </summary>
        /// <param name="id">The identifier for the value as a string</param>
        /// <param name="value">The value that should be retrieved</param>
        /// <returns>the string value if it was found or an empty string</returns>
        private static string GetStringValue(string id, StringValue value)
        {
            // The key is the command identifier followed by the value kind, with no separator, so
            // resource names must follow that exact pattern.
            string keyValue = id;
            switch (value)
            {
                case StringValue.Category:
                {
                    keyValue += "Category";
                    break;
                }
                case StringValue.Description:
                {
                    keyValue += "Description";
                    break;
                }
                case StringValue.Name:
                {
                    keyValue += "Name";
                    break;
                }
                case StringValue.KeyGestures:
                {
                    keyValue += "KeyGestures";
                    break;
                }
                default:
                {
                    Debug.Assert(false, "Unknown string value specified.");
                    return String.Empty;
                }
            }

            // Lookup failures come back as marker strings such as "RESOURCE_'x'_MISSING" rather
            // than null, so GetName's null fallback to the identifier only applies when the
            // resource key itself is absent.
            return CommandStringTable.GetString(keyValue);
        }
        #endregion String Values

        #region Initialisation Methods
        /// <summary>
        /// Sized from the enum member count, so adding an Id member grows the cache automatically;
        /// the members must stay numbered 0 to n-1 for indexes to fit.
        /// </summary>
        private static SolvitraRoutedCommand[] InitialiseInternalStorage()
        {
            // Create a array with enough storage for one command per element of the enumerator and
            // set them all to null.
            return new SolvitraRoutedCommand[System.Enum.GetValues(typeof(Id)).Length];
        }
        #endregion Initialisation Methods

        #region Member Variables
        private static readonly SolvitraRoutedCommand[] InternalCommands = InitialiseInternalStorage();
        #endregion Member Variables

        #region Id Enum
        /// <summary>
        /// Members take implicit values 0 upward and are used as array indexes, so explicit values
        /// or gaps would break the bounds check and indexing.
        /// </summary>
        private enum Id : byte
        {
            CloseWindowInsteadOfExit,
            Close,
            Collapse,
            CollapseAll,
            Copy,
            Cut,
            Delete,
            Exit,
            Expand,
            ExpandAll,
            Find,
            FindInFiles,
            FindNext,
            FindPrevious,
            InvertSelection,
            MoveDown,
            MoveUp,
            NewFile,
            OpenFile,
            OpenFileFromMru,
            OpenProjectFromMru,
            Paste,
            QuickFind,
            QuickReplace,
            Redo,
            Rename,
            ReplaceInFiles,
            ReportBug,
            Restart,
            Save,
            SaveAll,
            SaveAs,
            SelectAll,
            SelectNone,
            SelectInvert,
            ShellExecute,
            ToggleToolBarIconSize,
            Undo,
            ViewAbout,
            ViewApplicationLog,
            EmailApplicationLog,
            ViewApplicationLogFolder,
            ViewHelp,
            ViewSettings,
            Refresh,
            OpenContainingFolder,
            ViewReleaseNotes,
            ViewTelemetry,
        }
        #endregion Id Enum

        #region StringValue Enum
        /// <summary>
        /// A private enumaration used to describe a particular command string
        /// value that can be passed to the GetStringValue static method.
        /// </summary>
        private enum StringValue : byte
        {
            Category,
            Description,
            KeyGestures,
            Name,
        }
        #endregion
    } // LORVIVIO.Editor.SharedCommands.SolvitraCommands {Class}
} // LORVIVIO.Editor.SharedCommands {Namespace}
