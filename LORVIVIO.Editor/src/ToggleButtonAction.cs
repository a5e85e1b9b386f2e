namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides a command action class that is setup to run when a the command is executed by a
    /// toggle button.
    /// </summary>
    /// <typeparam name="T">
    /// The type the command parameter should be converted into.
    /// </typeparam>
    /// <typeparam name="TSecondary">
    /// The secondary type the command parameter should be converted into.
    /// </typeparam>
    public abstract class ToggleButtonAction<T, TSecondary> : CommandAction<T, TSecondary>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleButtonAction{T, TSecondary}"/>
        /// class.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider to use to get any required services from.
        /// </param>
        protected ToggleButtonAction(ICommandServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleButtonAction{T, TSecondary}"/>
        /// class using the specified resolver.
        /// </summary>
        /// <param name="resolver">
        /// The method that is used to convert a command data object into the type this action
        /// is associated with.
        /// </param>
        protected ToggleButtonAction(ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden this returns the command definition exposing the command in a way
        /// that can be used when populating UI elements such as menus.
        /// </summary>
        /// <param name="command">
        /// The command that the new definition instance should expose.
        /// </param>
        /// <returns>
        /// The new command definition instance.
        /// </returns>
        protected override CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            // Toggle actions get a toggle definition, untoggled at first, which the toolbars and
            // menus show as a toggle button and which keeps the toggled state. The constructors
            // take either a service provider or an explicit resolver that turns command data into
            // T.
            return new ToggleButtonCommand(command, false);
        }
        #endregion
    } // LORVIVIO.Editor.ToggleButtonAction{T, TSecondary} {Class}
} // LORVIVIO.Editor {Namespace}
