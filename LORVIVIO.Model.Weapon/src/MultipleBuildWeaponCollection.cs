/*
 * Declares an empty class with no members, state or behaviour.
 */
namespace LORVIVIO.Model.Weapon
{
    public class MultipleBuildWeaponCollection
    {
    } // MultipleBuildWeaponCollection
}
