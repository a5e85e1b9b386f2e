/*
 * Declares two string-to-string methods; Detokenize's flag defaults to false.
 */
namespace LORVIVIO.TechArt.Interfaces
{
    public interface IReadOnlyTokenizer
    {
        string Detokenize(string input, bool allowExcessTokens = false);

        string Tokenize(string input);
    }
}
