/*
 * Pairs a project with a branch as one key. Because it derives from Tuple, two keys whose project
 * and branch items are equal compare equal and hash alike, so a dictionary groups by them.
 */
using System;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Automation.Common.Batch
{
	public class ProjectBatchKey : Tuple<IProject, IBranch>
	{
		#region Constructors

		public ProjectBatchKey(IProject project, IBranch branch) : base(project, branch)
		{
		}
		#endregion // Constructors

		#region Properties

		public IProject Project
		{
			get
			{
				return Item1;
			}
		}

		public IBranch Branch
		{
			get
			{
				return Item2;
			}
		}
		#endregion // Properties
	}
} // LORVIVIO.Pipeline.Automation.Common.Batch
