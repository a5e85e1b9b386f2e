using System.Collections.Generic;

namespace LORVIVIO.Statistics.Common.Dto
{
    /// <summary>
    /// A collection of DTOs exchanged as one object.
    /// </summary>
    public interface IDtos<T>
    {
        #region Properties
        /// <summary>
        /// The DTOs in the collection.
        /// </summary>
        List<T> Items { get; set; }
        #endregion // Properties
    } // IDtos<T>
} // LORVIVIO.Statistics.Common.Dto namespace
