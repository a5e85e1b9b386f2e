using System.ComponentModel;

namespace LORVIVIO.ManagedRage
{
/// <summary>
/// Target platform of the data build.
/// </summary>
public enum BuildPlatform
{

    /// <summary>Win32.</summary>
    [Description("win32")]
    Win32,

    /// <summary>Xbox360.</summary>
    [Description("xbox360")]
    Xbox360,

    /// <summary>PlayStation 3.</summary>
    [Description("ps3")]
    PS3,

}

} // namespace LORVIVIO.ManagedRage
