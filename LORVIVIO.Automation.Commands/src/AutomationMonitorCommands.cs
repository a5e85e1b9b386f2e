using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.Automation.Commands
{
    /// <summary>
    /// Used to define a list of commands relating to the automation monitor.
    /// </summary>
    public static class AutomationMonitorCommands
    {
        #region Enumerations

        /// <summary>
        /// An enumerated type defining all the commands in the set. This is named the
        /// CommandId in order to differentiate it and its members from the actual
        /// commands in the command library.
        /// </summary>
        private enum CommandId : int
        {
            /// <summary>
            /// Selects a project from a drop down menu, and updates the main project
            /// combo box with the value at the index the user selected.
            /// </summary>
            SelectProject = 0,

            /// <summary>
            /// Selects a branch from a drop down menu and updates the main branch
            /// combo box with the value at the index the user selected.
            /// </summary>
            SelectBranch,

            /// <summary>
            /// Selects a automation service from a drop down menu and updates the main project
            /// combo box with the value at the index the user selected.
            /// </summary>
            SelectAutomationService,

            /// <summary>
            /// Refreshes the list of jobs, their state and their log files.
            /// </summary>
            Refresh,

            /// <summary>
            /// Toggles whether UTC datetimes should be used when dealing with job related data.
            /// </summary>
            UseUTC,

            /// <summary>
            /// Attempts to skip the set of jobs selected in the main data grid.
            /// </summary>
            SkipJob,

            /// <summary>
            /// Attempts to prioritise the set of jobs selected in the main data grid.
            /// </summary>
            PrioritiseJob,

            /// <summary>
            /// Downloads the output (.zip) file for the set of jobs selected in the main
            /// data grid.
            /// </summary>
            DownloadJobOutput,

            /// <summary>
            /// Downloads the log file for the set of jobs selected in the main data grid.
            /// </summary>
            DownloadJobLog,

            /// <summary>
            /// Opens up the automation console with the current options preset.
            /// </summary>
            OpenAutomationConsole,

            /// <summary>
            /// Opens a drop down menu which allows the user to say which job types to filter on.
            /// </summary>
            FilterByJobState,

            /// <summary>
            /// A filter option which allows the user to filter the data grid to only show the
            /// jobs he/she has requested.
            /// </summary>
            FilterMyJobs,

            /// <summary>
            /// Opens the folder holding the download job output (.zip file).
            /// </summary>
            OpenJobFolder,

            /// <summary>
            /// Opens the download job log, in the associated text viewer.
            /// </summary>
            OpenJobLog,

            /// <summary>
            /// Deletes the .zip and .log/.txt files for job(s) without removing
            /// the associated database entry.
            /// </summary>
            DeleteFiles,

            /// <summary>
            /// Deletes file(s) and associated database entry.
            /// </summary>
            DeleteAll,

            /// <summary>
            /// Defines the number of items in the command set. This is used to initialise
            /// the resource manager and command array properly.
            /// </summary>
            CommandCount
        }

        #endregion // Enumerations

        #region Static Member Data

        /// <summary>
        /// The resource manager that is used to find the resources related to commands
        /// specified in this class.
        /// </summary>
        private static readonly CommandResourceManager _commandResourceManager =
            new CommandResourceManager(
            typeof(AutomationMonitorCommands).Namespace + ".Resources.CommandStringTable",
            typeof(AutomationMonitorCommands).Assembly);

        /// <summary>
        /// The list of commands that have already been generated but haven't yet been used.
        /// </summary>
        private static readonly SolvitraRoutedCommand[] _internalCommands =
            new SolvitraRoutedCommand[Enum.GetValues(typeof(CommandId)).Length];
        #endregion // Static Member Data

        #region Commands

        /// <summary>
        /// Selects a project from a drop down menu, and updates the main project combo box
        /// with the value at the index the user selected.
        /// </summary>
        public static SolvitraRoutedCommand SelectProject
        {
            get
            {
                return
                    EnsureCommandExists(CommandId.SelectProject);
            }
        }

        /// <summary>
        /// Selects a branch from a drop down menu and updates the main branch combo box
        /// with the value at the index the user selected.
        /// </summary>
        public static SolvitraRoutedCommand SelectBranch
        {
            get
            {
                return
                    EnsureCommandExists(CommandId.SelectBranch);
            }
        }

        /// <summary>
        /// Selects a automation service from a drop down menu and updates the main project
        /// combo box with the value at the index the user selected.
        /// </summary>
        public static SolvitraRoutedCommand SelectAutomationService
        {
            get
            {
                return
                    EnsureCommandExists(CommandId.SelectAutomationService);
            }
        }

        /// <summary>
        /// Refreshes the list of jobs, their state and their log files.
        /// </summary>
        public static SolvitraRoutedCommand Refresh
        {
            get
            {
                // Refresh and SkipJob reuse shared icons; commands given no icon are created with
                // null.
                return
                    EnsureCommandExists(
                    CommandId.Refresh, 
                    CommonIcons.Refresh);
            }
        }

        /// <summary>
        /// Toggles whether UTC datetimes should be used when dealing with job related data.
        /// </summary>
        public static SolvitraRoutedCommand UseUTC
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.UseUTC);
            }
        }

        /// <summary>
        /// A filter option which allows the user to filter the data grid to only show the
        /// jobs he/she has requested.
        /// </summary>
        public static SolvitraRoutedCommand FilterMyJobs
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.FilterMyJobs);
            }
        }

        /// <summary>
        /// Attempts to prioritise the set of jobs selected in the main data grid.
        /// </summary>
        public static SolvitraRoutedCommand PrioritiseJob
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.PrioritiseJob);
            }
        }

        /// <summary>
        /// Attempts to skip the set of jobs selected in the main data grid.
        /// </summary>
        public static SolvitraRoutedCommand SkipJob
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.SkipJob,
                    CommonIcons.Delete);
            }
        }

        /// <summary>
        /// Downloads the output (.zip) file for the set of jobs selected in the main
        /// data grid.
        /// </summary>
        public static SolvitraRoutedCommand DownloadJobOutput
        {
            get
            {
                // The icon is passed only on the first call, because later calls return the cached
                // command and ignore the icon.
                return
                    EnsureCommandExists(
                    CommandId.DownloadJobOutput,
                    AutomationMonitorCommandIcons.DownloadJobOutput);
            }
        }

        /// <summary>
        /// Downloads the log file for the set of jobs selected in the main data grid.
        /// </summary>
        public static SolvitraRoutedCommand DownloadJobLog
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.DownloadJobLog,
                    AutomationMonitorCommandIcons.DownloadJobJog);
            }
        }

        /// <summary>
        /// Opens up the automation console with the current options preset.
        /// </summary>
        public static SolvitraRoutedCommand OpenAutomationConsole
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.OpenAutomationConsole);
            }
        }

        /// <summary>
        /// Opens a drop down menu which allows the user to say which job types to filter on.
        /// </summary>
        public static SolvitraRoutedCommand FilterByJobState
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.FilterByJobState);
            }
        }

        /// <summary>
        /// Deletes the .zip and .log/.txt files for job(s) without removing 
        /// the associated database entry.
        /// </summary>
        public static SolvitraRoutedCommand DeleteFiles
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.DeleteFiles);
            }
        }

        /// <summary>
        /// Deletes file(s) (if present) and associated database entry.
        /// </summary>
        public static SolvitraRoutedCommand DeleteAll
        {
            get
            {
                return
                    EnsureCommandExists(
                    CommandId.DeleteAll);
            }
        }
        #endregion // Commands

        #region Private Methods

        /// <summary>
        /// Creates the new command using the resource manager.
        /// </summary>
        /// <param name="id">
        /// The id of the command that should be created.
        /// </param>
        /// <param name="icon">
        /// The icon that gets shown next to the command.
        /// </param>
        /// <returns>
        /// The newly created command.
        /// </returns>
        private static SolvitraRoutedCommand CreateCommand(String id, BitmapSource icon)
        {
            // Each string comes from the CommandStringTable resources by id and category, for
            // example "Refresh" with Name gives the RefreshName entry.
            String name =
                _commandResourceManager.GetString(id, CommandStringCategory.Name);
            String toolTip =
                _commandResourceManager.GetString(id, CommandStringCategory.ToolTip);
            String description =
                _commandResourceManager.GetString(id, CommandStringCategory.Description);
            // Key gestures come from the same table, such as F5 for Refresh and Ctrl+D for
            // DownloadJobOutput.
            InputGestureCollection gestures = _commandResourceManager.GetGestures(id);

            // The owner type is this class, so every command here is registered under
            // AutomationMonitorCommands.
            return new SolvitraRoutedCommand(name, typeof(AutomationMonitorCommands), gestures,
                toolTip, description, icon);
        }

        /// <summary>
        /// Makes sure command with the specified id exists. To do this we check if a command
        /// with the specified id already exists within the _internalCommands array. If it doesn't
        /// we create the command with the help of the resource manager and store it in
        /// the _internalCommands array.
        /// </summary>
        /// <param name="commandId">
        /// Command id to ensure exists.
        /// </param>
        /// <param name="icon">
        /// The icon that gets shown in the toolbars next to the command.
        /// </param>
        /// <returns>
        /// The command with the specified id setting it in the _internalCommands array if one
        /// was created.
        /// </returns>
        private static SolvitraRoutedCommand EnsureCommandExists(CommandId commandId, BitmapSource icon = null)
        {
            // The enum value is used directly as the array index, so the members must stay
            // contiguous from zero and in the same order as the array slots.
            int id = (int)commandId;
            // Any id outside the array yields null rather than an exception; CommandCount itself
            // equals the array length and so always returns null.
            if (id < -1 || id >= _internalCommands.Length)
            {
                return null;
            }

            // The slot is read before the lock, so the common case of an existing command costs no
            // locking.
            SolvitraRoutedCommand command = _internalCommands[id];
            if (command == null)
            {
                lock (_internalCommands)
                {
                    // The slot is read again under the lock, since another thread may have
                    // created the command since the first read.
                    command = _internalCommands[id];
                    if (command == null)
                    {
                        // The enum member name is the resource key prefix, so renaming a member
                        // also needs the matching Name, ToolTip and KeyGestures entries renamed.
                        command = CreateCommand(commandId.ToString(), icon);
                        _internalCommands[id] = command;
                    }
                }
            }

            return command;
        }

        /// <summary>
        /// Returns a new array of <see cref="RoutedCommand"/> objects with a count as
        /// specified by the <see cref="CommandId.CommandCount"/> enum field.
        /// </summary>
        /// <returns>
        /// A new array of <see cref="RoutedCommand"/> objects with a count as specified by
        /// the <see cref="CommandId.CommandCount"/> enum field.
        /// </returns>
        private static RoutedCommand[] InitialiseInternalStorage()
        {
            // Sizes the array by CommandCount, which must stay the last enum member for this count
            // to match the number of commands.
            return new RoutedCommand[((int)CommandId.CommandCount)];
        }
        #endregion // Private Methods
    } // AutomationMonitorCommands
} // LORVIVIO.Automation.Commands namespace
