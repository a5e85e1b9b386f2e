/*
 * Turns scene object attributes into packed 32-bit flag words for the map export. Each kind of
 * object has a string array whose index is the bit position, and Collect sets bit n when the
 * object's boolean attribute at index n is true. The public getters only choose the array, while
 * time flags are read straight from one integer attribute. The enums give fixed numeric values for
 * light types and portal mirror types.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Game flag words worked out from scene object attributes. Each flag word is a list of
    /// boolean attributes, bit 0 first; a set attribute sets its bit.
    /// </summary>
    public static class Flags
    {
        #region Enumerations
        /// <summary>
        /// 2dfx light types.
        /// </summary>
        public enum TwodfxLightTypes
        {
            /// <summary>
            /// The explicit values fix the exported numbers, so members must not be renumbered.
            /// </summary>
            TWODFX_LIGHT_STANDARD = 0,
            TWODFX_LIGHT_SPOT = 1,
            TWODFX_LIGHT_CAPSULE = 2,
        }

        /// <summary>
        /// MLO portal mirror types (the portal's "mirror type" attribute).
        /// </summary>
        public enum MLOPortalMirrorType
        {
            /// <summary>
            /// Each member matches a numeric value of the portal's mirror type attribute.
            /// </summary>
            TYPE_NONE = 0,
            TYPE_STANDARD = 1,
            TYPE_WATER_SURFACE = 2,
            TYPE_WATER_SURFACE_EXTEND_TO_HORIZON = 3,
        }
        #endregion // Enumerations

        #region Constants
        /// <summary>Attribute holding the 24 hour bits of time objects and effects.</summary>
        private static readonly String ATTR_TIME_FLAGS = "time flags";

        /// <summary>
        /// The array order is the bit layout: "is fixed" is index 3, so it sets 0x8. Inserting an
        /// entry anywhere but the end moves every later bit.
        /// </summary>
        private static readonly String[] OBJECT_FLAGS = { "does not provide ai cover", "is ladder", "has anim",
            "is fixed", "dont cast shadows", "shadow only", "is tree", "is dynamic", "has door physics",
            "is fixed for navigation", "dont avoid by peds", "does not touch water", "static shadows",
            "dynamic shadows", "has pre reflected water proxy", "has drawable proxy for water reflections",
            "no ai cover", "is underwater" };
        private static readonly String[] MILO_FLAGS = { "office", "allow run", "cutscene only", "lod when locked",
            "no water reflection", "has lowlod portals" };
        /// <summary>
        /// "gps on" and "turn on gps" are separate attributes that land on bits 0 and 3.
        /// </summary>
        private static readonly String[] MILO_INSTANCE_FLAGS = { "gps on", "cap alpha", "short fade distance", "turn on gps" };
        private static readonly String[] MLO_ROOM_FLAGS = { "freeze vehicles", "freeze peds", "no directional light",
            "no exterior lights", "force freeze", "reduce cars", "reduce peds", "force directional light on",
            "dont render exterior", "mirror potentially visible" };
        private static readonly String[] MLO_PORTAL_FLAGS = { "one way", "link", "mirror", "ignore modifier",
            "mirror using expensive shaders", "low lod only", "allow closing", "mirror can see directional",
            "mirror using portal traversal", "mirror floor", "mirror can see exterior view", "water surface",
            "water surface extend to horizon", "use light bleed" };
        private static readonly String[] CARGEN_FLAGS = { "high priority", "police", "firetruck", "ambulance",
            "active during day", "active at night", "align left", "align right", "single player", "network player",
            "low priority" };
        /// <summary>
        /// Holds 24 entries, bits 0 to 23; every array stays within the 32 bits of the result.
        /// </summary>
        private static readonly String[] LIGHT_FLAGS = { "interior only", "exterior only", "dont use in cutscene",
            "vehicle", "fx", "texture projection", "cast shadows", "cast static shadows", "cast dynamic shadows",
            "calc from sun", "enable buzzing", "force buzzing", "draw volume", "no specular", "both interior and exterior",
            "corona only", "not in reflection", "only in reflection", "use cull plane", "use volume outer colour",
            "cast higher res shadows", "cast only lowres shadows", "far lod light", "dont light alpha" };
        /// <summary>
        /// Explosion and decal arrays are this list without "has tint", so the same attribute sits
        /// one bit lower there: "play on parent" is bit 2 here but bit 1 in those arrays.
        /// </summary>
        private static readonly String[] PARTICLE_FLAGS = { "has tint", "ignore damage model", "play on parent",
            "only on damage model", "allow rubber bullet shot fx", "allow electric bullet shot fx" };
        private static readonly String[] EXPLOSION_FLAGS = { "ignore damage model", "play on parent", "only on damage model",
            "allow rubber bullet shot fx", "allow electric bullet shot fx" };
        private static readonly String[] DECAL_FLAGS = { "ignore damage model", "play on parent", "only on damage model",
            "allow rubber bullet shot fx", "allow electric bullet shot fx" };
        private static readonly String[] LIGHTSHAFT_FLAGS = { "use sun light direction", "use sun light colour",
            "scale by sun colour", "scale by sun intensity", "draw in front and behind" };
        /// <summary>
        /// A single-entry list, so the result is only ever 0 or 1.
        /// </summary>
        private static readonly String[] PROCOBJECT_FLAGS = { "align obj" };
        private static readonly String[] WINDDISTURBANCE_FLAGS = { "strength multiplies down" };
        #endregion // Constants

        #region Static Controller Methods
        /// <summary>
        /// Each getter differs only in the array it passes to Collect, so two getters sharing one
        /// array would give identical words.
        /// </summary>
        public static UInt32 GetFlags(ObjectDef obj) { return (Collect(obj, OBJECT_FLAGS)); }
        public static UInt32 GetMiloFlags(ObjectDef obj) { return (Collect(obj, MILO_FLAGS)); }
        public static UInt32 GetMiloInstanceFlags(ObjectDef obj) { return (Collect(obj, MILO_INSTANCE_FLAGS)); }
        public static UInt32 GetMloRoomFlags(ObjectDef obj) { return (Collect(obj, MLO_ROOM_FLAGS)); }
        public static UInt32 GetMloPortalFlags(ObjectDef obj) { return (Collect(obj, MLO_PORTAL_FLAGS)); }
        public static UInt32 GetCarGenFlags(ObjectDef obj) { return (Collect(obj, CARGEN_FLAGS)); }
        public static UInt32 GetLightFlags(ObjectDef obj) { return (Collect(obj, LIGHT_FLAGS)); }
        public static UInt32 GetParticleFlags(ObjectDef obj) { return (Collect(obj, PARTICLE_FLAGS)); }
        public static UInt32 GetExplosionFlags(ObjectDef obj) { return (Collect(obj, EXPLOSION_FLAGS)); }
        public static UInt32 GetDecalFlags(ObjectDef obj) { return (Collect(obj, DECAL_FLAGS)); }
        public static UInt32 GetLightShaftFlags(ObjectDef obj) { return (Collect(obj, LIGHTSHAFT_FLAGS)); }
        public static UInt32 GetProcObjectFlags(ObjectDef obj) { return (Collect(obj, PROCOBJECT_FLAGS)); }
        public static UInt32 GetWindDisturbanceFlags(ObjectDef obj) { return (Collect(obj, WINDDISTURBANCE_FLAGS)); }

        /// <summary>
        /// Hour bits (bit n: on during hour n) of a time object or effect; the default applies
        /// when the object has no time flags attribute.
        /// </summary>
        public static UInt32 GetTimeFlags(ObjectDef obj, UInt32 defaultFlags = 0)
        {
            // An absent attribute returns the default unchanged, without going through the
            // attribute read.
            if (!obj.HasAttribute(ATTR_TIME_FLAGS))
                return (defaultFlags);
            // The attribute is read as an int, with the default cast to int, and then cast back to
            // UInt32, so bit patterns carry through the casts unchanged.
            return ((UInt32)obj.GetAttribute(ATTR_TIME_FLAGS, (int)defaultFlags));
        }
        #endregion // Static Controller Methods

        #region Private Methods
        /// <summary>
        /// Attributes missing from the object read as false and leave their bit clear, so an object
        /// with none of them gives 0.
        /// </summary>
        private static UInt32 Collect(ObjectDef obj, String[] attributes)
        {
            UInt32 flags = 0;
            for (int bit = 0; bit < attributes.Length; ++bit)
            {
                // With "is ladder" (index 1) and "is fixed" (index 3) set in OBJECT_FLAGS, the
                // bits 0x2 and 0x8 give 0xA, that is 10.
                if (obj.GetAttribute(attributes[bit], false))
                    flags |= (1u << bit);
            }
            return (flags);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
