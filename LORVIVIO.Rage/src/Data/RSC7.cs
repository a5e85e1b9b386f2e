using System;
using System.Collections.Generic;
using LORVIVIO.Platform;

namespace LORVIVIO.Rage.Data
{
    /// <summary>
    /// 
    /// </summary>
    public static class RSC7
    {
        /// <summary>
        /// 
        /// </summary>
        public const int MaximumChunks = 0x80;

        /// <summary>
        /// 
        /// </summary>
        public static readonly byte[] MagicBigEndian = 
        { 
            Convert.ToByte('R'), Convert.ToByte('S'), Convert.ToByte('C'), Convert.ToByte('7') 
        };

        /// <summary>
        /// 
        /// </summary>
        public static readonly byte[] MagicLittleEndian =
        { 
            Convert.ToByte('7'), Convert.ToByte('C'), Convert.ToByte('S'), Convert.ToByte('R') 
        };

        /// <summary>
        /// 
        /// </summary>
        public const Int64 RscVirtualLeafSize_Default = 0x2000; // (8192 == 8k)

        /// <summary>
        /// 
        /// </summary>
        public const Int64 RscPhysicalLeafSize_Default = 0x2000; // (8192 == 8k)

        /// <summary>
        /// 
        /// </summary>
        public const Int64 RscVirtualLeafSize_PS3 = 0x1000; // (4096 == 4k)

        /// <summary>
        /// 
        /// </summary>
        public const Int64 RscPhysicalLeafSize_PS3 = 0x1580; // (5504 == 5.375k)

        /// <summary>
        /// 
        /// </summary>
        public static readonly IDictionary<LORVIVIO.Platform.Platform, ResourceLeafSize> RscLeafSizes =
            new Dictionary<Platform.Platform, ResourceLeafSize>()
        {
            {LORVIVIO.Platform.Platform.Win32, new ResourceLeafSize(RscVirtualLeafSize_Default, RscPhysicalLeafSize_Default)},
            {LORVIVIO.Platform.Platform.PS3, new ResourceLeafSize(RscVirtualLeafSize_PS3, RscPhysicalLeafSize_PS3)},
            {LORVIVIO.Platform.Platform.Win64, new ResourceLeafSize(RscVirtualLeafSize_Default, RscPhysicalLeafSize_Default)},
            {LORVIVIO.Platform.Platform.Xbox360, new ResourceLeafSize(RscVirtualLeafSize_Default, RscPhysicalLeafSize_Default)},
            {LORVIVIO.Platform.Platform.XboxOne, new ResourceLeafSize(RscVirtualLeafSize_Default, RscPhysicalLeafSize_Default)},
            {LORVIVIO.Platform.Platform.PS4, new ResourceLeafSize(RscVirtualLeafSize_Default, RscPhysicalLeafSize_Default)}
        };
    }
}
