/*
 * Holds fallback values for scene object properties as static readonly fields, grouped by object
 * kind in regions whose field names match the key fields of the same name in ParamNames. Nothing
 * here is computed; each field is set once by its initializer when the class is first used. The
 * light defaults have the same types as the values read under the matching ParamNames key arrays,
 * so each can be passed as the paramDefault argument of ParamHelpers.GetLightParam.
 */
using System;

using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.SceneXml
{
	/// <summary>
	/// Default property values.
	/// </summary>
	public static class ParamDefaults
	{
		#region RsRefObject Defaults

		public static readonly string RSREFOBJECT_FILENAME =
			string.Empty;
		public static readonly string RSREFOBJECT_OBJECTNAME =
			string.Empty;
		#endregion // RsRefObject Defaults

		#region RsCargen Defaults

		public static readonly float CARGEN_WIDTH =
			(1.0f);
		public static readonly float CARGEN_HEIGHT =
			(1.0f);
		public static readonly float CARGEN_DEPTH =
			(1.0f);
		#endregion // RsCargen Defaults

		#region RsLODModifier Defaults

		public static readonly float LODMODIFIER_WIDTH =
			(0.0f);
		public static readonly float LODMODIFIER_LENGTH =
			(0.0f);
		public static readonly float LODMODIFIER_HEIGHT =
			(0.0f);
		#endregion // RsLODModifier Defaults
		#region RsLedge Defaults
		
		public static readonly float LEDGE_LENGTH =
			(0.0f);
		public static readonly float LEDGE_WIDTH =
			(0.0f);
		public static readonly float LEDGE_GRID =
			(0.0f);
		#endregion // RsLedge Defaults
		#region RsMloPortal Defaults

		/// <summary>
		/// Four entries, each Guid.Empty boxed as object, unlike the IMAP and interior group arrays
		/// further down, which start with no entries at all.
		/// </summary>
		public static readonly object[] MLOPORTAL_ATTACHED_OBJECTS =
			{
				Guid.Empty,
				Guid.Empty,
				Guid.Empty,
				Guid.Empty
			};
		public static readonly Guid MLOPORTAL_FIRST_ROOM =
			Guid.Empty;
		public static readonly Guid MLOPORTAL_SECOND_ROOM =
			Guid.Empty;
		public static readonly string MLOPORTAL_AUDIO_OCCL_HASH = "";

		public static readonly float MLOPORTAL_LENGTH =
			(0.0f);
		public static readonly float MLOPORTAL_WIDTH =
			(0.0f);
		public static readonly float MLOPORTAL_GRID =
			(0.0f);
		#endregion // RsMloPortal Defaults

		#region TwoDFXScrollbars Defaults

		public static readonly int TWODFX_SCROLLBARS_TYPE = 0;
		public static readonly float TWODFX_SCROLLBARS_HEIGHT = 1.0f;
		public static readonly int TWODFX_SCROLLBARS_NUMPOINTS = 1;
		#endregion // TwoDFXScrollbars Defaults

		#region TwoDFXSpawnPoint Defaults

		public static readonly string TWODFX_SPAWNPOINT_SPAWNTYPE =
			"PROP_HUMAN_SEAT_BENCH";

		public static readonly string TWODFX_SPAWNPOINT_GROUPTYPE =
			string.Empty;
		#endregion // TwoDFXSpawnPoint Defaults

		#region TwoDFXLightShaft Defaults

		public static readonly float TWODFX_LIGHTSHAFT_LENGTH =
			(0.0f);
		public static readonly float TWODFX_LIGHTSHAFT_WIDTH =
			(0.0f);
		#endregion // TwoDFXLightShaft Defaults

		#region Occlusion Box Defaults
		 
		/// <summary>
		/// Occlusion boxes start at 10 on every axis, whereas the LOD modifier, ledge, portal and
		/// light shaft sizes above all start at 0.
		/// </summary>
		public static readonly float OCCLUSIONBOX_LENGTH =
			(10.0f);
		public static readonly float OCCLUSIONBOX_HEIGHT =
			(10.0f);
		public static readonly float OCCLUSIONBOX_WIDTH =
			(10.0f);
		#endregion // Occlusion Box Defaults

		#region TwoDFXRsLadder Defaults

		/// <summary>
		/// Ladder defaults mix three types: a float height and offset, a string template and an int
		/// material type, so each must be read with the matching generic type.
		/// </summary>
		public static readonly float TWODFX_RSLADDER_HEIGHT =
			3.0f;

		public static readonly string TWODFX_RSLADDER_TEMPLATE =
			"DEFAULT";

		public static readonly float TWODFX_RSLADDER_BOTTOM_NODE_Z_OFFSET =
			0.0f;

		public static readonly int TWODFX_RSLADDER_MATERIAL_TYPE =
			1;
		#endregion // TwoDFXRsLadder Defaults

		#region TwoDFXWindDisturbance Defaults

		public static readonly float TWODFX_WIND_SIZE_RADIUS =
			1.0f;
		#endregion // TwoDFXWindDisturbance Defaults

		#region TwoDFX Target Object Light Defaults

		/// <summary>
		/// Cast from the enum, so the stored int is 1, which is also the index of "omni_light" in
		/// ParamNames.TWODFX_LIGHT_TYPE_NAMES; ParamHelpers derives a non-rage light's type by that
		/// same index lookup, so an omni light class and this default give the same number.
		/// </summary>
		public static readonly int TWODFX_LIGHT_TYPE =
			(int)ParamNames.TWODFX_SCENEXML_LIGHTTYPES.TWODFX_SCENEXML_LIGHTTYPE_OMNI;

		public static readonly Vector3f TWODFX_LIGHT_COLOUR =
			new Vector3f(1.0f, 1.0f, 1.0f);

		public static readonly bool TWODFX_LIGHT_ENABLED =
			true;

		public static readonly float TWODFX_LIGHT_INTENSITY =
			1.0f;

		public static readonly float TWODFX_LIGHT_ATTENUATION_END =
			50.0f;

		public static readonly float TWODFX_LIGHT_CAPSULE_WIDTH =
			1.0f;

		public static readonly bool TWODFX_LIGHT_IS_SPOT =
			false;

		public static readonly float TWODFX_LIGHT_HOTSPOT =
			20.0f;

		public static readonly float TWODFX_LIGHT_FALLSIZE =
			50.0f;

		/// <summary>
		/// The only default here that is null rather than empty or named, so a caller that formats
		/// or compares it must handle null.
		/// </summary>
		public static readonly string TWODFX_LIGHT_SHADOW_MAP =
			null;

		public static readonly float TWODFX_LIGHT_EXP_FALLOFF =
			8.0f;

		public static readonly bool TWODFX_LIGHT_USE_CULLPLANE =
			false;

		public static readonly bool TWODFX_LIGHT_USE_VOL_OUTER_COLOUR =
			false;

		public static readonly Vector3f TWODFX_LIGHT_VOL_OUTER_COLOUR =
			new Vector3f(1.0f, 1.0f, 1.0f);

		/// <summary>
		/// The four components fill the Vector4f in constructor order; the matching key array,
		/// ParamNames.TWODFX_LIGHT_CULLPLANE, has a single name, so it is read under that one key
		/// for every kind of light.
		/// </summary>
		public static readonly Vector4f TWODFX_LIGHT_CULLPLANE =
			new Vector4f(0.0f, 0.0f, 1.0f, 25.0f);

		public static readonly float TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN =
			1.0f;

		public static readonly float TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP =
			1.0f;
		#endregion // TwoDFX Target Object Light Defaults

		#region IMAP Group Defaults

		public static readonly string IMAP_GROUP_NAME =
			"";

		/// <summary>
		/// These start as zero-length arrays rather than null, the same as INTERIOR_GROUP_OBJECTS
		/// below.
		/// </summary>
		public static readonly object[] IMAP_GROUP_TYPES =
			new object[] { };

		public static readonly object[] IMAP_GROUP_WEATHER_TYPES =
			new object[] { };

		public static readonly int IMAP_GROUP_TIME =
			0;

		#endregion // IMAP Group Defaults
		#region Object Group Defaults

		public static readonly string OBJECT_GROUP_NAME =
			"";

		public static readonly object[] INTERIOR_GROUP_OBJECTS =
			new object[] {};
		#endregion // Object Group Defaults
	}

} // LORVIVIO.SceneXml namespace
