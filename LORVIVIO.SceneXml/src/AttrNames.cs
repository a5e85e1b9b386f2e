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

        /// <summary>
        /// Block owner [string].
        /// </summary>
        public static readonly string BLOCK_OWNER = "owner";

        /// <summary>
        /// Collision group [string].
        /// </summary>
        public static readonly string OBJ_COLLISION_GROUP = "collision group";

        /// <summary>
        /// Ipl group [string].
        /// </summary>
        public static readonly string OBJ_IPL_GROUP = "ipl group";

        /// <summary>
        /// Use full matrix [bool].
        /// </summary>
        public static readonly string OBJ_USE_FULL_MATRIX = "use full matrix";

        /// <summary>
        /// Compostie order [int].
        /// </summary>
        public static readonly string COLL_COMPOSTIE_ORDER = "compostie order";

        /// <summary>
        /// Is dynamic [bool].
        /// </summary>
        public static readonly string OBJ_IS_DYNAMIC = "is dynamic";

        /// <summary>
        /// Real txd [string].
        /// </summary>
        public static readonly string OBJ_REAL_TXD = "real txd";

        /// <summary>
        /// Streetname [string].
        /// </summary>
        public static readonly string VEHNOD_STREETNAME = "streetname";

        /// <summary>
        /// Density [int].
        /// </summary>
        public static readonly string VEHNOD_DENSITY = "density";

        /// <summary>
        /// Lanes in [int].
        /// </summary>
        public static readonly string VEHLNK_LANES_IN = "lanes in";

        /// <summary>
        /// Lanes out [int].
        /// </summary>
        public static readonly string VEHLNK_LANES_OUT = "lanes out";

        /// <summary>
        /// Special [bool].
        /// </summary>
        public static readonly string VEHNOD_SPECIAL = "special";

        /// <summary>
        /// Disabled [bool].
        /// </summary>
        public static readonly string VEHNOD_DISABLED = "disabled";

        /// <summary>
        /// Shortcut [bool].
        /// </summary>
        public static readonly string VEHLNK_SHORTCUT = "shortcut";

        /// <summary>
        /// Nonavigation [bool].
        /// </summary>
        public static readonly string VEHLNK_NONAVIGATION = "nonavigation";

        /// <summary>
        /// Group name [string].
        /// </summary>
        public static readonly string OBJ_GROUP_NAME = "group name";

        /// <summary>
        /// Anim state [string].
        /// </summary>
        public static readonly string OBJ_ANIM_STATE = "anim state";

        /// <summary>
        /// Is fixed [bool].
        /// </summary>
        public static readonly string OBJ_IS_FIXED = "is fixed";

        /// <summary>
        /// Police [bool].
        /// </summary>
        public static readonly string CARGEN_POLICE = "police";

        /// <summary>
        /// Firetruck [bool].
        /// </summary>
        public static readonly string CARGEN_FIRETRUCK = "firetruck";

        /// <summary>
        /// Ambulance [bool].
        /// </summary>
        public static readonly string CARGEN_AMBULANCE = "ambulance";

        /// <summary>
        /// Model [string].
        /// </summary>
        public static readonly string CARGEN_MODEL = "model";

        /// <summary>
        /// High priority [int].
        /// </summary>
        public static readonly string CARGEN_HIGH_PRIORITY = "high priority";

        /// <summary>
        /// Is cloth [bool].
        /// </summary>
        public static readonly string OBJ_IS_CLOTH = "is cloth";

        /// <summary>
        /// Priority [int].
        /// </summary>
        public static readonly string OBJ_PRIORITY = "priority";

        /// <summary>
        /// Low priority [bool].
        /// </summary>
        public static readonly string OBJ_LOW_PRIORITY = "low priority";

        /// <summary>
        /// Instance lod distance [bool].
        /// </summary>
        public static readonly string OBJ_INSTANCE_LOD_DISTANCE = "instance lod distance";

        /// <summary>
        /// Child lod distance [float].
        /// </summary>
        public static readonly string OBJ_CHILD_LOD_DISTANCE = "child lod distance";

        /// <summary>
        /// Dont add to ipl [bool].
        /// </summary>
        public static readonly string OBJ_DONT_ADD_TO_IPL = "dont add to ipl";

        /// <summary>
        /// Permanent archtype [bool].
        /// </summary>
        public static readonly string OBJ_PERMANENT_ARCHTYPE = "permanent archtype";

        /// <summary>
        /// Proc object [string].
        /// </summary>
        public static readonly string TWODFX_PROC_OBJECT = "proc object";

        /// <summary>
        /// Dont export [bool].
        /// </summary>
        public static readonly string PROPGROUP_DONT_EXPORT = "dont export";

        /// <summary>
        /// Hd textures distance [float].
        /// </summary>
        public static readonly string OBJ_HD_TEXTURES_DISTANCE = "hd textures distance";

        /// <summary>
        /// Suppress hd textures [bool].
        /// </summary>
        public static readonly string OBJ_SUPPRESS_HD_TEXTURES = "suppress hd textures";

        /// <summary>
        /// Attribute [int].
        /// </summary>
        public static readonly string OBJ_ATTRIBUTE = "attribute";

        /// <summary>
        /// Shadow only [bool].
        /// </summary>
        public static readonly string OBJ_SHADOW_ONLY = "shadow only";

        /// <summary>
        /// Txd dlc [bool].
        /// </summary>
        public static readonly string OBJ_TXD_DLC = "txd dlc";

        /// <summary>
        /// Model group [string].
        /// </summary>
        public static readonly string OBJ_MODEL_GROUP = "model group";

        /// <summary>
        /// Anim [string].
        /// </summary>
        public static readonly string OBJ_ANIM = "anim";

        /// <summary>
        /// Critical [bool].
        /// </summary>
        public static readonly string OBJ_CRITICAL = "critical";

        /// <summary>
        /// Lod distance [float].
        /// </summary>
        public static readonly string STATEDANIM_LOD_DISTANCE = "lod distance";

        /// <summary>
        /// Ambient occlusion multiplier [int].
        /// </summary>
        public static readonly string OBJ_AMBIENT_OCCLUSION_MULTIPLIER = "ambient occlusion multiplier";

        /// <summary>
        /// Artificial ambient occlusion multiplier [int].
        /// </summary>
        public static readonly string OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER = "artificial ambient occlusion multiplier";

        /// <summary>
        /// Tint [int].
        /// </summary>
        public static readonly string OBJ_TINT = "tint";

        /// <summary>
        /// Light group [int].
        /// </summary>
        public static readonly string OBJ_LIGHT_GROUP = "light group";

        /// <summary>
        /// Groupid [int].
        /// </summary>
        public static readonly string MILOTRI_GROUPID = "groupid";

        /// <summary>
        /// Floorid [int].
        /// </summary>
        public static readonly string MILOTRI_FLOORID = "floorid";

        /// <summary>
        /// Groupid [int].
        /// </summary>
        public static readonly string OBJ_GROUPID = "groupid";

        /// <summary>
        /// Groupid [int].
        /// </summary>
        public static readonly string MILO_GROUPID = "groupid";

        /// <summary>
        /// Default entity sets [string].
        /// </summary>
        public static readonly string OBJ_DEFAULT_ENTITY_SETS = "default entity sets";

        /// <summary>
        /// Mlo link [bool].
        /// </summary>
        public static readonly string MLOPORTAL_MLO_LINK = "mlo link";

        /// <summary>
        /// Colour1 [int].
        /// </summary>
        public static readonly string CARGEN_COLOUR1 = "colour1";

        /// <summary>
        /// Colour2 [int].
        /// </summary>
        public static readonly string CARGEN_COLOUR2 = "colour2";

        /// <summary>
        /// Colour3 [int].
        /// </summary>
        public static readonly string CARGEN_COLOUR3 = "colour3";

        /// <summary>
        /// Colour4 [int].
        /// </summary>
        public static readonly string CARGEN_COLOUR4 = "colour4";

        /// <summary>
        /// Alarm chance [int].
        /// </summary>
        public static readonly string CARGEN_ALARM_CHANCE = "alarm chance";

        /// <summary>
        /// Locked chance [int].
        /// </summary>
        public static readonly string CARGEN_LOCKED_CHANCE = "locked chance";

        /// <summary>
        /// Model set [string].
        /// </summary>
        public static readonly string CARGEN_MODEL_SET = "model set";

        /// <summary>
        /// Tcyc box percentage [float].
        /// </summary>
        public static readonly string TWODFX_TCYC_BOX_PERCENTAGE = "tcyc box percentage";

        /// <summary>
        /// Tcyc box start hour [int].
        /// </summary>
        public static readonly string TWODFX_TCYC_BOX_START_HOUR = "tcyc box start hour";

        /// <summary>
        /// Tcyc box end hour [int].
        /// </summary>
        public static readonly string TWODFX_TCYC_BOX_END_HOUR = "tcyc box end hour";

        /// <summary>
        /// Tcyc box idstring [string].
        /// </summary>
        public static readonly string TWODFX_TCYC_BOX_IDSTRING = "tcyc box idstring";

        /// <summary>
        /// Tcyc box range [float].
        /// </summary>
        public static readonly string TWODFX_TCYC_BOX_RANGE = "tcyc box range";

        /// <summary>
        /// Light dont export [bool].
        /// </summary>
        public static readonly string TWODFX_LIGHT_DONT_EXPORT = "light dont export";

        /// <summary>
        /// Light flashiness [int].
        /// </summary>
        public static readonly string TWODFX_LIGHT_FLASHINESS = "light flashiness";

        /// <summary>
        /// Light volume intensity [float].
        /// </summary>
        public static readonly string TWODFX_LIGHT_VOLUME_INTENSITY = "light volume intensity";

        /// <summary>
        /// Light volume size [float].
        /// </summary>
        public static readonly string TWODFX_LIGHT_VOLUME_SIZE = "light volume size";

        /// <summary>
        /// Light attach [int].
        /// </summary>
        public static readonly string TWODFX_LIGHT_ATTACH = "light attach";

        /// <summary>
        /// Light corona size [float].
        /// </summary>
        public static readonly string TWODFX_LIGHT_CORONA_SIZE = "light corona size";

        /// <summary>
        /// Light corona intensity [float].
        /// </summary>
        public static readonly string TWODFX_LIGHT_CORONA_INTENSITY = "light corona intensity";

        /// <summary>
        /// Light corona zbias [float].
        /// </summary>
        public static readonly string TWODFX_LIGHT_CORONA_ZBIAS = "light corona zbias";

        /// <summary>
        /// Light shadow name [string].
        /// </summary>
        public static readonly string TWODFX_LIGHT_SHADOW_NAME = "light shadow name";

        /// <summary>
        /// Light light fade distance [int].
        /// </summary>
        public static readonly string TWODFX_LIGHT_LIGHT_FADE_DISTANCE = "light light fade distance";

        /// <summary>
        /// Light volume fade distance [int].
        /// </summary>
        public static readonly string TWODFX_LIGHT_VOLUME_FADE_DISTANCE = "light volume fade distance";

        /// <summary>
        /// Light shadow fade distance [int].
        /// </summary>
        public static readonly string TWODFX_LIGHT_SHADOW_FADE_DISTANCE = "light shadow fade distance";

        /// <summary>
        /// Light specular fade distance [int].
        /// </summary>
        public static readonly string TWODFX_LIGHT_SPECULAR_FADE_DISTANCE = "light specular fade distance";

        /// <summary>
        /// Light shadow near clip [float].
        /// </summary>
        public static readonly string TWODFX_LIGHT_SHADOW_NEAR_CLIP = "light shadow near clip";

        /// <summary>
        /// Light shadow blur [float].
        /// </summary>
        public static readonly string TWODFX_LIGHT_SHADOW_BLUR = "light shadow blur";

        /// <summary>
        /// Spawnpoint start time [int].
        /// </summary>
        public static readonly string TWODFX_SPAWNPOINT_START_TIME = "spawnpoint start time";

        /// <summary>
        /// Spawnpoint end time [int].
        /// </summary>
        public static readonly string TWODFX_SPAWNPOINT_END_TIME = "spawnpoint end time";

        /// <summary>
        /// Spawnpoint model set [string].
        /// </summary>
        public static readonly string TWODFX_SPAWNPOINT_MODEL_SET = "spawnpoint model set";

        /// <summary>
        /// Spawnpoint availability [int].
        /// </summary>
        public static readonly string TWODFX_SPAWNPOINT_AVAILABILITY = "spawnpoint availability";

        /// <summary>
        /// Spawnpoint time till ped leaves [float].
        /// </summary>
        public static readonly string TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES = "spawnpoint time till ped leaves";

        /// <summary>
        /// Spawnpoint radius [float].
        /// </summary>
        public static readonly string TWODFX_SPAWNPOINT_RADIUS = "spawnpoint radius";

        /// <summary>
        /// Door enable limit angle [bool].
        /// </summary>
        public static readonly string TWODFX_DOOR_ENABLE_LIMIT_ANGLE = "door enable limit angle";

        /// <summary>
        /// Door starts locked [bool].
        /// </summary>
        public static readonly string TWODFX_DOOR_STARTS_LOCKED = "door starts locked";

        /// <summary>
        /// Door can break [bool].
        /// </summary>
        public static readonly string TWODFX_DOOR_CAN_BREAK = "door can break";

        /// <summary>
        /// Door limit angle [float].
        /// </summary>
        public static readonly string TWODFX_DOOR_LIMIT_ANGLE = "door limit angle";

        /// <summary>
        /// Door door target ratio [float].
        /// </summary>
        public static readonly string TWODFX_DOOR_DOOR_TARGET_RATIO = "door door target ratio";

        /// <summary>
        /// Stationary reactions [bool].
        /// </summary>
        public static readonly string SPAWNPOINTFLAGS_STATIONARY_REACTIONS = "stationary reactions";

        /// <summary>
        /// No spawn [bool].
        /// </summary>
        public static readonly string SPAWNPOINTFLAGS_NO_SPAWN = "no spawn";

        /// <summary>
        /// Light reflection [bool].
        /// </summary>
        public static readonly string OBJ_LIGHT_REFLECTION = "light reflection";

        /// <summary>
        /// Do not fade [bool].
        /// </summary>
        public static readonly string OBJ_DO_NOT_FADE = "do not fade";

        /// <summary>
        /// Draw last [bool].
        /// </summary>
        public static readonly string OBJ_DRAW_LAST = "draw last";

        /// <summary>
        /// Climbable by ai [bool].
        /// </summary>
        public static readonly string OBJ_CLIMBABLE_BY_AI = "climbable by ai";

        /// <summary>
        /// Dont write zbuffer [bool].
        /// </summary>
        public static readonly string OBJ_DONT_WRITE_ZBUFFER = "dont write zbuffer";

        /// <summary>
        /// Tough for bullets [bool].
        /// </summary>
        public static readonly string OBJ_TOUGH_FOR_BULLETS = "tough for bullets";

        /// <summary>
        /// Has anim [bool].
        /// </summary>
        public static readonly string OBJ_HAS_ANIM = "has anim";

        /// <summary>
        /// Has uv anim [bool].
        /// </summary>
        public static readonly string OBJ_HAS_UV_ANIM = "has uv anim";

        /// <summary>
        /// Dont cast shadows [bool].
        /// </summary>
        public static readonly string OBJ_DONT_CAST_SHADOWS = "dont cast shadows";

        /// <summary>
        /// Cast texture shadows [bool].
        /// </summary>
        public static readonly string OBJ_CAST_TEXTURE_SHADOWS = "cast texture shadows";

        /// <summary>
        /// Dont collide with flyer [bool].
        /// </summary>
        public static readonly string OBJ_DONT_COLLIDE_WITH_FLYER = "dont collide with flyer";

        /// <summary>
        /// Is tree [bool].
        /// </summary>
        public static readonly string OBJ_IS_TREE = "is tree";

        /// <summary>
        /// Does not provide ai cover [bool].
        /// </summary>
        public static readonly string OBJ_DOES_NOT_PROVIDE_AI_COVER = "does not provide ai cover";

        /// <summary>
        /// Reverse cover for player [bool].
        /// </summary>
        public static readonly string OBJ_REVERSE_COVER_FOR_PLAYER = "reverse cover for player";

        /// <summary>
        /// Is ladder [bool].
        /// </summary>
        public static readonly string OBJ_IS_LADDER = "is ladder";

        /// <summary>
        /// Has door physics [bool].
        /// </summary>
        public static readonly string OBJ_HAS_DOOR_PHYSICS = "has door physics";

        /// <summary>
        /// Is fixed for navigation [bool].
        /// </summary>
        public static readonly string OBJ_IS_FIXED_FOR_NAVIGATION = "is fixed for navigation";

        /// <summary>
        /// Dont avoid by peds [bool].
        /// </summary>
        public static readonly string OBJ_DONT_AVOID_BY_PEDS = "dont avoid by peds";

        /// <summary>
        /// Enable ambient multiplier [bool].
        /// </summary>
        public static readonly string OBJ_ENABLE_AMBIENT_MULTIPLIER = "enable ambient multiplier";

        /// <summary>
        /// Is debug [bool].
        /// </summary>
        public static readonly string OBJ_IS_DEBUG = "is debug";

        /// <summary>
        /// Override physics bounds [bool].
        /// </summary>
        public static readonly string OBJ_OVERRIDE_PHYSICS_BOUNDS = "override physics bounds";

        /// <summary>
        /// Autostart anim [bool].
        /// </summary>
        public static readonly string OBJ_AUTOSTART_ANIM = "autostart anim";

        /// <summary>
        /// Has pre reflected water proxy [bool].
        /// </summary>
        public static readonly string OBJ_HAS_PRE_REFLECTED_WATER_PROXY = "has pre reflected water proxy";

        /// <summary>
        /// Has drawable proxy for water reflections [bool].
        /// </summary>
        public static readonly string OBJ_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS = "has drawable proxy for water reflections";

        /// <summary>
        /// Has alpha shadow [bool].
        /// </summary>
        public static readonly string OBJ_HAS_ALPHA_SHADOW = "has alpha shadow";

        /// <summary>
        /// Detail [float].
        /// </summary>
        public static readonly string MILO_DETAIL = "detail";

        /// <summary>
        /// Anim start [int].
        /// </summary>
        public static readonly string STATEDANIM_ANIM_START = "anim start";

        /// <summary>
        /// Anim end [int].
        /// </summary>
        public static readonly string STATEDANIM_ANIM_END = "anim end";

        /// <summary>
        /// Audio emitter effect [string].
        /// </summary>
        public static readonly string TWODFX_AUDIO_EMITTER_EFFECT = "audio emitter effect";

        /// <summary>
        /// Decal name [string].
        /// </summary>
        public static readonly string TWODFX_DECAL_NAME = "decal name";

        /// <summary>
        /// Decal trigger [int].
        /// </summary>
        public static readonly string TWODFX_DECAL_TRIGGER = "decal trigger";

        /// <summary>
        /// Decal attach to all [bool].
        /// </summary>
        public static readonly string TWODFX_DECAL_ATTACH_TO_ALL = "decal attach to all";

        /// <summary>
        /// Decal attach [int].
        /// </summary>
        public static readonly string TWODFX_DECAL_ATTACH = "decal attach";

        /// <summary>
        /// Decal scale [float].
        /// </summary>
        public static readonly string TWODFX_DECAL_SCALE = "decal scale";

        /// <summary>
        /// Particle probability [int].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_PROBABILITY = "particle probability";

        /// <summary>
        /// Explosion trigger [int].
        /// </summary>
        public static readonly string TWODFX_EXPLOSION_TRIGGER = "explosion trigger";

        /// <summary>
        /// Explosion attach to all [bool].
        /// </summary>
        public static readonly string TWODFX_EXPLOSION_ATTACH_TO_ALL = "explosion attach to all";

        /// <summary>
        /// Explosion attach [int].
        /// </summary>
        public static readonly string TWODFX_EXPLOSION_ATTACH = "explosion attach";

        /// <summary>
        /// Explosion name [string].
        /// </summary>
        public static readonly string TWODFX_EXPLOSION_NAME = "explosion name";

        /// <summary>
        /// Particle dontexport [bool].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_DONTEXPORT = "particle dontexport";

        /// <summary>
        /// Particle name [string].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_NAME = "particle name";

        /// <summary>
        /// Particle attach [int].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_ATTACH = "particle attach";

        /// <summary>
        /// Particle attach to all [bool].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_ATTACH_TO_ALL = "particle attach to all";

        /// <summary>
        /// Particle scale [float].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_SCALE = "particle scale";

        /// <summary>
        /// Particle colour r [int].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_COLOUR_R = "particle colour r";

        /// <summary>
        /// Particle colour g [int].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_COLOUR_G = "particle colour g";

        /// <summary>
        /// Particle colour b [int].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_COLOUR_B = "particle colour b";

        /// <summary>
        /// Particle colour a [int].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_COLOUR_A = "particle colour a";

        /// <summary>
        /// Lightshaft length [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_LENGTH = "lightshaft length";

        /// <summary>
        /// Lightshaft intensity [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_INTENSITY = "lightshaft intensity";

        /// <summary>
        /// Lightshaft direction x [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_DIRECTION_X = "lightshaft direction x";

        /// <summary>
        /// Lightshaft direction y [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_DIRECTION_Y = "lightshaft direction y";

        /// <summary>
        /// Lightshaft direction z [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_DIRECTION_Z = "lightshaft direction z";

        /// <summary>
        /// Lightshaft colour r [int].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_COLOUR_R = "lightshaft colour r";

        /// <summary>
        /// Lightshaft colour g [int].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_COLOUR_G = "lightshaft colour g";

        /// <summary>
        /// Lightshaft colour b [int].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_COLOUR_B = "lightshaft colour b";

        /// <summary>
        /// Lightshaft direction amount [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_DIRECTION_AMOUNT = "lightshaft direction amount";

        /// <summary>
        /// Lightshaft softness [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_SOFTNESS = "lightshaft softness";

        /// <summary>
        /// Lightshaft density type [int].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_DENSITY_TYPE = "lightshaft density type";

        /// <summary>
        /// Lightshaft volume type [int].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_VOLUME_TYPE = "lightshaft volume type";

        /// <summary>
        /// Lightshaft fade in time start [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_FADE_IN_TIME_START = "lightshaft fade in time start";

        /// <summary>
        /// Lightshaft fade in time end [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_FADE_IN_TIME_END = "lightshaft fade in time end";

        /// <summary>
        /// Lightshaft fade out time start [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_FADE_OUT_TIME_START = "lightshaft fade out time start";

        /// <summary>
        /// Lightshaft fade out time end [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_FADE_OUT_TIME_END = "lightshaft fade out time end";

        /// <summary>
        /// Lightshaft fade distance start [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_FADE_DISTANCE_START = "lightshaft fade distance start";

        /// <summary>
        /// Lightshaft fade distance end [float].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_FADE_DISTANCE_END = "lightshaft fade distance end";

        /// <summary>
        /// Lightshaft flashiness [int].
        /// </summary>
        public static readonly string TWODFX_LIGHTSHAFT_FLASHINESS = "lightshaft flashiness";

        /// <summary>
        /// Swayable boneid [int].
        /// </summary>
        public static readonly string TWODFX_SWAYABLE_BONEID = "swayable boneid";

        /// <summary>
        /// Swayable low wind speed [float].
        /// </summary>
        public static readonly string TWODFX_SWAYABLE_LOW_WIND_SPEED = "swayable low wind speed";

        /// <summary>
        /// Swayable low wind amplitude [float].
        /// </summary>
        public static readonly string TWODFX_SWAYABLE_LOW_WIND_AMPLITUDE = "swayable low wind amplitude";

        /// <summary>
        /// Swayable high wind speed [float].
        /// </summary>
        public static readonly string TWODFX_SWAYABLE_HIGH_WIND_SPEED = "swayable high wind speed";

        /// <summary>
        /// Swayable high wind amplitude [float].
        /// </summary>
        public static readonly string TWODFX_SWAYABLE_HIGH_WIND_AMPLITUDE = "swayable high wind amplitude";

        /// <summary>
        /// Proc spacing [float].
        /// </summary>
        public static readonly string TWODFX_PROC_SPACING = "proc spacing";

        /// <summary>
        /// Proc min scale [float].
        /// </summary>
        public static readonly string TWODFX_PROC_MIN_SCALE = "proc min scale";

        /// <summary>
        /// Proc max scale [float].
        /// </summary>
        public static readonly string TWODFX_PROC_MAX_SCALE = "proc max scale";

        /// <summary>
        /// Proc min scale z [float].
        /// </summary>
        public static readonly string TWODFX_PROC_MIN_SCALE_Z = "proc min scale z";

        /// <summary>
        /// Proc max scale z [float].
        /// </summary>
        public static readonly string TWODFX_PROC_MAX_SCALE_Z = "proc max scale z";

        /// <summary>
        /// Proc min z offset [float].
        /// </summary>
        public static readonly string TWODFX_PROC_MIN_Z_OFFSET = "proc min z offset";

        /// <summary>
        /// Proc max z offset [float].
        /// </summary>
        public static readonly string TWODFX_PROC_MAX_Z_OFFSET = "proc max z offset";

        /// <summary>
        /// Name [string].
        /// </summary>
        public static readonly string SCRIPT_NAME = "name";

        /// <summary>
        /// Rsladder can get off at bottom [bool].
        /// </summary>
        public static readonly string TWODFX_RSLADDER_CAN_GET_OFF_AT_BOTTOM = "rsladder can get off at bottom";

        /// <summary>
        /// Rsladder can get off at top [bool].
        /// </summary>
        public static readonly string TWODFX_RSLADDER_CAN_GET_OFF_AT_TOP = "rsladder can get off at top";

        /// <summary>
        /// Ladder can get off at top [bool].
        /// </summary>
        public static readonly string TWODFX_LADDER_CAN_GET_OFF_AT_TOP = "ladder can get off at top";

        /// <summary>
        /// Wind type [int].
        /// </summary>
        public static readonly string TWODFX_WIND_TYPE = "wind type";

        /// <summary>
        /// Wind attach to all [bool].
        /// </summary>
        public static readonly string TWODFX_WIND_ATTACH_TO_ALL = "wind attach to all";

        /// <summary>
        /// Wind attach [int].
        /// </summary>
        public static readonly string TWODFX_WIND_ATTACH = "wind attach";

        /// <summary>
        /// Wind strength [float].
        /// </summary>
        public static readonly string TWODFX_WIND_STRENGTH = "wind strength";

        /// <summary>
        /// Expression dictionary name [string].
        /// </summary>
        public static readonly string TWODFX_EXPRESSION_DICTIONARY_NAME = "expression dictionary name";

        /// <summary>
        /// Expression name [string].
        /// </summary>
        public static readonly string TWODFX_EXPRESSION_NAME = "expression name";

        /// <summary>
        /// Expression creature metadata name [string].
        /// </summary>
        public static readonly string TWODFX_EXPRESSION_CREATURE_METADATA_NAME = "expression creature metadata name";

        /// <summary>
        /// Expression init on collision [bool].
        /// </summary>
        public static readonly string TWODFX_EXPRESSION_INIT_ON_COLLISION = "expression init on collision";

        /// <summary>
        /// Mirror type [int].
        /// </summary>
        public static readonly string MLOPORTAL_MIRROR_TYPE = "mirror type";

        /// <summary>
        /// Mirror priority [int].
        /// </summary>
        public static readonly string MLOPORTAL_MIRROR_PRIORITY = "mirror priority";

        /// <summary>
        /// Opacity [float].
        /// </summary>
        public static readonly string MLOPORTAL_OPACITY = "opacity";

        /// <summary>
        /// Blend [float].
        /// </summary>
        public static readonly string MLOROOM_BLEND = "blend";

        /// <summary>
        /// Timecycle [string].
        /// </summary>
        public static readonly string MLOROOM_TIMECYCLE = "timecycle";

        /// <summary>
        /// Secondary timecycle [string].
        /// </summary>
        public static readonly string MLOROOM_SECONDARY_TIMECYCLE = "secondary timecycle";

        /// <summary>
        /// Room floor [int].
        /// </summary>
        public static readonly string MLOROOM_ROOM_FLOOR = "room floor";

        /// <summary>
        /// Depth [int].
        /// </summary>
        public static readonly string MLOROOM_DEPTH = "depth";

        /// <summary>
        /// Particle is triggered [bool].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_IS_TRIGGERED = "particle is triggered";

        /// <summary>
        /// Particle size x [float].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_SIZE_X = "particle size x";

        /// <summary>
        /// Particle size y [float].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_SIZE_Y = "particle size y";

        /// <summary>
        /// Particle size z [float].
        /// </summary>
        public static readonly string TWODFX_PARTICLE_SIZE_Z = "particle size z";

        /// <summary>
        /// Tcyc sphere name [string].
        /// </summary>
        public static readonly string TWODFX_TCYC_SPHERE_NAME = "tcyc sphere name";

        /// <summary>
        /// Tcyc sphere range [float].
        /// </summary>
        public static readonly string TWODFX_TCYC_SPHERE_RANGE = "tcyc sphere range";

        /// <summary>
        /// Tcyc sphere percentage [float].
        /// </summary>
        public static readonly string TWODFX_TCYC_SPHERE_PERCENTAGE = "tcyc sphere percentage";

        /// <summary>
        /// Tcyc sphere start hour [int].
        /// </summary>
        public static readonly string TWODFX_TCYC_SPHERE_START_HOUR = "tcyc sphere start hour";

        /// <summary>
        /// Tcyc sphere end hour [int].
        /// </summary>
        public static readonly string TWODFX_TCYC_SPHERE_END_HOUR = "tcyc sphere end hour";

        /// <summary>
        /// Adopt me [bool].
        /// </summary>
        public static readonly string OBJ_ADOPT_ME = "adopt me";

        /// <summary>
        /// Use alternate fade distance [bool].
        /// </summary>
        public static readonly string OBJ_USE_ALTERNATE_FADE_DISTANCE = "use alternate fade distance";

        /// <summary>
        /// Is underwater [bool].
        /// </summary>
        public static readonly string OBJ_IS_UNDERWATER = "is underwater";

        /// <summary>
        /// Does not touch water [bool].
        /// </summary>
        public static readonly string OBJ_DOES_NOT_TOUCH_WATER = "does not touch water";

        /// <summary>
        /// Disable ped spawning [bool].
        /// </summary>
        public static readonly string OBJ_DISABLE_PED_SPAWNING = "disable ped spawning";

        /// <summary>
        /// Static shadows [bool].
        /// </summary>
        public static readonly string OBJ_STATIC_SHADOWS = "static shadows";

        /// <summary>
        /// Dynamic shadows [bool].
        /// </summary>
        public static readonly string OBJ_DYNAMIC_SHADOWS = "dynamic shadows";

        /// <summary>
        /// On all day [bool].
        /// </summary>
        public static readonly string OBJ_ON_ALL_DAY = "on all day";

        /// <summary>
        /// Dont render in shadows [bool].
        /// </summary>
        public static readonly string OBJ_DONT_RENDER_IN_SHADOWS = "dont render in shadows";

        /// <summary>
        /// Only render in shadows [bool].
        /// </summary>
        public static readonly string OBJ_ONLY_RENDER_IN_SHADOWS = "only render in shadows";

        /// <summary>
        /// Dont render in reflections [bool].
        /// </summary>
        public static readonly string OBJ_DONT_RENDER_IN_REFLECTIONS = "dont render in reflections";

        /// <summary>
        /// Only render in reflections [bool].
        /// </summary>
        public static readonly string OBJ_ONLY_RENDER_IN_REFLECTIONS = "only render in reflections";

        /// <summary>
        /// Dont render in water reflections [bool].
        /// </summary>
        public static readonly string OBJ_DONT_RENDER_IN_WATER_REFLECTIONS = "dont render in water reflections";

        /// <summary>
        /// Only render in water reflections [bool].
        /// </summary>
        public static readonly string OBJ_ONLY_RENDER_IN_WATER_REFLECTIONS = "only render in water reflections";

        /// <summary>
        /// Dont render in mirror reflections [bool].
        /// </summary>
        public static readonly string OBJ_DONT_RENDER_IN_MIRROR_REFLECTIONS = "dont render in mirror reflections";

        /// <summary>
        /// Only render in mirror reflections [bool].
        /// </summary>
        public static readonly string OBJ_ONLY_RENDER_IN_MIRROR_REFLECTIONS = "only render in mirror reflections";

        /// <summary>
        /// Dont render in mirror [bool].
        /// </summary>
        public static readonly string OBJ_DONT_RENDER_IN_MIRROR = "dont render in mirror";

        /// <summary>
        /// Only render in mirror [bool].
        /// </summary>
        public static readonly string OBJ_ONLY_RENDER_IN_MIRROR = "only render in mirror";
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
        public static readonly bool OBJ_NEW_TXD = false;
        public static readonly string BLOCK_OWNER = String.Empty;
        public static readonly string TWODFX_LIGHTPHOTO_SHADOW_NAME = String.Empty;
        public static readonly bool TWODFX_LIGHT_USE_CULLPLANE = false;
        public static readonly string OBJ_COLLISION_GROUP = String.Empty;
        public static readonly string OBJ_IPL_GROUP = String.Empty;
        public static readonly bool OBJ_USE_FULL_MATRIX = false;
        public static readonly int COLL_COMPOSTIE_ORDER = 0;
        public static readonly bool OBJ_IS_DYNAMIC = false;
        public static readonly string OBJ_REAL_TXD = String.Empty;
        public static readonly string VEHNOD_STREETNAME = String.Empty;
        public static readonly int VEHNOD_DENSITY = 0;
        public static readonly int VEHLNK_LANES_IN = 0;
        public static readonly int VEHLNK_LANES_OUT = 0;
        public static readonly bool VEHNOD_SPECIAL = false;
        public static readonly bool VEHNOD_DISABLED = false;
        public static readonly bool VEHLNK_SHORTCUT = false;
        public static readonly bool VEHLNK_NONAVIGATION = false;
        public static readonly string OBJ_GROUP_NAME = String.Empty;
        public static readonly string OBJ_ANIM_STATE = String.Empty;
        public static readonly bool OBJ_IS_FIXED = false;
        public static readonly bool CARGEN_POLICE = false;
        public static readonly bool CARGEN_FIRETRUCK = false;
        public static readonly bool CARGEN_AMBULANCE = false;
        public static readonly string CARGEN_MODEL = String.Empty;
        public static readonly int CARGEN_HIGH_PRIORITY = 0;
        public static readonly bool OBJ_IS_CLOTH = false;
        public static readonly int OBJ_PRIORITY = 0;
        public static readonly bool OBJ_LOW_PRIORITY = false;
        public static readonly bool OBJ_INSTANCE_LOD_DISTANCE = false;
        public static readonly float OBJ_CHILD_LOD_DISTANCE = 100.0f;
        public static readonly bool OBJ_DONT_ADD_TO_IPL = false;
        public static readonly bool OBJ_PERMANENT_ARCHTYPE = false;
        public static readonly string TWODFX_PROC_OBJECT = String.Empty;
        public static readonly bool PROPGROUP_DONT_EXPORT = false;
        public static readonly float OBJ_HD_TEXTURES_DISTANCE = 0.0f;
        public static readonly bool OBJ_SUPPRESS_HD_TEXTURES = false;
        public static readonly int OBJ_ATTRIBUTE = 0;
        public static readonly bool OBJ_SHADOW_ONLY = false;
        public static readonly bool OBJ_TXD_DLC = false;
        public static readonly string OBJ_MODEL_GROUP = String.Empty;
        public static readonly string OBJ_ANIM = String.Empty;
        public static readonly bool OBJ_CRITICAL = false;
        public static readonly float STATEDANIM_LOD_DISTANCE = 100.0f;
        public static readonly int OBJ_AMBIENT_OCCLUSION_MULTIPLIER = 0;
        public static readonly int OBJ_ARTIFICIAL_AMBIENT_OCCLUSION_MULTIPLIER = 0;
        public static readonly int OBJ_TINT = 0;
        public static readonly int OBJ_LIGHT_GROUP = 0;
        public static readonly int MILOTRI_GROUPID = 0;
        public static readonly int MILOTRI_FLOORID = 0;
        public static readonly int OBJ_GROUPID = 0;
        public static readonly int MILO_GROUPID = 0;
        public static readonly string OBJ_DEFAULT_ENTITY_SETS = String.Empty;
        public static readonly bool MLOPORTAL_MLO_LINK = false;
        public static readonly int CARGEN_COLOUR1 = 0;
        public static readonly int CARGEN_COLOUR2 = 0;
        public static readonly int CARGEN_COLOUR3 = 0;
        public static readonly int CARGEN_COLOUR4 = 0;
        public static readonly int CARGEN_ALARM_CHANCE = 0;
        public static readonly int CARGEN_LOCKED_CHANCE = 0;
        public static readonly string CARGEN_MODEL_SET = String.Empty;
        public static readonly float TWODFX_TCYC_BOX_PERCENTAGE = 0.0f;
        public static readonly int TWODFX_TCYC_BOX_START_HOUR = 0;
        public static readonly int TWODFX_TCYC_BOX_END_HOUR = 0;
        public static readonly string TWODFX_TCYC_BOX_IDSTRING = String.Empty;
        public static readonly float TWODFX_TCYC_BOX_RANGE = 0.0f;
        public static readonly bool TWODFX_LIGHT_DONT_EXPORT = false;
        public static readonly int TWODFX_LIGHT_FLASHINESS = 0;
        public static readonly float TWODFX_LIGHT_VOLUME_INTENSITY = 0.0f;
        public static readonly float TWODFX_LIGHT_VOLUME_SIZE = 0.0f;
        public static readonly int TWODFX_LIGHT_ATTACH = 0;
        public static readonly float TWODFX_LIGHT_CORONA_SIZE = 0.0f;
        public static readonly float TWODFX_LIGHT_CORONA_INTENSITY = 0.0f;
        public static readonly float TWODFX_LIGHT_CORONA_ZBIAS = 0.0f;
        public static readonly string TWODFX_LIGHT_SHADOW_NAME = String.Empty;
        public static readonly int TWODFX_LIGHT_LIGHT_FADE_DISTANCE = 0;
        public static readonly int TWODFX_LIGHT_VOLUME_FADE_DISTANCE = 0;
        public static readonly int TWODFX_LIGHT_SHADOW_FADE_DISTANCE = 0;
        public static readonly int TWODFX_LIGHT_SPECULAR_FADE_DISTANCE = 0;
        public static readonly float TWODFX_LIGHT_SHADOW_NEAR_CLIP = 0.0f;
        public static readonly float TWODFX_LIGHT_SHADOW_BLUR = 0.0f;
        public static readonly int TWODFX_SPAWNPOINT_START_TIME = 0;
        public static readonly int TWODFX_SPAWNPOINT_END_TIME = 0;
        public static readonly string TWODFX_SPAWNPOINT_MODEL_SET = String.Empty;
        public static readonly int TWODFX_SPAWNPOINT_AVAILABILITY = 0;
        public static readonly float TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES = 0.0f;
        public static readonly float TWODFX_SPAWNPOINT_RADIUS = 0.0f;
        public static readonly bool TWODFX_DOOR_ENABLE_LIMIT_ANGLE = false;
        public static readonly bool TWODFX_DOOR_STARTS_LOCKED = false;
        public static readonly bool TWODFX_DOOR_CAN_BREAK = false;
        public static readonly float TWODFX_DOOR_LIMIT_ANGLE = 0.0f;
        public static readonly float TWODFX_DOOR_DOOR_TARGET_RATIO = 0.0f;
        public static readonly bool SPAWNPOINTFLAGS_STATIONARY_REACTIONS = false;
        public static readonly bool SPAWNPOINTFLAGS_NO_SPAWN = false;
        public static readonly bool OBJ_LIGHT_REFLECTION = false;
        public static readonly bool OBJ_DO_NOT_FADE = false;
        public static readonly bool OBJ_DRAW_LAST = false;
        public static readonly bool OBJ_CLIMBABLE_BY_AI = false;
        public static readonly bool OBJ_DONT_WRITE_ZBUFFER = false;
        public static readonly bool OBJ_TOUGH_FOR_BULLETS = false;
        public static readonly bool OBJ_HAS_ANIM = false;
        public static readonly bool OBJ_HAS_UV_ANIM = false;
        public static readonly bool OBJ_DONT_CAST_SHADOWS = false;
        public static readonly bool OBJ_CAST_TEXTURE_SHADOWS = false;
        public static readonly bool OBJ_DONT_COLLIDE_WITH_FLYER = false;
        public static readonly bool OBJ_IS_TREE = false;
        public static readonly bool OBJ_DOES_NOT_PROVIDE_AI_COVER = false;
        public static readonly bool OBJ_REVERSE_COVER_FOR_PLAYER = false;
        public static readonly bool OBJ_IS_LADDER = false;
        public static readonly bool OBJ_HAS_DOOR_PHYSICS = false;
        public static readonly bool OBJ_IS_FIXED_FOR_NAVIGATION = false;
        public static readonly bool OBJ_DONT_AVOID_BY_PEDS = false;
        public static readonly bool OBJ_ENABLE_AMBIENT_MULTIPLIER = false;
        public static readonly bool OBJ_IS_DEBUG = false;
        public static readonly bool OBJ_OVERRIDE_PHYSICS_BOUNDS = false;
        public static readonly bool OBJ_AUTOSTART_ANIM = false;
        public static readonly bool OBJ_HAS_PRE_REFLECTED_WATER_PROXY = false;
        public static readonly bool OBJ_HAS_DRAWABLE_PROXY_FOR_WATER_REFLECTIONS = false;
        public static readonly bool OBJ_HAS_ALPHA_SHADOW = false;
        public static readonly float MILO_DETAIL = 0.0f;
        public static readonly int STATEDANIM_ANIM_START = 0;
        public static readonly int STATEDANIM_ANIM_END = 0;
        public static readonly string TWODFX_AUDIO_EMITTER_EFFECT = String.Empty;
        public static readonly string TWODFX_DECAL_NAME = String.Empty;
        public static readonly int TWODFX_DECAL_TRIGGER = 0;
        public static readonly bool TWODFX_DECAL_ATTACH_TO_ALL = false;
        public static readonly int TWODFX_DECAL_ATTACH = 0;
        public static readonly float TWODFX_DECAL_SCALE = 1.0f;
        public static readonly int TWODFX_PARTICLE_PROBABILITY = 0;
        public static readonly int TWODFX_EXPLOSION_TRIGGER = 0;
        public static readonly bool TWODFX_EXPLOSION_ATTACH_TO_ALL = false;
        public static readonly int TWODFX_EXPLOSION_ATTACH = 0;
        public static readonly string TWODFX_EXPLOSION_NAME = String.Empty;
        public static readonly bool TWODFX_PARTICLE_DONTEXPORT = false;
        public static readonly string TWODFX_PARTICLE_NAME = String.Empty;
        public static readonly int TWODFX_PARTICLE_ATTACH = 0;
        public static readonly bool TWODFX_PARTICLE_ATTACH_TO_ALL = false;
        public static readonly float TWODFX_PARTICLE_SCALE = 1.0f;
        public static readonly int TWODFX_PARTICLE_COLOUR_R = 0;
        public static readonly int TWODFX_PARTICLE_COLOUR_G = 0;
        public static readonly int TWODFX_PARTICLE_COLOUR_B = 0;
        public static readonly int TWODFX_PARTICLE_COLOUR_A = 0;
        public static readonly float TWODFX_LIGHTSHAFT_LENGTH = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_INTENSITY = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_DIRECTION_X = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_DIRECTION_Y = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_DIRECTION_Z = 0.0f;
        public static readonly int TWODFX_LIGHTSHAFT_COLOUR_R = 0;
        public static readonly int TWODFX_LIGHTSHAFT_COLOUR_G = 0;
        public static readonly int TWODFX_LIGHTSHAFT_COLOUR_B = 0;
        public static readonly float TWODFX_LIGHTSHAFT_DIRECTION_AMOUNT = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_SOFTNESS = 0.0f;
        public static readonly int TWODFX_LIGHTSHAFT_DENSITY_TYPE = 0;
        public static readonly int TWODFX_LIGHTSHAFT_VOLUME_TYPE = 0;
        public static readonly float TWODFX_LIGHTSHAFT_FADE_IN_TIME_START = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_FADE_IN_TIME_END = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_FADE_OUT_TIME_START = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_FADE_OUT_TIME_END = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_FADE_DISTANCE_START = 0.0f;
        public static readonly float TWODFX_LIGHTSHAFT_FADE_DISTANCE_END = 0.0f;
        public static readonly int TWODFX_LIGHTSHAFT_FLASHINESS = 0;
        public static readonly int TWODFX_SWAYABLE_BONEID = 0;
        public static readonly float TWODFX_SWAYABLE_LOW_WIND_SPEED = 0.0f;
        public static readonly float TWODFX_SWAYABLE_LOW_WIND_AMPLITUDE = 0.0f;
        public static readonly float TWODFX_SWAYABLE_HIGH_WIND_SPEED = 0.0f;
        public static readonly float TWODFX_SWAYABLE_HIGH_WIND_AMPLITUDE = 0.0f;
        public static readonly float TWODFX_PROC_SPACING = 0.0f;
        public static readonly float TWODFX_PROC_MIN_SCALE = 1.0f;
        public static readonly float TWODFX_PROC_MAX_SCALE = 1.0f;
        public static readonly float TWODFX_PROC_MIN_SCALE_Z = 0.0f;
        public static readonly float TWODFX_PROC_MAX_SCALE_Z = 0.0f;
        public static readonly float TWODFX_PROC_MIN_Z_OFFSET = 0.0f;
        public static readonly float TWODFX_PROC_MAX_Z_OFFSET = 0.0f;
        public static readonly string SCRIPT_NAME = String.Empty;
        public static readonly bool TWODFX_RSLADDER_CAN_GET_OFF_AT_BOTTOM = false;
        public static readonly bool TWODFX_RSLADDER_CAN_GET_OFF_AT_TOP = false;
        public static readonly bool TWODFX_LADDER_CAN_GET_OFF_AT_TOP = false;
        public static readonly int TWODFX_WIND_TYPE = 0;
        public static readonly bool TWODFX_WIND_ATTACH_TO_ALL = false;
        public static readonly int TWODFX_WIND_ATTACH = 0;
        public static readonly float TWODFX_WIND_STRENGTH = 0.0f;
        public static readonly string TWODFX_EXPRESSION_DICTIONARY_NAME = String.Empty;
        public static readonly string TWODFX_EXPRESSION_NAME = String.Empty;
        public static readonly string TWODFX_EXPRESSION_CREATURE_METADATA_NAME = String.Empty;
        public static readonly bool TWODFX_EXPRESSION_INIT_ON_COLLISION = false;
        public static readonly int MLOPORTAL_MIRROR_TYPE = 0;
        public static readonly int MLOPORTAL_MIRROR_PRIORITY = 0;
        public static readonly float MLOPORTAL_OPACITY = 0.0f;
        public static readonly float MLOROOM_BLEND = 0.0f;
        public static readonly string MLOROOM_TIMECYCLE = String.Empty;
        public static readonly string MLOROOM_SECONDARY_TIMECYCLE = String.Empty;
        public static readonly int MLOROOM_ROOM_FLOOR = 0;
        public static readonly int MLOROOM_DEPTH = 0;
        public static readonly bool TWODFX_PARTICLE_IS_TRIGGERED = false;
        public static readonly float TWODFX_PARTICLE_SIZE_X = 0.0f;
        public static readonly float TWODFX_PARTICLE_SIZE_Y = 0.0f;
        public static readonly float TWODFX_PARTICLE_SIZE_Z = 0.0f;
        public static readonly string TWODFX_TCYC_SPHERE_NAME = String.Empty;
        public static readonly float TWODFX_TCYC_SPHERE_RANGE = 0.0f;
        public static readonly float TWODFX_TCYC_SPHERE_PERCENTAGE = 0.0f;
        public static readonly int TWODFX_TCYC_SPHERE_START_HOUR = 0;
        public static readonly int TWODFX_TCYC_SPHERE_END_HOUR = 0;
        public static readonly bool OBJ_ADOPT_ME = false;
        public static readonly bool OBJ_USE_ALTERNATE_FADE_DISTANCE = false;
        public static readonly bool OBJ_IS_UNDERWATER = false;
        public static readonly bool OBJ_DOES_NOT_TOUCH_WATER = false;
        public static readonly bool OBJ_DISABLE_PED_SPAWNING = false;
        public static readonly bool OBJ_STATIC_SHADOWS = false;
        public static readonly bool OBJ_DYNAMIC_SHADOWS = false;
        public static readonly bool OBJ_ON_ALL_DAY = false;
        public static readonly bool OBJ_DONT_RENDER_IN_SHADOWS = false;
        public static readonly bool OBJ_ONLY_RENDER_IN_SHADOWS = false;
        public static readonly bool OBJ_DONT_RENDER_IN_REFLECTIONS = false;
        public static readonly bool OBJ_ONLY_RENDER_IN_REFLECTIONS = false;
        public static readonly bool OBJ_DONT_RENDER_IN_WATER_REFLECTIONS = false;
        public static readonly bool OBJ_ONLY_RENDER_IN_WATER_REFLECTIONS = false;
        public static readonly bool OBJ_DONT_RENDER_IN_MIRROR_REFLECTIONS = false;
        public static readonly bool OBJ_ONLY_RENDER_IN_MIRROR_REFLECTIONS = false;
        public static readonly bool OBJ_DONT_RENDER_IN_MIRROR = false;
        public static readonly bool OBJ_ONLY_RENDER_IN_MIRROR = false;
    }
} // LORVIVIO.SceneXml namespace
