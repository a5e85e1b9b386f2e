/*
 * Defines the lowercase key strings passed to the parameter lookups for scene object properties,
 * one static readonly field per property, grouped by object kind to match ParamDefaults. Simple
 * properties use one string; light properties use string arrays in which entry 0 is the key
 * ParamHelpers.GetLightParam uses for rage lights and light instances and entry 1, when present,
 * is the key for other lights. Apart from the light type and shadow map arrays, which
 * GetLightParam handles separately, a one-entry array serves both kinds, since GetLightParam falls
 * back to entry 0 when entry 1 does not exist. Each value is built once by calling ToLower on its
 * literal.
 */
using System;
using LORVIVIO.Base.ConfigParser;

namespace LORVIVIO.SceneXml
{
	/// <summary>
	/// Glocalised MapExport parameter names.
	/// </summary>
	public static class ParamNames
	{
		#region RsRefObject Parameters

		/// <summary>
		/// Refernced filename [string].
		/// </summary>
		public static readonly string RSREFOBJECT_FILENAME =
			"filename".ToLower();

		/// <summary>
		/// Referenced objectname [string].
		/// </summary>
		public static readonly string RSREFOBJECT_OBJECTNAME =
			"objectName".ToLower();
		#endregion // RsRefObject Parameters

		#region RsCargen Parameters

		/// <summary>
		/// Cargen width [float].
		/// </summary>
		public static readonly string CARGEN_WIDTH =
			"width".ToLower();

		/// <summary>
		/// Cargen height [float].
		/// </summary>
		public static readonly string CARGEN_HEIGHT =
			"height".ToLower();

		/// <summary>
		/// Cargen depth [float].
		/// </summary>
		public static readonly string CARGEN_DEPTH =
			"depth".ToLower();
		#endregion // RsCargen Parameters

		#region RsLODModifier Parameters

		/// <summary>
		/// RsLODModifier width [float].
		/// </summary>
		public static readonly string LODMODIFIER_WIDTH =
			"0".ToLower();

		/// <summary>
		/// RsLODModifier length [float].
		/// </summary>
		public static readonly string LODMODIFIER_LENGTH =
			"1".ToLower();

		/// <summary>
		/// RsLODModifier height [float].
		/// </summary>
		public static readonly string LODMODIFIER_HEIGHT =
			"2".ToLower();

		/// <summary>
		/// Attached object names [MaxNameString[]]..
		/// </summary>
		public static readonly string LODMODIFIER_LODNODELIST =
			"LodNodeList".ToLower();

		#endregion // RsLODModifier Parameters
		#region RsLedge Parameters

		/// <summary>
		/// RsLedge length [float]
		/// </summary>
		public static readonly string LEDGE_LENGTH =
			"0".ToLower();

		/// <summary>
		/// RsLedge width [float]
		/// </summary>
		public static readonly string LEDGE_WIDTH =
			"1".ToLower();

		/// <summary>
		/// RsLedge grid [float]
		/// </summary>
		public static readonly string LEDGE_GRID =
			"2".ToLower();
		#endregion // RsLedge Parameters
		#region RsMloPortal Parameters

		/// <summary>
		/// RsMloPortal attached objects (via MAX hints).
		/// </summary>
		public static readonly string MLOPORTAL_ATTACHED_OBJECTS =
			"PortalObjects".ToLower();

		/// <summary>
		/// RsMloPortal first connected room (via MAX hints)
		/// </summary>
		public static readonly string MLOPORTAL_FIRST_ROOM =
			"LinkFirst".ToLower();

		/// <summary>
		/// RsMloPortal second connected room (via MAX hints)
		/// </summary>
		public static readonly string MLOPORTAL_SECOND_ROOM =
			"LinkSecond".ToLower();

		/// <summary>
		/// RsMloPortal audio occlusion hash (via MAX hints)
		/// </summary>
		public static readonly string MLOPORTAL_AUDIO_OCCL_HASH =
			"AudioOcclusionHash".ToLower();

		/// <summary>
		/// RsMloPortal length [float]
		/// </summary>
		public static readonly string MLOPORTAL_LENGTH =
			"0".ToLower();

		/// <summary>
		/// RsMloPortal width [float]
		/// </summary>
		public static readonly string MLOPORTAL_WIDTH =
			"1".ToLower();

		/// <summary>
		/// RsMloPortal grid [float]
		/// </summary>
		public static readonly string MLOPORTAL_GRID =
			"2".ToLower();

