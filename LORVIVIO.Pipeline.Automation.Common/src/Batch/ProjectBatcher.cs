/*
 * Groups file mappings into batches keyed by project and branch, then logs the result. Batch walks
 * every configured project and keeps only the branches whose key matches the options' branch name
 * and that are not locked. Each file whose full local path starts with such a branch's export or
 * processed directory goes into that branch's batch. When branch filters are given, branches
 * outside them are skipped with a warning. A file can land in several batches if several projects
 * match it. DisplayBatched prints the file and batch counts, then each batch's depot filenames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Batch
{
	public static class ProjectBatcher
	{
		#region Methods
		/// <summary>
		/// batch a list of files by local path -> Project, Branch
		/// </summary>
		/// <param name="files"></param>
		/// <param name="options"></param>
		/// <param name="log"></param>
		/// <param name="branchFilters"></param>
		public static IDictionary<ProjectBatchKey, IEnumerable<FileMapping>> Batch(IEnumerable<FileMapping> files, CommandOptions options, IUniversalLog log, IEnumerable<string> branchFilters = null)
		{
			IDictionary<string, IProject> projects = options.Config.AllProjects();
			IDictionary<ProjectBatchKey, ICollection<FileMapping>> result = new Dictionary<ProjectBatchKey, ICollection<FileMapping>>();

			foreach (KeyValuePair<string, IProject> project in projects)
			{
				IProject keyProject = project.Value;
				IDictionary<string, IBranch> branches = keyProject.Branches;
				// Branch keys are compared to the options' branch name ignoring case, so a project
				// with no such branch contributes nothing.
				foreach (KeyValuePair<string, IBranch> kp in branches.Where(b => (options.Branch.Name).Equals(b.Key, StringComparison.CurrentCultureIgnoreCase)))
				{
					IBranch branch = kp.Value;
					if (branch.Locked)
					{
						continue;
					}
				   
					foreach (FileMapping file in files)
					{
						// Lowercasing does not change which files match, since both prefix checks
						// below ignore case.
						string localPath = Path.GetFullPath(file.LocalFilename).ToLower();
						if (localPath.StartsWith(branch.Export, StringComparison.OrdinalIgnoreCase)
							|| localPath.StartsWith(branch.Processed, StringComparison.OrdinalIgnoreCase))
						{
							ProjectBatchKey key = new ProjectBatchKey(keyProject, branch);
						
							// A null or empty filter list means no filtering. Because this check
							// sits inside the file loop, the warning is logged once per matching
							// file, not once per branch.
							if (branchFilters != null && branchFilters.Any() && !branchFilters.Contains(branch.Name, StringComparer.CurrentCultureIgnoreCase))
							{
								log.Warning("Branch filter(s) specified - this means we should not batch for Project {0}, Branch {1}", keyProject.Name, branch.Name);
							}
							else
							{
								if (!result.ContainsKey(key))
								{
									ICollection<FileMapping> filesForKey = new List<FileMapping>{file};
									result.Add(key, filesForKey);
								}
								else
								{
									result[key].Add(file);
								}                                            
							}
						}
					}
				}
			}
			// Copied into a dictionary typed to the declared return type; the lists themselves are
			// shared, not copied, and branches that matched no file have no entry.
			IDictionary<ProjectBatchKey, IEnumerable<FileMapping>> toReturn = new Dictionary<ProjectBatchKey, IEnumerable<FileMapping>>();
			result.ToList().ForEach(kvp => toReturn.Add(kvp.Key, kvp.Value));

			return toReturn;
		}

		public static void DisplayBatched(IEnumerable<FileMapping> files, IDictionary<ProjectBatchKey, IEnumerable<FileMapping>> filesBatched, IUniversalLog log)
		{
			log.Message("Files : ({0}) Batches : ({1})", files.Count(), filesBatched.Count);

			foreach (KeyValuePair<ProjectBatchKey, IEnumerable<FileMapping>> tuple in filesBatched)
			{
				ProjectBatchKey projectBatchKey = tuple.Key;
				IEnumerable<FileMapping> filesInKey = tuple.Value;
				log.Message("\t{0} {1}", projectBatchKey.Project.Name, projectBatchKey.Branch.Name);
				
				filesInKey.ForEach(x => log.Message("\t\t{0}", x.DepotFilename));
			}
		}
		#endregion // Methods
	} // ProjectBatcher
} // LORVIVIO.Pipeline.Automation.Common.Batch
