/*
 * Wraps a Vector3ListData as a read-only list object. The constructor locks the given instance and
 * keeps it, Value exposes the read-only view held by the interface, Count comes from that view,
 * and ToEditable gives back a deep copy.
 */
using System.Collections.Generic;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Jordan Blake")]
    [DataName("Vector3 List", "A list of three dimensional vectors.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "Vector3List.png")]
    public class ReadOnlyVector3ListData :
        ReadOnlyListData,
        IVector3ListData
    {
        #region Constructors
        /// <summary>
        /// Locks the instance handed in, so the caller's own Vector3ListData becomes locked, not a
        /// copy of it.
        /// </summary>
        public ReadOnlyVector3ListData(Vector3ListData vector3ListData)
            : base(vector3ListData)
        {
            vector3ListData.Lock();
            Vector3ListData = vector3ListData;
        }
        #endregion

        #region Properties
        private Vector3ListData Vector3ListData { get; }

        /// <summary>
        /// Going through IVector3ListData returns the read-only proxy instead of the editable
        /// LockableList.
        /// </summary>
        public IReadOnlyList<Vector3> Value => ((IVector3ListData)Vector3ListData).Value;

        /// <summary>
        /// Counts the vectors through the read-only view of the wrapped list.
        /// </summary>
        public override int Count => Value.Count;
        #endregion

        #region Methods
        public Vector3ListData ToEditable()
        {
            // A deep copy with its own list, free to edit without touching the locked original.
            return Vector3ListData.DeepCopy();
        }
        #endregion
    }
}
