namespace LORVIVIO.Editor
{
    using System;
    using System.Windows;
    using SharedCommands;

    /// <summary>
    /// Provides a generic version of a command action object that is setup to run when a the
    /// command is executed by a button.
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
    public abstract class TypedButtonAction<TView, TViewModel, TItem> :
        ButtonAction<object, TItem>
            where TView : FrameworkElement
            where TViewModel : class
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TypedButtonAction{TView, TViewModel, TItem}"/> class.
        /// </summary>
        protected TypedButtonAction()
            : base(new ParameterResolverDelegate<object>(data => null))
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the current sender as the view type.
        /// </summary>
        protected TView TypedCurrentSender
        {
            // This is valid only while an action runs for a sender. It throws ArgumentException
            // when CurrentSender is null or not a TView, so callers need no null check.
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
            // This throws like TypedCurrentSender when the sender is wrong. It returns null when
            // the sender's DataContext is not a TViewModel.
            get { return this.TypedCurrentSender.DataContext as TViewModel; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks to see if the command can execute.
        /// </summary>
        public sealed override bool CanExecute(object o, TItem parameter)
        {
            // The first argument is dropped because the constructor's resolver yields null for
            // every input. The override is sealed so subclasses implement only the single-argument
            // forms.
            return CanExecute(parameter);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public sealed override void Execute(object o, TItem parameter)
        {
            Execute(parameter);
        }

        /// <summary>
        /// When overridden, checks to see if the command can execute.
        /// </summary>
        /// <param name="parameter">
        /// The parameter to use in determining if the command can execute.
        /// </param>
        /// <returns>
        /// True if the command can be executed, false otherwise.
        /// </returns>
        protected virtual bool CanExecute(TItem parameter)
        {
            // The command is enabled for every item unless a subclass overrides this.
            return true;
        }

        /// <summary>
        /// When overriden defines the behaviour when the command is executed.
        /// </summary>
        /// <param name="parameter">
        /// The items selected in the command menu. This can contain either a
        /// list of SolvitraCommandMenuItem or MultiCommandParameter objects.
        /// </param>
        protected abstract void Execute(TItem parameter);
        #endregion
    } // LORVIVIO.Editor.TypedButtonAction{TView, TViewModel, TItem} {Class}
} // LORVIVIO.Editor {Namespace}
