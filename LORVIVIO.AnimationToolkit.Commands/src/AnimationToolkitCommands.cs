/*
 * Supplies the toolkit's shared routed commands, one per CommandId value, each built on first
 * request and then reused. Every public property calls EnsureCommandExists with its enum value.
 * That method uses the value as an index into a static cache array and, on a miss, calls
 * CreateCommand under a lock. CreateCommand reads the header, long header, description and input
 * gestures from an embedded string table, keyed by the enum member's name, so each enum name needs
 * matching resource entries.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.AnimationToolkit.Commands
{

    /// <summary>
    /// Animation toolkit specific shared commands.
    /// </summary>
    public class AnimationToolkitCommands
    {
        #region Enumerators

        /// <summary>
        /// Each member's implicit integer value is its slot in the command cache, so the ten
        /// members map to indices 0 through 9 (OpenZipFolder is 0, SavePresetFile is 9). Giving a
        /// member an explicit value at or above the member count would make its property return
        /// null.
        /// </summary>
        public enum CommandId
        {
            // File menu.
            OpenZipFolder,
            OpenClipFiles,

            // Selection
            SelectAll,
            DeSelectAll,
            OpenSourceFolderAppend,
            OpenZipFolderAppend,

            // Preset
            OpenConcatListFile,
            OpenConcatListFileAppend,

            OpenPresetFile,
            SavePresetFile
        } // AnimationToolkitCommands.CommandId

        #endregion // Enumerators

        #region Properties

        /// <summary>
        /// Browse the directory for the animations
        /// </summary>
        public static SolvitraRoutedCommand OpenZipFolder
        {
            // Like every property below, this getter builds the command on first read and returns
            // the same cached instance on each later read.
            get
            {
                return EnsureCommandExists(CommandId.OpenZipFolder);
            }
        }

        /// <summary>
        /// Open a clip folder and get its child zip contents
        /// </summary>
        public static SolvitraRoutedCommand OpenClipFiles
        {
            get
            {
                return EnsureCommandExists(CommandId.OpenClipFiles);
            }
        }

        /// <summary>
        /// Open a preset file
        /// </summary>
        public static SolvitraRoutedCommand OpenPresetFile
        {
            get
            {
                return EnsureCommandExists(CommandId.OpenPresetFile);
            }
        }

        /// <summary>
        /// Save the current preset information to a preset file
        /// </summary>
        public static SolvitraRoutedCommand SavePresetFile
        {
            get
            {
                return EnsureCommandExists(CommandId.SavePresetFile);
            }
        }

        /// <summary>
        /// Select all
        /// </summary>
        public static SolvitraRoutedCommand SelectAll
        {
            get
            {
                return EnsureCommandExists(CommandId.SelectAll);
            }
        }

        /// <summary>
        /// Deselect all
        /// </summary>
        public static SolvitraRoutedCommand DeSelectAll
        {
            get
            {
                return EnsureCommandExists(CommandId.DeSelectAll);
            }
        }

        /// <summary>
        /// Browse the directory for the animations
        /// </summary>
        public static SolvitraRoutedCommand OpenSourceFolderAppend
        {
            get
            {
                return EnsureCommandExists(CommandId.OpenSourceFolderAppend);
            }
        }

        /// <summary>
        /// Browse the directory for the animations
        /// </summary>
        public static SolvitraRoutedCommand OpenZipFolderAppend
        {
            get
            {
                return EnsureCommandExists(CommandId.OpenZipFolderAppend);
            }
        }

        /// <summary>
        /// Open Concat list files
        /// </summary>
        public static SolvitraRoutedCommand OpenConcatListFile
        {
            get
            {
                return EnsureCommandExists(CommandId.OpenConcatListFile);
            }
        }

        /// <summary>
        /// Open Concat list files, appending to exisitng files
        /// </summary>
        public static SolvitraRoutedCommand OpenConcatListFileAppend
        {
            get
            {
                return EnsureCommandExists(CommandId.OpenConcatListFileAppend);
            }
        }
        #endregion // Properties

        #region Methods

        /// <summary>
        /// Looks up three text entries and the gesture collection under the same id, then passes
        /// them and the icon to the SolvitraRoutedCommand constructor with this class as the owner
        /// type.
        /// </summary>
        private static SolvitraRoutedCommand CreateCommand(String id, BitmapSource icon)
        {
            String header = _commandResourceManager.GetString(id, CommandStringCategory.Header);
            String longHeader = _commandResourceManager.GetString(id, CommandStringCategory.LongHeader);
            String description = _commandResourceManager.GetString(id, CommandStringCategory.Description);
            InputGestureCollection shortcut = _commandResourceManager.GetGestures(id);

            return (new SolvitraRoutedCommand(header, typeof(AnimationToolkitCommands),
                shortcut, longHeader, description, icon));
        }

        /// <summary>
        /// Returns the cached command for commandId, creating it on first use. The icon is applied
        /// only at that first creation, and no property here passes one, so every command is built
        /// with a null icon.
        /// </summary>
        private static SolvitraRoutedCommand EnsureCommandExists(
            CommandId commandId, BitmapSource icon = null)
        {
            int id = (int)commandId;
            // An id at or past the cache length returns null instead of throwing.
            if (id < -1 || id >= _internalCommands.Length)
            {
                return (null);
            }

            SolvitraRoutedCommand command = _internalCommands[id];
            // Double-checked locking: the unlocked read skips the lock once a command exists. The
            // second read inside the lock stops two threads that both saw null from each creating
            // and storing a different instance.
            if (command == null)
            {
                lock (_internalCommands)
                {
                    command = _internalCommands[id];
                    if (command == null)
                    {
                        // The enum member name, for example "OpenConcatListFile", is the resource
                        // key.
                        command = CreateCommand(commandId.ToString(), icon);
                        _internalCommands[id] = command;
                    }
                }
            }

            return (command);
        }

        #endregion // Methods

        #region Fields

        /// <summary>
        /// The table name is this class's namespace plus ".Resources.CommandStringTable", which
        /// gives LORVIVIO.AnimationToolkit.Commands.Resources.CommandStringTable, looked up in this
        /// assembly.
        /// </summary>
        private static readonly CommandResourceManager _commandResourceManager = new CommandResourceManager(
                    typeof(AnimationToolkitCommands).Namespace + ".Resources.CommandStringTable",
                    typeof(AnimationToolkitCommands).Assembly);

        /// <summary>
        /// Sized from the enum's member count (ten), so adding a member without an explicit value
        /// grows the cache with it; entries stay null until first requested.
        /// </summary>
        private static readonly SolvitraRoutedCommand[] _internalCommands = new SolvitraRoutedCommand[Enum.GetValues(typeof(CommandId)).Length];
    
        #endregion // Fields
    }
}
