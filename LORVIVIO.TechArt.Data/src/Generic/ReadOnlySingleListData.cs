using System.Collections.Generic;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// An implementation of the <see cref="ISingleListData"/> interface that is read-only.
    /// </summary>
    public class ReadOnlySingleListData : ReadOnlyListData, ISingleListData
    {
        /// <summary>
        /// Gets the underlying value.
        /// </summary>
        public IReadOnlyList<float> Value => (this.SingleListData as ISingleListData).Value;

        /// <summary>
        /// Gets the list count.
        /// </summary>
        public override int Count => this.Value.Count;

        /// <summary>
        /// Gets the underlying list data that backs this read-only version.
        /// </summary>
        private SingleListData SingleListData { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlySingleListData"/> class.
        /// </summary>
        /// <param name="singleListData"> The editable list data that this ReadOnlyList is working from. </param>
        public ReadOnlySingleListData(SingleListData singleListData)
            : base(singleListData)
        {
            // Building the view locks the source list data, along with its list through the
            // controller. From then on, assignments to the source throw ObjectLockedException.
            singleListData.Lock();
            this.SingleListData = singleListData;
        }

        /// <summary>
        /// Makes a deep copy of the instance.
        /// </summary>
        /// <returns>
        /// A editable SingleListData object that is a copy of this instance.
        /// </returns>
        public SingleListData ToEditable()
        {
            // The copy is a new, unlocked SingleListData, independent of the locked source.
            return this.SingleListData.DeepCopy();
        }
    } // LORVIVIO.TechArt.Data.Generic.ReadOnlySingleListData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
