namespace LORVIVIO.Editor
{
    /// <summary>
    /// The result of an operation that can fail: a value together with whether the operation
    /// succeeded. On failure the value describes the failure.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public struct TryResult<T>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="TryResult{T}"/> structure.
        /// </summary>
        /// <param name="value">The value produced.</param>
        /// <param name="success">A value indicating whether the operation succeeded.</param>
        public TryResult(T value, bool success)
        {
            this.Value = value;
            this.Success = success;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the operation succeeded.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets the value produced by the operation.
        /// </summary>
        public T Value { get; }
        #endregion
    } // LORVIVIO.Editor.TryResult{T} {Struct}
} // LORVIVIO.Editor {Namespace}
