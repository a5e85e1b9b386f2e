/*
 * Two positions with implicit values: BOTTOM is 0 and TOP is 1.
 */
namespace LORVIVIO.Interop.Microsoft.Windows
{
    public enum FileDialogPlacementFlag
    {
        BOTTOM,
        TOP
    }
}
