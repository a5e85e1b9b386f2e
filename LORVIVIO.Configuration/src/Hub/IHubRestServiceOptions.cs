/*
 * Pair of link URI strings that configure the hub REST service.
 */
namespace LORVIVIO.Configuration.Hub
{

    /// <summary>
    /// 
    /// </summary>
    public interface IHubRestServiceOptions
    {
        string LinkResponseUri { get; }
        string LinkReplacementUri { get; }
    }
}
