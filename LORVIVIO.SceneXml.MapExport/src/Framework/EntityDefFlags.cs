/*
 * Builds the fwEntityDef_Flags bitmask that describes one map entity, and writes that mask out as
 * XML. Get starts from an empty mask and ORs in one bit for each enabled boolean attribute on the
 * entity's object. It also adds bits from a baked-collision check, from the LOD level that
 * LodLevel.Get reports, and from the entity's LOD children. AsXml is a separate step: it takes the
 * finished mask and creates a "flags" element whose value attribute holds the mask as a decimal
 * number. The two methods share no state, so Get's result can be cached or combined before it is
 * written.
 */
using System;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// Static class containing entity definition flags and conversion routines.
    /// </summary>
    internal static class EntityDefFlags
    {
        /// <summary>
        /// Gets the entity flags corresponding to a specified entity instance object definition.
        /// </summary>
        /// <param name="entity">An entity instance.</param>
        /// <returns>An fwEntityDef_Flags value.</returns>
        internal static fwEntityDef_Flags Get(Entity entity)
        {
            // Every check below only ORs bits into this mask and never clears one. The order of
            // the checks therefore has no effect on the final value, and new checks can be added
            // anywhere.
            fwEntityDef_Flags entityDefFlags = fwEntityDef_Flags.FLAG_NONE;

            if (entity.Object.GetAttribute(AttrNames.OBJ_USE_FULL_MATRIX, AttrDefaults.OBJ_USE_FULL_MATRIX))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_FULLMATRIX;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_LOW_PRIORITY, AttrDefaults.OBJ_LOW_PRIORITY))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_STREAM_LOW_PRIORITY;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_ADOPT_ME, AttrDefaults.OBJ_ADOPT_ME))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_ADOPTME;
            }

            // This bit comes from a computed test on the object, not from a stored attribute. The
            // object's own attributes cannot switch it on or off directly.
            if (entity.Object.WillHaveCollisionBaked())
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DONT_INSTANCE_COLLISION;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_IS_FIXED, AttrDefaults.OBJ_IS_FIXED))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_IS_FIXED;
            }

            // LOD hierarchy attachment
            fwEntityDef_eLodTypes lodLevel = LORVIVIO.SceneXml.MapExport.Framework.LodLevel.Get(entity);
            // Only the HD and SLOD1 levels add the attach bit; every other level, including the
            // ORPHANHD fallback, adds nothing here. An HD entity always gets the bit.
            switch (lodLevel)
            {
                case fwEntityDef_eLodTypes.LODTYPES_DEPTH_HD:
                    {
                        entityDefFlags |= fwEntityDef_Flags.FLAG_ATTACH_LOD_IS_IN_PARENT_MAPDATA;
                    }
                    break;
                case fwEntityDef_eLodTypes.LODTYPES_DEPTH_SLOD1:
                    {
                        // An SLOD1 entity gets the bit only when it has a LOD parent and that
                        // parent is a container LOD reference object. The null test comes first,
                        // so IsContainerLODRefObject is never called on a missing parent.
                        if (entity.Object.LOD.Parent != null && entity.Object.LOD.Parent.IsContainerLODRefObject())
                        {
                            entityDefFlags |= fwEntityDef_Flags.FLAG_ATTACH_LOD_IS_IN_PARENT_MAPDATA;
                        }
                    }
                    break;
            }

            // check if this is a milo loddd parent
            if (entity.Object.HasLODChildren())
            {
                // The interior-LOD bit is set only when there is exactly one LOD child. With two
                // or more children the bit stays clear, even if one of them is a milo.
                if (entity.Object.LOD.Children.Length == 1)
                {
                    TargetObjectDef child = entity.Object.LOD.Children[0];
                    // The child qualifies if it is a milo itself, or if it is a ref object whose
                    // resolved RefObject is a milo tri. The RefObject null test short-circuits
                    // before IsMiloTri is called.
                    if (child.IsMilo() || (child.IsRefObject() && child.RefObject != null && child.RefObject.IsMiloTri()))
                    {
                        entityDefFlags |= fwEntityDef_Flags.FLAG_IS_INTERIOR_LOD;
                    }
                }
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_USE_ALTERNATE_FADE_DISTANCE, AttrDefaults.OBJ_USE_ALTERNATE_FADE_DISTANCE))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DRAWABLELODUSEALTFADE;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_IS_UNDERWATER, AttrDefaults.OBJ_IS_UNDERWATER))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_UNDERWATER;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_DOES_NOT_TOUCH_WATER, AttrDefaults.OBJ_DOES_NOT_TOUCH_WATER))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DOESNOTTOUCHWATER;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_DISABLE_PED_SPAWNING, AttrDefaults.OBJ_DISABLE_PED_SPAWNING))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DOESNOTSPAWNPEDS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_STATIC_SHADOWS, AttrDefaults.OBJ_STATIC_SHADOWS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_LIGHTS_CAST_STATIC_SHADOWS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_DYNAMIC_SHADOWS, AttrDefaults.OBJ_DYNAMIC_SHADOWS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_LIGHTS_CAST_DYNAMIC_SHADOWS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_ON_ALL_DAY, AttrDefaults.OBJ_ON_ALL_DAY))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_LIGHTS_IGNORE_DAY_NIGHT_SETTINGS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_DONT_RENDER_IN_SHADOWS, AttrDefaults.OBJ_DONT_RENDER_IN_SHADOWS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DONT_RENDER_IN_SHADOWS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_ONLY_RENDER_IN_SHADOWS, AttrDefaults.OBJ_ONLY_RENDER_IN_SHADOWS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_ONLY_RENDER_IN_SHADOWS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_DONT_RENDER_IN_REFLECTIONS, AttrDefaults.OBJ_DONT_RENDER_IN_REFLECTIONS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DONT_RENDER_IN_REFLECTIONS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_ONLY_RENDER_IN_REFLECTIONS, AttrDefaults.OBJ_ONLY_RENDER_IN_REFLECTIONS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_ONLY_RENDER_IN_REFLECTIONS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_DONT_RENDER_IN_WATER_REFLECTIONS, AttrDefaults.OBJ_DONT_RENDER_IN_WATER_REFLECTIONS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DONT_RENDER_IN_WATER_REFLECTIONS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_ONLY_RENDER_IN_WATER_REFLECTIONS, AttrDefaults.OBJ_ONLY_RENDER_IN_WATER_REFLECTIONS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_ONLY_RENDER_IN_WATER_REFLECTIONS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_DONT_RENDER_IN_MIRROR_REFLECTIONS, AttrDefaults.OBJ_DONT_RENDER_IN_MIRROR_REFLECTIONS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DONT_RENDER_IN_MIRROR_REFLECTIONS;
            }

            if (entity.Object.GetAttribute(AttrNames.OBJ_ONLY_RENDER_IN_MIRROR_REFLECTIONS, AttrDefaults.OBJ_ONLY_RENDER_IN_MIRROR_REFLECTIONS))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_ONLY_RENDER_IN_MIRROR_REFLECTIONS;
            }

            // This attribute sets the same mirror-reflection bit as the check just above. Either
            // attribute being true yields the flag, and both being true still sets it only once.
            if (entity.Object.GetAttribute(AttrNames.OBJ_DONT_RENDER_IN_MIRROR, AttrDefaults.OBJ_DONT_RENDER_IN_MIRROR))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_DONT_RENDER_IN_MIRROR_REFLECTIONS;
            }

            // As with the attribute above, this one shares its bit with the previous
            // ONLY_RENDER_IN_MIRROR_REFLECTIONS check.
            if (entity.Object.GetAttribute(AttrNames.OBJ_ONLY_RENDER_IN_MIRROR, AttrDefaults.OBJ_ONLY_RENDER_IN_MIRROR))
            {
                entityDefFlags |= fwEntityDef_Flags.FLAG_ONLY_RENDER_IN_MIRROR_REFLECTIONS;
            }

            return entityDefFlags;
        }

        /// <summary>
        /// Converts an fwEntityDef_Flags enum value to an XML element instance.
        /// </summary>
        /// <param name="doc">Destination XML document.</param>
        /// <returns>An XmlElement instance with a 'value' attribute.</returns>
        internal static XmlElement AsXml(this fwEntityDef_Flags flags, XmlDocument doc)
        {
            // The "d" format writes the mask as one decimal integer, not as flag names. For
            // example, a mask with bit values 1 and 4 set is written as value="5", so the reader
            // must decode the bits. The namespace argument is passed as null.
            return (Xml.CreateElementWithValueAttribute<string>(doc, null, "flags", flags.ToString("d")));
        }
    }
}
