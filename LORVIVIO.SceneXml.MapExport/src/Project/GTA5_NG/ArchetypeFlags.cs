/*
 * Builds the archetype flag bitfield for one archetype and writes it as XML. Get starts from no
 * flags and ORs in one bit for each true boolean attribute on the archetype's object, using
 * AttrDefaults for each default. It also adds bits from the archetype's own SuppressHDTextures and
 * HasCloth properties, from an integer attribute compared with 4, and a player cover bit derived
 * from the AI cover bit. AsXml turns the finished value into a flags element that holds its
 * numeric value.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Model.Map;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
{
    /// <summary>
    /// Archetype Flags information class; encapsulates reading XML attribute 
    /// data from objects and exporting it as CBaseArchetypeDef::eCBaseArchetypeFlags
    /// </summary>
    internal static class ArchetypeFlags
    {
        /// <summary>
        /// Create CBaseArchetypeDef::eCBaseArchetypeFlags for a specified archetype.
        /// </summary>
        /// <param name="archetype"></param>
        internal static CBaseArchetype_Flags Get(Archetype archetype)
        {
            // Bits are only ever added, never cleared, so the order of the checks does not matter
            // except for the player cover step below.
            CBaseArchetype_Flags flags = CBaseArchetype_Flags.F_NONE;

            // Parse the flag bits from the custom attributes.
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_LIGHT_REFLECTION,
                AttrDefaults.OBJ_LIGHT_REFLECTION))
            {
                // Each check reads a bool attribute from the archetype's object, passing the
                // matching AttrDefaults value as the default, and ORs in one bit when the result
                // is true.
                flags |= CBaseArchetype_Flags.F_WET_ROAD_REFLECTION;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DO_NOT_FADE,
                AttrDefaults.OBJ_DO_NOT_FADE))
            {
                flags |= CBaseArchetype_Flags.F_DONT_FADE;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DRAW_LAST,
                AttrDefaults.OBJ_DRAW_LAST))
            {
                flags |= CBaseArchetype_Flags.F_DRAW_LAST;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_CLIMBABLE_BY_AI,
                AttrDefaults.OBJ_CLIMBABLE_BY_AI))
            {
                flags |= CBaseArchetype_Flags.F_CLIMBABLE_BY_AI;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DONT_WRITE_ZBUFFER,
                AttrDefaults.OBJ_DONT_WRITE_ZBUFFER))
            {
                flags |= CBaseArchetype_Flags.F_DONT_WRITE_ZBUFFER;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_TOUGH_FOR_BULLETS,
                AttrDefaults.OBJ_TOUGH_FOR_BULLETS))
            {
                flags |= CBaseArchetype_Flags.F_TOUGHFORBULLETS;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_ANIM,
                AttrDefaults.OBJ_HAS_ANIM))
            {
                flags |= CBaseArchetype_Flags.F_HAS_ANIM;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_UV_ANIM,
                AttrDefaults.OBJ_HAS_UV_ANIM))
            {
                flags |= CBaseArchetype_Flags.F_HAS_UVANIM;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_SHADOW_ONLY,
                AttrDefaults.OBJ_SHADOW_ONLY))
            {
                flags |= CBaseArchetype_Flags.F_SHADOW_ONLY;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DONT_CAST_SHADOWS,
                AttrDefaults.OBJ_DONT_CAST_SHADOWS))
            {
                flags |= CBaseArchetype_Flags.F_DONT_CAST_SHADOWS;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_CAST_TEXTURE_SHADOWS, 
                AttrDefaults.OBJ_CAST_TEXTURE_SHADOWS))
            {
                flags |= CBaseArchetype_Flags.F_CAST_TEXTURE_SHADOWS;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DONT_COLLIDE_WITH_FLYER,
                AttrDefaults.OBJ_DONT_COLLIDE_WITH_FLYER))
            {
                flags |= CBaseArchetype_Flags.F_DONT_COLLIDE_WITH_FLYER;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_TREE, 
                AttrDefaults.OBJ_IS_TREE))
            {
                flags |= CBaseArchetype_Flags.F_IS_TREE;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_DYNAMIC,
                AttrDefaults.OBJ_IS_DYNAMIC))
            {
                // The integer attribute check further down sets this same bit. Either one is
                // enough, and both together leave it set once.
                flags |= CBaseArchetype_Flags.F_IS_TYPE_OBJECT;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_FIXED,
                AttrDefaults.OBJ_IS_FIXED))
            {
                flags |= CBaseArchetype_Flags.F_IS_FIXED;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DOES_NOT_PROVIDE_AI_COVER,
                AttrDefaults.OBJ_DOES_NOT_PROVIDE_AI_COVER))
            {
                // This bit is also the input to the player cover step below, so changing this
                // attribute changes player cover too.
                flags |= CBaseArchetype_Flags.F_DOES_NOT_PROVIDE_COVER;
            }
            // This bit comes from the archetype's property, not from an object attribute.
            if (archetype.SuppressHDTextures)
            {
                flags |= CBaseArchetype_Flags.F_SUPPRESS_HD_TXDS;
            }
            // The integer attribute is compared by value, with its AttrDefaults value as the
            // default, and only exactly 4 sets the bit.
            if (4 == archetype.Object.GetAttribute<int>(AttrNames.OBJ_ATTRIBUTE,
                AttrDefaults.OBJ_ATTRIBUTE))
            {
                flags |= CBaseArchetype_Flags.F_IS_TYPE_OBJECT;
            }
            // Reverse does not provide ai cover for the player.
            bool reverseCoverState = 
                archetype.Object.GetAttribute<bool>(AttrNames.OBJ_REVERSE_COVER_FOR_PLAYER, 
                                                    AttrDefaults.OBJ_REVERSE_COVER_FOR_PLAYER);
            // Must run after the AI cover check above, because it reads the bit that check set.
            bool state = flags.HasFlag(CBaseArchetype_Flags.F_DOES_NOT_PROVIDE_COVER);
            // Player cover follows AI cover unless reversed. AI bit set with reverse false gives
            // the player bit, AI bit set with reverse true leaves it off, and AI bit clear with
            // reverse true adds it.
            state = (reverseCoverState ? !state : state);
            // This step only sets the player bit and never clears it.
            if (state)
            {                
                flags |= CBaseArchetype_Flags.F_DOES_NOT_PROVIDE_PLAYER_COVER;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_LADDER,
                AttrDefaults.OBJ_IS_LADDER))
            {
                flags |= CBaseArchetype_Flags.F_IS_LADDER;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_DOOR_PHYSICS,
                AttrDefaults.OBJ_HAS_DOOR_PHYSICS))
            {
                flags |= CBaseArchetype_Flags.F_DOOR_PHYSICS;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_FIXED_FOR_NAVIGATION,
                AttrDefaults.OBJ_IS_FIXED_FOR_NAVIGATION))
            {
                flags |= CBaseArchetype_Flags.F_IS_FIXED_FOR_NAVIGATION;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_DONT_AVOID_BY_PEDS, 
                AttrDefaults.OBJ_DONT_AVOID_BY_PEDS))
            {
                flags |= CBaseArchetype_Flags.F_DONT_AVOID_BY_PEDS;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_ENABLE_AMBIENT_MULTIPLIER, 
                AttrDefaults.OBJ_ENABLE_AMBIENT_MULTIPLIER))
            {
                flags |= CBaseArchetype_Flags.F_USE_AMBIENT_SCALE;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_IS_DEBUG, AttrDefaults.OBJ_IS_DEBUG))
            {
                flags |= CBaseArchetype_Flags.F_IS_DEBUG;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_OVERRIDE_PHYSICS_BOUNDS,
                AttrDefaults.OBJ_OVERRIDE_PHYSICS_BOUNDS))
            {
                flags |= CBaseArchetype_Flags.F_OVERRIDE_PHYSICS_BOUNDS;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_AUTOSTART_ANIM,
                AttrDefaults.OBJ_AUTOSTART_ANIM))
            {
                flags |= CBaseArchetype_Flags.F_AUTOSTART_ANIM;
            }
			if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_PRE_REFLECTED_WATER_PROXY,
				AttrDefaults.OBJ_HAS_PRE_REFLECTED_WATER_PROXY))
            {
                flags |= CBaseArchetype_Flags.F_HAS_PRE_REFLECTED_WATER_PROXY;
            }
			if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS ,
				AttrDefaults.OBJ_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS ))
            {
                flags |= CBaseArchetype_Flags.F_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS;
            }
            if (archetype.Object.GetAttribute<bool>(AttrNames.OBJ_HAS_ALPHA_SHADOW, 
                AttrDefaults.OBJ_HAS_ALPHA_SHADOW))
            {
                flags |= CBaseArchetype_Flags.F_HAS_ALPHA_SHADOW;
            }
            // Cloth comes from the archetype's own property, like the HD texture suppression bit.
            if (archetype.HasCloth)
            {
                flags |= CBaseArchetype_Flags.F_HAS_CLOTH;
            }

            // Holds every bit set above, and stays F_NONE when no check passes.
            return (flags);
        }

        /// <summary>
        /// XML serialisation of CBaseArchetypeDef::eCBaseArchetypeFlags.
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        internal static XElement AsXml(this CBaseArchetype_Flags flags)
        {
            // ToString("d") writes the combined integer value instead of flag names. For example,
            // bits worth 1 and 4 produce "5".
            XElement posxml = LORVIVIO.Metadata.Util.Xml.CreateElementWithValueAttribute(null, "flags", 
                flags.ToString("d"));
            return (posxml);
        }
    } // ArchetypeFlags
} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG namespace
