/*
 * Work item describing one solution build: the solution file, target and publish directories,
 * platform, configuration, tool and whether to rebuild. It also holds a SkipConsume integer and
 * whether a post-job notification is required. Pre-build commands, post-build commands and labels
 * pass to the Item base. Every value is fixed at construction, since all setters are private.
 */
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public class SolutionItem : Item
	{
		public SolutionItem(string solutionFilename, string targetDir, string publishDir, Priority priority, 
			string platform, string buildConfig, string tool, bool rebuild, 
			IEnumerable<string> prebuildCommands, IEnumerable<string> postbuildCommands, IEnumerable<string> labels,
			int skipConsume, bool requiresPostJobNotification
			)
			: base(priority, prebuildCommands, postbuildCommands, labels)
		{
			SolutionFilename = solutionFilename;
			TargetDir = targetDir;
			PublishDir = publishDir;
			Platform = platform;
			BuildConfig = buildConfig;
			Tool = tool;
			Rebuild = rebuild;
			SkipConsume = skipConsume;
			RequiresPostJobNotification = requiresPostJobNotification;

		}

		public string SolutionFilename { get; private set; }

		public string TargetDir { get; private set; }

		public string PublishDir { get; private set; }

		public string Platform { get; private set; }

		public string BuildConfig { get; private set; }

		public string Tool { get; private set; }

		public bool Rebuild { get; private set; }

		public int SkipConsume { get; private set; }

		public bool RequiresPostJobNotification { get; private set; }
	} // SolutionItem
} // LORVIVIO.Pipeline.Automation.Common.JobManagement
