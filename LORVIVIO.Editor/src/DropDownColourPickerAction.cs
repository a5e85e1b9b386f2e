using System;
using System.Windows.Media;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a presenter action with an underlying view model that uses the colour
    /// picker as its custom ui element.
    /// </summary>
    public abstract class DropDownColourPickerAction<T, TSecondary> : CommandAction<T, TSecondary>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownColourPickerAction{T, TSecondary}"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider used to provide the command service.</param>
        protected DropDownColourPickerAction(ICommandServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownColourPickerAction{T, TSecondary}"/> class.
        /// </summary>
        /// <param name="resolver">A resolver delegate that provides a way to get the action parameter after the action has been ran.</param>
        protected DropDownColourPickerAction(ParameterResolverDelegate<T> resolver)
           : base(resolver)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the currently selected colour.
        /// </summary>
        public Color Color
        {
            get
            {
                ICommandWithColor withColor = CurrentDefinition as ICommandWithColor;
                if (withColor != null)
                {
                    return withColor.Color;
                }

                throw new NotSupportedException(
                    "Only valid for actions that have been set up to use color definitions.");
            }

            set
            {
                ICommandWithColor withColor = CurrentDefinition as ICommandWithColor;
                if (withColor != null)
                {
                    withColor.Color = value;
                    return;
                }

                throw new NotSupportedException(
                    "Only valid for actions that have been set up to use color definitions.");
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns command definition that should be used for this action.
        /// </summary>
        /// <param name="command">Solvitra routed command object.</param>
        /// <returns>New instance of <see cref="CommandDefinition"/>.</returns>
        protected override CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            // The initial colour is fetched per definition, so an override of GetInitialColor can
            // depend on the command.
            Color initialColor = GetInitialColor(command);
            return new DropDownColourPickerCommand(command, initialColor);
        }

        /// <summary>
        /// Returns the initial color to show. By default this is black. Overrides should be used to give this a
        /// different color by default.
        /// </summary>
        /// <param name="command">Underlying solvitra command to this action.</param>
        /// <returns>Color that should be used by default.</returns>
        protected virtual Color GetInitialColor(SolvitraRoutedCommand command)
        {
            return Colors.Black;
        }
        #endregion
    }
    /// <summary>
    /// Represents a presenter action with an underlying view model that uses the colour
    /// picker as its custom ui element.
    /// </summary>
    public abstract class DropDownColourPickerAction<T> : CommandAction<T>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownColourPickerAction{T}"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider used to provide the command service.</param>
        protected DropDownColourPickerAction(ICommandServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownColourPickerAction{T}"/> class.
        /// </summary>
        /// <param name="resolver">A resolver delegate that provides a way to get the action parameter after the action has been ran.</param>
        protected DropDownColourPickerAction(ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the currently selected colour.
        /// </summary>
        public Color Color
        {
            // Valid only when the current definition implements ICommandWithColor, which
            // CreateDefinition's DropDownColourPickerCommand does; otherwise both accessors throw.
            get
            {
                var withColor = CurrentDefinition as ICommandWithColor;
                if (withColor != null)
                {
                    return withColor.Color;
                }

                throw new NotSupportedException(
                    "Only valid for actions that have been set up to use color definitions.");
            }
            set
            {
                var withColor = CurrentDefinition as ICommandWithColor;
                if (withColor != null)
                {
                    withColor.Color = value;
                }
                else
                {
                    throw new NotSupportedException(
                        "Only valid for actions that have been set up to use color definitions.");
                }
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Returns command definition that should be used for this action.
        /// </summary>
        /// <param name="command">Solvitra routed command object.</param>
        /// <returns>New instance of <see cref="CommandDefinition"/>.</returns>
        protected override CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            // The initial colour is fetched per definition, so an override of GetInitialColor can
            // depend on the command.
            Color initialColor = GetInitialColor(command);
            return new DropDownColourPickerCommand(command, initialColor);
        }

        /// <summary>
        /// Returns the initial color to show. By default this is black. Overrides should be used to give this a
        /// different color by default.
        /// </summary>
        /// <param name="command">Underlying solvitra command to this action.</param>
        /// <returns>Color that should be used by default.</returns>
        protected virtual Color GetInitialColor(SolvitraRoutedCommand command)
        {
            return Colors.Black;
        }
        #endregion
    }
}
