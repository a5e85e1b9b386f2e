/*
 * Gives a read-only view of an Int32Data: the constructor locks the instance it receives and keeps
 * it, Value reads through the IInt32Data getter, and ToEditable returns a separate DeepCopy for
 * further edits.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
#region Read Only Class

    public class ReadOnlyInt32Data : ReadOnlyData, IInt32Data
    {

        #region Constructor

        public ReadOnlyInt32Data(Int32Data int32Data)
            : base(int32Data)
        {
            // Locks the caller's instance itself, not a copy.
            int32Data.Lock();
            this.Int32Data = int32Data;
        }

        #endregion // Constructor

        private Int32Data Int32Data { get; }

        #region Value Getter

        public int Value
        {
            get
            {
                return ((IInt32Data)Int32Data).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        public Int32Data ToEditable()
        {
            return this.Int32Data.DeepCopy();
        }

        #endregion // ToEditable Method
    }

#endregion // Read Only Class

} // LORVIVIO.TechArt.Data.Generic namespace
