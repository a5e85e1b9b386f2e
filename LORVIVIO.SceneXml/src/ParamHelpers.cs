using System;
using System.Collections.Generic;

using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content;

namespace LORVIVIO.SceneXml
{
	/// <summary>
	/// SceneXml Parameter helper; use to add intelligent param-handling
	/// routines that generate extra content like file paths.
	/// </summary>
	public static class ParamHelpers
	{
		#region Light Parameter Helpers
		/// <summary>
		/// Returns a Light target parameter; using the current light structure
		/// to search for the right value.
		/// </summary>
		/// 
		/// It is expected you are using the same paramName/paramDefault as for rage lights
		/// due to the nature of the API actually using rage lights
		/// 
		/// *NOTES* 
		///	Paramter methods names differ from Light Parameter name (e.g. getLightAttenuationStart)
		///
		/// Shadow Map Parameters:
		///		expected override texture
		///	LightUseCullPlane:
		///		RsLODModifier aUseCull "One Sided"
		///	OuterOver_Cull params:
		///		null
		///	Corona params:
		///		no fallbacks
		public static T GetLightParam<T>(TargetObjectDef lightObj, String[] paramName, T paramDefault)
		{
			// Index default to the non-rage fallback.
			int prefIndex = (int)(lightObj.IsRageLight() || lightObj.IsLightInstance() ? 0 : 1);
			
			// Only non-rage, non-instance lights get the special type and shadow map handling
			// below.
			if (prefIndex == 1)
			{
				// Reference comparison: a different array with equal content takes the normal
				// path.
				if (ParamNames.TWODFX_LIGHT_TYPE == paramName)
				{
					// Index 0 is "undefined", so the index matches the light type number.
					return (T)(Object)((new List<String>(ParamNames.TWODFX_LIGHT_TYPE_NAMES)).IndexOf(lightObj.Class));
				}
				else if (ParamNames.TWODFX_LIGHT_SHADOW_MAP == paramName)
				{
					// We seek the override; m_refNum == 2
					try
					{
						// Shadow map override
						sRefdTexture refdTex = lightObj.RefdTextures.Find((aTex) => aTex.m_refNum == 2?true:false);

						// Returns the referenced file name; a non-generic Find returns the default
						// value when nothing matches.
						return (T)(Object)refdTex.m_filename;
					}
					catch (ArgumentNullException)
					{
						// Empty string is returned when the search throws ArgumentNullException.
						return (T)(Object)String.Empty;
					}
				}
			}

			// Ensure prefIndex is valid, else correct back to native/index 0 param names list.
			if (prefIndex >= paramName.Length ) { prefIndex = 0; }
			
			// Index 1 is reset to 0 above when the array has no fallback entry.
			return lightObj.GetParameter<T>(paramName[prefIndex], paramDefault);
		}

		/// <summary>
		/// Returns a Light instance target parameter; use the light if light instance doesn't
		/// define the parameter.
		/// </summary>
		public static T GetLightInstanceParameter<T>(TargetObjectDef instObj, String[] propKey, T defaultVal, List<String> instProps)
		{
			// Test to see if LightInst defines a relevant value, otherwise use Light values.
			if (instProps.Contains(propKey[0]) || (propKey.Length > 1 && instProps.Contains(propKey[1])))
			{
				// Use LightInst values.
				return ParamHelpers.GetLightParam<T>(instObj, propKey, defaultVal);
			}
			else
			{
				// Use Light values.
				return ParamHelpers.GetLightParam<T>(instObj.RefObject, propKey, defaultVal);
			}
		}

		/// <summary>
		/// Helper method for odd flag values, like on our LightObject nodes
		/// which are actually '0' or '1' attibute values.
		/// </summary>
		public static void SetLightParamFlag(TargetObjectDef obj, String[] prop, bool defVal, UInt32 flag, ref UInt32 flags)
		{
			// Reads through GetLightParam, so non-rage lights use the fallback name when there is
			// one.
			bool flagSet = ParamHelpers.GetLightParam(obj, prop, defVal);
			// Sets or clears only the bits in flag; all other bits of flags keep their value.
			if (flagSet)
				flags = (flags | flag);
			else
				flags = (flags & ~flag);
		}
		#endregion // Light Parameter Helpers
	} // ParamHelpers class
} // LORVIVIO.SceneXml namespace
