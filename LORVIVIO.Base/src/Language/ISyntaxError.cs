/*
 * Describes one syntax error: the offending source line, symbol, position and message text.
 */
namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// ISyntaxError class interface.
    /// </summary>
    public interface ISyntaxError
    {
        string InputLine { get; }
        ISymbol Symbol { get; }
        IPosition Position { get; }
        string Message { get; }
    }
}
