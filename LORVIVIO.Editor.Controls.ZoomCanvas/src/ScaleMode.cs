/*
 * Declares two scale choices, Uniform and NonUniform, as enum values 0 and 1.
 */
namespace LORVIVIO.Editor.Controls.ZoomCanvas
{
    public enum ScaleMode
    {
        Uniform,
        NonUniform
    }
} // LORVIVIO.Editor.Controls.ZoomCanvas
