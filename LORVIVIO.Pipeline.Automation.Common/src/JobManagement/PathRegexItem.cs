/*
 * Work item holding a wildcard path pattern, which DispatchGroup matches against full local file
 * paths.
 */
namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public class PathRegexItem : Item
	{
		public PathRegexItem(string regexPath, Priority priority)
			: base(priority)
		{
			RegexPath = regexPath;
		}

		public string RegexPath { get; private set; }
	}
}
