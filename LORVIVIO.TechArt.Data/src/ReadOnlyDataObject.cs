using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data
{
    /// <summary>
    /// Base class of the read-only views over data objects. Derived views lock the object they
    /// wrap, so the view never changes.
    /// </summary>
    public abstract class ReadOnlyDataObject :
        IHashable128Bit
    {
        private DataObject DataObject { get; }

        protected ReadOnlyDataObject(DataObject dataObject)
        {
            this.DataObject = dataObject;
        }

        public Hash128 GetHashCode128Bit(int blockSize = 1024 * 512)
        {
            return this.DataObject.GetHashCode128Bit(blockSize);
        }
    }
}
