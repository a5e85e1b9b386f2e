/*
 * Defines two processing modes: edge normalisation and vertex matching.
 */
namespace LORVIVIO.MaxUtils
{
    public enum ProcessingMode
    {
        EdgeNormalisation,

        VertexMatching
    }
}
