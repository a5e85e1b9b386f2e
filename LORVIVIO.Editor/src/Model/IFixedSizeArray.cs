using System.Collections;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// When implemented provides a fixed way to interact with a collection that has a fixed size.
    /// </summary>
    public interface IFixedSizeArray : ICollection, IEnumerable, IList
    {
        #region Properties
        /// <summary>
        /// Gets length of the collection.
        /// </summary>
        int Length { get; }
        #endregion
    } // LORVIVIO.Editor.Model.IFixedSizeArray {Interface}
} // LORVIVIO.Editor.Model {Namespace}
