/*
 * Declares five zoom-extents choices as enum values numbered 0 through 4 in order.
 */
namespace LORVIVIO.Editor.Controls.ZoomCanvas
{
    public enum ZoomExtentsMode
    {
        Horizontal,
        Vertical,
        HorizontalAndVertical,
        Inner,
        Outer
    }
}
