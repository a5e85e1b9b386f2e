using System;

namespace LORVIVIO.Platform
{
	/// <summary>
	/// Platform conversions to and from strings. The conversions from a platform also stand in
	/// <see cref="PlatformExtensions"/>, which does the work.
	/// </summary>
	public static class PlatformUtils
	{
		/// <summary>
		/// Parses a platform from its member name ("PS3", "xbox360"), its ragebuilder name
		/// ("xenon", "orbis") or its game name ("PlayStation4"), ignoring case, in that order.
		/// Members that share a ragebuilder or game name give the first member declared.
		/// Anything else, including an empty string, gives Independent.
		/// </summary>
		public static Platform PlatformFromString(String platform)
		{
			Platform result;
			if (TryFind(platform, p => p.ToString(), out result) ||
				TryFind(platform, PlatformExtensions.PlatformToRagebuilderPlatform, out result))
			{
				return result;
			}
			TryFind(platform, PlatformExtensions.PlatformToGamePlatform, out result);
			return result;
		}

		/// <summary>
		/// Platform from its ragebuilder name, ignoring case; Independent when none matches.
		/// </summary>
		public static Platform RagebuilderPlatformToPlatform(String platform)
		{
			Platform result;
			TryFind(platform, PlatformExtensions.PlatformToRagebuilderPlatform, out result);
			return result;
		}

		/// <summary>
		/// Platform from the name the game uses for it, ignoring case; Independent when none
		/// matches.
		/// </summary>
		public static Platform GamePlatformToPlatform(String platform)
		{
			Platform result;
			TryFind(platform, PlatformExtensions.PlatformToGamePlatform, out result);
			return result;
		}

		/// <summary>
		/// Name of the platform's folder under the build directory: the member name in lower case
		/// (e.g. "ps3", "xbox360").
		/// </summary>
		public static String PlatformToOutputDirectory(Platform platform)
		{
			return platform.ToString().ToLowerInvariant();
		}

		/// <summary>
		/// See <see cref="PlatformExtensions.PlatformToRagebuilderPlatform"/>.
		/// </summary>
		public static String PlatformToRagebuilderPlatform(Platform platform)
		{
			return PlatformExtensions.PlatformToRagebuilderPlatform(platform);
		}

		/// <summary>
		/// See <see cref="PlatformExtensions.PlatformRagebuilderCharacter"/>.
		/// </summary>
		public static Char PlatformRagebuilderCharacter(Platform platform)
		{
			return PlatformExtensions.PlatformRagebuilderCharacter(platform);
		}

		/// <summary>
		/// See <see cref="PlatformExtensions.PlatformToFriendlyName"/>.
		/// </summary>
		public static String PlatformToFriendlyName(Platform platform)
		{
			return PlatformExtensions.PlatformToFriendlyName(platform);
		}

		/// <summary>
		/// See <see cref="PlatformExtensions.Endianness"/>.
		/// </summary>
		public static Endianness Endianness(Platform platform)
		{
			return PlatformExtensions.Endianness(platform);
		}

		/// <summary>
		/// Finds the first platform, in declaration order, whose name from nameOf equals value
		/// ignoring case. Result is Independent when none does.
		/// </summary>
		private static bool TryFind(String value, Func<Platform, String> nameOf, out Platform result)
		{
			foreach (Platform platform in Enum.GetValues(typeof(Platform)))
			{
				if (String.Equals(nameOf(platform), value, StringComparison.OrdinalIgnoreCase))
				{
					result = platform;
					return true;
				}
			}
			result = Platform.Independent;
			return false;
		}
	} // PlatformUtils
}
