/*
 * Stores one value per symbol, with add, remove, lookup and a defined check; symbols must
 * implement ISymbol.
 */
namespace LORVIVIO.Base.Language
{
    public interface ISymbolTable<SYMBOL>
        where SYMBOL : ISymbol
    {
        void Add(SYMBOL sym, object value);
        void Remove(SYMBOL sym);
        object Lookup(SYMBOL sym);
        bool IsDefined(SYMBOL sym);
    }

} // LORVIVIO.Base.Language namespace
