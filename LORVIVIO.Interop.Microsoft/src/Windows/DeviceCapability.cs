using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// GetDeviceCaps indices; values are the native constants.
    /// </summary>
    public enum DeviceCapability
    {
        LogicalPixelsX = 88,
        LogicalPixelsY = 90
    } // DeviceCapability
} // LORVIVIO.Interop.Microsoft.Windows namespace
