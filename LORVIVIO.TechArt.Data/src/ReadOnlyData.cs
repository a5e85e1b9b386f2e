namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Base class of the read-only views over data value classes.
    /// </summary>
    public abstract class ReadOnlyData :
        ReadOnlyDataObject,
        IData
    {
        protected ReadOnlyData(Data data)
            : base(data)
        {
        }
    }
}
