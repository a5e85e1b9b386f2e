/*
 * Wraps a Vector2ListData as a read-only list object. The constructor locks the given instance and
 * stores it, Value returns the interface's read-only view of its vectors, Count reads that view,
 * and ToEditable returns a deep copy for editing.
 */
using System.Collections.Generic;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Sam Porter")]
    [Author("Chris Holden")]
    [DataName("Vector2 List", "A list of two dimensional vectors.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "Vector2List.png")]
    public class ReadOnlyVector2ListData :
        ReadOnlyListData,
        IVector2ListData
    {
        #region Constructors
        /// <summary>
        /// The caller's Vector2ListData is locked directly, since the reference is stored rather
        /// than copied.
        /// </summary>
        public ReadOnlyVector2ListData(Vector2ListData vector2ListData)
            : base(vector2ListData)
        {
            vector2ListData.Lock();
            Vector2ListData = vector2ListData;
        }
        #endregion

        #region Properties
        private Vector2ListData Vector2ListData { get; }

        /// <summary>
        /// The interface cast selects the explicit implementation, so callers get the read-only
        /// proxy, not the LockableList behind it.
        /// </summary>
        public IReadOnlyList<Vector2> Value => ((IVector2ListData)Vector2ListData).Value;

        /// <summary>
        /// Taken from the read-only view, which wraps the wrapped object's current list.
        /// </summary>
        public override int Count => Value.Count;
        #endregion

        #region Methods
        public Vector2ListData ToEditable()
        {
            // Edits to the returned copy do not touch the locked list, because DeepCopy gives it
            // its own list.
            return Vector2ListData.DeepCopy();
        }
        #endregion
    }
}
