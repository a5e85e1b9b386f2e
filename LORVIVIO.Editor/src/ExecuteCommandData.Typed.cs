using System.Windows;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines the data that gets passed to a command bindings execute handler as its only
    /// argument.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the parameter that was pass into the bindings execute command.
    /// </typeparam>
    public class ExecuteCommandData<T> : ExecuteCommandData
    {
        #region Fields
        /// <summary>
        /// Set by the binding after construction, from whether the routed event's raw parameter was
        /// null. When true, Parameter was resolved from the key gesture rather than passed in.
        /// </summary>
        private bool _originalParameterWasNull;

        private T _parameter;
        #endregion

        #region Constructors
        /// <summary>
        /// The parameter is fixed here and has no setter, so every handler sees the single value
        /// the binding resolved.
        /// </summary>
        internal ExecuteCommandData(System.Windows.Input.ICommand command, T parameter)
            : base(command)
        {
            _parameter = parameter;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether or not the original parameter that was passed to the
        /// execute event was actually null or whether the system resolved a parameter from the
        /// key gesture.
        /// </summary>
        public bool OriginalParameterWasNull
        {
            get { return _originalParameterWasNull; }
            internal set { _originalParameterWasNull = value; }
        }

        /// <summary>
        /// Gets the value that was passed into the execute command as the parameter.
        /// </summary>
        public T Parameter
        {
            get { return _parameter; }
        }
        #endregion
    }
}
