using System;
using System.Windows;

namespace LORVIVIO.Editor
{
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
    public abstract class TypedButtonAction<TView, TViewModel> : ButtonAction<Object>
        where TView : FrameworkElement
        where TViewModel : class
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="TypedButtonAction{TView, TViewModel}"/> class.
        /// </summary>
        protected TypedButtonAction()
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
            // Throws ArgumentException when CurrentSender is null or not a TView.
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
            // Returns null when the DataContext is not a TViewModel; the sender check above still
            // throws first.
            get { return this.TypedCurrentSender.DataContext as TViewModel; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden, checks to see if the command can execute.
        /// </summary>
        protected virtual Boolean CanExecute()
        {
            // Returns true unless overridden, so the command is enabled by default.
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
            // The parameter is always null, because the constructor's resolver maps all command
            // data to null. It is ignored here, and subclasses implement the parameterless forms
            // instead.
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
    } // LORVIVIO.Editor.TypedButtonAction{TView, TViewModel} {Class}
} // LORVIVIO.Editor {Namespace}
