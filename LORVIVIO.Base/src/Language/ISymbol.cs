namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// The name is the lookup key used by scopes and symbol tables.
    /// </summary>
    public interface ISymbol
    {
        // Symbol name.
        string Name { get; }
    }

} // LORVIVIO.Base.Language namespace
