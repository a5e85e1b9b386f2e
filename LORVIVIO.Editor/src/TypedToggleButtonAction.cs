namespace LORVIVIO.Editor
{
    using System;
    using System.Windows;

    /// <summary>
    /// Provides a generic version of a command action object that is setup to run when a the
    /// command is executed by a toggle button.
    /// </summary>
    /// <typeparam name="TView">
    /// The type of the view the command should be associated with.
    /// </typeparam>
    /// <typeparam name="TViewModel">
    /// The type of the view model the command should be associated with.
    /// </typeparam>
    public abstract class TypedToggleButtonAction<TView, TViewModel> :
        ToggleButtonAction<object>
            where TView : FrameworkElement
            where TViewModel : class
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TypedToggleButtonAction{TView, TViewModel}"/> class.
        /// </summary>
        protected TypedToggleButtonAction()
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
            // Throws ArgumentException, naming CurrentSender, when the sender is null or not a
            // TView.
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
            // Returns null when the DataContext is unset or is not a TViewModel.
            get { return this.TypedCurrentSender.DataContext as TViewModel; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden, checks to see if the command can execute.
        /// </summary>
        /// <returns>
        /// True if the command can be executed, false otherwise.
        /// </returns>
        protected virtual Boolean CanExecute()
        {
            // Returns true unless overridden.
            return true;
        }

        /// <summary>
        /// When overriden defines the behaviour when the command is executed.
        /// </summary>
        protected abstract void Execute();

        /// <summary>
        /// Checks to see if the command can execute.
        /// </summary>
        public sealed override Boolean CanExecute(Object o)
        {
            // The argument o is always null, because of the resolver passed in the constructor.
            // Both overrides discard it and forward to the parameterless forms, which subclasses
            // implement.
            return CanExecute();
        }

        /// <summary>
        /// When overriden defines the behaviour when the command is executed.
        /// </summary>
        public sealed override void Execute(Object o)
        {
            Execute();
        }
        #endregion
    } // LORVIVIO.Editor.TypedToggleButtonAction{TView, TViewModel} {Class}
} // LORVIVIO.Editor {Namespace}
