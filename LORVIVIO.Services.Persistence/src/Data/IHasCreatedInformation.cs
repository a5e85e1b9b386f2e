using System;

namespace LORVIVIO.Services.Persistence.Data
{
    /// <summary>
    /// Defines the interface to an object that has created on information.
    /// </summary>
    public interface IHasCreatedInformation
    {
        #region Properties
        /// <summary>
        /// Gets or sets the created on date.
        /// </summary>
        DateTime CreatedOn { get; set; }
        #endregion // Properties
    }
}