		#endregion // RsMloPortal Parameters

		#region TwoDFXScrollbars Parameters

		public static readonly string TWODFX_SCROLLBARS_TYPE =
			"Type".ToLower();
		public static readonly string TWODFX_SCROLLBARS_HEIGHT =
			"Height".ToLower();
		public static readonly string TWODFX_SCROLLBARS_NUMPOINTS =
			"NumPoints".ToLower();
		#endregion // TwoDFXScrollbars Parameters

		#region TwoDFXSpawnPoint Parameters

		public static readonly string TWODFX_SPAWNPOINT_SPAWNTYPE =
			"spawnType".ToLower();

		public static readonly string TWODFX_SPAWNPOINT_GROUPTYPE =
			"groupType".ToLower();
		#endregion // TwoDFXSpawnPoint Parameters

		#region TwoDFXLightShaft Parameters

		/// <summary>
		/// The light shaft keys are the digit strings "0" and "1", which ToLower leaves unchanged
		/// and which the LOD modifier, ledge and portal keys also use, so the same key names a
		/// different property depending on the object being read.
		/// </summary>
		public static readonly string TWODFX_LIGHTSHAFT_LENGTH =
			"0".ToLower();
		public static readonly string TWODFX_LIGHTSHAFT_WIDTH =
			"1".ToLower();
		#endregion // TwoDFXLightShaft Parameters

		#region Occlusion Box Parameters

		public static readonly string OCCLUSIONBOX_LENGTH =
			"Length".ToLower();
		/// <summary>
		/// The string "height" is also the cargen and scrollbar height key, so the lowercase string
		/// alone does not say which object kind a key belongs to.
		/// </summary>
		public static readonly string OCCLUSIONBOX_HEIGHT =
			"Height".ToLower();
		public static readonly string OCCLUSIONBOX_WIDTH =
			"Width".ToLower();
		#endregion // Occlusion Box Parameters

		#region TwoDFXRsLadder Parameters

		/// <summary>
		/// Mixed-case literals are stored lowercased, here "ladderHeight" becomes "ladderheight",
		/// so code reading these keys sees only the lowercase form.
		/// </summary>
		public static readonly string TWODFX_RSLADDER_HEIGHT =
			"ladderHeight".ToLower();

		public static readonly string TWODFX_RSLADDER_TEMPLATE =
			"template".ToLower();

		public static readonly string TWODFX_RSLADDER_BOTTOM_NODE_Z_OFFSET =
			"bottomNodePosZ".ToLower();

		public static readonly string TWODFX_RSLADDER_MATERIAL_TYPE =
			"materialType".ToLower();
		#endregion // TwoDFXRsLadder Parameters

		#region TwoDFXWindDisturbance Parameters

		public static readonly string TWODFX_WIND_SIZE_RADIUS =
			"windSize".ToLower();
		#endregion // TwoDFXWindDisturbance Parameters

		#region TwoDFX Target Object Light Parameters

		/// <summary>
		/// Values count up from 1: OMNI 1, FREESPOT 2, FREEDIRECTIONAL 3, TARGETSPOT 4,
		/// TARGETDIRECTIONAL 5 and CAPSULE 6.
		/// </summary>
		public enum TWODFX_SCENEXML_LIGHTTYPES
		{
			// NOTE: The type numbers must be kept in-sync with the typedefs for these light classes in twodfx.schema.xml
			TWODFX_SCENEXML_LIGHTTYPE_OMNI = 1,
			TWODFX_SCENEXML_LIGHTTYPE_FREESPOT,
			TWODFX_SCENEXML_LIGHTTYPE_FREEDIRECTIONAL,
			TWODFX_SCENEXML_LIGHTTYPE_TARGETSPOT,
			TWODFX_SCENEXML_LIGHTTYPE_TARGETDIRECTIONAL,
			TWODFX_SCENEXML_LIGHTTYPE_CAPSULE
		};

		/// <summary>
		/// Position is the type number: GetLightParam looks a non-rage light's class up in this
		/// list with IndexOf, so class "targeted_spot" gives 4, matching TARGETSPOT. The list runs
		/// to index 5, and a class name that is not listed gives -1.
		/// </summary>
		public static readonly string[] TWODFX_LIGHT_TYPE_NAMES =
			{
				"undefined",				// '0'
				"omni_light",				// '1'
				"free_spot",				// '2'
				"free_directional_light",	// '3'
				"targeted_spot",			// '4'
				"targeted_directional_light"// '5'
			};

