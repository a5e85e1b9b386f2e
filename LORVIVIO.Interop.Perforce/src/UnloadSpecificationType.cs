/*
 * Kinds of specification that can be unloaded: client, label or task stream.
 */
namespace LORVIVIO.Interop.Perforce
{
    public enum UnloadSpecificationType
    {
        Client = 0,
        Label = 1,
        TaskStream = 2,
    } // UnloadSpecificationType
} // LORVIVIO.Interop.Perforce
