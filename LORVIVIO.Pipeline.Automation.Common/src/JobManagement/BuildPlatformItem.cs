/*
 * Work item carrying a build platform name alongside the priority held by the Item base class.
 */
namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public class BuildPlatformItem : Item
	{
		public BuildPlatformItem(string buildPlatform, Priority priority)
			: base(priority)
		{
			BuildPlatform = buildPlatform;
		}

		public string BuildPlatform { get; set; }
	} // BuildPlatformItem
} // LORVIVIO.Pipeline.Automation.Common.JobManagement
