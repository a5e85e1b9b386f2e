using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.SharedCommands
{
    /// <summary>
    /// Manages commands that call different parts of editors views depending on its owning type.
    /// </summary>
    /// <typeparam name="TKey">
    /// The key that should uniquely identify the command.
    /// </typeparam>
    public class CommandCache<TKey>
        where TKey : struct
    {
        /// <summary>
        /// The owning type for all the commands.
        /// </summary>
        private readonly Type _ownerType;

        /// <summary>
        /// The command resource manager that will be used to load the command resources.
        /// </summary>
        private readonly CommandResourceManager _resourceManager;

        /// <summary>
        /// The internal commands list.
        /// </summary>
        private readonly SolvitraRoutedCommand[] _internalCommands;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandCache{T}"/> class.
        /// </summary>
        /// <param name="ownerType">
        /// The type that all the commands will be owned by.
        /// </param>
        /// <param name="resourceManager">
        /// The resource manager that will be used to load all the relevant command resources.
        /// </param>
        public CommandCache(Type ownerType, CommandResourceManager resourceManager)
        {
            // The cache indexes an array by the key's integer value, so only enum keys are
            // accepted.
            if (!typeof(TKey).IsEnum)
            {
                throw new ArgumentException("Key type must be an enum");
            }

            if (ownerType == null)
            {
                throw new ArgumentNullException(nameof(ownerType));
            }

            if (resourceManager == null)
            {
                throw new ArgumentNullException(nameof(resourceManager));
            }

            _ownerType = ownerType;
            _resourceManager = resourceManager;
            // One slot per declared enum value, so keys must be zero-based and contiguous; with
            // values 0, 1 and 5 the array has length 3 and key 5 is rejected by GetCommandIndex.
            _internalCommands = new SolvitraRoutedCommand[Enum.GetValues(typeof(TKey)).Length];
        }

        /// <summary>
        /// Creates/Gets a command for the specified type and id.
        /// </summary>
        /// <param name="id">
        /// The id to get the command for.
        /// </param>
        /// <param name="icon">
        /// The icon that will be displayed on the command.
        /// </param>
        /// <returns>
        /// The matching <see cref="SolvitraRoutedCommand"/>.
        /// </returns>
        public SolvitraRoutedCommand GetCommand(TKey id, BitmapSource icon)
        {
            int index = GetCommandIndex(id);

            // The array itself is the lock, so concurrent callers for the same key share one
            // created command instead of each building their own.
            lock (_internalCommands)
            {
                SolvitraRoutedCommand command = _internalCommands[index];
                // The first caller for a key fixes its icon; later calls with a different icon or
                // moniker get the cached command unchanged.
                if (command == null)
                {
                    // The enum member name is the resource key, so renaming an enum member changes
                    // which name, category, description and gestures are loaded.
                    command = CreateCommand(id.ToString(), icon);
                    _internalCommands[index] = command;
                }

                return command;
            }
        }

        /// <summary>
        /// Creates/Gets a command for the specified type and id.
        /// </summary>
        /// <param name="id">
        /// The id to get the command for.
        /// </param>
        /// <param name="moniker">
        /// The moniker of an image to use as the icon for this command.
        /// </param>
        /// <returns>
        /// The matching <see cref="SolvitraRoutedCommand"/>.
        /// </returns>
        public SolvitraRoutedCommand GetCommand(TKey id, ImageMoniker? moniker = null)
        {
            int index = GetCommandIndex(id);

            lock (_internalCommands)
            {
                SolvitraRoutedCommand command = _internalCommands[index];
                if (command == null)
                {
                    command = CreateCommand(id.ToString(), moniker);
                    _internalCommands[index] = command;
                }

                return command;
            }
        }

        /// <summary>
        /// Converts the specified key to an integer which can be used to index the internal array of commands.
        /// </summary>
        /// <param name="id">
        /// The id to convert.
        /// </param>
        /// <returns>
        /// The index into the command array of the command that matches the specified id.
        /// </returns>
        private int GetCommandIndex(TKey id)
        {
            // An enum whose underlying type is wider than int can overflow here and throw before
            // the range check runs.
            int index = Convert.ToInt32(id);
            // Negative values, or values past the count of declared members, have no slot.
            if (index < 0 || index >= _internalCommands.Length)
            {
                string text = $"Enum {id}'s int value of {index} is not contained in the internal commands array.";
                throw new ArgumentException(text, nameof(id));
            }

            return index;
        }

        /// <summary>
        /// Creates a command for the specified id and sets it up with the specified icon.
        /// </summary>
        /// <param name="id">
        /// The id of the command that needs to be made.
        /// </param>
        /// <param name="icon">
        /// The icon that will be displayed on the command when its available to the user.
        /// </param>
        /// <returns>
        /// The new created command.
        /// </returns>
        private SolvitraRoutedCommand CreateCommand(string id, BitmapSource icon)
        {
            // All four lookups use the same id string, so every resource entry for a command must
            // share the enum member name.
            string name = _resourceManager.GetName(id);
            string category = _resourceManager.GetCategory(id);
            string desc = _resourceManager.GetDescription(id);
            InputGestureCollection gestures = _resourceManager.GetGestures(id);
            return new SolvitraRoutedCommand(name, _ownerType, gestures, category, desc, icon);
        }

        /// <summary>
        /// Creates a command for the specified id and sets it up with the specified icon.
        /// </summary>
        /// <param name="id">
        /// The id of the command that needs to be made.
        /// </param>
        /// <param name="moniker">
        /// The moniker of the image that will be displayed when this command needs to appear in a menu
        /// or a toolbar.
        /// </param>
        /// <returns>
        /// The new created command.
        /// </returns>
        private SolvitraRoutedCommand CreateCommand(string id, ImageMoniker? moniker)
        {
            // Same resource lookups as the icon overload; only the image source differs.
            CommandCreationArgs args = new CommandCreationArgs
            {
                Name = _resourceManager.GetName(id),
                Category = _resourceManager.GetCategory(id),
                Description = _resourceManager.GetDescription(id),
                Owner = _ownerType,
                Gestures = _resourceManager.GetGestures(id),
                Moniker = moniker
            };

            return SolvitraRoutedCommand.Create(args);
        }
    }
}
