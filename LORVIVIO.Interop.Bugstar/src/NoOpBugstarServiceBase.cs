/*
 * Service base whose password login is skipped: it reports success without contacting the server
 * and queries through the service passed in.
 */
using System;

namespace LORVIVIO.Interop.Bugstar
{
	public class NoOpBugstarServiceBase : BugstarServiceBase
	{
		protected override IBugstarQueryService BugstarConnection { get; }

		/// <param name="projectId"></param>
		/// <param name="bugstarQueryService"></param>
		public NoOpBugstarServiceBase(uint projectId, IBugstarQueryService bugstarQueryService) : base(projectId)
		{
			BugstarConnection = bugstarQueryService ?? throw new ArgumentNullException(nameof(bugstarQueryService));
		}

		protected override bool PasswordLogin()
		{
			return true;
		}
	}
}
