/*
 * Lets a syntax tree node report where it sits in the source.
 */
namespace LORVIVIO.Base.Language
{
    public interface IAstNode
    {
        IPosition Position { get; }
    }
} // LORVIVIO.Base.Language namespace
