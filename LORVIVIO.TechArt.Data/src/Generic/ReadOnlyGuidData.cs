/*
 * Presents a GuidData as a read-only IGuidData. The constructor locks the source, Value reads
 * through the source's interface getter, and ToEditable returns a deep copy.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
#region Read Only Class

    /// <summary>
    /// Read-only view over an GuidData; the source is locked on construction.
    /// </summary>
    public class ReadOnlyGuidData : ReadOnlyData, IGuidData
    {

        #region Constructor

        public ReadOnlyGuidData(GuidData int32Data)
            : base(int32Data)
        {
            // The source is locked here, so setting its Value through any reference throws
            // ObjectLockedException.
            int32Data.Lock();
            this.GuidData = int32Data;
        }

        #endregion // Constructor

        private GuidData GuidData { get; }

        #region Value Getter

        public System.Guid Value
        {
            get
            {
                return ((IGuidData)GuidData).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        public GuidData ToEditable()
        {
            // The copy is a new instance, separate from the locked source.
            return this.GuidData.DeepCopy();
        }

        #endregion // ToEditable Method
    }

#endregion // Read Only Class

} // LORVIVIO.TechArt.Data.Generic namespace
