namespace LORVIVIO.Editor
{
    using System;
    using System.Windows;

    /// <summary>
    /// Provides a generic version of a command action object that is setup to run when a the
    /// command is executed by a combo button.
    /// </summary>
    /// <typeparam name="TView">
    /// The type of the view the command should be associated with.
    /// </typeparam>
    /// <typeparam name="TViewModel">
    /// The type of the view model the command should be associated with.
    /// </typeparam>
    /// <typeparam name="TItem">
    /// The type of the parameter that should be passed to the command.
    /// </typeparam>
    public abstract class TypedComboAction<TView, TViewModel, TItem> :
        ComboAction<Object, TItem>
            where TView : FrameworkElement
            where TViewModel : class
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TypedComboAction{TView, TViewModel, TItem}"/> class.
        /// </summary>
        protected TypedComboAction()
            : base(new ParameterResolverDelegate<Object>(data => null))
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the current sender as the view type.
        /// </summary>
        protected TView TypedCurrentSender
        {
            // This throws rather than returning null, so a combo hosted in a view of another type
            // fails on first use.
            get
            {
                TView sender = this.CurrentSender as TView;
                if (sender == null)
                {
                    throw new ArgumentException(
                        "Invalid type for the actions CurrentSender.", "CurrentSender");
                }

                return sender;
            }
        }

        /// <summary>
        /// Gets the data context of the current sender as the view model type.
        /// </summary>
        protected TViewModel TypedDataContext
        {
            // This can be null even when the sender is valid, if its DataContext is of another
            // type.
            get { return this.TypedCurrentSender.DataContext as TViewModel; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks to see if the command can execute.
        /// </summary>
        public sealed override Boolean CanExecute(
            Object o, MultiCommandParameter<TItem> selectedItem)
        {
            // The first argument comes from a resolver that returns null for every input, so only
            // the combo selection is passed on. Sealing keeps subclasses on the single-parameter
            // overloads.
            return CanExecute(selectedItem);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public sealed override void Execute(
            Object o, MultiCommandParameter<TItem> selectedItem)
        {
            Execute(selectedItem);
        }

        /// <summary>
        /// When overridden, checks to see if the command can execute.
        /// </summary>
        /// <param name="selectedItem">
        /// The item that the selection was changed to in the combo box.
        /// </param>
        /// <returns>
        /// True if the command can execute, false otherwise.
        /// </returns>
        protected virtual Boolean CanExecute(MultiCommandParameter<TItem> selectedItem)
        {
            // The combo stays enabled for every selection unless a subclass overrides this.
            return true;
        }

        /// <summary>
        /// When overriden defines the behaviour when the command is executed.
        /// </summary>
        /// <param name="selectedItem">
        /// The items selected in the command menu. This can contain either a list of
        /// SolvitraCommandMenuItem or MultiCommandParameter objects.
        /// </param>
        protected abstract void Execute(MultiCommandParameter<TItem> selectedItem);
        #endregion
    } // LORVIVIO.Editor.TypedComboAction{TView, TViewModel, TItem} {Class}
} // LORVIVIO.Editor {Namespace}
