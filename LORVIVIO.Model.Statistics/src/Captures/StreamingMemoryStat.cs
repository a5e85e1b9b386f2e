/*
 * Data contract holding one streaming category's name with its virtual and physical memory figures
 * as unsigned 32-bit numbers. All three properties are data members, so they round-trip through
 * data contract serialisation.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures
{
    /// <summary>
    /// Virtual and physical memory that one streaming category uses.
    /// </summary>
    [DataContract]
    public class StreamingMemoryStat
    {
        #region Properties
        [DataMember]
        public string CategoryName { get; set; }

        [DataMember]
        public uint Virtual { get; set; }

        [DataMember]
        public uint Physical { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public StreamingMemoryStat()
        {
        }

        /// <summary>
        /// Stores the three values as given; a null name stays null.
        /// </summary>
        public StreamingMemoryStat(string categoryName, uint virtualMemory, uint physicalMemory)
        {
            this.CategoryName = categoryName;
            this.Virtual = virtualMemory;
            this.Physical = physicalMemory;
        }
        #endregion // Constructor(s)
    } // StreamingMemoryStat
} // LORVIVIO.Model.Statistics.Captures namespace
