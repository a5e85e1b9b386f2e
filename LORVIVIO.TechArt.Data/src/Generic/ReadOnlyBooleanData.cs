/*
 * Wraps a BooleanData as a read-only object. The constructor locks the given instance and keeps
 * it, Value reads through the IBooleanData interface, and ToEditable returns a deep copy that can
 * be edited further.
 */
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Jordan Blake")]
    [DataName("Boolean (Yes/No)", "A boolean, which can hold a value of 'Yes' or 'No'.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "Boolean.png")]
    [DataPreviewProvider(typeof(DataPreviewTextAttribute), "{Value}")]
    public class ReadOnlyBooleanData :
        ReadOnlyData,
        IBooleanData
    {
        #region Constructors
        /// <summary>
        /// Locks the very instance passed in, not a copy, so the caller's BooleanData ends up
        /// locked as well.
        /// </summary>
        public ReadOnlyBooleanData(BooleanData booleanData)
            : base(booleanData)
        {
            booleanData.Lock();
            BooleanData = booleanData;
        }
        #endregion

        #region Properties
        private BooleanData BooleanData { get; }

        public bool Value => ((IBooleanData)BooleanData).Value;
        #endregion

        #region Methods
        public BooleanData ToEditable()
        {
            // The copy comes from DeepCopy, so edits to it never reach the locked object wrapped
            // here.
            return BooleanData.DeepCopy();
        }
        #endregion
    }
}
