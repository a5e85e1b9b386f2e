using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.Editor.Controls.MapViewport
{
    /// <summary>
    /// The routed commands of the map viewport, each created on first use from the command
    /// string table.
    /// </summary>
    public static class MapViewportCommands
    {
        #region Properties
        /// <summary>
        /// Adds a comment to an annotation.
        /// </summary>
        public static SolvitraRoutedCommand AddAnnotationComment
        {
            get { return EnsureCommandExists(CommandId.AddAnnotationComment); }
        }

        /// <summary>
        /// Deletes a comment from an annotation.
        /// </summary>
        public static SolvitraRoutedCommand DeleteAnnotationComment
        {
            get { return EnsureCommandExists(CommandId.DeleteAnnotationComment); }
        }
        #endregion // Properties

        #region Enumerations
        /// <summary>
        /// The commands; each value is the command's slot in the cache.
        /// </summary>
        private enum CommandId
        {
            AddAnnotationComment,
            DeleteAnnotationComment,
        }
        #endregion // Enumerations

        #region Variables
        /// <summary>
        /// Reads the names, categories, descriptions and gestures of the commands.
        /// </summary>
        private static readonly CommandResourceManager _commandResourceManager =
            new CommandResourceManager(
                "LORVIVIO.Editor.Controls.MapViewport.Resources.CommandStringTable",
                typeof(MapViewportCommands).Assembly);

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
                name, typeof(MapViewportCommands), gestures, category, description, icon);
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
    } // LORVIVIO.Editor.Controls.MapViewport.MapViewportCommands {Class}
} // LORVIVIO.Editor.Controls.MapViewport {Namespace}
