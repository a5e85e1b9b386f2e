/*
 * Returns a TaggedObject's value for a key, or the caller's default (null when omitted) when
 * TryGetValue finds none.
 */
using Perforce.P4;

namespace LORVIVIO.TechArt.Interop.Perforce.Extensions
{
	public static class TaggedObjectExtensions
	{

		public static string? GetValueOrDefault(this TaggedObject taggedObject, string key, string? defaultValue = null)
		{
			if (taggedObject.TryGetValue(key, out var value) == true)
			{
				return value;
			}
			else
			{
				return defaultValue;
			}
		}

	}

}
