/*
 * Receives syntax errors and warnings, both described by the same ISyntaxError type.
 */
namespace LORVIVIO.Base.Language
{
    public interface IErrorHandler
    {
        void SyntaxError(ISyntaxError syntaxError);
        void SyntaxWarning(ISyntaxError syntaxWarning);
    }

} // LORVIVIO.Base.Language namespace
