/*
 * Exposes a fixed set of map viewer routed commands as static properties and builds each one
 * lazily on first access. Every getter passes its enum id to EnsureCommandExists, which caches
 * commands in a static array indexed by that id. On a cache miss, CreateCommand reads the text,
 * category, description and gestures from the command string table, using the enum member's name
 * as the key.
 */
using LORVIVIO.Editor;
using LORVIVIO.Editor.SharedCommands;
using System;
using System.Windows.Media.Imaging;

namespace MapViewer
{
    public static class MapViewerCommands
    {
        #region Properties
        public static SolvitraRoutedCommand AddNewOverlay
        {
            get { return EnsureCommandExists((int)CommandId.AddNewOverlay); }
        }

        public static SolvitraRoutedCommand HideOverlayDetails
        {
            // The icon takes effect only on the first access; later reads return the cached
            // command and ignore this argument.
            get { return EnsureCommandExists((int)CommandId.HideOverlayDetails, MapViewerIcons.HideDetails); }
        }

        public static SolvitraRoutedCommand OpenOverlayTemplate
        {
            get { return EnsureCommandExists((int)CommandId.OpenOverlayTemplate); }
        }

        public static SolvitraRoutedCommand ShowOverlayDetails
        {
            get { return EnsureCommandExists((int)CommandId.ShowOverlayDetails, MapViewerIcons.ShowDetails); }
        }

        public static SolvitraRoutedCommand WarpInGame
        {
            get { return EnsureCommandExists((int)CommandId.WarpInGame); }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// The command's owner type is MapViewerCommands, and all of its display text and key
        /// gestures come from the string table under the same id.
        /// </summary>
        private static SolvitraRoutedCommand CreateCommand(String id, BitmapSource icon)
        {
            String text = _commandResourceManager.GetName(id);
            String categoryName = _commandResourceManager.GetCategory(id);
            String description = _commandResourceManager.GetDescription(id);
            var gestures = _commandResourceManager.GetGestures(id);
            return new SolvitraRoutedCommand(text, typeof(MapViewerCommands), gestures, categoryName, description, icon);
        }

        /// <summary>
        /// Ids at or beyond the array length return null instead of a command.
        /// </summary>
        private static SolvitraRoutedCommand EnsureCommandExists(int commandId, BitmapSource icon = null)
        {
            if (commandId < -1 || commandId >= _internalCommands.Length)
            {
                return null;
            }

            SolvitraRoutedCommand command = _internalCommands[commandId];
            if (command == null)
            {
                // The slot is read again inside the lock, so two threads that both see null still
                // create only one command per id.
                lock (_internalCommands)
                {
                    command = _internalCommands[commandId];
                    if (command == null)
                    {
                        // The id is turned back into its enum name to form the resource key, for
                        // example 4 gives "WarpInGame".
                        command = CreateCommand(((CommandId)commandId).ToString(), icon);
                        _internalCommands[commandId] = command;
                    }
                }
            }
            return command;
        }
        #endregion

        private readonly static CommandResourceManager _commandResourceManager =
            new CommandResourceManager("MapViewer.Resources.CommandStringTable", typeof(MapViewerCommands).Assembly);
        /// <summary>
        /// There is one slot per CommandId member, which is five, and each slot's index is that
        /// member's numeric value.
        /// </summary>
        private readonly static SolvitraRoutedCommand[] _internalCommands = new SolvitraRoutedCommand[Enum.GetValues(typeof(CommandId)).Length];

        #region Command Ids

        /// <summary>
        /// Members take the values 0 to 4 in declaration order, so reordering them changes which
        /// array slot each command uses.
        /// </summary>
        private enum CommandId
        {
            AddNewOverlay,
            HideOverlayDetails,
            OpenOverlayTemplate,
            ShowOverlayDetails,
            WarpInGame
        } // CommandId
        #endregion // Command Ids
    } // MapViewerCommands
} // MapViewer
