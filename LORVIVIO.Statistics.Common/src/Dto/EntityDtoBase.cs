using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto
{
    /// <summary>
    /// Base class for a DTO of an object that the server keeps in its database.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class EntityDtoBase : DtoBase
    {
        #region Properties
        /// <summary>
        /// Database id of the object.
        /// </summary>
        [DataMember]
        public long Id { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Only derived types call this constructor.
        /// </summary>
        protected EntityDtoBase()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // EntityDtoBase
} // LORVIVIO.Statistics.Common.Dto namespace