		public static readonly string[] TWODFX_LIGHT_ENABLED =
		{
			"lightEnabled".ToLower()
		};

		/// <summary>
		/// For non-rage lights this key is not read: GetLightParam matches this exact array by
		/// reference and derives the type from the light's class name instead, so callers must pass
		/// this field itself, not a copy with equal contents.
		/// </summary>
		public static readonly string[] TWODFX_LIGHT_TYPE =
		{
			"lightType".ToLower()
		};

		/// <summary>
		/// Entry 0 is read for rage lights and light instances and entry 1 for other lights; for
		/// example, a non-rage light's colour comes from "color".
		/// </summary>
		public static readonly string[] TWODFX_LIGHT_COLOUR =
		{
			"lightColour".ToLower(),
			"Color".ToLower()
		};

		public static readonly string[] TWODFX_LIGHT_INTENSITY =
		{
			"lightIntensity".ToLower(),
			"Multiplier".ToLower()
		};

		/// <summary>
		/// GetLightInstanceParameter checks both entries against the instance's property list, so
		/// an instance storing either "lightattenend" or "attenuation far end" is read itself
		/// rather than its referenced light; ToLower keeps the spaces.
		/// </summary>
		public static readonly string[] TWODFX_LIGHT_ATTENUATION_END =
		{
			"lightAttenEnd".ToLower(),
			"Attenuation Far End".ToLower()
		};

		public static readonly string[] TWODFX_LIGHT_HOTSPOT =
		{
			"lightHotspot".ToLower(),
			"Hotspot".ToLower()
		};

		/// <summary>
		/// With one entry, the index 1 chosen for a non-rage light is not below the array length
		/// and is reset to 0, so every light reads "lightwidthattenend".
		/// </summary>
		public static readonly string[] TWODFX_LIGHT_CAPSULE_WIDTH =
		{
			"lightWidthAttenEnd".ToLower()
			// No fallback needed.
		};

		public static readonly string[] TWODFX_LIGHT_FALLSIZE =
		{
			"lightFalloff".ToLower(),
			"Falloff".ToLower()
		};

		/// <summary>
		/// Also matched by reference in GetLightParam: for non-rage lights it returns the filename
		/// of the referenced texture whose m_refNum is 2, so this key is read only for rage lights
		/// and light instances.
		/// </summary>
		public static readonly string[] TWODFX_LIGHT_SHADOW_MAP =
		{
			"lightShadowMap".ToLower()
			// No fallback needed: texture override[2]
		};

		public static readonly string[] TWODFX_LIGHT_EXP_FALLOFF =
		{
			"lightExpFalloff".ToLower()
		};

		public static readonly string[] TWODFX_LIGHT_USE_CULLPLANE =
		{
			"lightUseCullPlane".ToLower()
		};

		public static readonly string[] TWODFX_LIGHT_USE_VOL_OUTER_COLOUR =
		{
			"lightUseOuterColour".ToLower()
		};

		public static readonly string[] TWODFX_LIGHT_CULLPLANE =
		{
			"lightCullPlane".ToLower()
		};

		public static readonly string[] TWODFX_LIGHT_VOL_OUTER_COLOUR =
		{
			"lightOuterColour".ToLower()
		};

		public static readonly string[] TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN =
		{
			"lightOuterColourInten".ToLower()
		};

		public static readonly string[] TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP =
		{
			"lightOuterColourExp".ToLower()
		};
		#endregion // TwoDFX Target Object Light Parameters
		#region IMAP Group Parameters

		public static readonly string IMAP_GROUP_TYPES =
			"imapGroupTypes".ToLower();

		public static readonly string IMAP_GROUP_WEATHER_TYPES =
			"imapGroupWeatherTypes".ToLower();

		public static readonly string IMAP_GROUP_TIME =
			"imapGroupTime".ToLower();
		#endregion // IMAP Group Parameters
		#region Object Group Parameters

		public static readonly string OBJECT_GROUP_NAME =
			"objectGroupName".ToLower();
		#endregion // Object Group Parameters
		#region Interior Group Parameters

		/// <summary>
		/// This key sits in its own Interior Group region, while its default sits under Object
		/// Group Defaults in ParamDefaults.
		/// </summary>
		public static readonly string INTERIOR_GROUP_OBJECTS =
			"interiorGroupObjects".ToLower();
		#endregion // Interior Group Parameters
	}

} // LORVIVIO.SceneXml namespace
