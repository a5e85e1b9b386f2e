using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// The routed commands of the Perforce dialogs, each created on first use from the command
    /// string table.
    /// </summary>
    public static class PerforceCommands
    {
        #region Properties
        /// <summary>
        /// Syncs the files listed in the sync window.
        /// </summary>
        public static SolvitraRoutedCommand SyncWindowSync
        {
            get { return EnsureCommandExists(CommandId.SyncWindowSync); }
        }

        /// <summary>
        /// Previews the sync of the files listed in the sync window.
        /// </summary>
        public static SolvitraRoutedCommand SyncWindowPreview
        {
            get { return EnsureCommandExists(CommandId.SyncWindowPreview); }
        }
        #endregion // Properties

        #region Enumerations
        /// <summary>
        /// The commands; each value is the command's slot in the cache.
        /// </summary>
        private enum CommandId
        {
            SyncWindowSync,
            SyncWindowPreview,
        }
        #endregion // Enumerations

        #region Variables
        /// <summary>
        /// Reads the names, categories, descriptions and gestures of the commands.
        /// </summary>
        private static readonly CommandResourceManager _commandResourceManager =
            new CommandResourceManager(
                "LORVIVIO.Editor.Controls.Perforce.Resources.CommandStringTable",
                typeof(PerforceCommands).Assembly);

        /// <summary>
        /// The commands created so far.
        /// </summary>
        private static readonly SolvitraRoutedCommand[] _internalCommands =
            new SolvitraRoutedCommand[Enum.GetValues(typeof(CommandId)).Length];
        #endregion // Variables

        #region Methods
        /// <summary>
        /// Creates the command with the given id from the string table.
        /// </summary>
        private static SolvitraRoutedCommand CreateCommand(string id, BitmapSource icon)
        {
            string name = _commandResourceManager.GetName(id);
            string category = _commandResourceManager.GetCategory(id);
            string description = _commandResourceManager.GetDescription(id);
            InputGestureCollection gestures = _commandResourceManager.GetGestures(id);
            return new SolvitraRoutedCommand(
                name, typeof(PerforceCommands), gestures, category, description, icon);
        }

        /// <summary>
        /// Returns the command with the given id, creating it once.
        /// </summary>
        private static SolvitraRoutedCommand EnsureCommandExists(
            CommandId commandId, BitmapSource icon = null)
        {
            int commandIdAsInt = (int)commandId;
            SolvitraRoutedCommand command = _internalCommands[commandIdAsInt];
            if (command == null)
            {
                lock (_internalCommands)
                {
                    command = _internalCommands[commandIdAsInt];
                    if (command == null)
                    {
                        command = CreateCommand(commandId.ToString(), icon);
                        _internalCommands[commandIdAsInt] = command;
                    }
                }
            }

            return command;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Perforce.PerforceCommands {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
