/*
 * Work item tied to a local path and a depot path; the local path is made absolute at
 * construction, relative to the current directory.
 */
namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public class PathItem : Item
	{
		public PathItem(string localPath, string depotPath, Priority priority) : base(priority)
		{
			LocalPath = System.IO.Path.GetFullPath(localPath);
			DepotPath = depotPath;
		}

		public string LocalPath { get; private set; }

		public string DepotPath { get; private set; }
	} // PathItem
} // LORVIVIO.Pipeline.Automation.Common.JobManagement
