using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides a base for a command action that looks and behaves like a toggle button.
    /// </summary>
    /// <typeparam name="T">
    /// The parameter type for the command action that is being defined.
    /// </typeparam>
    public abstract class ToggleButtonAction<T> : CommandAction<T>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ToggleButtonAction{T}"/> class.
        /// </summary>
        /// <param name="resolver">
        /// A delegate that knows how to resolve the type of this action from the passed key
        /// gesture.
        /// </param>
        protected ToggleButtonAction(ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether or not this toggle button is currently toggled.
        /// </summary>
        protected bool IsToggled
        {
            get
            {
                // Valid only for the ToggleButtonCommand created by CreateDefinition. Any other
                // definition, or a missing one, throws NotSupportedException.
                if (this.CurrentDefinition is ToggleButtonCommand def)
                {
                    return def.IsToggled;
                }
                else
                {
                    throw new NotSupportedException(
                        "Only valid for actions that have been setup to use Toggle Definitions.");
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates the properly defined command definition for this action.
        /// </summary>
        /// <param name="command">
        /// The command that has been chosen for this action.
        /// </param>
        /// <returns>
        /// The command definition which encapsulates this action.
        /// </returns>
        protected override CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            // The state passes through the constructor, so it raises no IsToggled notification and
            // does not call OnIsToggledChanged.
            bool initialState = GetInitialToggleState(command);
            ToggleButtonCommand definition = new ToggleButtonCommand(command, initialState);
            // Assigned after construction. A null icon keeps the base icon in both states.
            definition.ToggledIcon = GetToggledIcon(command);
            return definition;
        }

        /// <summary>
        /// Gets the initial toggle state for the definition.
        /// </summary>
        /// <param name="command">
        /// The command that has been chosen for this action.
        /// </param>
        /// <returns>
        /// A value that indicates whether the button is toggled initially.
        /// </returns>
        protected virtual bool GetInitialToggleState(SolvitraRoutedCommand command)
        {
            // Off unless overridden.
            return false;
        }

        /// <summary>
        /// Gets the bitmap that is for the toggled icon for this command.
        /// </summary>
        /// <param name="command">
        /// The command that has been chosen for this action.
        /// </param>
        /// <returns>
        /// The icon that should be used when the button is toggled.
        /// </returns>
        protected virtual BitmapSource GetToggledIcon(SolvitraRoutedCommand command)
        {
            // Null unless overridden, so the toggled and untoggled states share one icon.
            return null;
        }
        #endregion
    }
}
