namespace LORVIVIO.GraphML
{
    /// <summary>
    /// GraphML object read from GraphML XML.
    /// </summary>
    public interface ISerialisable
    {
    }

} // LORVIVIO.GraphML namespace
