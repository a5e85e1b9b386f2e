namespace LORVIVIO.Rage
{
    /// <summary>
    /// A whole data file's content (such as a mesh) that a serialiser reads or writes.
    /// </summary>
    public interface IData
    {
    }
} // LORVIVIO.Rage namespace
