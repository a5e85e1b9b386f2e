using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.Imaging;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Creates commands for a specified owner type using the names, categories, descriptions
    /// and gestures held by a command resource manager.
    /// </summary>
    public class SolvitraRoutedCommandCreator
    {
        private readonly CommandResourceManager _manager;
        private readonly Type _type;

        /// <summary>
        /// Every command built by this creator uses the given type as its owner, and its name,
        /// category, description and gestures are looked up in the given manager by command id.
        /// </summary>
        public SolvitraRoutedCommandCreator(CommandResourceManager manager, Type type)
        {
            this._manager = manager;
            this._type = type;
        }
        /// <summary>
        /// Nothing is looked up in the resource manager until Value is first read. The default Lazy
        /// mode runs the factory only once, even under concurrent access, and caches any exception
        /// the factory throws.
        /// </summary>
        public Lazy<SolvitraRoutedCommand> CreateLazyCommand(string commandId, BitmapSource icon = null)
        {
            return new Lazy<SolvitraRoutedCommand>(() => CreateCommand(commandId, icon));
        }
        /// <summary>
        /// Creates a lazy command that will be created at the time of first use.
        /// </summary>
        public Lazy<SolvitraRoutedCommand> CreateLazyCommand(string commandId, ImageMoniker imageMoniker)
        {
            return new Lazy<SolvitraRoutedCommand>(() => CreateCommand(commandId, imageMoniker));
        }
        /// <summary>
        /// Creates a new SolvitraRoutedCommand
        /// </summary>
        private SolvitraRoutedCommand CreateCommand(String commandId, BitmapSource icon)
        {
            String name = _manager.GetName(commandId);
            String category = _manager.GetCategory(commandId);
            String description = _manager.GetDescription(commandId);
            InputGestureCollection gestures = _manager.GetGestures(commandId);
            return new SolvitraRoutedCommand(name, this._type, gestures, category, description, icon);
        }

        /// <summary>
        /// Moniker-based commands are built through the static factory with an argument object, not
        /// through the constructor used for bitmap icons.
        /// </summary>
        private SolvitraRoutedCommand CreateCommand(String commandId, ImageMoniker imageMoniker)
        {
            CommandCreationArgs args = new CommandCreationArgs
            {
                Name = _manager.GetName(commandId),
                Category = _manager.GetCategory(commandId),
                Description = _manager.GetDescription(commandId),
                Gestures = _manager.GetGestures(commandId),
                Moniker = imageMoniker,
                Owner = this._type
            };

            return SolvitraRoutedCommand.Create(args);
        }
    }
} // LORVIVIO.Editor namespace
