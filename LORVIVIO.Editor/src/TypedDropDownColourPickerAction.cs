using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a presenter action with an underlying view model that uses the colour
    /// picker as its custom ui element.
    /// </summary>
    /// <typeparam name="TView">Type of object that this action will operate on.</typeparam>
    /// <typeparam name="TViewModel">Type of the viewmodel for the view</typeparam>
    public abstract class TypedDropDownColourPickerAction<TView, TViewModel> : DropDownColourPickerAction<object>
        where TView : FrameworkElement
        where TViewModel : class
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="TypedDropDownColourPickerAction{TView, TViewModel}"/> class.
        /// </summary>
        protected TypedDropDownColourPickerAction()
            : base(new ParameterResolverDelegate<object>(_ => null))
        {
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the current sender asserted as the given type.
        /// </summary>
        protected TView TypedCurrentSender
        {
            get
            {
                // Throws rather than returning null so derived code can assume a sender of the
                // right type.
                TView sender = CurrentSender as TView;
                if (sender == null)
                {
                    throw new ArgumentException("Invalid type for the actions CurrentSender.", "CurrentSender");
                }

                return sender;
            }
        }

        /// <summary>
        /// Gets the datacontext for the current sender.
        /// </summary>
        protected TViewModel TypedDataContext
        {
            // Null when the data context is not a TViewModel; callers must check.
            get { return TypedCurrentSender.DataContext as TViewModel; }
        }
        #endregion // Properties

        #region Public Methods
        /// <summary>
        /// Defines the method that determines whether the command can execute in
        /// its current state.
        /// </summary>
        /// <param name="o">The object that is passed to the action as a parameter
        /// by the current sender object.</param>
        /// <returns>true if this command can be executed; otherwise, false.</returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "Action binding means that the sender could be null.")]
        public sealed override bool CanExecute(object o)
        {
            return this.CanExecute();
        }

        /// <summary>
        /// The method that should be overrided in deriving classes to be invoked when this
        /// action is executed.
        /// </summary>
        /// <param name="o">The parameter passed to this action when performed.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "Action binding means that the sender could be null.")]
        public sealed override void Execute(object o)
        {
            this.Execute();
        }
        #endregion // Public Methods

        #region Methods
        /// <summary>
        /// When implemented in a derived class, defines the method that determines whether the command
        /// can execute in its current state.
        /// Overrides should be used to add custom functionality to the check as to whether an
        /// operation can be performed.
        /// </summary>
        /// <returns>true if this command can be executed; otherwise, false.</returns>
        protected virtual bool CanExecute()
        {
            return true;
        }

        /// <summary>
        /// When implemented in a derived class, the method we want to invoke when this
        /// action is executed. All actions that inherit from this class need to override
        /// this.
        /// </summary>
        protected abstract void Execute();
        #endregion // Methods
    } // TypedDropDownColourPickerAction
}
