/*
 * Reads per-member attributes on the Platform enum to translate each platform into tool names,
 * file extensions and architecture facts. Each method finds the enum field by name through
 * reflection and takes the first attribute of the requested kind. Three lookups keep results in
 * static dictionaries shared across threads, and the rest reflect on every call. Missing
 * attributes give null or '\0' for the string and character lookups but throw for endianness and
 * architecture.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using LORVIVIO.Base;
using LORVIVIO.Platform.Attributes;

namespace LORVIVIO.Platform
{
	/// <summary>
	/// Platform extension methods
	/// </summary>
	public static class PlatformExtensions
	{
		/// <summary>
		/// Platform -> Ragebuilder Platform mapping cache
		/// </summary>
		private static readonly ConcurrentDictionary<Platform, string> PlatformRagebuilderPlatformCache = new ConcurrentDictionary<Platform, string>();

		/// <summary>
		/// Platform -> Ragebuilder texture template extension mapping cache
		/// </summary>
		private static readonly ConcurrentDictionary<Platform, string> PlatformRagebuilderTextureTemplateExtensionCache = new ConcurrentDictionary<Platform, string>();

		/// <summary>
		/// Platform -> Ragebuilder platform character mapping cache
		/// </summary>
		private static readonly ConcurrentDictionary<Platform, char> PlatformRagebuilderCharacterCache = new ConcurrentDictionary<Platform, char>();

		public static String PlatformToRagebuilderPlatform(this Platform platform)
		{
			string result;

			// Cache hits skip reflection entirely, including platforms whose cached answer is
			// null.
			if (PlatformRagebuilderPlatformCache.TryGetValue(platform, out result))
			{
				return result;
			}

			RagebuilderPlatformAttribute[] customAttributes =
				platform.GetType().GetField(platform.ToString()).
				GetCustomAttributes(typeof(RagebuilderPlatformAttribute), false) as RagebuilderPlatformAttribute[];
			// A platform with no RagebuilderPlatformAttribute maps to null, and that null is
			// cached like any other result.
			result = customAttributes.Length > 0 ? customAttributes[0].RagebuilderPlatform : null;

			// TryAdd keeps whichever value lands first when two threads miss together; both
			// compute the same answer, so the race is harmless.
			PlatformRagebuilderPlatformCache.TryAdd(platform, result);

			return result;
		}

		public static String PlatformToGamePlatform(this Platform platform)
		{
			GamePlatformStringAttribute[] customAttributes =
				platform.GetType().GetField(platform.ToString()).
				GetCustomAttributes(typeof(GamePlatformStringAttribute), false) as GamePlatformStringAttribute[];
			// Unlike the cached lookups, this reflects on every call and returns null when no
			// attribute is present.
			if (customAttributes.Length == 0) return null;
			return customAttributes[0].GamePlatform;
		}

		/// <summary>
		/// Returns the ragebuilder texture template attribute for the given platform
		/// </summary>
		/// <param name="platform">platform to get the attribute for</param>
		/// <returns>platform ragebuilder texture template attribute</returns>
		public static RagebuilderTextureTemplateAttribute PlatformRagebuilderTextureTemplate(this Platform platform)
		{
			// FirstOrDefault yields null when the member carries no texture template attribute;
			// the result is not cached.
			return (platform.GetType().GetField(platform.ToString()).
				   GetCustomAttributes(typeof(RagebuilderTextureTemplateAttribute), false) as RagebuilderTextureTemplateAttribute[]).FirstOrDefault();
		}

		/// <summary>
		/// Returns the ragebuilder texture template extension for the given platform
		/// </summary>
		/// <param name="platform">platform to get the extension for</param>
		/// <returns>platform ragebuilder texture template extension</returns>
		public static string PlatformRagebuilderTextureTemplateExtension(this Platform platform)
		{
			string result;

			// Follows the same cache-then-reflect pattern as PlatformToRagebuilderPlatform, keyed
			// by platform in its own dictionary.
			if (PlatformRagebuilderTextureTemplateExtensionCache.TryGetValue(platform, out result))
			{
				return result;
			}

			RagebuilderTextureTemplateAttribute[] customAttributes =
				platform.GetType().GetField(platform.ToString()).
				GetCustomAttributes(typeof(RagebuilderTextureTemplateAttribute), false) as RagebuilderTextureTemplateAttribute[];
			// Only the extension is cached; a platform without the attribute caches null.
			result = customAttributes.Length > 0 ? customAttributes[0].TextureTemplateExtension : null;

			PlatformRagebuilderTextureTemplateExtensionCache.TryAdd(platform, result);

			return result;
		}

		public static String PlatformToVisualStudioPlatform(this Platform platform)
		{
			VisualStudioPlatformAttribute[] customAttributes =
				platform.GetType().GetField(platform.ToString()).
				GetCustomAttributes(typeof(VisualStudioPlatformAttribute), false) as VisualStudioPlatformAttribute[];
			if (customAttributes.Length == 0) return null;
			return customAttributes[0].VisualStudioPlatform;
		}

		/// <summary>
		/// Gets the endianess for a particular platform
		/// </summary>
		/// <param name="platform">platform</param>
		public static Endianness Endianness(this Platform platform)
		{
			PlatformEndiannessAttribute[] customAttributes =
				platform.GetType().GetField(platform.ToString()).
				GetCustomAttributes(typeof(PlatformEndiannessAttribute), false) as PlatformEndiannessAttribute[];
			// Only the first attribute counts if several are declared.
			if (customAttributes.Length > 0)
			{
				return customAttributes[0].Endianness;
			}

			// No fallback endianness exists, so callers get an exception instead of a guessed byte
			// order.
			throw new ArgumentException("platform has no endianness defined.", "platform");
		}

		/// <summary>
		/// Gets whether or not a particular platform is 64 bit architecture
		/// </summary>
		/// <param name="platform">platform</param>
		public static bool Is64BitArchitecture(this Platform platform)
		{
			Is64BitArchitectureAttribute[] customAttributes =
				platform.GetType().GetField(platform.ToString()).
				GetCustomAttributes(typeof(Is64BitArchitectureAttribute), false) as Is64BitArchitectureAttribute[];
			// A false from the attribute means 32-bit, while a missing attribute is treated as an
			// error.
			if (customAttributes.Length > 0)
			{
				return customAttributes[0].Is64BitArchitecture;
			}

			throw new ArgumentException("platform has no architecture defined.", "platform");
		}

		public static bool IsSparsePlatform(this Platform platform)
		{
			SparsePlatformAttribute[] customAttributes =
				platform.GetType().GetField(platform.ToString()).
				GetCustomAttributes(typeof(SparsePlatformAttribute), false) as SparsePlatformAttribute[];
			// Presence of the attribute alone marks a platform as sparse; its contents are not
			// read.
			return customAttributes.Any();
		}

		public static string PlatformToFriendlyName(this Platform platform)
		{
			LORVIVIO.Base.Attributes.FieldDisplayNameAttribute[] customAttributes =
				platform.GetType().GetField(platform.ToString()).
				GetCustomAttributes(typeof(LORVIVIO.Base.Attributes.FieldDisplayNameAttribute), false) as LORVIVIO.Base.Attributes.FieldDisplayNameAttribute[];
			// Null signals that no display name was declared for this platform.
			if (customAttributes.Length == 0) return null;
			return customAttributes[0].DisplayName;
		}

		/// <summary>
		/// Platform to its ragebuilder character.
		/// </summary>
		public static Char PlatformRagebuilderCharacter(this Platform platform)
		{
			// The lock makes lookup and insertion one step for this cache, so only one thread
			// reflects per missing platform at a time.
			lock (PlatformRagebuilderCharacterCache)
			{
				if (!PlatformRagebuilderCharacterCache.TryGetValue(platform, out Char result))
				{
					PlatformExtensionCharacterAttribute[] customAttributes =
						platform.GetType().GetField(platform.ToString()).
								 GetCustomAttributes(typeof(PlatformExtensionCharacterAttribute), false) as PlatformExtensionCharacterAttribute[];
					// Platforms without an extension character map to default(Char), '\0', which
					// is cached too; callers cannot tell this apart from a declared '\0'.
					result = customAttributes.Length > 0 ? customAttributes[0].ExtensionCharacter : default(Char);

					// Inside the lock no other thread can have added this key, so TryAdd always
					// succeeds here.
					PlatformRagebuilderCharacterCache.TryAdd(platform, result);

					return result;
				}
				return result;
			}
		}
	} // PlatformExtensions
}
