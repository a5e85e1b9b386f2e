/*
 * Tests depot paths against a wildcard depot path, using a case-insensitive regex that AsRegex
 * builds.
 */
using System.Text.RegularExpressions;

using Perforce.P4;

namespace LORVIVIO.TechArt.Interop.Perforce.Extensions
{

	public static class DepotPathExtensions
	{

		public static Regex AsRegex(this DepotPath pathSpec)
		{
			return new Regex(Regex.Escape(pathSpec.Path).Replace("\\*", "[^/]*").Replace("\\.\\.\\.", ".*") + "$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		}

		public static bool IsMatch(this DepotPath pathSpec, string otherDepotPathName)
		{
			return pathSpec.AsRegex().IsMatch(otherDepotPathName);
		}

		public static bool IsMatch(this DepotPath pathSpec, DepotPath otherDepotPath)
		{
			return pathSpec.IsMatch(otherDepotPath.Path);
		}

	}

}
