using System;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Statistics.Data.Entities
{
    /// <summary>
    /// The hardware of a machine that application sessions ran on.
    /// </summary>
    public class Machine : DomainEntityBase
    {
        #region Properties
        public virtual String MachineName { get; set; }

        public virtual String ProcessorName { get; set; }

        public virtual UInt32 LogicalProcessorCount { get; set; }

        public virtual UInt32 CoreCount { get; set; }

        public virtual UInt64 MemoryCapacity { get; set; }

        public virtual String GraphicsCardName { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Services.Statistics.Data.Entities namespace
