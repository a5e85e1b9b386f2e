using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor.Imaging;
using LORVIVIO.Editor.Resources;
using LORVIVIO.Editor.SharedCommands;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Keeps track of various <see cref="ICommand"/> instances throughout an application
    /// and contains helper methods for creating and using the objects that implement
    /// solvitras custom commands system.
    /// </summary>
    public static class SolvitraCommandManager
    {
        #region Fields
        /// <summary>
        /// A private collection containing all the items that have been added to this
        /// manager class by the user after the initial construction of the manager.
        /// </summary>
        private static readonly List<IUserCreatedCommandBarItem> _addedCommandBarItems;

        /// <summary>
        /// A private collection containing all the command bar items that this manager
        /// instance holds regardless of filters.
        /// </summary>
        private static readonly List<CommandBarItem> _allCommandBarItems;

        /// <summary>
        /// A private collection containing all the command bar items that this manager
        /// instance holds.
        /// </summary>
        private static readonly List<CommandBarItem> _commandBarItems;

        /// <summary>
        /// A private collection containing all the command definitions that this manager
        /// instance holds.
        /// </summary>
        private static readonly List<CommandDefinition> _commandDefinitions;

        /// <summary>
        /// A private dictionary containing the xml name linked to each modification field,
        /// used to optimise serialisation.
        /// </summary>
        private static readonly Dictionary<ModificationField, String> _modificationXmlNames;

        private static readonly ModificationContainer _modifications;

        private static readonly ModificationContainer _originalValues;

        /// <summary>
        /// A private collection containing the unique ids of all the commands that have been
        /// removed using this command manager.
        /// </summary>
        private static readonly List<Guid> _removedCommandBarItemIds;

        /// <summary>
        /// A private collection containing the command bar items that have been removed since
        /// construction of the manager.
        /// </summary>
        private static readonly List<CommandBarItem> _removedCommandBarItems;

        /// <summary>
        /// An object used to synchronise the acess to the manager.
        /// </summary>
        private static readonly Object _syncRoot;

        /// <summary>
        /// The private reference to the command specific log.
        /// </summary>
        private static ILog _commandLog;

        /// <summary>
        /// A private value indicating whether the specified <see cref="CommandBarItem"/>
        /// should delay all changes to the priority of the specified items.
        /// </summary>
        private static bool _delayingPriorityChanges;

        /// <summary>
        /// The private field used for the <see cref="FileMenuId"/> property.
        /// </summary>
        private static Guid? _fileMenuId;

        /// <summary>
        /// The private field used for the <see cref="HelpMenuId"/> property.
        /// </summary>
        private static Guid? _helpMenuId;

        /// <summary>
        /// The private field used for the <see cref="HelpToolBarId"/> property.
        /// </summary>
        private static Guid? _helpToolBarId;

        /// <summary>
        /// The private field used for the <see cref="MainMenuId"/> property.
        /// </summary>
        private static Guid? _mainMenuId;

        /// <summary>
        /// The private field used for the <see cref="ToolBarTrayId"/> property.
        /// </summary>
        private static Guid? _toolBarTrayId;

        /// <summary>
        /// The private field used for the <see cref="ToolsMenuId"/> property.
        /// </summary>
        private static Guid? _toolsMenuId;

        /// <summary>
        /// The private field used for the <see cref="ViewMenuId"/> property.
        /// </summary>
        private static Guid? _viewMenuId;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="SolvitraCommandManager"/> class.
        /// </summary>
        static SolvitraCommandManager()
        {
            _syncRoot = new Object();
            _commandDefinitions = new List<CommandDefinition>();
            _allCommandBarItems = new List<CommandBarItem>();
            _commandBarItems = new List<CommandBarItem>();
            _modifications = new ModificationContainer();
            _originalValues = new ModificationContainer();
            _addedCommandBarItems = new List<IUserCreatedCommandBarItem>();
            _removedCommandBarItemIds = new List<Guid>();
            _removedCommandBarItems = new List<CommandBarItem>();
            _modificationXmlNames = new Dictionary<ModificationField, String>();

            // Create the modification field name dictionary
            Type modEnumType = typeof(ModificationField);
            Type attribType = typeof(XmlAttributeNameAttribute);
            foreach (ModificationField enumValue in Enum.GetValues(modEnumType))
            {
                MemberInfo memInfo = modEnumType.GetField(Enum.GetName(modEnumType, enumValue));
                Attribute attribEntry = Attribute.GetCustomAttribute(memInfo, attribType);
                _modificationXmlNames.Add(enumValue, ((XmlAttributeNameAttribute)attribEntry).XmlAttributeName);
            }

            // The toolbar icon size toggle is registered as a definition at start-up, so it exists
            // before any definition added by the application.
            AddCommandDefinition(new ToggleButtonCommand(SolvitraCommands.ToggleToolBarIconSize, false));

            // The default key gestures of the built-in Delete, Copy, Cut and Paste commands are
            // cleared. They are process-wide, so this affects every element in the application.
            RoutedUICommand deleteCommand = ApplicationCommands.Delete;
            if (deleteCommand != null)
            {
                deleteCommand.InputGestures.Clear();
            }

            RoutedUICommand copyCommand = ApplicationCommands.Copy;
            if (copyCommand != null)
            {
                copyCommand.InputGestures.Clear();
            }

            RoutedUICommand cutCommand = ApplicationCommands.Cut;
            if (cutCommand != null)
            {
                cutCommand.InputGestures.Clear();
            }

            RoutedUICommand pasteCommand = ApplicationCommands.Paste;
            if (pasteCommand != null)
            {
                pasteCommand.InputGestures.Clear();
            }

            // Text boxes get class bindings that forward the application's own Copy, Paste, Cut
            // and Delete commands to the built-in WPF commands.
            CommandManager.RegisterClassCommandBinding(
                typeof(TextBox),
                new CommandBinding(SolvitraCommands.Copy, OnTextBoxCopy, CanTextBoxCopy));
            CommandManager.RegisterClassCommandBinding(
                typeof(TextBox),
                new CommandBinding(SolvitraCommands.Paste, OnTextBoxPaste, CanTextBoxPaste));
            CommandManager.RegisterClassCommandBinding(
                typeof(TextBox),
                new CommandBinding(SolvitraCommands.Cut, OnTextBoxCut, CanTextBoxCut));
            CommandManager.RegisterClassCommandBinding(
                typeof(TextBox),
                new CommandBinding(SolvitraCommands.Delete, OnTextBoxDelete, CanTextBoxDelete));
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets all the distinct categories of all the command definitions inside this manager class.
        /// </summary>
        public static IEnumerable<String> AllCategories
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_commandDefinitions == null)
                    {
                        return Enumerable.Empty<String>();
                    }

                    // Null categories are ordered with the rest and then reported as "Unknown".
                    // Distinct removes repeated names.
                    return _commandDefinitions.Where(d => d != null)
                                .OrderBy(d => d.CategoryName)
                                .Select(d => d.CategoryName ?? "Unknown")
                                .Distinct();
                }
            }
        }

        /// <summary>
        /// Gets all the command bar items that this manager instance holds.
        /// </summary>
        public static IEnumerable<CommandBarItem> AllCommandBarItems
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_commandBarItems == null)
                    {
                        return Enumerable.Empty<CommandBarItem>();
                    }

                    return _commandBarItems.Where(i => i != null);
                }
            }
        }

        /// <summary>
        /// Gets all the command definitions that this manager instance holds.
        /// </summary>
        public static IEnumerable<CommandDefinition> AllCommandDefinitions
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_commandDefinitions == null)
                    {
                        return Enumerable.Empty<CommandDefinition>();
                    }

                    return _commandDefinitions.Where(d => d != null);
                }
            }
        }

        /// <summary>
        /// Gets all the key gestures that have been registered with a routed command instance.
        /// </summary>
        public static IEnumerable<KeyGesture> AllKeyGestures
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_commandDefinitions == null)
                    {
                        return Enumerable.Empty<KeyGesture>();
                    }

                    // All gestures of every definition are flattened into one sequence. A command
                    // with several gestures contributes each of them.
                    return _commandDefinitions.Where(d => d != null)
                                .SelectMany(d => d.KeyGestures, (d, g) => g);
                }
            }
        }

        /// <summary>
        /// Gets or sets the command specific log used to record information about invocations of routed commands
        /// etc.
        /// </summary>
        public static ILog CommandLog
        {
            get
            {
                return _commandLog;
            }

            set
            {
                _commandLog = value;
            }
        }

        /// <summary>
        /// Gets the unique id of the file menu.
        /// </summary>
        public static Guid FileMenuId
        {
            get
            {
                // The id is created on first access. The second check inside the lock makes sure
                // two threads cannot store different values.
                if (!_fileMenuId.HasValue)
                {
                    lock (_syncRoot)
                    {
                        if (!_fileMenuId.HasValue)
                        {
                            _fileMenuId = new Guid("31841BFE-ECB1-46DA-8BEC-63D387B49EFF");
                        }
                    }
                }

                return _fileMenuId.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command manager has any modifications.
        /// </summary>
        public static bool HasModifications
        {
            get
            {
                // Any recorded field change, removed built-in item or user-added item counts as a
                // modification.
                if (_modifications.Count > 0)
                {
                    return true;
                }

                if (_removedCommandBarItemIds.Count > 0)
                {
                    return true;
                }

                if (_addedCommandBarItems.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the unique id of the help menu.
        /// </summary>
        public static Guid HelpMenuId
        {
            get
            {
                if (!_helpMenuId.HasValue)
                {
                    lock (_syncRoot)
                    {
                        if (!_helpMenuId.HasValue)
                        {
                            _helpMenuId = new Guid("95F9DB45-E29B-48CE-9C44-61358143CC76");
                        }
                    }
                }

                return _helpMenuId.Value;
            }
        }

        /// <summary>
        /// Gets the unique id of the help toolbar.
        /// </summary>
        public static Guid HelpToolBarId
        {
            get
            {
                if (!_helpToolBarId.HasValue)
                {
                    lock (_syncRoot)
                    {
                        if (!_helpToolBarId.HasValue)
                        {
                            _helpToolBarId = new Guid("3044368B-0519-47D9-8440-6596281FCBFF");
                        }
                    }
                }

                return _helpToolBarId.Value;
            }
        }

        /// <summary>
        /// Gets the unique id of the tool bar tray.
        /// </summary>
        public static Guid ToolBarTrayId
        {
            get
            {
                if (!_toolBarTrayId.HasValue)
                {
                    lock (_syncRoot)
                    {
                        if (!_toolBarTrayId.HasValue)
                        {
                            _toolBarTrayId = new Guid("04E95F3B-B85B-42FE-A596-7F155E6AFA66");
                        }
                    }
                }

                return _toolBarTrayId.Value;
            }
        }

        /// <summary>
        /// Gets the unique id of the tools menu.
        /// </summary>
        public static Guid ToolsMenuId
        {
            get
            {
                if (!_toolsMenuId.HasValue)
                {
                    lock (_syncRoot)
                    {
                        if (!_toolsMenuId.HasValue)
                        {
                            _toolsMenuId = new Guid("A50B61B4-0758-4AAC-A25E-AEB47C368899");
                        }
                    }
                }

                return _toolsMenuId.Value;
            }
        }

        /// <summary>
        /// Gets the unique id of the view menu.
        /// </summary>
        public static Guid ViewMenuId
        {
            get
            {
                if (!_viewMenuId.HasValue)
                {
                    lock (_syncRoot)
                    {
                        if (!_viewMenuId.HasValue)
                        {
                            _viewMenuId = new Guid("DC3CCCFD-93B9-487E-89B9-6FC6372B7ADB");
                        }
                    }
                }

                return _viewMenuId.Value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this command manager should delay all
        /// changes to the priority of the command bar items. When setting this value to false
        /// will cause all changes made while delaying priority changes to be commited.
        /// </summary>
        internal static bool DelayingPriorityChanges
        {
            get
            {
                return _delayingPriorityChanges;
            }

            set
            {
                // Setting the same value again does nothing, so priority changes are never
                // committed twice.
                if (_delayingPriorityChanges == value)
                {
                    return;
                }

                _delayingPriorityChanges = value;
                if (!_delayingPriorityChanges)
                {
                    // Turning delaying off commits every priority change held back while it was
                    // on.
                    CommandBarItemViewModel.CommitPriorityChanges();
                }
            }
        }

        /// <summary>
        /// Gets the unique id of the main menu.
        /// </summary>
        internal static Guid MainMenuId
        {
            get
            {
                if (!_mainMenuId.HasValue)
                {
                    lock (_syncRoot)
                    {
                        if (!_mainMenuId.HasValue)
                        {
                            _mainMenuId = new Guid("A899DF52-3B31-4C9A-BA6A-E41D6C4B6C25");
                        }
                    }
                }

                return _mainMenuId.Value;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds a sub menu that has the standard actions text and gets added before the view menu.
        /// </summary>
        /// <param name="id">
        /// The id that has been assigned to this menu.
        /// </param>
        public static void AddActionsMenu(Guid id)
        {
            ActionsTopLevelMenu item = new ActionsTopLevelMenu(id);
            AddCommandBarItem(item);
        }

        /// <summary>
        /// Adds a new command binding to the specified element with the specified execute method.
        /// </summary>
        /// <param name="element">
        /// The element the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        public static void AddBinding(UIElement element, ICommand command, ExecuteCommandDelegate executeHandler)
        {
            AddBinding(element, command, executeHandler, null);
        }

        /// <summary>
        /// Adds a new command binding to the specified element with the specified execute method
        /// and can execute method.
        /// </summary>
        /// <param name="element">
        /// The element the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        /// <param name="canExecuteHandler">
        /// The method that checks whether the command can be invoked.
        /// </param>
        public static void AddBinding(
            UIElement element,
            ICommand command,
            ExecuteCommandDelegate executeHandler,
            CanExecuteCommandDelegate canExecuteHandler)
        {
            // The binding is attached only to this element, so it applies to that element and its
            // children.
            SolvitraCommandBinding binding = new SolvitraCommandBinding(command, executeHandler, canExecuteHandler);
            element.CommandBindings.Add(binding);
        }

        /// <summary>
        /// Adds a new command binding to the specified type with the specified execute method.
        /// </summary>
        /// <param name="type">
        /// The type the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        public static void AddBinding(Type type, ICommand command, ExecuteCommandDelegate executeHandler)
        {
            AddBinding(type, command, executeHandler, null);
        }

        /// <summary>
        /// Adds a new command binding to the specified type with the specified execute method
        /// and can execute method.
        /// </summary>
        /// <param name="type">
        /// The type the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        /// <param name="canExecuteHandler">
        /// The method that checks whether the command can be invoked.
        /// </param>
        public static void AddBinding(
            Type type,
            ICommand command,
            ExecuteCommandDelegate executeHandler,
            CanExecuteCommandDelegate canExecuteHandler)
        {
            // A class binding applies to every instance of the type and cannot be unregistered
            // through this class.
            SolvitraCommandBinding binding = new SolvitraCommandBinding(command, executeHandler, canExecuteHandler);
            CommandManager.RegisterClassCommandBinding(type, binding);
        }

        /// <summary>
        /// Adds a new command binding to the specified element with the specified execute method.
        /// </summary>
        /// <typeparam name="T">
        /// The type of command parameter the can execute and execute delegate methods work with.
        /// </typeparam>
        /// <param name="element">
        /// The element the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        public static void AddBinding<T>(UIElement element, ICommand command, ExecuteCommandDelegate<T> executeHandler)
        {
            AddBinding(element, command, executeHandler, null);
        }

        /// <summary>
        /// Adds a new command binding to the specified element with the specified execute method
        /// and can execute method.
        /// </summary>
        /// <typeparam name="T">
        /// The type of command parameter the can execute and execute delegate methods work with.
        /// </typeparam>
        /// <param name="element">
        /// The element the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        /// <param name="canExecuteHandler">
        /// The method that checks whether the command can be invoked.
        /// </param>
        public static void AddBinding<T>(
            UIElement element,
            ICommand command,
            ExecuteCommandDelegate<T> executeHandler,
            CanExecuteCommandDelegate<T> canExecuteHandler)
        {
            SolvitraCommandBinding<T> binding =
                new SolvitraCommandBinding<T>(command, executeHandler, canExecuteHandler);
            element.CommandBindings.Add(binding);
        }

        /// <summary>
        /// Adds a new command binding to the specified type with the specified execute method.
        /// </summary>
        /// <typeparam name="T">
        /// The type of command parameter the can execute and execute delegate methods work with.
        /// </typeparam>
        /// <param name="type">
        /// The type the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        public static void AddBinding<T>(Type type, ICommand command, ExecuteCommandDelegate<T> executeHandler)
        {
            AddBinding(type, command, executeHandler, null);
        }

        /// <summary>
        /// Adds a new command binding to the specified type with the specified execute method
        /// and can execute method.
        /// </summary>
        /// <typeparam name="T">
        /// The type of command parameter the can execute and execute delegate methods work with.
        /// </typeparam>
        /// <param name="type">
        /// The type the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        /// <param name="canExecuteHandler">
        /// The method that checks whether the command can be invoked.
        /// </param>
        public static void AddBinding<T>(
            Type type,
            ICommand command,
            ExecuteCommandDelegate<T> executeHandler,
            CanExecuteCommandDelegate<T> canExecuteHandler)
        {
            SolvitraCommandBinding<T> binding =
                new SolvitraCommandBinding<T>(command, executeHandler, canExecuteHandler);
            CommandManager.RegisterClassCommandBinding(type, binding);
        }

        /// <summary>
        /// Adds a new command binding to the specified element with the specified execute method
        /// running asynchronously.
        /// </summary>
        /// <param name="element">
        /// The element the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        public static void AddBindingAsync(UIElement element, ICommand command, ExecuteCommandDelegate executeHandler)
        {
            AddBindingAsync(element, command, executeHandler, null);
        }

        /// <summary>
        /// Adds a new command binding to the specified element with the specified execute method
        /// and can execute method running asynchronously.
        /// </summary>
        /// <param name="element">
        /// The element the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        /// <param name="canExecuteHandler">
        /// The method that checks whether the command can be invoked.
        /// </param>
        public static void AddBindingAsync(
            UIElement element,
            ICommand command,
            ExecuteCommandDelegate executeHandler,
            CanExecuteCommandDelegate canExecuteHandler)
        {
            // The last argument asks the binding to run the execute handler asynchronously.
            SolvitraCommandBinding binding = new SolvitraCommandBinding(command, executeHandler, canExecuteHandler, true);
            element.CommandBindings.Add(binding);
        }

        /// <summary>
        /// Adds a new command binding to the specified element with the specified execute method
        /// running asynchronously.
        /// </summary>
        /// <typeparam name="T">
        /// The type of command parameter the can execute and execute delegate methods work with.
        /// </typeparam>
        /// <param name="element">
        /// The element the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        public static void AddBindingAsync<T>(UIElement element, ICommand command, ExecuteCommandDelegate<T> executeHandler)
        {
            AddBindingAsync(element, command, executeHandler, null);
        }

        /// <summary>
        /// Adds a new command binding to the specified element with the specified execute method
        /// and can execute method running asynchronously.
        /// </summary>
        /// <typeparam name="T">
        /// The type of command parameter the can execute and execute delegate methods work with.
        /// </typeparam>
        /// <param name="element">
        /// The element the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        /// <param name="canExecuteHandler">
        /// The method that checks whether the command can be invoked.
        /// </param>
        public static void AddBindingAsync<T>(
            UIElement element,
            ICommand command,
            ExecuteCommandDelegate<T> executeHandler,
            CanExecuteCommandDelegate<T> canExecuteHandler)
        {
            SolvitraCommandBinding<T> binding =
                new SolvitraCommandBinding<T>(command, executeHandler, canExecuteHandler, true);
            element.CommandBindings.Add(binding);
        }

        /// <summary>
        /// Adds a new command binding to the specified type with the specified execute method.
        /// </summary>
        /// <param name="type">
        /// The type the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        public static void AddBindingAsync(Type type, ICommand command, ExecuteCommandDelegate executeHandler)
        {
            AddBindingAsync(type, command, executeHandler, null);
        }

        /// <summary>
        /// Adds a new command binding to the specified type with the specified execute method
        /// running asynchronously.
        /// </summary>
        /// <typeparam name="T">
        /// The type of command parameter the can execute and execute delegate methods work with.
        /// </typeparam>
        /// <param name="type">
        /// The type the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        public static void AddBindingAsync<T>(Type type, ICommand command, ExecuteCommandDelegate<T> executeHandler)
        {
            AddBindingAsync(type, command, executeHandler, null);
        }

        /// <summary>
        /// Adds a new command binding to the specified type with the specified execute method
        /// and can execute method running asynchronously.
        /// </summary>
        /// <param name="type">
        /// The type the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        /// <param name="canExecuteHandler">
        /// The method that checks whether the command can be invoked.
        /// </param>
        public static void AddBindingAsync(
            Type type,
            ICommand command,
            ExecuteCommandDelegate executeHandler,
            CanExecuteCommandDelegate canExecuteHandler)
        {
            SolvitraCommandBinding binding = new SolvitraCommandBinding(command, executeHandler, canExecuteHandler, true);
            CommandManager.RegisterClassCommandBinding(type, binding);
        }

        /// <summary>
        /// Adds a new command binding to the specified type with the specified execute method
        /// and can execute method running asynchronously.
        /// </summary>
        /// <typeparam name="T">
        /// The type of command parameter the can execute and execute delegate methods work with.
        /// </typeparam>
        /// <param name="type">
        /// The type the command binding with is to be bound to.
        /// </param>
        /// <param name="command">
        /// The command the handlers are to bound to.
        /// </param>
        /// <param name="executeHandler">
        /// The method that handles invocations to the command.
        /// </param>
        /// <param name="canExecuteHandler">
        /// The method that checks whether the command can be invoked.
        /// </param>
        public static void AddBindingAsync<T>(
            Type type,
            ICommand command,
            ExecuteCommandDelegate<T> executeHandler,
            CanExecuteCommandDelegate<T> canExecuteHandler)
        {
            SolvitraCommandBinding<T> binding =
                new SolvitraCommandBinding<T>(command, executeHandler, canExecuteHandler, true);
            CommandManager.RegisterClassCommandBinding(type, binding);
        }

        /// <summary>
        /// Adds the specified <see cref="CommandBarItem"/> to this manager class.
        /// </summary>
        /// <param name="item">
        /// The command bar item to add to this manager.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        public static CommandBarItem AddCommandBarItem(CommandBarItem item)
        {
            return AddCommandBarItem(item, true);
        }

        /// <summary>
        /// Adds a command definition to this manager class so it can be referenced throughout the application.
        /// </summary>
        /// <param name="definition">
        /// The command definition to add to this manager.
        /// </param>
        public static void AddCommandDefinition(CommandDefinition definition)
        {
            lock (_syncRoot)
            {
                if (definition == null || _commandDefinitions == null)
                {
                    return;
                }

                // A definition is rejected when its command object or its key gesture is already
                // used by a registered definition.
                if (!ValidateCommandDefinition(definition))
                {
                    return;
                }

                _commandDefinitions.Add(definition);
                // A newly registered definition may complete user-added instances read earlier
                // from XML that were waiting for this command.
                ResolveAddedCommands(Enumerable.Repeat(definition, 1));
                CommandBarItemViewModel.OnDefinitionAdded(definition);
            }
        }

        /// <summary>
        /// Adds a command instance to this manager class so it can be referenced throughout the application.
        /// </summary>
        /// <param name="command">
        /// The command this instance represents.
        /// </param>
        /// <param name="priority">
        /// The priority of this instance compared to other commands.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this instance should be displayed with a separater above it.
        /// </param>
        /// <param name="text">
        /// The text used by this instance when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this command instance.
        /// </param>
        /// <param name="parentId">
        /// The id that has been assigned to the parent of this command instance.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        public static CommandBarItem AddCommandInstance(
            SolvitraRoutedCommand command,
            ushort priority,
            bool startsGroup,
            String text,
            Guid id,
            Guid parentId)
        {
            CommandInstance commandInstance = new CommandInstance(command, priority, startsGroup, text, id, parentId);
            return AddCommandBarItem(commandInstance);
        }

        /// <summary>
        /// Adds a command instance to this manager class so it can be referenced throughout the application.
        /// </summary>
        /// <param name="command">
        /// The command this instance represents.
        /// </param>
        /// <param name="priority">
        /// The priority of this instance compared to other commands.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this instance should be displayed with a separater above it.
        /// </param>
        /// <param name="text">
        /// The text used by this instance when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this command instance.
        /// </param>
        /// <param name="parentId">
        /// The id that has been assigned to the parent of this command instance.
        /// </param>
        /// <param name="commandParameter">
        /// The command parameter associated with this command instance.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        public static CommandBarItem AddCommandInstance(
            SolvitraRoutedCommand command,
            ushort priority,
            bool startsGroup,
            String text,
            Guid id,
            Guid parentId,
            object commandParameter)
        {
            DynamicCommandInstance commandInstance = 
                new DynamicCommandInstance(command, priority, startsGroup, text, id, parentId, commandParameter);
            return AddCommandBarItem(commandInstance);
        }

        /// <summary>
        /// Adds a command instance to this manager class so it can be referenced throughout the application.
        /// </summary>
        /// <param name="command">
        /// The command this instance represents.
        /// </param>
        /// <param name="priority">
        /// The priority of this instance compared to other commands.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this instance should be displayed with a separater above it.
        /// </param>
        /// <param name="text">
        /// The text used by this instance when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this command instance.
        /// </param>
        /// <param name="parentId">
        /// The id that has been assigned to the parent of this command instance.
        /// </param>
        /// <param name="commandParameter">
        /// The command parameter associated with this command instance.
        /// </param>
        /// <param name="icon">
        /// The icon associated with this command instance.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        public static CommandBarItem AddCommandInstance(
            SolvitraRoutedCommand command,
            ushort priority,
            bool startsGroup,
            String text,
            Guid id,
            Guid parentId,
            object commandParameter,
            BitmapSource icon)
        {
            DynamicCommandInstanceWithIcon commandInstance =
                new DynamicCommandInstanceWithIcon(command, priority, startsGroup, text, id, parentId, commandParameter, icon);
            return AddCommandBarItem(commandInstance);
        }

        /// <summary>
        /// Adds a command instance to this manager class so it can be referenced throughout the application.
        /// </summary>
        /// <param name="command">
        /// The command this instance represents.
        /// </param>
        /// <param name="priority">
        /// The priority of this instance compared to other commands.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this instance should be displayed with a separater above it.
        /// </param>
        /// <param name="text">
        /// The text used by this instance when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this command instance.
        /// </param>
        /// <param name="parentId">
        /// The id that has been assigned to the parent of this command instance.
        /// </param>
        /// <param name="commandParameter">
        /// The command parameter associated with this command instance.
        /// </param>
        /// <param name="moniker">
        /// The moniker associated with this command instance.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        public static CommandBarItem AddCommandInstance(
            SolvitraRoutedCommand command,
            ushort priority,
            bool startsGroup,
            String text,
            Guid id,
            Guid parentId,
            object commandParameter,
            ImageMoniker moniker)
        {
            DynamicCommandInstanceWithMoniker commandInstance =
                new DynamicCommandInstanceWithMoniker(command, priority, startsGroup, text, id, parentId, commandParameter, moniker);
            return AddCommandBarItem(commandInstance);
        }

        /// <summary>
        /// Adds a command instance to this manager class so it can be referenced throughout the application.
        /// </summary>
        /// <param name="command">
        /// The command this instance represents.
        /// </param>
        /// <param name="priority">
        /// The priority of this instance compared to other commands.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this instance should be displayed with a separater above it.
        /// </param>
        /// <param name="text">
        /// The text used by this instance when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this command instance.
        /// </param>
        /// <param name="parentId">
        /// The id that has been assigned to the parent of this command instance.
        /// </param>
        /// <param name="additional">
        /// A container object holding additional information.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        public static CommandBarItem AddCommandInstance(
            SolvitraRoutedCommand command,
            ushort priority,
            bool startsGroup,
            String text,
            Guid id,
            Guid parentId,
            CommandInstanceCreationArgs additional)
        {
            // Display settings from the creation arguments are set before the item is added. Saved
            // modifications applied during the add then take precedence over them.
            CommandInstance commandInstance = new CommandInstance(command, priority, startsGroup, text, id, parentId);
            commandInstance.AreMultiItemsShown = additional.AreMultiItemsShown;
            commandInstance.DisplayStyle = additional.DisplayStyle;
            commandInstance.EachItemStartsGroup = additional.EachItemStartsGroup;
            commandInstance.ShowFilterCount = additional.ShowFilterCount;
            commandInstance.ShowLabel = additional.ShowLabel;
            commandInstance.Width = additional.Width;
            return AddCommandBarItem(commandInstance);
        }

        /// <summary>
        /// Adds the edit <see cref="TopLevelMenu"/> instance to the <see cref="SolvitraCommandManager"/>.
        /// </summary>
        /// <param name="id">
        /// The id that has been assigned to this menu.
        /// </param>
        public static void AddEditMenu(Guid id)
        {
            EditTopLevelMenu item = new EditTopLevelMenu(id);
            AddCommandBarItem(item);
        }

        /// <summary>
        /// Adds the file <see cref="TopLevelMenu"/> instance to the <see cref="SolvitraCommandManager"/>.
        /// </summary>
        /// <param name="id">
        /// The id that has been assigned to this menu.
        /// </param>
        public static void AddFileMenu(Guid id)
        {
            FileTopLevelMenu item = new FileTopLevelMenu(id);
            AddCommandBarItem(item);
        }

        /// <summary>
        /// Adds a <see cref="TopLevelMenu"/> instance with the standard help text.
        /// </summary>
        /// <param name="id">
        /// The id that has been assigned to this instance of the menu.
        /// </param>
        public static void AddHelpMenu(Guid id)
        {
            HelpTopLevelMenu item = new HelpTopLevelMenu(id);
            AddCommandBarItem(item);
        }

        /// <summary>
        /// Adds a command menu to this manager class so it can have commands assigned to it.
        /// </summary>
        /// <param name="priority">
        /// The priority of this menu compared to other commands in its parent.
        /// </param>
        /// <param name="text">
        /// The text used by this menu when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this command menu.
        /// </param>
        /// <param name="parentId">
        /// The id that has been assigned to the parent of this command instance.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        public static CommandBarItem AddMenu(ushort priority, String text, Guid id, Guid parentId)
        {
            ChildMenu childMenu = new ChildMenu(priority, false, text, id, parentId);
            return AddCommandBarItem(childMenu);
        }

        /// <summary>
        /// Adds a command menu to this manager class so it can have commands assigned to it.
        /// </summary>
        /// <param name="priority">
        /// The priority of this menu compared to other commands in its parent.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this instance should be displayed with a separater above it.
        /// </param>
        /// <param name="text">
        /// The text used by this menu when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this command menu.
        /// </param>
        /// <param name="parentId">
        /// The id that has been assigned to the parent of this command instance.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        public static CommandBarItem AddMenu(
            ushort priority,
            bool startsGroup,
            String text,
            Guid id,
            Guid parentId)
        {
            ChildMenu childMenu = new ChildMenu(priority, startsGroup, text, id, parentId);
            return AddCommandBarItem(childMenu);
        }

        /// <summary>
        /// Adds the project <see cref="TopLevelMenu"/> instance to the <see cref="SolvitraCommandManager"/>.
        /// </summary>
        /// <param name="id">
        /// The id that has been assigned to this menu.
        /// </param>
        public static void AddProjectMenu(Guid id)
        {
            ProjectTopLevelMenu item = new ProjectTopLevelMenu(id);
            AddCommandBarItem(item);
        }

        /// <summary>
        /// Adds a toolbar to this manager class so it can have commands assigned to it.
        /// </summary>
        /// <param name="band">
        /// The zero-indexed band to which this toolbar belongs.
        /// </param>
        /// <param name="bandIndex">
        /// The zero-indexed column in band where this toolbar appears.
        /// </param>
        /// <param name="text">
        /// The text used by this toolbar when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this toolbar.
        /// </param>
        public static void AddToolbar(int band, int bandIndex, String text, Guid id)
        {
            CommandToolBar item = new CommandToolBar(band, bandIndex, text, id);
            AddCommandBarItem(item);
        }

        /// <summary>
        /// Adds a toolbar to this manager class so it can have commands assigned to it.
        /// </summary>
        /// <param name="band">
        /// The zero-indexed band to which this toolbar belongs.
        /// </param>
        /// <param name="bandIndex">
        /// The zero-indexed column in band where this toolbar appears.
        /// </param>
        /// <param name="text">
        /// The text used by this toolbar when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this toolbar.
        /// </param>
        /// <param name="parentId">
        /// The id that has been assigned to the parent of this toolbar.
        /// </param>
        public static void AddToolbar(int band, int bandIndex, String text, Guid id, Guid parentId)
        {
            CommandToolBar item = new CommandToolBar(band, bandIndex, text, id, parentId);
            AddCommandBarItem(item);
        }

        /// <summary>
        /// Adds a top level menu to this manager class so it can have commands assigned to it.
        /// </summary>
        /// <param name="priority">
        /// The priority of this menu compared to other top level menus.
        /// </param>
        /// <param name="text">
        /// The text used by this menu when it is displayed.
        /// </param>
        /// <param name="id">
        /// The id that has been assigned to this top level menu.
        /// </param>
        public static void AddTopLevelMenu(ushort priority, String text, Guid id)
        {
            TopLevelMenu item = new TopLevelMenu(priority, text, id);
            AddCommandBarItem(item);
        }

        /// <summary>
        /// Adds a sub menu that has the standard view text and sets it as the view menu.
        /// </summary>
        /// <param name="id">
        /// The id that has been assigned to this menu.
        /// </param>
        public static void AddViewMenu(Guid id)
        {
            ViewTopLevelMenu item = new ViewTopLevelMenu(id);
            // The view menu id is set before the item is added, so ViewMenuId returns this id
            // rather than its built-in default.
            _viewMenuId = id;
            AddCommandBarItem(item);
        }
        
        /// <summary>
        /// Reverts any changes made to this command manager so it goes back to the state it
        /// was in when it was first created.
        /// </summary>
        /// <param name="permanently">
        /// A value indicating whether the state of this command manager should be permanently
        /// reverted.
        /// </param>
        public static void ClearModifications(bool permanently)
        {
            // Priority changes are held back while items are removed, re-added and reset. They are
            // committed together when the scope ends, through the DelayingPriorityChanges setter.
            using (new DelayPriorityChanges())
            {
                // User-added items are removed first, so they do not remain among the parent's
                // children when the removed built-in items return.
                foreach (IUserCreatedCommandBarItem added in _addedCommandBarItems)
                {
                    CommandBarItem bi = added as CommandBarItem;
                    if (bi != null)
                    {
                        RemoveCommandBarItem(bi);
                    }
                }

                foreach (CommandBarItem removed in _removedCommandBarItems)
                {
                    if (removed != null)
                    {
                        // checkRemovedItems is false so that the item is shown even though its id
                        // is still in _removedCommandBarItemIds.
                        AddCommandBarItem(removed, false);
                    }
                }

                // Applying _originalValues puts each field back to the value recorded before its
                // first change.
                foreach (CommandBarItem item in _commandBarItems)
                {
                    HandleModifications(item, _originalValues);
                }

                // When not permanent, the tracking lists are kept. The recorded customisations
                // therefore stay in place and can still be saved or applied again.
                if (permanently)
                {
                    _modifications.Clear();
                    _originalValues.Clear();
                    _removedCommandBarItemIds.Clear();
                    _removedCommandBarItems.Clear();
                    _addedCommandBarItems.Clear();
                }
            }
        }

        /// <summary>
        /// Reverts any changes made to this command manager under the specified parent so it
        /// goes back to the state it was in when it was first created.
        /// </summary>
        /// <param name="parentId">
        /// The unique id of the command bar item who parent to clear the modifications for.
        /// </param>
        public static void ClearModifications(Guid parentId)
        {
            using (new DelayPriorityChanges())
            {
                // Matching entries are collected into separate lists and removed from the tracking
                // collections only after each loop. This is needed because a foreach cannot remove
                // from the list it is iterating.
                List<IUserCreatedCommandBarItem> toBeRemovedAdded = new List<IUserCreatedCommandBarItem>();
                foreach (IUserCreatedCommandBarItem added in _addedCommandBarItems)
                {
                    CommandBarItem bi = added as CommandBarItem;
                    if (bi != null && bi.ParentId == parentId)
                    {
                        RemoveCommandBarItem(bi);
                        toBeRemovedAdded.Add(added);
                    }
                }

                List<CommandBarItem> toBeReAdded = new List<CommandBarItem>();
                foreach (CommandBarItem removed in _removedCommandBarItems)
                {
                    if (removed != null && removed.ParentId == parentId)
                    {
                        AddCommandBarItem(removed, false);
                        toBeReAdded.Add(removed);
                    }
                }

                List<CommandBarItem> toBeResetDirty = new List<CommandBarItem>();
                foreach (CommandBarItem item in _commandBarItems)
                {
                    if (item != null && item.ParentId == parentId)
                    {
                        HandleModifications(item, _originalValues);
                        toBeResetDirty.Add(item);
                    }
                }

                // The modification and original-value entries are removed only for the items under
                // this parent. Customisations elsewhere stay recorded.
                foreach (CommandBarItem item in toBeResetDirty)
                {
                    _modifications.Remove(item.Id);
                    _originalValues.Remove(item.Id);
                }

                foreach (CommandBarItem item in toBeReAdded)
                {
                    _removedCommandBarItemIds.Remove(item.Id);
                    _removedCommandBarItems.Remove(item);
                }

                foreach (IUserCreatedCommandBarItem item in toBeRemovedAdded)
                {
                    _addedCommandBarItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// Gets a command definition associated with the specified command.
        /// </summary>
        /// <param name="command">
        /// The command to find the command definition for.
        /// </param>
        /// <returns>
        /// The command definition that is associated with the specified command.
        /// </returns>
        public static CommandDefinition GetDefinition(ICommand command)
        {
            lock (_syncRoot)
            {
                if (command == null)
                {
                    return null;
                }

                // Definitions are compared by command reference, so two command objects with the
                // same name are kept apart.
                foreach (CommandDefinition item in _commandDefinitions)
                {
                    if (Object.ReferenceEquals(item.Command, command))
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a collection containing all the command definition objects of the specified category,
        /// sorted alphabetically.
        /// </summary>
        /// <param name="category">
        /// The name of the category that the command definitions to find must have.
        /// </param>
        /// <returns>
        /// An enumerable collection containing the command definitions.
        /// </returns>
        public static IEnumerable<CommandDefinition> GetDefinitions(string category)
        {
            lock (_syncRoot)
            {
                if (_commandDefinitions == null)
                {
                    return Enumerable.Empty<CommandDefinition>();
                }

                // Category names are compared exactly, so case matters. A null category matches
                // only definitions with no category.
                return _commandDefinitions.Where(
                        d => d != null && String.Equals(d.CategoryName, category))
                        .OrderBy(d => d.Name);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command manager has modifications or
        /// additions to the specified parent command bar item.
        /// </summary>
        /// <param name="parentId">
        /// The parent to find modifications for.
        /// </param>
        /// <returns>
        /// A value indicating whether this command manager has modifications for the
        /// specified item.
        /// </returns>
        public static bool HasModificationsForParent(Guid parentId)
        {
            ModificationFieldValue fieldsMods = null;
            // Only children currently visible under the parent are checked for field changes. The
            // removed and added lists are checked separately below.
            foreach (CommandBarItem item in GetCommands(parentId))
            {
                if (_modifications.TryGetValue(item.Id, out fieldsMods))
                {
                    if (fieldsMods.Count > 0)
                    {
                        return true;
                    }
                }
            }

            foreach (CommandBarItem item in _removedCommandBarItems)
            {
                if (item.ParentId == parentId)
                {
                    return true;
                }
            }

            foreach (IUserCreatedCommandBarItem item in _addedCommandBarItems)
            {
                // Added items that are not CommandBarItem instances have no parent and are never
                // counted.
                if (item is CommandBarItem && ((CommandBarItem)item).ParentId == parentId)
                {
                    return true;
                }
            }

            return false;
        }

        public static void RegisterModification(CommandBarItem item, ModificationField field, String oldValue)
        {
            if (_modifications == null)
            {
                return;
            }

            // Each field is turned into the same text form that HandleModifications parses back.
            // Booleans use Boolean.ToString, giving "True" or "False". Priority and width use the
            // invariant form, so the saved XML does not depend on the user's culture.
            String newValue = null;
            switch (field)
            {
                case ModificationField.AreMultiItemsShown:
                    newValue = item.AreMultiItemsShown.ToString();
                    break;
                case ModificationField.DisplayStyle:
                    CommandInstance instance = item as CommandInstance;
                    if (instance != null)
                    {
                        newValue = instance.DisplayStyle.ToString();
                    }
                    else
                    {
                        // Items that are not command instances have no display style. They are
                        // recorded with the default style so a value is always stored for the
                        // field.
                        newValue = CommandItemDisplayStyle.Default.ToString();
                    }
                    break;
                case ModificationField.EachItemStartsGroup:
                    newValue = item.EachItemStartsGroup.ToString();
                    break;
                case ModificationField.Priority:
                    newValue = item.Priority.ToStringInvariant();
                    break;
                case ModificationField.ShowFilterCount:
                    newValue = item.ShowFilterCount.ToString();
                    break;
                case ModificationField.StartsGroup:
                    newValue = item.StartsGroup.ToString();
                    break;
                case ModificationField.Text:
                    newValue = item.Text;
                    break;
                case ModificationField.Visibility:
                    newValue = item.IsVisible.ToString();
                    break;
                case ModificationField.Width:
                    newValue = item.Width.ToStringInvariant();
                    break;
                default:
                    // A field with no case here is not recorded at all, so every new
                    // ModificationField member needs a case in this switch.
                    Debug.Assert(false, "Unrecognised modification field");
                    return;
            }

            // See if we have an original value for this field for this command bar item
            ModificationFieldValue originalFieldsValue = null;
            String originalValue = null;
            // This records the first value ever seen for the field as its original. Later changes
            // to the same field keep that first value, so moving a field back to its first value
            // can be detected as "no longer modified".
            if (!_originalValues.TryGetValue(item.Id, out originalFieldsValue))
            {
                originalFieldsValue = new ModificationFieldValue();
                _originalValues.Add(item.Id, originalFieldsValue);
                originalFieldsValue[field] = oldValue;
                originalValue = oldValue;
            }
            else
            {
                if (!originalFieldsValue.TryGetValue(field, out originalValue))
                {
                    originalFieldsValue[field] = oldValue;
                    originalValue = oldValue;
                }
            }

            bool remove = false;
            // When the new value equals the original, the field counts as unmodified and its entry
            // is dropped. For example, a priority changed from 5 to 7 and then back to 5 leaves no
            // modification for that field.
            if (String.Equals(originalValue, newValue))
            {
                remove = true;
            }

            ModificationFieldValue modFieldValues = null;
            // A modification entry is created here even when it is about to be removed. The
            // removal branch below deletes it again once it has no fields left.
            if (!_modifications.TryGetValue(item.Id, out modFieldValues))
            {
                modFieldValues = new ModificationFieldValue();
                _modifications.Add(item.Id, modFieldValues);
            }

            if (remove)
            {
                modFieldValues.Remove(field);
                // An item with no modified fields left is removed from the container, so
                // HasModifications and SerialiseCommands stop reporting it.
                if (modFieldValues.Count == 0)
                {
                    _modifications.Remove(item.Id);
                }
            }
            else
            {
                modFieldValues[field] = newValue;
            }
        }

        /// <summary>
        /// Reverts the state of this command manager to remove the specified command bar item.
        /// </summary>
        /// <param name="item">
        /// The item to remove.
        /// </param>
        public static void RemoveCommandBarItem(CommandBarItem item)
        {
            lock (_syncRoot)
            {
                if (item == null || _commandBarItems == null)
                {
                    return;
                }

                // The item is removed from both lists, so it disappears from the removal views as
                // well as from the visible menus.
                if (_allCommandBarItems.Contains(item))
                {
                    _allCommandBarItems.Remove(item);
                }

                if (_commandBarItems.Contains(item))
                {
                    _commandBarItems.Remove(item);
                    // List.Remove drops only the first occurrence. The view model is told only
                    // once no copy of the item remains.
                    if (!_commandBarItems.Contains(item))
                    {
                        CommandBarItemViewModel.OnItemRemoved(item, true);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the text associated with all command instances that are associated
        /// the specified command.
        /// </summary>
        /// <param name="command">
        /// The command that has had its text changed that needs to be updated.
        /// </param>
        /// <param name="updatedText">
        /// The new text that should now be used by all command instances.
        /// </param>
        public static void UpdateItemText(ICommand command, string updatedText)
        {
            // Text is updated on every visible instance that uses the command. Removed instances
            // keep their old text.
            foreach (CommandInstance instance in GetInstances(command))
            {
                instance.UpdateTextValue(updatedText);
            }
        }

        /// <summary>
        /// Gets the count of all command bar items that have the specified parent and are
        /// currently shown.
        /// </summary>
        /// <param name="parentId">
        /// The id of the parent to find all children for.
        /// </param>
        /// <returns>
        /// The number of command bar items that have the specified id as their parent.
        /// </returns>
        public static int GetCommandsCount(Guid parentId)
        {
            return GetCommands(parentId).Count();
        }

        /// <summary>
        /// Adds the command bar instances for the main window command collections to this
        /// manager class.
        /// </summary>
        /// <param name="menuId">
        /// The id of the menu that these commands are to be added to.
        /// </param>
        /// <param name="fileMenuId">
        /// The id of the file menu that these commands are to be added to.
        /// </param>
        /// <param name="helpMenuId">
        /// The id of the help menu that these commands are to be added to.
        /// </param>
        /// <param name="toolsMenuId">
        /// The id of the tools menu that these commands are to be added to.
        /// </param>
        internal static void AddMainWindowCommandBarInstances(Guid menuId, Guid fileMenuId, Guid helpMenuId, Guid toolsMenuId)
        {
            // Create the tools menu
            if (GetCommandById(toolsMenuId) == null)
            {
                // The Tools menu uses priority 0xFFFD. This places it ahead of the Help menu,
                // which uses 0xFFFF, while sorting after the lower-priority menus of the same
                // parent.
                AddMenu(0xFFFD, "Tools", toolsMenuId, menuId);
                // Fixed ids are used only under the main menu, so saved customisations match those
                // items across sessions. Under any other menu, new ids are generated on every
                // call.
                bool mainMenu = (menuId == MainMenuId);
                AddCommandInstance(
                    SolvitraCommands.ViewSettings,
                    priority: 0xFFFF,
                    startsGroup: false,
                    text: "Options...",
                    id: (mainMenu ? new Guid("A3BCBA46-1919-4217-8883-9F8F4FA492E0") : Guid.NewGuid()),
                    parentId: toolsMenuId);
            }
            
            // Create the file menu
            if (GetCommandById(fileMenuId) == null)
            {
                // The File menu uses priority 0, so it sorts first among the menus of the parent.
                AddMenu(0, StringTable.FileMenuText, fileMenuId, menuId);
                bool mainMenu = (menuId == MainMenuId);
                // Exit uses priority 0xFFFF and starts a group, so it is the last item in the File
                // menu with a separator above it.
                AddCommandInstance(
                    SolvitraCommands.Exit,
                    priority: 0xFFFF,
                    startsGroup: true,
                    text: StringTable.ExitButtonText,
                    id: (mainMenu ? new Guid("6317EAB7-AAF0-4135-ABBA-ECF24223EA55") : Guid.NewGuid()),
                    parentId: fileMenuId);
            }

            // Create the help menu
            if (GetCommandById(helpMenuId) == null)
            {
                // The Help menu uses priority 0xFFFF, the highest value a ushort priority can
                // hold, so it sorts last.
                AddMenu(0xFFFF, StringTable.HelpMenuText, helpMenuId, menuId);
                bool mainMenu = (menuId == MainMenuId);
                AddCommandInstance(
                    SolvitraCommands.ViewHelp,
                    priority: 00,
                    startsGroup: false,
                    text: StringTable.ViewHelpButtonText,
                    id: (mainMenu ? new Guid("255200C1-5B2C-4854-8DDF-272D6557CA66") : Guid.NewGuid()),
                    parentId: helpMenuId);
                AddCommandInstance(
                    SolvitraCommands.ReportBug,
                    priority: 01,
                    startsGroup: false,
                    text: StringTable.ReportBugButtonText,
                    id: (mainMenu ? new Guid("632FA9DF-87B5-43E2-BB2C-F3E19D844592") : Guid.NewGuid()),
                    parentId: helpMenuId);
                // Log entries start a new group, which puts a separator between them and the help
                // and bug-report items above.
                AddCommandInstance(
                    SolvitraCommands.ViewApplicationLog,
                    priority: 02,
                    startsGroup: true,
                    text: StringTable.ViewApplicationLogButtonText,
                    id: (mainMenu ? new Guid("F365FA8C-9B73-451C-B55F-32926F38F4EB") : Guid.NewGuid()),
                    parentId: helpMenuId);
                AddCommandInstance(
                    SolvitraCommands.EmailApplicationLog,
                    priority: 03,
                    startsGroup: false,
                    text: StringTable.EmailApplicationLogButtonText,
                    id: (mainMenu ? new Guid("BCC709A2-9449-4999-9BB0-8AEE7B878A78") : Guid.NewGuid()),
                    parentId: helpMenuId);
                AddCommandInstance(
                    SolvitraCommands.ViewApplicationLogFolder,
                    priority: 04,
                    startsGroup: false,
                    text: StringTable.ViewApplicationLogFolderButtonText,
                    id: (mainMenu ? new Guid("FF25B5C6-E489-40E9-9822-FAA2C2EFE4D0") : Guid.NewGuid()),
                    parentId: helpMenuId);
                // About uses priority 0xFFFF and starts a group, so it is always last in the Help
                // menu with a separator above it.
                AddCommandInstance(
                    SolvitraCommands.ViewAbout,
                    priority: 0xFFFF,
                    startsGroup: true,
                    text: StringTable.AboutButtonText,
                    id: (mainMenu ? new Guid("C3D0EE45-B6B3-4177-9467-DBBC95C551AE") : Guid.NewGuid()),
                    parentId: helpMenuId);
            }
        }

        /// <summary>
        /// Adds the command bar instances for the main window tool bar tray collections to this
        /// manager class.
        /// </summary>
        /// <param name="trayId">
        /// The id of the tool bar tray to add these commands to.
        /// </param>
        /// <param name="helpBarId">
        /// The id of the help tool bar that these commands are to be added to.
        /// </param>
        internal static void AddMainWindowToolBarTrayInstances(Guid trayId, Guid helpBarId)
        {
            // Create the help tool bar
            if (GetCommandById(helpBarId) != null)
            {
                return;
            }

            // The help toolbar uses Int32.MaxValue as its column, which places it after every
            // other toolbar in band 0.
            AddToolbar(0, Int32.MaxValue, StringTable.HelpToolBarName, helpBarId, trayId);
            // Fixed ids are used only under the main tool bar tray, so their customisations
            // persist across sessions.
            bool mainMenu = (trayId == ToolBarTrayId);
            // ReportBug uses priority 0xFFFE, which places it just before ViewHelp at 0xFFFF on
            // the toolbar.
            AddCommandInstance(
                SolvitraCommands.ReportBug,
                priority: 0xFFFE,
                startsGroup: false,
                text: StringTable.ReportBugButtonText,
                id: (mainMenu ? new Guid("547459D5-93EA-4FD4-9CF0-78F2083392EF") : Guid.NewGuid()),
                parentId: helpBarId);
            AddCommandInstance(
                SolvitraCommands.ViewHelp,
                priority: 0xFFFF,
                startsGroup: false,
                text: StringTable.ViewHelpButtonText,
                id: (mainMenu ? new Guid("A4E6A2CF-8AB2-43C9-BDA2-C02AD7998D4D") : Guid.NewGuid()),
                parentId: helpBarId);
        }

        /// <summary>
        /// Adds the original value for the priority field of the specified command bar item.
        /// </summary>
        /// <param name="item">
        /// The item that should have its original priority value added to the list.
        /// </param>
        internal static void AddOriginalPriorityValue(CommandBarItem item)
        {
            // Only the first recorded priority is kept, so a later call never overwrites the true
            // original priority.
            ModificationFieldValue originalFieldsValue = null;
            ModificationField field = ModificationField.Priority;
            String priorityValue = item.Priority.ToStringInvariant();
            if (!_originalValues.TryGetValue(item.Id, out originalFieldsValue))
            {
                originalFieldsValue = new ModificationFieldValue();
                _originalValues.Add(item.Id, originalFieldsValue);
                originalFieldsValue[field] = priorityValue;
            }
            else
            {
                String value;
                if (!originalFieldsValue.TryGetValue(field, out value))
                {
                    originalFieldsValue[field] = priorityValue;
                }
            }
        }

        /// <summary>
        /// Deserialises all the command modifications and added items and applies them to this manager instance.
        /// </summary>
        /// <param name="reader">
        /// The reader to read and deserialise them from.
        /// </param>
        /// <param name="provider">
        /// An IFormatProvider implementation that supplies culture-specific formatting information.
        /// </param>
        internal static void DeserialiseCommands(XmlReader reader, IFormatProvider provider)
        {
            // An empty element holds no customisations. It is only skipped, and no modifications
            // are applied.
            if (!reader.IsEmptyElement)
            {
                // MoveToContent skips whitespace and comments. The loop stops at the first node
                // that is not an element, usually the closing tag of the container.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    if (!reader.IsStartElement())
                    {
                        reader.Read();
                        continue;
                    }

                    if (String.Equals(reader.Name, "Modification"))
                    {
                        String idAttribute = reader.GetAttribute("id");
                        Guid itemId;

                        bool success = Guid.TryParse(idAttribute, out itemId);
                        Debug.Assert(success, "Unable to use modification, missing/invalid id.");
                        if (!success)
                        {
                            Debug.Assert(false, "Failed to load a modification as id is invalid.");
                            reader.Skip();
                            continue;
                        }
                        
                        // Only the first Modification element for an id is used. Later duplicates
                        // are skipped so they cannot overwrite it.
                        bool containItemId = _modifications.ContainsKey(itemId);
                        if (containItemId)
                        {
                            Debug.Assert(!containItemId, "Duplicate modification detected.");
                            reader.Skip();
                            continue;
                        }

                        ModificationFieldValue itemMod = new ModificationFieldValue();
                        _modifications.Add(itemId, itemMod);
                        // Attributes are looked up by the XML names collected from the enum in the
                        // static constructor. Attributes with any other name are ignored.
                        foreach (KeyValuePair<ModificationField, String> fieldXmlNameItr in _modificationXmlNames)
                        {
                            String fieldValue = reader.GetAttribute(fieldXmlNameItr.Value);
                            if (fieldValue == null)
                            {
                                continue;
                            }

                            itemMod.Add(fieldXmlNameItr.Key, fieldValue);
                        }

                        // Skip moves past the whole Modification element, so the shared
                        // reader.Read at the bottom of the loop is bypassed with continue.
                        reader.Skip();
                        continue;
                    }
                    else if (String.Equals(reader.Name, "AddedCommand"))
                    {
                        // An added command is not made visible here. Its command is attached and
                        // it is added once a matching definition is resolved.
                        UserCreatedCommandInstance addedItem = new UserCreatedCommandInstance(reader, provider);
                        _addedCommandBarItems.Add(addedItem);
                    }
                    else if (String.Equals(reader.Name, "AddedMenu"))
                    {
                        // Menus and toolbars need no command, so they are made visible as soon as
                        // they are read.
                        UserCreateCommandMenu addedItem = new UserCreateCommandMenu(reader, provider);
                        _addedCommandBarItems.Add(addedItem);
                        AddCommandBarItem(addedItem);
                    }
                    else if (String.Equals(reader.Name, "AddedToolbar"))
                    {
                        UserCreateCommandToolbar addedItem = new UserCreateCommandToolbar(reader, provider);
                        _addedCommandBarItems.Add(addedItem);
                        AddCommandBarItem(addedItem);
                    }
                    else if (String.Equals(reader.Name, "Removed"))
                    {
                        // ReadElementContentAsString already moves past the Removed element, so
                        // the Read at the bottom of the loop is bypassed with continue.
                        String removedElement = reader.ReadElementContentAsString();
                        Guid removedId;
                        // The "D" format means the hyphenated 32-digit form, which is the form
                        // SerialiseCommands writes.
                        bool success = Guid.TryParseExact(removedElement, "D", out removedId);
                        if (success)
                        {
                            _removedCommandBarItemIds.Add(removedId);
                            continue;
                        }
                        else
                        {
                            Debug.Assert(false, "Failed to load a removed items id.");
                            continue;
                        }
                    }

                    reader.Read();
                }

                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    reader.ReadEndElement();
                }

                // Modifications are applied only after the whole element has been read. Items
                // registered earlier pick up their saved values here, and items added later get
                // them in AddCommandBarItem.
                foreach (CommandBarItem itemInstance in _commandBarItems)
                {
                    HandleModifications(itemInstance, _modifications);
                }

                // Removed ids are resolved only against items already registered. A removed id
                // whose item arrives later is kept out by the check in AddCommandBarItem instead.
                foreach (Guid itemGuid in _removedCommandBarItemIds)
                {
                    CommandBarItem item = GetCommandById(itemGuid);
                    if (item != null)
                    {
                        // The item is added to _removedCommandBarItems before it leaves the
                        // visible list. Reverting can then find it and add it back.
                        _removedCommandBarItems.Add(item);
                        RemoveCommandBarItem(item);
                    }
                }

                // Added command instances read from XML carry only a command name. Matching them
                // against every known definition attaches the command and makes them visible.
                // Instances whose definition is not yet registered are resolved later in
                // AddCommandDefinition.
                lock (_syncRoot)
                {
                    ResolveAddedCommands(_commandDefinitions);
                }
            }
            else
            {
                reader.Skip();
            }
        }

        /// <summary>
        /// Gets all the commands with the specified parent and sorts them based on their priority.
        /// </summary>
        /// <param name="parentId">
        /// The id of the parent to find all children for.
        /// </param>
        /// <returns>
        /// A enumerable collection of command bar items sorted based on priority and belonging
        /// to the specified item.
        /// </returns>
        internal static IEnumerable<CommandBarItem> GetCommands(Guid parentId)
        {
            // Under the tool bar tray only toolbars are returned, ordered by their band positions.
            // Every other parent returns its children ordered by priority.
            if (parentId == ToolBarTrayId)
            {
                lock (_syncRoot)
                {
                    if (_commandBarItems == null)
                    {
                        return Enumerable.Empty<CommandBarItem>();
                    }

                    return _commandBarItems
                        .OfType<CommandToolBar>()
                        .Where(i => i != null)
                        .Where(i => i.ParentId == parentId)
                        .OrderBy(i => i.Band)
                        .OrderBy(i => i.BandIndex);
                }
            }
            else
            {
                lock (_syncRoot)
                {
                    if (_commandBarItems == null)
                    {
                        return Enumerable.Empty<CommandBarItem>();
                    }

                    return _commandBarItems
                        .Where(i => i != null)
                        .Where(i => i.ParentId == parentId)
                        .OrderBy(i => i.Priority);
                }
            }
        }

        /// <summary>
        /// Gets all the commands with the specified parent and sorts them based on their priority.
        /// </summary>
        /// <param name="parentId">
        /// The id of the parent to find all children for.
        /// </param>
        /// <returns>
        /// A enumerable collection of command bar items sorted based on priority and belonging
        /// to the specified item.
        /// </returns>
        internal static IEnumerable<CommandBarItem> GetCommandsWithRemovals(Guid parentId)
        {
            // This version reads _allCommandBarItems, so items the user removed are included
            // alongside visible ones.
            if (parentId == ToolBarTrayId)
            {
                lock (_syncRoot)
                {
                    if (_allCommandBarItems == null)
                    {
                        return Enumerable.Empty<CommandBarItem>();
                    }

                    return _allCommandBarItems
                        .OfType<CommandToolBar>()
                        .Where(i => i != null)
                        .Where(i => i.ParentId == parentId)
                        .OrderBy(i => i.Band)
                        .OrderBy(i => i.BandIndex);
                }
            }
            else
            {
                lock (_syncRoot)
                {
                    if (_commandBarItems == null)
                    {
                        return Enumerable.Empty<CommandBarItem>();
                    }

                    return _allCommandBarItems
                        .Where(i => i != null)
                        .Where(i => i.ParentId == parentId)
                        .OrderBy(i => i.Priority);
                }
            }
        }

        /// <summary>
        /// Gets all the command instances that are associated with the specified command definition.
        /// </summary>
        /// <param name="definition">
        /// The definition of the command the returned instances must use.
        /// </param>
        /// <returns>
        /// A collection containing all the command instances that are associated with the command
        /// command the specified command definition represents.
        /// </returns>
        internal static IEnumerable<CommandInstance> GetInstances(CommandDefinition definition)
        {
            if (definition == null)
            {
                yield break;
            }

            // Only command instances whose command is the same object as the definition's command
            // are returned.
            foreach (CommandBarItem item in _commandBarItems)
            {
                CommandInstance instance = item as CommandInstance;
                if (instance == null)
                {
                    continue;
                }

                if (!Object.ReferenceEquals(instance.Command, definition.Command))
                {
                    continue;
                }

                yield return instance;
            }
        }

        /// <summary>
        /// Gets all the command instances that are associated with the specified command.
        /// </summary>
        /// <param name="command">
        /// The command the returned instances must use.
        /// </param>
        /// <returns>
        /// A collection containing all the command instances that are associated with the specified command.
        /// </returns>
        internal static List<CommandInstance> GetInstances(ICommand command)
        {
            if (command == null)
            {
                return new List<CommandInstance>();
            }

            // The list is given the full item count as capacity up front, so it never needs to
            // grow during the scan.
            int cmdLength = _commandBarItems.Count;
            List<CommandInstance> instanes = new List<CommandInstance>(cmdLength);
            for (int n = 0; n < cmdLength; n++)
            {
                CommandInstance instance = _commandBarItems[n] as CommandInstance;
                if (instance == null)
                {
                    continue;
                }

                // Instances are matched to the command by reference identity, not by command name.
                if (!Object.ReferenceEquals(instance.Command, command))
                {
                    continue;
                }

                instanes.Add(instance);
            }

            return instanes;
        }

        /// <summary>
        /// Gets the command parameter to use for the specified command when it is executed.
        /// </summary>
        /// <typeparam name="T">
        /// The type the command parameter is expected to be.
        /// </typeparam>
        /// <param name="gesture">
        /// The key gesture that was pressed that is associated with the command that is now executing
        /// and hence needs its parameter returning.
        /// </param>
        /// <param name="command">
        /// The command whose parameter is returned.
        /// </param>
        /// <returns>
        /// The command parameter for the specified command and gesture; otherwise the default value.
        /// </returns>
        internal static T GetParameter<T>(KeyGesture gesture, ICommand command)
        {
            CommandDefinition definition = null;
            lock (_syncRoot)
            {
                // The definition is looked up under the lock. The checks that follow work only on
                // the local reference.
                definition = GetDefinition(command);
                if (definition == null)
                {
                    return default(T);
                }
            }

            // Each kind of definition produces its parameter differently. Button definitions
            // return their fixed parameter, toggle definitions return a boolean, and multi-command
            // definitions return the parameter of the item matching the gesture.
            ButtonCommand buttonProvider = definition as ButtonCommand;
            if (buttonProvider != null)
            {
                ICommandWithParameter withParam = definition as ICommandWithParameter;
                // Casting to T throws InvalidCastException if the stored parameter is not a T.
                if (withParam != null && withParam.CommandParameter != null)
                {
                    return (T)withParam.CommandParameter;
                }
                else if (withParam != null)
                {
                    return default(T);
                }
                else
                {
                    return default(T);
                }
            }

            ToggleButtonCommand toggleProvider = definition as ToggleButtonCommand;
            if (toggleProvider != null)
            {
                // The returned value is the state the toggle will have after execution, not its
                // current state. For example, a toggle that is currently on yields false.
                return (T)(Object)!toggleProvider.IsToggled;
            }

            MultiCommand multiProvider = definition as MultiCommand;
            KeyGestureComparer comparer = new KeyGestureComparer();
            if (multiProvider != null && gesture != null)
            {
                foreach (IMultiCommandItem item in multiProvider.Items)
                {
                    // Items are matched by key gesture using KeyGestureComparer. The first item
                    // with an equal gesture supplies the parameter.
                    if (comparer.Equals(item.KeyGesture, gesture))
                    {
                        T itemParameter = (T)item.GetCommandParameter();
                        IMultiCommandParameter multiParam = itemParameter as IMultiCommandParameter;
                        if (multiParam != null && gesture != null)
                        {
                            // The parameter's toggle state is flipped before it is returned, so
                            // the handler receives the state after the key press.
                            multiParam.IsToggled = !multiParam.IsToggled;
                        }

                        return itemParameter;
                    }
                }

                return default(T);
            }

            return default(T);
        }

        /// <summary>
        /// Gets all the toolbar that are stored inside this manager object.
        /// </summary>
        /// <returns>
        /// A collection containing all the toolbars stored inside this manager.
        /// </returns>
        internal static IEnumerable<CommandToolBar> GetToolbars()
        {
            lock (_syncRoot)
            {
                if (_commandBarItems == null)
                {
                    return Enumerable.Empty<CommandToolBar>();
                }

                // Toolbars under the tray are returned in alphabetical order of their text, not by
                // band position.
                return _commandBarItems
                        .OfType<CommandToolBar>()
                        .Where(i => i != null)
                        .Where(i => i.ParentId == ToolBarTrayId)
                        .OrderBy(i => i.Text);
            }
        }

        /// <summary>
        /// Closes the main window instead of closing application when application exit is called.
        /// </summary>
        /// <param name="onlyCloseMainWindow">
        /// A value indicating whether we should close just the main window or the whole application.
        /// </param>
        internal static void OnlyCloseMainWindow(bool onlyCloseMainWindow)
        {
            if (onlyCloseMainWindow)
            {
                // This id is the fixed id of the Exit item created for the main menu in
                // AddMainWindowCommandBarInstances.
                CommandBarItem exitItem = GetCommandById(new Guid("6317EAB7-AAF0-4135-ABBA-ECF24223EA55"));
                if (exitItem != null)
                {
                    RemoveCommandBarItem(exitItem);
                }

                // The Close item and the Exit item share priority and grouping, so whichever one
                // is present takes the same last place in the File menu.
                CommandBarItem item = GetCommandById(new Guid("3317D9E0-2962-4323-9FFB-A4382CBD4F11"));
                // GetCommandById also searches removed items. If the user has removed the Close
                // item, it is not created again.
                if (item == null)
                {
                    AddCommandInstance(
                        SolvitraCommands.CloseWindowInsteadOfExit,
                        priority: 0xFFFF,
                        startsGroup: true,
                        text: StringTable.CloseButtonText,
                        id: new Guid("3317D9E0-2962-4323-9FFB-A4382CBD4F11"),
                        parentId: FileMenuId);
                }
            }
            else
            {
                CommandBarItem closeItem = GetCommandById(new Guid("3317D9E0-2962-4323-9FFB-A4382CBD4F11"));
                if (closeItem != null)
                {
                    RemoveCommandBarItem(closeItem);
                }

                CommandBarItem item = GetCommandById(new Guid("6317EAB7-AAF0-4135-ABBA-ECF24223EA55"));
                // Exit is created again only if it is neither visible nor among the removed items.
                if (item == null)
                {
                    AddCommandInstance(
                        SolvitraCommands.Exit,
                        priority: 0xFFFF,
                        startsGroup: true,
                        text: StringTable.ExitButtonText,
                        id: new Guid("6317EAB7-AAF0-4135-ABBA-ECF24223EA55"),
                        parentId: FileMenuId);
                }
            }
        }

        /// <summary>
        /// Register a new command that has been added to a all commands list so it can be picked up.
        /// </summary>
        /// <param name="addedCommand">
        /// The command that has been added.
        /// </param>
        internal static void RegisterCommandAdded(IUserCreatedCommandBarItem addedCommand)
        {
            // Items registered here are written by SerialiseCommands and removed by
            // ClearModifications.
            _addedCommandBarItems.Add(addedCommand);
        }

        /// <summary>
        /// Register that a command has been removed.
        /// </summary>
        /// <param name="removedCommand">
        /// The command that has been removed.
        /// </param>
        internal static void RegisterCommandRemoved(CommandBarItem removedCommand)
        {
            // A second removal of the same id is ignored, so the id is never saved twice.
            bool containsRemovedId = _removedCommandBarItemIds.Contains(removedCommand.Id);
            if (containsRemovedId)
            {
                Debug.Assert(!containsRemovedId, "Attempted to remove the same item multiple times.");
                return;
            }

            // Removing a user-added item simply forgets it, because nothing has to be restored on
            // revert. Removing a built-in item records both the item and its id, so it can be
            // restored and saved.
            IUserCreatedCommandBarItem addedCommand = removedCommand as IUserCreatedCommandBarItem;
            if (addedCommand != null)
            {
                _addedCommandBarItems.Remove(addedCommand);
            }
            else
            {
                _removedCommandBarItems.Add(removedCommand);
                _removedCommandBarItemIds.Add(removedCommand.Id);
            }
        }

        /// <summary>
        /// Serialises all the command modifications and added items to the specified writer.
        /// </summary>
        /// <param name="writer">
        /// The writer to serialise them to.
        /// </param>
        /// <param name="provider">
        /// An IFormatProvider implementation that supplies culture-specific formatting information.
        /// </param>
        internal static void SerialiseCommands(XmlWriter writer, IFormatProvider provider)
        {
            if (_modifications == null)
            {
                return;
            }

            // The output is written in three groups: field modifications first, then user-added
            // items, then removed ids. DeserialiseCommands accepts the elements in any order.
            foreach (KeyValuePair<Guid, ModificationFieldValue> itemModifications in _modifications)
            {
                writer.WriteStartElement("Modification");
                // The Guid is written in its default hyphenated form, which Guid.TryParse reads
                // back.
                writer.WriteAttributeString("id", itemModifications.Key.ToString());
                foreach (KeyValuePair<ModificationField, String> fieldMod in itemModifications.Value)
                {
                    String attributeName = null;
                    // A field with no registered XML name is left out of the output rather than
                    // written under a null attribute name.
                    _modificationXmlNames.TryGetValue(fieldMod.Key, out attributeName);
                    if (attributeName == null)
                    {
                        Debug.Assert(attributeName != null, "Unrecognised modified field.");
                        continue;
                    }
                    
                    writer.WriteAttributeString(attributeName, fieldMod.Value);
                }

                writer.WriteEndElement();
            }

            foreach (IUserCreatedCommandBarItem addedItem in _addedCommandBarItems)
            {
                // The element name decides which class DeserialiseCommands builds. An item that
                // matches none of the three known types is written as "Added", and the reader does
                // not build any item from that name.
                if (addedItem is UserCreatedCommandInstance)
                {
                    writer.WriteStartElement("AddedCommand");
                }
                else if (addedItem is UserCreateCommandMenu)
                {
                    writer.WriteStartElement("AddedMenu");
                }
                else if (addedItem is UserCreateCommandToolbar)
                {
                    writer.WriteStartElement("AddedToolbar");
                }
                else
                {
                    writer.WriteStartElement("Added");
                }
                
                addedItem.SerialiseCommand(writer, provider);
                writer.WriteEndElement();
            }

            foreach (Guid removedItemGuid in _removedCommandBarItemIds)
            {
                // Removed ids use the "D" format because DeserialiseCommands parses them with
                // TryParseExact and "D".
                writer.WriteElementString("Removed", removedItemGuid.ToString("D"));
            }
        }

        /// <summary>
        /// Adds the specified <see cref="CommandBarItem"/> to this manager class.
        /// </summary>
        /// <param name="item">
        /// The command bar item to add to this manager.
        /// </param>
        /// <param name="checkRemovedItems">
        /// A value indicating whether to check the removed items or just add it anyway.
        /// </param>
        /// <returns>
        /// The <code>item</code> once its been added to this manager class.
        /// </returns>
        private static CommandBarItem AddCommandBarItem(CommandBarItem item, bool checkRemovedItems)
        {
            lock (_syncRoot)
            {
                if (_commandBarItems == null)
                {
                    return item;
                }

                // Validation rejects a null item and any item whose id is already in the visible
                // list. The item is returned unchanged either way, so callers cannot tell from the
                // return value whether it was added.
                if (!ValidateCommandBarItem(item))
                {
                    return item;
                }

                // An item object already in the visible list is ignored entirely. In that case no
                // modifications are applied and the view model is not notified a second time.
                if (!_commandBarItems.Contains(item))
                {
                    // Saved modifications are applied before the item becomes visible. The view
                    // model therefore sees the customised values when OnItemAdded runs.
                    HandleModifications(item, _modifications);

                    // When checkRemovedItems is true, an item whose id the user removed is kept
                    // out of the visible list. It is still tracked in _allCommandBarItems, so it
                    // can be shown among removals and later restored.
                    if (!checkRemovedItems || !_removedCommandBarItemIds.Contains(item.Id))
                    {
                        _commandBarItems.Add(item);
                    }

                    if (!_allCommandBarItems.Contains(item))
                    {
                        _allCommandBarItems.Add(item);
                    }

                    // The view model is notified only when the item actually became visible. A
                    // filtered-out removed item raises no added notification.
                    if (_commandBarItems.Contains(item))
                    {
                        CommandBarItemViewModel.OnItemAdded(item);
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Determines whether the copy command can be executed by the specified element.
        /// </summary>
        /// <param name="s">
        /// The object that the delegate is attached to.
        /// </param>
        /// <param name="e">
        /// The routed event arguments associated with the event.
        /// </param>
        private static void CanTextBoxCopy(Object s, CanExecuteRoutedEventArgs e)
        {
            // When the original source is not an input element, CanExecute keeps its default of
            // false.
            IInputElement element = (e.OriginalSource as IInputElement);
            if (element == null)
            {
                return;
            }

            e.CanExecute = ApplicationCommands.Copy.CanExecute(e.Parameter, element);
        }

        /// <summary>
        /// Determines whether the cut command can be executed by the specified element.
        /// </summary>
        /// <param name="s">
        /// The object that the delegate is attached to.
        /// </param>
        /// <param name="e">
        /// The routed event arguments associated with the event.
        /// </param>
        private static void CanTextBoxCut(Object s, CanExecuteRoutedEventArgs e)
        {
            IInputElement element = (e.OriginalSource as IInputElement);
            if (element == null)
            {
                return;
            }

            e.CanExecute = ApplicationCommands.Cut.CanExecute(e.Parameter, element);
        }

        /// <summary>
        /// Determines whether the delete command can be executed by the specified element.
        /// </summary>
        /// <param name="s">
        /// The object that the delegate is attached to.
        /// </param>
        /// <param name="e">
        /// The routed event arguments associated with the event.
        /// </param>
        private static void CanTextBoxDelete(Object s, CanExecuteRoutedEventArgs e)
        {
            IInputElement element = (e.OriginalSource as IInputElement);
            if (element == null)
            {
                return;
            }

            e.CanExecute = ApplicationCommands.Delete.CanExecute(e.Parameter, element);
        }

        /// <summary>
        /// Determines whether the paste command can be executed by the specified element.
        /// </summary>
        /// <param name="s">
        /// The object that the delegate is attached to.
        /// </param>
        /// <param name="e">
        /// The routed event arguments associated with the event.
        /// </param>
        private static void CanTextBoxPaste(Object s, CanExecuteRoutedEventArgs e)
        {
            IInputElement element = (e.OriginalSource as IInputElement);
            if (element == null)
            {
                return;
            }

            e.CanExecute = ApplicationCommands.Paste.CanExecute(e.Parameter, element);
        }

        /// <summary>
        /// Returns a single command bar item with the specified id.
        /// </summary>
        /// <param name="id">
        /// The id of the command bar to find.
        /// </param>
        /// <returns>
        /// The command bar item with the specified id; otherwise null.
        /// </returns>
        private static CommandBarItem GetCommandById(Guid id)
        {
            lock (_syncRoot)
            {
                if (_commandBarItems != null)
                {
                    // Removed built-in items are searched as well. An id the user removed still
                    // counts as present, so code that creates default items does not create it a
                    // second time.
                    foreach (CommandBarItem item in _commandBarItems)
                    {
                        if (object.Equals(id, item.Id))
                        {
                            return item;
                        }
                    }
                }

                if (_removedCommandBarItems != null)
                {
                    foreach (CommandBarItem item in _removedCommandBarItems)
                    {
                        if (object.Equals(id, item.Id))
                        {
                            return item;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Update the specified command bar item based on any modification fields that exist
        /// for it in the specified container.
        /// </summary>
        /// <param name="item">
        /// The command bar item that should have and modifications applied to it.
        /// </param>
        /// <param name="container">
        /// The container that holds all the modifications.
        /// </param>
        private static void HandleModifications(CommandBarItem item, ModificationContainer container)
        {
            ModificationFieldValue fieldsMods = null;
            if (!container.TryGetValue(item.Id, out fieldsMods))
            {
                return;
            }

            // Reverting passes _originalValues as the container. In that case the values being
            // applied are the originals themselves, so they must not be recorded as originals
            // again.
            bool isModifiedContainer = (container != _originalValues);
            ModificationFieldValue currentOriginalValue = null;
            // An original-values entry is created for the item before any field is applied, even
            // if no field parses. Later lookups can then rely on the entry being present.
            if (!_originalValues.TryGetValue(item.Id, out currentOriginalValue))
            {
                currentOriginalValue = new ModificationFieldValue();
                _originalValues.Add(item.Id, currentOriginalValue);
            }

            foreach (KeyValuePair<ModificationField, String> mod in fieldsMods)
            {
                String originalValue = null;
                String oldValue = null;

                switch (mod.Key)
                {
                    case ModificationField.AreMultiItemsShown:
                        bool visibility;
                        // A value that does not parse leaves the item unchanged and oldValue stays
                        // null. Nothing is then recorded as an original for that field.
                        if (Boolean.TryParse(mod.Value, out visibility))
                        {
                            oldValue = item.AreMultiItemsShown.ToString();
                            item.AreMultiItemsShown = visibility;
                        }
                        break;
                    case ModificationField.DisplayStyle:
                        CommandItemDisplayStyle visStyle;
                        String itemValue = mod.Value;
                        if (Enum.TryParse<CommandItemDisplayStyle>(itemValue, out visStyle))
                        {
                            CommandInstance instance = item as CommandInstance;
                            if (instance != null)
                            {
                                oldValue = instance.DisplayStyle.ToString();
                                instance.DisplayStyle = visStyle;
                            }
                        }
                        break;
                    case ModificationField.EachItemStartsGroup:
                        bool itemGroup;
                        if (Boolean.TryParse(mod.Value, out itemGroup))
                        {
                            oldValue = item.EachItemStartsGroup.ToString();
                            item.EachItemStartsGroup = itemGroup;
                        }
                        break;
                    case ModificationField.Priority:
                        ushort priority;
                        // UInt16.TryParse rejects values outside 0 to 65535 and negative numbers,
                        // so such a priority leaves the item's priority untouched.
                        if (UInt16.TryParse(mod.Value, out priority))
                        {
                            oldValue = item.Priority.ToStringInvariant();
                            item.Priority = priority;
                        }
                        break;
                    case ModificationField.ShowFilterCount:
                        bool showCount;
                        if (Boolean.TryParse(mod.Value, out showCount))
                        {
                            oldValue = item.ShowFilterCount.ToString();
                            item.ShowFilterCount = showCount;
                        }
                        break;
                    case ModificationField.StartsGroup:
                        bool startGroup;
                        if (Boolean.TryParse(mod.Value, out startGroup))
                        {
                            oldValue = item.StartsGroup.ToString();
                            item.StartsGroup = startGroup;
                        }
                        break;
                    // Text has no parsing step, so any stored string, including an empty one,
                    // replaces the item's text.
                    case ModificationField.Text:
                        oldValue = item.Text;
                        item.Text = mod.Value;
                        break;
                    case ModificationField.Visibility:
                        bool visValue;
                        if (Boolean.TryParse(mod.Value, out visValue))
                        {
                            oldValue = item.IsVisible.ToString();
                            item.IsVisible = visValue;
                        }
                        break;
                    case ModificationField.Width:
                        int width;
                        if (Int32.TryParse(mod.Value, out width))
                        {
                            oldValue = item.Width.ToStringInvariant();
                            item.Width = width;
                        }
                        break;
                    default:
                        break;
                }

                // Only the first original seen for a field is kept, matching RegisterModification.
                // Applying saved modifications twice still leaves the true starting value in
                // place.
                if (isModifiedContainer && oldValue != null)
                {
                    if (!currentOriginalValue.TryGetValue(mod.Key, out originalValue))
                    {
                        currentOriginalValue[mod.Key] = oldValue;
                    }
                }
            }
        }

        /// <summary>
        /// Invoked whenever the <see cref="SolvitraCommands.Copy"/> command is executed on
        /// a textbox control.
        /// </summary>
        /// <param name="s">
        /// The object that the delegate is attached to.
        /// </param>
        /// <param name="e">
        /// The routed event arguments associated with the event.
        /// </param>
        private static void OnTextBoxCopy(Object s, ExecutedRoutedEventArgs e)
        {
            IInputElement element = (e.OriginalSource as IInputElement);
            if (element == null)
            {
                return;
            }

            // The built-in command is checked before it runs, so nothing happens when the text box
            // cannot carry out the command.
            if (ApplicationCommands.Copy.CanExecute(e.Parameter, element))
            {
                ApplicationCommands.Copy.Execute(e.Parameter, element);
            }
        }

        /// <summary>
        /// Invoked whenever the <see cref="SolvitraCommands.Cut"/> command is executed on
        /// a textbox control.
        /// </summary>
        /// <param name="s">
        /// The object that the delegate is attached to.
        /// </param>
        /// <param name="e">
        /// The routed event arguments associated with the event.
        /// </param>
        private static void OnTextBoxCut(Object s, ExecutedRoutedEventArgs e)
        {
            IInputElement element = (e.OriginalSource as IInputElement);
            if (element == null)
            {
                return;
            }

            if (ApplicationCommands.Cut.CanExecute(e.Parameter, element))
            {
                ApplicationCommands.Cut.Execute(e.Parameter, element);
            }
        }

        /// <summary>
        /// Invoked whenever the <see cref="SolvitraCommands.Delete"/> command is executed on
        /// a textbox control.
        /// </summary>
        /// <param name="s">
        /// The object that the delegate is attached to.
        /// </param>
        /// <param name="e">
        /// The routed event arguments associated with the event.
        /// </param>
        private static void OnTextBoxDelete(Object s, ExecutedRoutedEventArgs e)
        {
            IInputElement element = (e.OriginalSource as IInputElement);
            if (element == null)
            {
                return;
            }

            if (ApplicationCommands.Delete.CanExecute(e.Parameter, element))
            {
                ApplicationCommands.Delete.Execute(e.Parameter, element);
            }
        }

        /// <summary>
        /// Invoked whenever the <see cref="SolvitraCommands.Paste"/> command is executed on
        /// a textbox control.
        /// </summary>
        /// <param name="s">
        /// The object that the delegate is attached to.
        /// </param>
        /// <param name="e">
        /// The routed event arguments associated with the event.
        /// </param>
        private static void OnTextBoxPaste(Object s, ExecutedRoutedEventArgs e)
        {
            IInputElement element = (e.OriginalSource as IInputElement);
            if (element == null)
            {
                return;
            }

            if (ApplicationCommands.Paste.CanExecute(e.Parameter, element))
            {
                ApplicationCommands.Paste.Execute(e.Parameter, element);
            }
        }

        /// <summary>
        /// Resolves any command instances that have been read without being assigned a routed
        /// command instance.
        /// </summary>
        /// <param name="definitions">
        /// A collection containing the definitions being added. This method determines
        /// which additions are now valid and can be added to the actual commands.
        /// </param>
        private static void ResolveAddedCommands(IEnumerable<CommandDefinition> definitions)
        {
            foreach (IUserCreatedCommandBarItem item in _addedCommandBarItems)
            {
                UserCreatedCommandInstance instanceItem = item as UserCreatedCommandInstance;
                // Instances that already have a command were resolved earlier and are left alone.
                if (instanceItem == null || instanceItem.Command != null)
                {
                    continue;
                }

                foreach (CommandDefinition def in definitions)
                {
                    // Matching is by command name only. The first definition with that name wins,
                    // and the item is then made visible through AddCommandBarItem.
                    if (String.Equals(def.Command.Name, instanceItem.CommandName))
                    {
                        instanceItem.SetCommand(def.Command);
                        AddCommandBarItem(instanceItem);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether a valid command bar item is being added to the command bar
        /// item collection.
        /// </summary>
        /// <param name="commandItem">
        /// The command bar item to validate.
        /// </param>
        /// <returns>
        /// True if the command bar item passes validation as being something that hasn't
        /// already been added to this command manager.
        /// </returns>
        private static bool ValidateCommandBarItem(CommandBarItem commandItem)
        {
            if (commandItem == null)
            {
                return false;
            }

            bool containsId = _commandBarItems
                .Where(i => i != null)
                .Where(i => i.Id == commandItem.Id)
                .Any();
            return !containsId;
        }

        /// <summary>
        /// Determines whether a valid command definition is being added to the command definition
        /// collection.
        /// </summary>
        /// <param name="definition">
        /// The command definition to validate.
        /// </param>
        /// <returns>
        /// True if the command definition passes validation as being something that hasn't
        /// already been added to this command manager.
        /// </returns>
        private static bool ValidateCommandDefinition(CommandDefinition definition)
        {
            if (definition == null || _commandDefinitions == null)
            {
                return false;
            }

            // Each duplicate flag is set once and never cleared. A single match rejects the
            // definition.
            bool duplicateGestureDetected = false;
            bool duplicateCommandDetected = false;
            IEqualityComparer<KeyGesture> gestureComparer = new KeyGestureComparer();
            foreach (CommandDefinition item in _commandDefinitions)
            {
                if (!duplicateCommandDetected && Object.ReferenceEquals(item.Command, definition.Command))
                {
                    duplicateCommandDetected = true;
                }

                KeyGesture gestureItr = item.KeyGesture;
                // Existing definitions without a gesture are skipped, so any number of definitions
                // can have no gesture.
                if (!duplicateGestureDetected && gestureItr != null)
                {
                    if (gestureComparer.Equals(definition.KeyGesture, gestureItr))
                    {
                        duplicateGestureDetected = true;
                    }
                }
            }

            return !duplicateGestureDetected && !duplicateCommandDetected;
        }
        #endregion Methods

        #region Structures
        /// <summary>
        /// Defines a structure that holds information about which sections of the application
        /// should revert back to their default state.
        /// </summary>
        private struct StateInfomation
        {
            #region Fields
            /// <summary>
            /// Holds the private field used by the <see cref="Data"/> property.
            /// </summary>
            private String _data;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="StateInfomation"/> structure.
            /// </summary>
            /// <param name="data">
            /// The data for this container.
            /// </param>
            public StateInfomation(String data)
            {
                _data = data;
            }
            #endregion Constructors

            #region Properties
            /// <summary>
            /// Gets the data for this container.
            /// </summary>
            public String Data
            {
                get { return _data; }
            }
            #endregion Properties
        }
        #endregion Structures

        /// <summary>
        /// Represents the top level project menu instance that can have additional commands
        /// added to it by the plugins what support the command manager.
        /// </summary>
        public sealed class ProjectTopLevelMenu : TopLevelMenu
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="ProjectTopLevelMenu"/> class.
            /// </summary>
            /// <param name="id">
            /// The id that has been assigned to this menu.
            /// </param>
            public ProjectTopLevelMenu(Guid id)
                : base(4, StringTable.TopLevelMenuProjectText, id)
            {
            }
            #endregion Constructors
        }

        /// <summary>
        /// Represents the top level view menu instance that can have additional commands
        /// added to it by the plugins what support the command manager.
        /// </summary>
        public sealed class ViewTopLevelMenu : TopLevelMenu
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="ViewTopLevelMenu"/> class.
            /// </summary>
            /// <param name="id">
            /// The id that has been assigned to this menu.
            /// </param>
            public ViewTopLevelMenu(Guid id)
                : base(3, StringTable.TopLevelMenuViewText, id)
            {
            }
            #endregion Constructors
        }

        /// <summary>
        /// Represents the top level actions menu instance that can have additional commands
        /// added to it by the plugins what support the command manager.
        /// </summary>
        private sealed class ActionsTopLevelMenu : TopLevelMenu
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="ActionsTopLevelMenu"/> class.
            /// </summary>
            /// <param name="id">
            /// The id that has been assigned to this menu.
            /// </param>
            public ActionsTopLevelMenu(Guid id)
                : base(2, StringTable.ActionsMenuText, id)
            {
            }
            #endregion Constructors
        }

        /// <summary>
        /// Represents a command instance that has user learnt command parameter.
        /// </summary>
        private class DynamicCommandInstance : CommandInstance, ICommandWithParameter
        {
            #region Fields
            /// <summary>
            /// The commmand parameter associated with this command instance.
            /// </summary>
            private object _commandParameter;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="DynamicCommandInstance" /> class.
            /// </summary>
            /// <param name="command">
            /// The command this instance represents.
            /// </param>
            /// <param name="priority">
            /// The priority of this instance compared to other commands.
            /// </param>
            /// <param name="startsGroup">
            /// A value indicating whether this instance should be displayed with a separater above it.
            /// </param>
            /// <param name="text">
            /// The text used by this instance when it is displayed.
            /// </param>
            /// <param name="id">
            /// The id that has been assigned to this command instance.
            /// </param>
            /// <param name="parentId">
            /// The id that has been assigned to the parent of this command instance.
            /// </param>
            /// <param name="commandParameter">
            /// The command parameter associated with this command instance.
            /// </param>
            public DynamicCommandInstance(
                SolvitraRoutedCommand command,
                ushort priority,
                bool startsGroup,
                String text,
                Guid id,
                Guid parentId,
                object commandParameter)
                : base(command, priority, startsGroup, text, id, parentId)
            {
                _commandParameter = commandParameter;
            }
            #endregion Constructors

            #region ICommandWithParameter Implementation
            /// <summary>
            /// Gets the parameter that gets passed into the associated command.
            /// </summary>
            public object CommandParameter
            {
                get
                {
                    return _commandParameter;
                }
            }
            #endregion ICommandWithParameter Implementation
        }

        /// <summary>
        /// Represents a command instance with a learnt user command parameter and an icon.
        /// </summary>
        private class DynamicCommandInstanceWithIcon : DynamicCommandInstance, ICommandWithIcon
        {
            #region Fields
            /// <summary>
            /// The icon associated with this command instance.
            /// </summary>
            private BitmapSource _icon;
            #endregion Fields

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="DynamicCommandInstanceWithIcon" /> class.
            /// </summary>
            /// <param name="command">
            /// The command this instance represents.
            /// </param>
            /// <param name="priority">
            /// The priority of this instance compared to other commands.
            /// </param>
            /// <param name="startsGroup">
            /// A value indicating whether this instance should be displayed with a separater above it.
            /// </param>
            /// <param name="text">
            /// The text used by this instance when it is displayed.
            /// </param>
            /// <param name="id">
            /// The id that has been assigned to this command instance.
            /// </param>
            /// <param name="parentId">
            /// The id that has been assigned to the parent of this command instance.
            /// </param>
            /// <param name="commandParameter">
            /// The command parameter associated with this command instance.
            /// </param>
            /// <param name="icon">
            /// The icon associated with this command instance.
            /// </param>
            public DynamicCommandInstanceWithIcon(
                SolvitraRoutedCommand command,
                ushort priority,
                bool startsGroup,
                String text,
                Guid id,
                Guid parentId,
                object commandParameter,
                BitmapSource icon)
                : base(command, priority, startsGroup, text, id, parentId, commandParameter)
            {
                _icon = icon;
            }
            #endregion Constructors

            #region ICommandWithIcon Implementation
            /// <summary>
            /// Gets the icon associated with this command.
            /// </summary>
            public BitmapSource Icon
            {
                get { return _icon; }
            }
            #endregion ICommandWithIcon Implementation
        }

        /// <summary>
        /// Represents a command instance with a learnt user command parameter and a moniker.
        /// </summary>
        private class DynamicCommandInstanceWithMoniker : DynamicCommandInstance, ICommandWithMoniker
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="DynamicCommandInstanceWithMoniker"/> class.
            /// </summary>
            /// <param name="command">
            /// The command this instance represents.
            /// </param>
            /// <param name="priority">
            /// The priority of this instance compared to other commands.
            /// </param>
            /// <param name="startsGroup">
            /// A value indicating whether this instance should be displayed with a separater above it.
            /// </param>
            /// <param name="text">
            /// The text used by this instance when it is displayed.
            /// </param>
            /// <param name="id">
            /// The id that has been assigned to this command instance.
            /// </param>
            /// <param name="parentId">
            /// The id that has been assigned to the parent of this command instance.
            /// </param>
            /// <param name="commandParameter">
            /// The command parameter associated with this command instance.
            /// </param>
            /// <param name="moniker">
            /// The moniker associated with this command instance.
            /// </param>
            public DynamicCommandInstanceWithMoniker(
                SolvitraRoutedCommand command,
                ushort priority,
                bool startsGroup,
                String text,
                Guid id,
                Guid parentId,
                object commandParameter,
                ImageMoniker moniker)
                : base(command, priority, startsGroup, text, id, parentId, commandParameter)
            {
                this.Moniker = moniker;
            }
            #endregion Constructors

            #region ICommandWithMoniker Implementation
            /// <summary>
            /// Gets the moniker associated with this command.
            /// </summary>
            public ImageMoniker Moniker { get; private set; }
            #endregion ICommandWithMoniker Implementation
        }

        /// <summary>
        /// Represents the top level edit menu instance that can have additional commands
        /// added to it by the plugins what support the command manager.
        /// </summary>
        private sealed class EditTopLevelMenu : TopLevelMenu
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="EditTopLevelMenu"/> class.
            /// </summary>
            /// <param name="id">
            /// The id that has been assigned to this menu.
            /// </param>
            public EditTopLevelMenu(Guid id)
                : base(1, StringTable.EditMenuText, id)
            {
            }
            #endregion Constructors
        }

        /// <summary>
        /// Represents the top level file menu instance that can have additional commands
        /// added to it by the plugins what support the command manager.
        /// </summary>
        private sealed class FileTopLevelMenu : TopLevelMenu
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="FileTopLevelMenu"/> class.
            /// </summary>
            /// <param name="id">
            /// The id that has been assigned to this menu.
            /// </param>
            public FileTopLevelMenu(Guid id)
                : base(0, StringTable.FileMenuText, id)
            {
            }
            #endregion Constructors
        }

        /// <summary>
        /// Represents the top level help menu instance that can have additional commands
        /// added to it by the plugins what support the command manager.
        /// </summary>
        private sealed class HelpTopLevelMenu : TopLevelMenu
        {
            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="HelpTopLevelMenu"/> class.
            /// </summary>
            /// <param name="id">
            /// The id that has been assigned to this menu.
            /// </param>
            public HelpTopLevelMenu(Guid id)
                : base(65535, StringTable.HelpMenuText, id)
            {
            }
            #endregion Constructors
        }

        /// <summary>
        /// Represents a dictionary of model item ids and their respective field modifications.
        /// </summary>
        private class ModificationContainer : Dictionary<Guid, ModificationFieldValue>
        {
        }

        /// <summary>
        /// Represents a dictionary of model item fields and their respective values.
        /// </summary>
        private class ModificationFieldValue : Dictionary<ModificationField, String>
        {
        }
    }
}
