/*
 * A named, prioritised group bound to a machine name, holding work items and the IDs of jobs
 * assigned to it. ContainsAnyPath decides whether a set of files touches the group. It tests depot
 * path prefixes, then local path prefixes, then wildcard patterns, and returns on the first hit.
 * ContainsJob checks a job's ID against the recorded GUIDs. Items and JobGuids start empty in the
 * constructor and are filled by callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.SourceControl.Perforce;
using P4API;
namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public sealed class DispatchGroup
	{
		public DispatchGroup(string name, Priority priority, string machinename)
		{
			Name = name;
			Priority = priority;
			MachineName = machinename;
			Items = new List<IItem>();
			JobGuids = new HashSet<Guid>();
		}

		public bool ContainsAnyPath(IUniversalLog log, IEnumerable<string> files)
		{
			
			IEnumerable<PathItem> pathItems = Items.OfType<PathItem>();
			IEnumerable<PathRegexItem> regexItems = Items.OfType<PathRegexItem>();


			IEnumerable<string> depotPaths = pathItems.Select(pi => pi.DepotPath);
			foreach (string depotPath in depotPaths)
			{
				foreach (string file in files)
				{

					// A plain prefix test with no separator required: a depot path of //depot/art
					// matches both //depot/art/a.tga and //depot/artwork/b.tga.
					if (file.StartsWith(depotPath, StringComparison.CurrentCultureIgnoreCase))
					{
						log.Debug("file {0} starts with {1}", file, depotPath);
						return true;
					}
					
					log.Debug("file {0} does not start with {1}", file, depotPath);
				}
			}

			IEnumerable<string> localPaths = pathItems.Select(pi => pi.LocalPath);
			foreach (string localPath in localPaths)
			{
				string fullPath = Path.GetFullPath(localPath);
				foreach (string file in files)
				{
					// Each file is made absolute first, so a relative name resolves against the
					// process's current directory before comparison.
					string fullFile = Path.GetFullPath(file);
					if (fullFile.StartsWith(fullPath, StringComparison.CurrentCultureIgnoreCase))
					{
						log.Debug("file {0} starts with {1}", file, fullPath);
						return true;
					}
					
					log.Debug("file {0} does not start with {1}", file, fullPath);
				}
			}


			IEnumerable<string> patternPaths = regexItems.Select(pi => pi.RegexPath);
			foreach (string patternPath in patternPaths)
			{
				foreach (string file in files)
				{
					var localfile = Path.GetFullPath(file);
					// The pattern goes through Wildcard and is matched against the file's full
					// local path, not its depot path.
					var wc = new Wildcard(patternPath);
					if (wc.Match(localfile).Success)
					{
						log.Debug("file {0} matches regex with {1}", file, patternPath);
						return true;
					}
					
					log.Debug("file {0} does not match regex with {1}", file, patternPath);
				}
			}

			return false;
		}

		public bool ContainsJob(IJob job)
		{

			// A linear scan with the same result as JobGuids.Contains(job.ID).
			foreach (Guid dispatchJobGuid in JobGuids)
			{
				if (job.ID == dispatchJobGuid)
				{
					return true;
				}
			}

			return false;
		}
		#region Properties
		public ICollection<IItem> Items { get; private set; }

		public ISet<Guid> JobGuids { get; private set; }

		public string Name { get; private set; }

		public Priority Priority { get; set; }

		public string MachineName { get; private set; }

		#endregion // Properties
	} // DispatchGroup
} // LORVIVIO.Pipeline.Automation.Common.JobManagement
