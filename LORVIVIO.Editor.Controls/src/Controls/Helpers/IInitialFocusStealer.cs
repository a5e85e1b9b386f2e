/*
 * Declares one parameterless StealFocus method for implementers to provide.
 */
namespace LORVIVIO.Editor.Controls.Helpers
{
    public interface IInitialFocusStealer
    {
        void StealFocus();
    }
}
