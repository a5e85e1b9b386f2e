using System;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Statistics.Data.Entities
{
    /// <summary>
    /// A user of a studio who ran application sessions.
    /// </summary>
    public class User : DomainEntityBase
    {
        #region Properties
        public virtual String UserName { get; set; }

        public virtual String Studio { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Services.Statistics.Data.Entities namespace
