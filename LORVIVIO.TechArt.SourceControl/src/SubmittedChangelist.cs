using System.Collections.Generic;

namespace LORVIVIO.TechArt.SourceControl
{
	/// <summary>
	/// Saves information about a submitted changelist.
	/// </summary>
	public class SubmittedChangelist
	{
		/// <summary>
		/// Perforce changelist number
		/// </summary>
		public int Number { get; }

		/// <summary>
		/// Perforce depot file paths in the submitted changelist
		/// </summary>
		public IEnumerable<string> DepotFilePaths { get; }

		/// <summary>
		/// Description of the submitted changelist
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// The sequence is stored as given, not copied, so a lazy query or a list changed later by
		/// the caller changes what DepotFilePaths returns.
		/// </summary>
		internal SubmittedChangelist(int number,
			IEnumerable<string> depotFilePaths,
			string description)
		{
			Number = number;
			DepotFilePaths = depotFilePaths;
			Description = description;
		}
	}
}
