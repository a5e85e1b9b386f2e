using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.ExportStats
{
    /// <summary>
    /// A collection of user names exchanged as one object.
    /// </summary>
    [DataContract(Name = "Users")]
    public class ExportUserDtos : IDtos<String>
    {
        #region Properties
        [DataMember]
        public List<String> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ExportUserDtos()
        {
            this.Items = new List<String>();
        }
        #endregion // Constructor(s)
    } // ExportUserDtos
} // LORVIVIO.Statistics.Common.Dto.ExportStats namespace
