using LORVIVIO.Math;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// An implementation of the <see cref="IMatrixData"/> interface that is read-only.
    /// </summary>
    public class ReadOnlyMatrixData : ReadOnlyData, IMatrixData
    {
        /// <summary>
        /// Gets the underlying matrix data that backs this read-only version.
        /// </summary>
        private MatrixData MatrixData { get; }

        /// <summary>
        /// Gets the underlying value.
        /// </summary>
        public Matrix Value => (this.MatrixData as IMatrixData).Value;

        /// <summary>
        /// Initialises a new instance of the <see cref="ReadOnlyMatrixData"/> class.
        /// </summary>
        /// <param name="matrixData"> The editable matrix data that this ReadOnlyMatrix is working from. </param>
        public ReadOnlyMatrixData(MatrixData matrixData)
            : base(matrixData)
        {
            // Building a read-only view locks the source MatrixData. After this, setting Value on
            // the source throws ObjectLockedException, and the view and the source stay identical.
            matrixData.Lock();
            this.MatrixData = matrixData;
        }

        /// <summary>
        /// Makes a deep copy of the instance.
        /// </summary>
        /// <returns>
        /// A editable MatrixData object that is a copy of this instance.
        /// </returns>
        public MatrixData ToEditable()
        {
            // The deep copy is a new, unlocked MatrixData. Edits to it never reach the locked
            // source behind this view.
            return this.MatrixData.DeepCopy();
        }
    } // LORVIVIO.TechArt.Data.Generic.ReadOnlyMatrixData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
