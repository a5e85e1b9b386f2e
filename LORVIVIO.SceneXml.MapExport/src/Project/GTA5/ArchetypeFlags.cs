/*
 * Builds the archetype flag bitmask for exported map metadata by reading boolean attributes from
 * the archetype's scene object and setting one flag for each true attribute, then turns that mask
 * into an XML element. Get reads each attribute with its matching default and ORs bits into a
 * single accumulator. It also derives the player-cover flag from two earlier inputs, so the
 * position of that step in the sequence matters. AsXml turns a finished mask into a "flags"
 * element carrying its decimal value.
 */
using System.Xml.Linq;
using LORVIVIO.SceneXml;
using LORVIVIO.Metadata.Util;
using LORVIVIO.Base.Logging.Universal;
  
namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    /// <summary>
    /// Handle translation of archetype flags.
    /// </summary>
    internal static class ArchetypeFlags
    {
        #region Methods
        
        /// <summary>
        /// Get archetype flags from an archetype object, IDE-save style.
        /// </summary>
        internal static CBaseArchetype_Flags Get(Archetype archetype)
        {
            // Starts with no bits set, and every check below only adds bits with |=, so the order
            // of the checks does not change the result, except for the player-cover step, which
            // reads bits already set.
            CBaseArchetype_Flags result = CBaseArchetype_Flags.F_NONE;

            // Each attribute is read with its own default from AttrDefaults, so an object that
            // lacks the attribute takes that default rather than always counting as false.
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_LIGHT_REFLECTION, AttrDefaults.OBJ_LIGHT_REFLECTION))
            {
                result |= CBaseArchetype_Flags.F_WET_ROAD_REFLECTION;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DO_NOT_FADE, AttrDefaults.OBJ_DO_NOT_FADE))
            {
                result |= CBaseArchetype_Flags.F_DONT_FADE;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DRAW_LAST, AttrDefaults.OBJ_DRAW_LAST))
            {
                result |= CBaseArchetype_Flags.F_DRAW_LAST;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_CLIMBABLE_BY_AI, AttrDefaults.OBJ_CLIMBABLE_BY_AI))
            {
                result |= CBaseArchetype_Flags.F_CLIMBABLE_BY_AI;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DONT_WRITE_ZBUFFER, AttrDefaults.OBJ_DONT_WRITE_ZBUFFER))
            {
                result |= CBaseArchetype_Flags.F_DONT_WRITE_ZBUFFER;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_TOUGH_FOR_BULLETS, AttrDefaults.OBJ_TOUGH_FOR_BULLETS))
            {
                result |= CBaseArchetype_Flags.F_TOUGHFORBULLETS;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_ANIM, AttrDefaults.OBJ_HAS_ANIM))
            {
                result |= CBaseArchetype_Flags.F_HAS_ANIM;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_UV_ANIM, AttrDefaults.OBJ_HAS_UV_ANIM))
            {
                result |= CBaseArchetype_Flags.F_HAS_UVANIM;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_SHADOW_ONLY, AttrDefaults.OBJ_SHADOW_ONLY))
            {
                result |= CBaseArchetype_Flags.F_SHADOW_ONLY;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DONT_CAST_SHADOWS, AttrDefaults.OBJ_DONT_CAST_SHADOWS))
            {
                result |= CBaseArchetype_Flags.F_DONT_CAST_SHADOWS;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_CAST_TEXTURE_SHADOWS, AttrDefaults.OBJ_CAST_TEXTURE_SHADOWS))
            {
                result |= CBaseArchetype_Flags.F_CAST_TEXTURE_SHADOWS;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DONT_COLLIDE_WITH_FLYER, AttrDefaults.OBJ_DONT_COLLIDE_WITH_FLYER))
            {
                result |= CBaseArchetype_Flags.F_DONT_COLLIDE_WITH_FLYER;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_TREE, AttrDefaults.OBJ_IS_TREE))
            {
                result |= CBaseArchetype_Flags.F_IS_TREE;
            }
            // Dynamic objects get F_IS_TYPE_OBJECT; the same bit is also set further down when the
            // object attribute equals 4, and because bits are ORed either condition alone is
            // enough.
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_DYNAMIC, AttrDefaults.OBJ_IS_DYNAMIC))
            {
                result |= CBaseArchetype_Flags.F_IS_TYPE_OBJECT;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_FIXED, AttrDefaults.OBJ_IS_FIXED))
            {
                result |= CBaseArchetype_Flags.F_IS_FIXED;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DOES_NOT_PROVIDE_AI_COVER, AttrDefaults.OBJ_DOES_NOT_PROVIDE_AI_COVER))
            {
                result |= CBaseArchetype_Flags.F_DOES_NOT_PROVIDE_COVER;
            }
             
            // Unlike the attribute checks, this bit comes from a property of the archetype itself
            // rather than from its scene object.
            if (archetype.SuppressHDTextures)
            {
                result |= CBaseArchetype_Flags.F_SUPPRESS_HD_TXDS;
            }

            // Compares an integer attribute rather than a boolean; only the exact value 4 sets the
            // bit, and setting the same bit twice has no further effect.
            if (4 == archetype.Object.GetAttribute<int>(AttrNames.OBJ_ATTRIBUTE, AttrDefaults.OBJ_ATTRIBUTE))
            {
                result |= CBaseArchetype_Flags.F_IS_TYPE_OBJECT;
            }

            //logic to determine F_DOES_NOT_PROVIDE_PLAYER_COVER
            bool reverseCoverForPlayer = archetype.Object.GetAttribute<bool>(AttrNames.OBJ_REVERSE_COVER_FOR_PLAYER, AttrDefaults.OBJ_REVERSE_COVER_FOR_PLAYER);
            // Reads the AI-cover bit from the mask built so far, so this block must stay after the
            // F_DOES_NOT_PROVIDE_COVER check above; placed earlier, it would always see false.
            bool noAiCover = result.HasFlag(CBaseArchetype_Flags.F_DOES_NOT_PROVIDE_COVER);
            // Inequality of two booleans acts as exclusive or, so the player loses cover when
            // exactly one is true: no AI cover with reverse off sets the bit, no AI cover with
            // reverse on leaves it clear, and AI cover with reverse on sets it.
            if (reverseCoverForPlayer != noAiCover)
            {
                result |= CBaseArchetype_Flags.F_DOES_NOT_PROVIDE_PLAYER_COVER;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_LADDER, AttrDefaults.OBJ_IS_LADDER))
            {
                result |= CBaseArchetype_Flags.F_IS_LADDER;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_DOOR_PHYSICS, AttrDefaults.OBJ_HAS_DOOR_PHYSICS))
            {
                result |= CBaseArchetype_Flags.F_DOOR_PHYSICS;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_FIXED_FOR_NAVIGATION, AttrDefaults.OBJ_IS_FIXED_FOR_NAVIGATION))
            {
                result |= CBaseArchetype_Flags.F_IS_FIXED_FOR_NAVIGATION;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DONT_AVOID_BY_PEDS, AttrDefaults.OBJ_DONT_AVOID_BY_PEDS))
            {
                result |= CBaseArchetype_Flags.F_DONT_AVOID_BY_PEDS;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_ENABLE_AMBIENT_MULTIPLIER, AttrDefaults.OBJ_ENABLE_AMBIENT_MULTIPLIER))
            {
                result |= CBaseArchetype_Flags.F_USE_AMBIENT_SCALE;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_DEBUG, AttrDefaults.OBJ_IS_DEBUG))
            {
                result |= CBaseArchetype_Flags.F_IS_DEBUG;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_OVERRIDE_PHYSICS_BOUNDS, AttrDefaults.OBJ_OVERRIDE_PHYSICS_BOUNDS))
            {
                result |= CBaseArchetype_Flags.F_OVERRIDE_PHYSICS_BOUNDS;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_AUTOSTART_ANIM, AttrDefaults.OBJ_AUTOSTART_ANIM))
            {
                result |= CBaseArchetype_Flags.F_AUTOSTART_ANIM;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_PRE_REFLECTED_WATER_PROXY, AttrDefaults.OBJ_HAS_PRE_REFLECTED_WATER_PROXY))
            {
                result |= CBaseArchetype_Flags.F_HAS_PRE_REFLECTED_WATER_PROXY;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS, AttrDefaults.OBJ_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS))
            {
                result |= CBaseArchetype_Flags.F_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS;
            }

            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_ALPHA_SHADOW, AttrDefaults.OBJ_HAS_ALPHA_SHADOW))
            {
                result |= CBaseArchetype_Flags.F_HAS_ALPHA_SHADOW;
            }
            // Like the HD texture bit, cloth comes from an archetype property, not an object
            // attribute.
            if (archetype.HasCloth)
            {
                result |= CBaseArchetype_Flags.F_HAS_CLOTH;
            }

            return (result);
        }

        /// <summary>
        /// Return this archetype flag enumeration as an XElement.
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        internal static XElement AsXml(this CBaseArchetype_Flags flags)
        {
            // Format "d" writes the mask as one decimal integer, so a combination of several flags
            // appears as the sum of their values rather than a list of names; the element is
            // created with no parent.
            return (LORVIVIO.Metadata.Util.Xml.CreateElementWithValueAttribute(null, "flags",
                ((CBaseArchetype_Flags)flags).ToString("d")));
        }
        #endregion // Methods
    }
}
