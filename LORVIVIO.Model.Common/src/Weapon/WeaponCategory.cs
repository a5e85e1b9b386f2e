using System;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Model.Common.Weapon
{
    /// <summary>
    /// The group a weapon belongs to; the runtime name is the group name in the game's weapon
    /// metadata.
    /// </summary>
    public enum WeaponCategory
    {
        [RuntimeName("GROUP_UNKNOWN")]
        Unknown,
        [RuntimeName("GROUP_UNARMED")]
        Unarmed,
        [RuntimeName("GROUP_MELEE")]
        Melee,
        [RuntimeName("GROUP_PISTOL")]
        Pistol,
        [RuntimeName("GROUP_SMG")]
        SMG,
        [RuntimeName("GROUP_RIFLE")]
        Rifle,
        [RuntimeName("GROUP_MG")]
        MG,
        [RuntimeName("GROUP_SHOTGUN")]
        Shotgun,
        [RuntimeName("GROUP_SNIPER")]
        Sniper,
        [RuntimeName("GROUP_HEAVY")]
        Heavy,
        [RuntimeName("GROUP_THROWN")]
        Thrown,
    } // WeaponCategory

    /// <summary>
    /// Conversions for WeaponCategory.
    /// </summary>
    public static class WeaponCategoryUtils
    {
        /// <summary>
        /// Parses a metadata group name (case-insensitive); Unknown and false when no category
        /// has that runtime name.
        /// </summary>
        public static bool TryParseFromRuntimeString(String runtimeName, out WeaponCategory category)
        {
            foreach (WeaponCategory value in Enum.GetValues(typeof(WeaponCategory)))
            {
                RuntimeNameAttribute[] attributes = (RuntimeNameAttribute[])typeof(WeaponCategory)
                    .GetField(value.ToString()).GetCustomAttributes(typeof(RuntimeNameAttribute), false);
                if (attributes.Length > 0 && String.Equals(attributes[0].Name, runtimeName, StringComparison.OrdinalIgnoreCase))
                {
                    category = value;
                    return true;
                }
            }

            category = WeaponCategory.Unknown;
            return false;
        }
    } // WeaponCategoryUtils
} // LORVIVIO.Model.Common.Weapon namespace
