/*
 * Holds integer type codes for 2dfx effects: one set for the IDE format and a separate set for the
 * meta format.
 */
namespace LORVIVIO.SceneXml.MapExport
{
    #region IDE 2dfx Types

    internal static class IDE2dfxTypes
    {
        /// <summary>
        /// These are static readonly fields, not const, so they can't be used as switch case
        /// labels. The light and light-photo codes share the same value, so that value alone can't
        /// tell them apart.
        /// </summary>
        public static readonly int TWODFX_LIGHT = 0;
        public static readonly int TWODFX_LIGHT_PHOTO = 0;
        public static readonly int TWODFX_PARTICLE_EFFECT = 1;
        public static readonly int TWODFX_EXPLOSION_EFFECT = 2;

        public static readonly int TWODFX_PROC_OBJECT = 12;
        public static readonly int TWODFX_SCRIPT = 13;
        public static readonly int TWODFX_LADDER = 14;
        public static readonly int TWODFX_AUDIO_EMITTER = 15;
        public static readonly int TWODFX_SPAWN_POINT = 17;
        public static readonly int TWODFX_LIGHT_SHAFT = 18;
        public static readonly int TWODFX_SCROLLBARS = 19;
        public static readonly int TWODFX_SWAYABLE_EFFECT = 21;
        public static readonly int TWODFX_BUOYANCY = 22;
        public static readonly int TWODFX_WALK_DONT_WALK = 23;
        public static readonly int TWODFX_LEDGE = 24;
    }

    #endregion // IDE 2dfx Types

    #region Meta 2dfx Types

    internal static class META2dfxTypes
    {
        /// <summary>
        /// The meta set uses its own numbering, so the particle effect code here is not the same as
        /// the IDE particle effect code.
        /// </summary>
        public static readonly int TWODFX_PARTICLE_EFFECT = 0;
    }

    #endregion // Meta 2dfx Types
}
