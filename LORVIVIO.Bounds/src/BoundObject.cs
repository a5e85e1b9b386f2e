using System.IO;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Base class for all bound objects
    /// </summary>
    public class BoundObject
    {
        #region Save Methods

        /// <summary>
        /// Saves this bound object to disk
        /// </summary>
        public void Save(string pathname)
        {
            // Creates or overwrites the file, and the using block flushes and closes it after the
            // virtual Save writes.
            using (StreamWriter writer = new StreamWriter(File.Create(pathname)))
            {
                this.Save(writer);
            }
        }

        /// <summary>
        /// Saves this bound object to disk
        /// </summary>
        public virtual void Save(StreamWriter streamWriter)
        {
        }

        #endregion Save Methods
    }

} // namespace LORVIVIO.Bounds
