using System;
using System.Runtime.Serialization;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Statistics.Common.Dto
{
    /// <summary>
    /// Equality uses the hash alone. Two different names that hash to the same value compare equal.
    /// </summary>
    [DataContract(Name = "NameHash")]
    public class NameHashDto : DtoBase, IEquatable<NameHashDto>
    {
        /// <summary>
        /// The name string.
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// The hash value.
        /// </summary>
        [DataMember]
        public UInt32 Hash { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NameHashDto"/> class.
        /// </summary>
        /// <param name="name"></param>
        public NameHashDto(String name)
        {
            Name = name;
            // The hash is computed once here. Setting Name later does not update Hash.
            Hash = StringHashUtil.atStringHash(name, 0);
        }

        /// <summary>
        /// Checks
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(NameHashDto other)
        {
            return (other == null ? false : this.Hash == other.Hash);
        }
    }
} // LORVIVIO.Statistics.Common.Dto
