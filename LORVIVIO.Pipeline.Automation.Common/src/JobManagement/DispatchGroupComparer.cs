/*
 * Orders dispatch groups by ascending Priority value, so lower values sort first. Equal priorities
 * compare as 0, which leaves their relative order to the sorting algorithm.
 */
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Automation.Common.JobManagement
{
	public sealed class DispatchGroupComparer : IComparer<DispatchGroup>
	{
		#region Implementation of IComparer<in DispatchGroup>

		public int Compare(DispatchGroup a, DispatchGroup b)
		{
			
			if (a.Priority == b.Priority)
			{
				return 0;
			}
			else if (a.Priority < b.Priority)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}

		#endregion
	}
}
