/*
 * Wraps a UInt16Data as a read-only object. The constructor locks the given instance and keeps it,
 * Value reads the number through IUInt16Data, and ToEditable returns a deep copy that can be
 * changed.
 */
using System;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Alex Carter")]
    [DataName("UInt16 Integer", "A 16 bit unsigned integer")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "UInt16.png")]
    [DataPreviewProvider(typeof(DataPreviewTextAttribute), "{Value}")]
    public class ReadOnlyUInt16Data :
        ReadOnlyData,
        IUInt16Data
    {
        #region Constructors
        /// <summary>
        /// The object passed in is locked in place, not copied, so the caller's UInt16Data is
        /// affected too.
        /// </summary>
        public ReadOnlyUInt16Data(UInt16Data uInt16Data)
            : base(uInt16Data)
        {
            uInt16Data.Lock();
            UInt16Data = uInt16Data;
        }
        #endregion

        #region Properties
        private UInt16Data UInt16Data { get; }

        public ushort Value => ((IUInt16Data)UInt16Data).Value;
        #endregion

        #region Methods
        public UInt16Data ToEditable()
        {
            // Returns a separate deep copy, leaving the wrapped, locked instance untouched.
            return UInt16Data.DeepCopy();
        }
        #endregion
    }
}
