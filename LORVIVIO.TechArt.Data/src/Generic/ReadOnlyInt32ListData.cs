/*
 * Gives a read-only view of an Int32ListData: the constructor locks the instance it receives and
 * keeps it, Value and Count read through the IInt32ListData view rather than the editable list,
 * and ToEditable returns a separate DeepCopy that can be changed.
 */
using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
#region Read Only Class

    public class ReadOnlyInt32ListData : ReadOnlyListData, IInt32ListData
    {

        #region Constructor

        public ReadOnlyInt32ListData(Int32ListData int32ListData)
            : base(int32ListData)
        {
            int32ListData.Lock();
            this.Int32ListData = int32ListData;
        }

        #endregion // Constructor

        private Int32ListData Int32ListData { get; }

        #region Value Getter

        public System.Collections.Generic.IReadOnlyList<int> Value
        {
            get
            {
                return ((IInt32ListData)Int32ListData).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        public Int32ListData ToEditable()
        {
            return this.Int32ListData.DeepCopy();
        }

        #endregion // ToEditable Method

        #region Count Getter

        public override int Count
        {
            get
            {
                // Counts through the same read-only view that Value returns.
                return Value.Count;
            }
        }

        #endregion // Count Getter
    }

#endregion // Read Only Class
} // LORVIVIO.TechArt.Data.Generic namespace
