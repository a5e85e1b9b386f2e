/*
 * Holds the settings for one script project build job: the constructor hands priority, pre-build
 * and post-build commands and labels to the Item base, then stores the build settings in
 * properties that only this class can set.
 */
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public class ScriptProjectItem : Item
	{
		/// <summary>
		/// Platform has no constructor argument and is never set here, so it stays null.
		/// </summary>
		public ScriptProjectItem(string scriptProjectFilename, Priority priority, 
			string buildConfig, string tool, bool rebuild, 
			IEnumerable<string> prebuildCommands, IEnumerable<string> postbuildCommands, IEnumerable<string> labels,
			int skipConsume, bool requiresPostJobNotification, bool monitoringPaths, string alias = null
			)
			: base(priority, prebuildCommands, postbuildCommands, labels)
		{
			ScriptProjectFilename = scriptProjectFilename;
			BuildConfig = buildConfig;
			Tool = tool;
			Rebuild = rebuild;
			// SkipConsume is stored as given, with no range check.
			SkipConsume = skipConsume;
			RequiresPostJobNotification = requiresPostJobNotification;
			MonitoringPaths = monitoringPaths;
			// Alias keeps its default of null when the caller omits it.
			Alias = alias;

		}

		/// <summary>
		/// In the shown code these properties are set only in the constructor, so they stay fixed
		/// after it.
		/// </summary>
		public string ScriptProjectFilename { get; private set; }

		public string Platform { get; private set; }

		public string BuildConfig { get; private set; }

		public string Tool { get; private set; }

		public string Alias { get; private set; }

		public bool Rebuild { get; private set; }

		public int SkipConsume { get; private set; }

		public bool RequiresPostJobNotification { get; private set; }

		public bool MonitoringPaths { get; private set; }
	} // ScriptProjectItem
} // LORVIVIO.Pipeline.Automation.Common.JobManagement
