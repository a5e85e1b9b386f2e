namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// Resolve returns null on failure, so callers presumably walk Parent until the root, whose
    /// Parent is null.
    /// </summary>
    public interface IScope<SYMBOL, TYPEENUM>
        where SYMBOL : ISymbol<TYPEENUM>
    {
        /// <summary>
        /// Name of this scope (for debugging).
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Scope's parent scope.
        /// </summary>
        IScope<SYMBOL, TYPEENUM> Parent { get; }

        /// <summary>
        /// Define a symbol in this scope.
        /// </summary>
        /// <param name="sym">Symbol to define.</param>
        void Define(SYMBOL sym);

        /// <summary>
        /// Return the symbol by name, or null if unable to resolve.
        /// </summary>
        /// <param name="name">Symbol name to resolve.</param>
        /// <returns>Symbol if found, otherwise null.</returns>
        SYMBOL Resolve(string name);
    } // IScope<SYMBOL> interface

} // LORVIVIO.Base.Language namespace
