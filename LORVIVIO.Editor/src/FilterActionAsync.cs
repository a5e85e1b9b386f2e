using System.Collections.ObjectModel;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides a command action class that is setup to run when a the command is executed by a
    /// filter command.
    /// </summary>
    /// <typeparam name="T">
    /// The type the command parameter should be converted into.
    /// </typeparam>
    /// <typeparam name="TFilter">
    /// The type of the objects that can be contained in the filter.
    /// </typeparam>
    public abstract class FilterActionAsync<T, TFilter> :
        CommandActionAsync<T, MultiCommandParameter<TFilter>>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="FilterActionAsync{T, TFilter}"/> class using the specified resolver.
        /// </summary>
        /// <param name="resolver">
        /// The method that is used to convert a command data object into the type this
        /// action is associated with.
        /// </param>
        protected FilterActionAsync(ParameterResolverDelegate<T> resolver)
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
        internal override CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            // The definition only returns the command it was given; all filter behaviour comes
            // from FilterCommand.
            Definition result = new Definition(command);
            // Items are requested with the new definition before any are assigned, so GetItems can
            // work with the definition they will belong to.
            ObservableCollection<IMultiCommandItem> items = this.GetItems(result);
            // A null result leaves whatever Items the definition already holds.
            if (items != null)
            {
                result.Items = items;
            }

            return result;
        }

        /// <summary>
        /// Returns the items that should be initially contained in the chain of filters.
        /// </summary>
        /// <param name="definition">
        /// The definition that will use the returned items.
        /// </param>
        /// <returns>
        /// The filters to add to the filter action in their default folder states.
        /// </returns>
        protected virtual ObservableCollection<IMultiCommandItem> GetItems(MultiCommand definition)
        {
            // By default no initial filter items are supplied.
            return null;
        }
        #endregion

        /// <summary>
        /// This private type exists so the action can hand out a FilterCommand bound to its own
        /// command.
        /// </summary>
        private class Definition : FilterCommand
        {
            private SolvitraRoutedCommand _command;

            /// <summary>
            /// Initializes a new instance of the class</summary>
            /// <param name="command">
            /// The command the new command definition should represent.
            /// </param>
            public Definition(SolvitraRoutedCommand command)
            {
                this._command = command;
            }

            /// <summary>
            /// Gets the command this definition represents.
            /// </summary>
            public override SolvitraRoutedCommand Command
            {
                get { return this._command; }
            }
        }
    } // LORVIVIO.Editor.FilterActionAsync{T, TFilter} {Class}
} // LORVIVIO.Editor {Namespace}
