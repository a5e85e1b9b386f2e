using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
#region Read Only Class

    /// <summary>
    /// Read-only view over an GuidListData; the source is locked and the list is shown as
    /// IReadOnlyList.
    /// </summary>
    public class ReadOnlyGuidListData : ReadOnlyListData, IGuidListData
    {

        #region Constructor

        public ReadOnlyGuidListData(GuidListData int32ListData)
            : base(int32ListData)
        {
            // Locks before storing, so the list under the view cannot be replaced.
            int32ListData.Lock();
            this.GuidListData = int32ListData;
        }

        #endregion // Constructor

        private GuidListData GuidListData { get; }

        #region Value Getter

        public System.Collections.Generic.IReadOnlyList<System.Guid> Value
        {
            get
            {
                return ((IGuidListData)GuidListData).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        public GuidListData ToEditable()
        {
            return this.GuidListData.DeepCopy();
        }

        #endregion // ToEditable Method

        #region Count Getter

        public override int Count
        {
            get
            {
                // Counts through the read-only value exposed by the source.
                return Value.Count;
            }
        }

        #endregion // Count Getter
    }

#endregion // Read Only Class
} // LORVIVIO.TechArt.Data.Generic namespace
