/*
 * Declares an internal class with no members, so it holds no state or behaviour.
 */
namespace LORVIVIO.Model.Map3
{
    internal class ArchetypeExtension
    {
    } // ArchetypeExtension
} // LORVIVIO.Model.Map3
