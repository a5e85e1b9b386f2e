/*
 * Enumerates four drop area values; None is zero, the default.
 */
namespace LORVIVIO.Editor.Controls.Helpers
{
    public enum DirectionalDropArea
    {
        None,
        On,
        Above,
        Below
    }
}
