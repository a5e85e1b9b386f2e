using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents the data used when an application command wants the ability to execute.
    /// </summary>
    public class CanExecuteCommandData<T> : CanExecuteCommandData
    {
        #region Fields
        /// <summary>
        /// Private field for the <see cref="OriginalParameterWasNull"/> property.
        /// </summary>
        private bool _originalParameterWasNull;

        /// <summary>
        /// Private field for the <see cref="Parameter"/> property.
        /// </summary>
        private T _parameter;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="CanExecuteCommandData{T}"/> class.
        /// </summary>
        /// <param name="command">
        /// The command associated with the execution.
        /// </param>
        /// <param name="parameter">
        /// The parameter associated with the execution.
        /// </param>
        internal CanExecuteCommandData(ICommand command, T parameter)
            : base(command)
        {
            // OriginalParameterWasNull is not set here. It stays false until code in this assembly
            // sets it.
            this._parameter = parameter;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the original parameter object reference was null.
        /// </summary>
        public bool OriginalParameterWasNull
        {
            get { return this._originalParameterWasNull; }
            // Only this assembly can set the flag, so it records how the parameter was resolved
            // rather than anything a handler chooses.
            internal set { this._originalParameterWasNull = value; }
        }

        /// <summary>
        /// Gets the parameter this command data instance represents.
        /// </summary>
        public T Parameter
        {
            // The parameter is fixed at construction and cannot be replaced.
            get { return this._parameter; }
        }
        #endregion
    } // LORVIVIO.Editor.CanExecuteCommandData{T} {Class}
} // LORVIVIO.Editor {Namespace}
