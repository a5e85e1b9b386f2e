using System;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Operations of a service over the values of one enumeration held by the statistics database.
    /// </summary>
    /// <typeparam name="TDto">The DTO of one value.</typeparam>
    /// <typeparam name="TDtos">The DTO collection of the values.</typeparam>
    [ServiceContract]
    public interface IEnumServiceBase<TDto, TDtos>
    {
        #region Methods
        /// <summary>
        /// Retrieves all of the values.
        /// </summary>
        [OperationContract]
        TDtos GetAll();
        #endregion // Methods
    } // IEnumServiceBase<TDto, TDtos>
} // LORVIVIO.Statistics.Common.ServiceContract namespace
