using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Represents a command that has been bound to an action.
    /// </summary>
    public class CommandActionBinding
    {
        #region Properties
        /// <summary>
        /// Gets the action associated with the command.
        /// </summary>
        public ICommandAction Action
        {
            get;
        }

        /// <summary>
        /// Gets the command that is bound to the action.
        /// </summary>
        public SolvitraRoutedCommand Command
        {
            get;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActionBinding"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the command.
        /// </param>
        /// <param name="category">
        /// The category this command belongs to.
        /// </param>
        /// <param name="description">
        /// The description used for the tooltip in menus and dialogs.
        /// </param>
        /// <param name="icon">
        /// The source for the icon for the command.
        /// </param>
        /// <param name="action">
        /// The action this command belongs to.
        /// </param>
        /// <param name="inputGestures">
        /// A value that indicates what keyboard input associated with this command.
        /// </param>
        public CommandActionBinding(
            string name,
            string category,
            string description,
            BitmapSource icon,
            ICommandAction action,
            params InputGesture[] inputGestures)
        {
            // The command's owner type is always CommandActionBinding, whatever class declares the
            // static property holding this binding.
            this.Command = new SolvitraRoutedCommand(
                name,
                typeof(CommandActionBinding),
                new InputGestureCollection(inputGestures),
                category,
                description,
                icon);
            // Action is not checked for null here; Bind calls straight into it.
            this.Action = action;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActionBinding"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the command.
        /// </param>
        /// <param name="category">
        /// The category this command belongs to.
        /// </param>
        /// <param name="description">
        /// The description used for the tooltip in menus and dialogs.
        /// </param>
        /// <param name="action">
        /// The action this command belongs to.
        /// </param>
        /// <param name="inputGestures">
        /// A value that indicates what keyboard input associated with this command.
        /// </param>
        public CommandActionBinding(
            string name,
            string category,
            string description,
            ICommandAction action,
            params InputGesture[] inputGestures)
        {
            this.Command = new SolvitraRoutedCommand(
                name,
                typeof(CommandActionBinding),
                new InputGestureCollection(inputGestures),
                category,
                description);
            this.Action = action;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Binds the command with the given action on the UI element.
        /// </summary>
        /// <param name="element">
        /// The element to bind the command on.
        /// </param>
        public void Bind(UIElement element)
        {
            // Each call adds another binding on the given element, so calling it twice on the same
            // element binds the command twice.
            this.Action.AddBinding(this.Command, element);
        }

        /// <summary>
        /// Gets the command action binding for the specified type.
        /// </summary>
        /// <param name="targetType">
        /// The type to get the command for.
        /// </param>
        /// <returns>
        /// The command action bindings for the specified type.
        /// </returns>
        public static IEnumerable<CommandActionBinding> GetCommandActionBindings(Type targetType)
        {
            // Collects every public static property typed exactly as CommandActionBinding;
            // properties of a derived type are not matched because the comparison is by equality.
            List<CommandActionBinding> commands = new List<CommandActionBinding>();
            PropertyInfo[] propertyInfos = targetType.GetProperties(BindingFlags.Public | BindingFlags.Static);
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                if (propertyInfo.PropertyType == typeof(CommandActionBinding))
                {
                    // Static properties are read with a null target. A property whose getter
                    // returns null adds a null entry to the result.
                    commands.Add(propertyInfo.GetValue(null) as CommandActionBinding);
                }
            }

            // Returns an empty list, not null, when the type declares no matching properties.
            return commands;
        }
        #endregion
    } // LORVIVIO.TechArt.UI.CommandActionBinding {Class}
} // LORVIVIO.TechArt.UI {Namespace}
