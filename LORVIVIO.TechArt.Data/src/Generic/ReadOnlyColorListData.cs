/*
 * Presents a ColorListData as a read-only IColorListData. The constructor locks the source so it
 * rejects further edits, and Value and Count read through the source's interface view of its list.
 * ToEditable returns a new deep copy instead of the locked source.
 */
using System.Collections.Generic;
using System.Drawing;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
#region Read Only Class

    /// <summary>
    /// Read-only view over an ColorListData; the source is locked and the list is shown as
    /// IReadOnlyList.
    /// </summary>
    public class ReadOnlyColorListData : ReadOnlyListData, IColorListData
    {

        #region Constructor

        public ReadOnlyColorListData(ColorListData int32ListData)
            : base(int32ListData)
        {
            // Locking the shared instance also blocks edits made through any other reference to
            // it.
            int32ListData.Lock();
            this.ColorListData = int32ListData;
        }

        #endregion // Constructor

        private ColorListData ColorListData { get; }

        #region Value Getter

        public System.Collections.Generic.IReadOnlyList<Color> Value
        {
            get
            {
                // The interface cast selects the explicit member, which returns the read-only
                // wrapper and not the editable list.
                return ((IColorListData)ColorListData).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        public ColorListData ToEditable()
        {
            return this.ColorListData.DeepCopy();
        }

        #endregion // ToEditable Method

        #region Count Getter

        public override int Count
        {
            get
            {
                return Value.Count;
            }
        }

        #endregion // Count Getter
    }

#endregion // Read Only Class
} // LORVIVIO.TechArt.Data.Generic namespace
