/*
 * Tests local paths against a wildcard local path with a case-insensitive regex that accepts
 * either slash as a separator.
 */
using System.Text.RegularExpressions;

using Perforce.P4;

namespace LORVIVIO.TechArt.Interop.Perforce.Extensions
{

	public static class LocalPathExtensions
	{

		public static Regex AsRegex(this LocalPath pathSpec)
		{
			return new Regex(Regex.Escape(pathSpec.Path.Replace('/', '\\')).Replace("\\\\", "[\\\\/]").Replace("\\*", @"[^\\/]*").Replace("\\.\\.\\.", ".*") + "$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		}

		public static bool IsMatch(this LocalPath pathSpec, string otherLocalPathName)
		{
			return pathSpec.AsRegex().IsMatch(otherLocalPathName);
		}

		public static bool IsMatch(this LocalPath pathSpec, LocalPath otherLocalPath)
		{
			return pathSpec.IsMatch(otherLocalPath.Path);
		}

	}

}
