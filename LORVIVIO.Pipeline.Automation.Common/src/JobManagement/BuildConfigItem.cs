/*
 * Work item carrying a build configuration name alongside the priority held by the Item base
 * class.
 */
namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public class BuildConfigItem : Item
	{
		public BuildConfigItem(string buildConfig, Priority priority)
			: base(priority)
		{
			BuildConfig = buildConfig;
		}

		public string BuildConfig { get; set; }
	} // BuildConfigItem
} // LORVIVIO.Pipeline.Automation.Common.JobManagement
