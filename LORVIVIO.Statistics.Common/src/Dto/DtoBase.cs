using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto
{
    /// <summary>
    /// Base class for all the statistics DTOs.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class DtoBase : IDto
    {
        #region Constructor(s)
        /// <summary>
        /// Only derived types call this constructor.
        /// </summary>
        protected DtoBase()
        {
        }
        #endregion // Constructor(s)
    } // DtoBase
} // LORVIVIO.Statistics.Common.Dto namespace
