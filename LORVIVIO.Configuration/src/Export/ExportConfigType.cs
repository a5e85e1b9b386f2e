/*
 * Enumeration naming the asset kinds an export configuration covers.
 */
namespace LORVIVIO.Configuration.Export
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// 
    /// </summary>
    [DataContract()]
    [Flags]
    public enum ExportConfigType : uint
    {
        [EnumMember]
        Animation = 0,
        [EnumMember]
        Character = 1,
        [EnumMember]
        Cutscene = 2,
        [EnumMember]
        Map = 3,
        [EnumMember]
        Vehicle = 4,
        [EnumMember]
        Weapon = 5,
        /// <summary>
        /// All and Default both equal UInt32.MaxValue, with every bit set; neither has EnumMember,
        /// so neither is part of the data contract.
        /// </summary>
        All = UInt32.MaxValue,
        Default = UInt32.MaxValue
    } // ExportType
} // LORVIVIO.Configuration.Export
