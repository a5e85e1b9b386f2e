using System;

namespace LORVIVIO.Services.Persistence.Data
{
    /// <summary>
    /// Defines the interface to an object that has last modified on information.
    /// </summary>
    public interface IHasModifiedInformation
    {
        #region Properties
        /// <summary>
        /// Gets or sets the last modifed on date.
        /// </summary>
        DateTime ModifiedOn { get; set; }
        #endregion // Properties
    }
}
