/*
 * Four node shape values, declared as an enum.
 */
namespace LORVIVIO.TechArt.Gexf
{
    public enum ShapeType
    {
        Disc,
        Square,
        Triangle,
        Diamond
    }
}
