using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// An entity of a type file that loads itself from, and saves itself to, an ASCII tokenizer.
    /// </summary>
    public interface IEntity
    {
        bool LoadAscii(AsciiTokenizer tokenizer);

        bool SaveAscii(AsciiTokenizer tokenizer);
    }
} // LORVIVIO.Rage.Entity namespace
