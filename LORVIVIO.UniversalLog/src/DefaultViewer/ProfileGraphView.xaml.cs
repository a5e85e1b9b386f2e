/*
 * Lists the two views a profile graph can show, default or conglomerated.
 */
namespace LORVIVIO.UniversalLog.DefaultViewer
{
    internal enum ProfileGraphViewSelection
    {
        VIEW_DEFAULT,
        VIEW_CONGLOMERATED
    }
}
