/*
 * Defines four named image sizes whose numeric values rise from Smallest to Large.
 */
namespace LORVIVIO.Editor
{
    public enum StudioImageSize
    {
        Smallest = 16,
        Small = 24,
        Medium = 32,
        Large = 64
    }
}
