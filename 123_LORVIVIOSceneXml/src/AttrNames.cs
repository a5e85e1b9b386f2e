using System;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// Object attribute names (3ds Max object attributes), lower case as stored by ObjectDef.
    /// </summary>
    public static class AttrNames
    {
        /// <summary>
        /// Texture dictionary name [string].
        /// </summary>
        public static readonly string OBJ_TXD = "TXD".ToLower();

        /// <summary>
        /// LOD distance [float].
        /// </summary>
        public static readonly string OBJ_LOD_DISTANCE = "LOD distance".ToLower();

        /// <summary>
        /// Don't export flag [bool].
        /// </summary>
        public static readonly string OBJ_DONT_EXPORT = "Dont Export".ToLower();

        /// <summary>
        /// Fragment flag [bool].
        /// </summary>
        public static readonly string OBJ_IS_FRAGMENT = "Is Fragment".ToLower();
    }

    /// <summary>
    /// Object attribute default values.
    /// </summary>
    public static class AttrDefaults
    {
        public static readonly string OBJ_TXD = String.Empty;
        public static readonly float OBJ_LOD_DISTANCE = 100.0f;
        public static readonly bool OBJ_DONT_EXPORT = false;
        public static readonly bool OBJ_IS_FRAGMENT = false;
    }
} // LORVIVIO.SceneXml namespace
