/*
 * Wraps a UInt16ListData as a read-only list object. The constructor locks the given instance and
 * keeps it, Value hands out the interface's read-only view, Count is taken from that view, and
 * ToEditable returns a deep copy.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Alex Carter")]
    [DataName("UInt16 List", "A list of 16 bit unsigned integers.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "UInt16List.png")]
    public class ReadOnlyUInt16ListData :
        ReadOnlyListData,
        IUInt16ListData
    {
        #region Constructors
        /// <summary>
        /// Locks the caller's list object itself; nothing is copied before locking.
        /// </summary>
        public ReadOnlyUInt16ListData(UInt16ListData uInt16ListData)
            : base(uInt16ListData)
        {
            uInt16ListData.Lock();
            UInt16ListData = uInt16ListData;
        }
        #endregion

        #region Properties
        private UInt16ListData UInt16ListData { get; }

        /// <summary>
        /// Casting to IUInt16ListData reaches the explicit member, which yields the read-only proxy
        /// rather than the editable LockableList.
        /// </summary>
        public IReadOnlyList<ushort> Value => ((IUInt16ListData)UInt16ListData).Value;

        /// <summary>
        /// Counts through the read-only view, which wraps the same list the wrapped object holds.
        /// </summary>
        public override int Count => Value.Count;
        #endregion

        #region Methods
        public UInt16ListData ToEditable()
        {
            // The deep copy owns a new list, so changing it leaves this wrapper's contents as they
            // are.
            return UInt16ListData.DeepCopy();
        }
        #endregion
    }
}
