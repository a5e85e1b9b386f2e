using System;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Virtual-key codes; values are the native VK_* constants.
    /// </summary>
    public enum VirtualKey
    {
        LeftButton = 0x01,
        RightButton = 0x02,
        MiddleButton = 0x04,
        XButton1 = 0x05,
        XButton2 = 0x06
    } // VirtualKey
} // LORVIVIO.Interop.Microsoft.Windows namespace
