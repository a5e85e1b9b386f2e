/*
 * Collects the depot paths whose change should make the automation restart and resync. With
 * syncToolsConfig, it adds the main config file, each core project summary's configuration file
 * and each project's file. With syncContentTree, each project holding the given branch name is
 * handled by kind. A non-core project adds its content XML plus every file reached through href
 * attributes, followed link by link. The core project adds a recursive wildcard over its content
 * directory. All local paths are finally mapped through Perforce to depot filenames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.SourceControl.Perforce;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LORVIVIO.Pipeline.Automation.Common
{

	public static class ConfigSync
	{
		public static IEnumerable<string> DepotFilesTriggeringRestartResync(P4 p4, IBranch branch, IConfig config, bool syncToolsConfig, bool syncContentTree)
		{
			// A set, so a file reached by several routes is added once; its growth in count is
			// also how newly found links are detected below.
			ICollection<string> allExtraPaths = new HashSet<string>();

			if (syncToolsConfig)
			{
				allExtraPaths.Add(Path.GetFullPath(config.Environment.Subst(config.Filename)));

				IEnumerable<IProjectSummary> summaries = ConfigFactory.LoadCoreProjectSummaries(LogFactory.ApplicationLog, config.Environment);
				foreach (IProjectSummary summary in summaries)
				{
					allExtraPaths.Add(Path.GetFullPath(config.Environment.Subst(summary.ConfigurationFilename)));
				}
			}

			foreach (KeyValuePair<string, IProject> item in config.AllProjects())
			{
				IProject currentProject = item.Value;

				// sync project file for filename
				if (syncToolsConfig)
				{
					allExtraPaths.Add(Path.GetFullPath(config.Environment.Subst(currentProject.Filename)));
				}

				// sync the contentTree and all links within
				if (syncContentTree && currentProject.Branches.ContainsKey(branch.Name))
				{
					IBranch currentBranch = currentProject.Branches[branch.Name];
					string contentDir = Path.GetDirectoryName(currentBranch.Content);
					string contentFilename = Path.GetFileNameWithoutExtension(currentBranch.Content);

					// Reference comparison: only the object held as config.CoreProject takes the
					// wildcard branch.
					if (currentProject!=config.CoreProject)
					{
						string xmlContentDir = currentBranch.Content;
						allExtraPaths.Add(Path.GetFullPath(config.Environment.Subst(xmlContentDir)));
						ICollection<string> currentItems = new HashSet<string>{xmlContentDir};
						ICollection<string> nextQueue = new HashSet<string>();
						int originalCount = 0;
						// Breadth-first walk. Each pass loads the XML files queued by the previous
						// pass and queues only links not seen before. The walk stops when a pass
						// adds nothing, so link cycles end.
						do
						{
							originalCount = allExtraPaths.Count;
							foreach (string currentItem in currentItems)
							{
								if(File.Exists(currentItem))
								{
									XDocument xml = XDocument.Load(currentItem);
									IEnumerable<XElement> elements = xml.XPathSelectElements("//*[@href]");
									foreach (XElement element in elements)
									{
										string linkPath = element.Attributes("href").First().Value;
										// Links are expanded with the core project's branch
										// environment for this branch name, then with process
										// environment variables; relative links resolve against
										// the linking file's directory.
										IBranch branchByProject =  branch.Project.Config.CoreProject.Branches[branch.Name];
										linkPath = branchByProject.Environment.Subst(linkPath);
										linkPath = System.Environment.ExpandEnvironmentVariables(linkPath);
										if (!Path.IsPathRooted(linkPath))
										{
											linkPath = Path.Combine(Path.GetDirectoryName(currentItem), linkPath);
										}
										linkPath = Path.GetFullPath(linkPath);
										int count = allExtraPaths.Count;
										allExtraPaths.Add(config.Environment.Subst(linkPath));
										if (allExtraPaths.Count > count)
										{
											nextQueue.Add(Path.GetFullPath(config.Environment.Subst(linkPath)));
										}
									}
								}
							}
							currentItems = nextQueue;
							nextQueue = new HashSet<string>();
							if (allExtraPaths.Count <= originalCount)
							{
								break;
							}
								  
						} while (currentItems.Count > 0);
					}
					else
					{
						// The Perforce "..." wildcard covers everything beneath the core content
						// directory.
						allExtraPaths.Add(string.Format("{0}/...", contentDir));
					}
				}
			}

			FileMapping[] filemaps = FileMapping.Create(p4, allExtraPaths.ToArray());
			return filemaps.Select(f => f.DepotFilename);
		}
	}
}
