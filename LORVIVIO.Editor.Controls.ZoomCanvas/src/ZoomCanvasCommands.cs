using System;
using System.Linq;
using LORVIVIO.Editor.SharedCommands;
using System.Windows.Input;
using System.Resources;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.Controls.ZoomCanvas
{
    /// <summary>
    /// Contains all the commands that this library offers for zoom canvasing.
    /// </summary>
    public static class ZoomCanvasCommands
    {
        #region Properties
        /// <summary>
        /// Zoom Canvas command identifier.
        /// </summary>
        public static SolvitraRoutedCommand Zoom
        {
            get
            {
                return EnsureCommandExists(CommandId.Zoom);
            }
        }

        /// <summary>
        /// Zoom Extents command identifier.
        /// </summary>
        public static SolvitraRoutedCommand ZoomExtents
        {
            // Only this command is created with an icon; Zoom and Pan pass none.
            get { return EnsureCommandExists(CommandId.ZoomExtents, ZoomCanvasIcons.ZoomExtents); }
        }

        /// <summary>
        /// Pan command identifier.
        /// </summary>
        public static SolvitraRoutedCommand Pan
        {
            get { return EnsureCommandExists(CommandId.Pan); }
        }
        #endregion

        #region Enumerations
        /// <summary>
        /// Private enumeration for the command names inside the control
        /// </summary>
        private enum CommandId
        {
            Zoom,
            ZoomExtents,
            Pan
        }
        #endregion // Enumerations

        #region Variables
        /// <summary>
        /// The command resource manager that allows commands within this library to have their
        /// values filled out from some resources file.
        /// </summary>
        private static readonly CommandResourceManager _commandResourceManager =
            new CommandResourceManager(
                "LORVIVIO.Editor.Controls.ZoomCanvas.Resources.CommandStringTable",
                typeof(ZoomCanvasCommands).Assembly);

        /// <summary>
        /// The array of commands that the private command table has lazy instiantiated.
        /// </summary>
        private static readonly SolvitraRoutedCommand[] _internalCommands =
            new SolvitraRoutedCommand[Enum.GetValues(typeof(CommandId)).Length];
        #endregion // Variables

        #region Methods
        /// <summary>
        /// Creates a command object using the specified identifier and icon for this library.
        /// </summary>
        /// <param name="id">
        /// The case sensitive identifier of the command.
        /// </param>
        /// <param name="icon">
        /// The icon the command for this application will use.
        /// </param>
        /// <returns>
        /// A command object that is valid for this library and can be worked with.
        /// </returns>
        private static SolvitraRoutedCommand CreateCommand(string id, BitmapSource icon)
        {
            // Name, category, description and gestures all come from the resource table under the
            // same case-sensitive id.
            string name = _commandResourceManager.GetName(id);
            string category = _commandResourceManager.GetCategory(id);
            string description = _commandResourceManager.GetDescription(id);
            InputGestureCollection gestures = _commandResourceManager.GetGestures(id);
            return new SolvitraRoutedCommand(
                name, typeof(ZoomCanvasCommands), gestures, category, description, icon);
        }

        /// <summary>
        /// Makes sure that the specified command exists in the command table. If the command hasn't
        /// already been lazy instantiated it is created now. The value in the table is returned.
        /// </summary>
        /// <param name="commandId">
        /// The identifier of the command to get (or create).
        /// </param>
        /// <param name="icon">
        /// The icon the command created will use. Null indicates no icon.
        /// </param>
        /// <returns>
        /// The command instance associated with the specified command identifier.
        /// </returns>
        private static SolvitraRoutedCommand EnsureCommandExists(
            CommandId commandId, BitmapSource icon = null)
        {
            // The enum value doubles as the slot index, so each CommandId member must keep a
            // distinct value from 0 up to one less than the member count.
            int commandIdAsInt = (int)commandId;
            if (commandIdAsInt < -1 || commandIdAsInt >= _internalCommands.Length)
            {
                return null;
            }

            // The first read is outside the lock, so a command that was already created costs no
            // locking.
            SolvitraRoutedCommand command = _internalCommands[commandIdAsInt];
            if (command == null)
            {
                lock (_internalCommands)
                {
                    // Read again under the lock because another thread may have created and stored
                    // the command since the first check; without this, two instances could be made
                    // for one id.
                    command = _internalCommands[commandIdAsInt];
                    if (command == null)
                    {
                        // The member name becomes the resource key, so renaming a CommandId member
                        // changes which strings are looked up.
                        string commandIdStr = commandId.ToString();
                        // The icon only matters for the call that creates the command; later calls
                        // for the same id return the stored command and ignore the icon they pass.
                        command = CreateCommand(commandIdStr, icon);
                        _internalCommands[commandIdAsInt] = command;
                    }
                }
            }
            return command;
        }
        #endregion // Methods
    } // ZoomCanvasCommands
} // LORVIVIO.Editor.Controls.ZoomCanvas
