using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Read access to a data value; both the editable data classes and their read-only views
    /// implement it.
    /// </summary>
    public interface IData :
        IHashable128Bit
    {
    }
}
