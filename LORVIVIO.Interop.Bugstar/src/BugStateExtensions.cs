/*
 * Treats exactly the eight listed bug states as open; every other BugState value returns false.
 */
namespace LORVIVIO.Interop.Bugstar
{
	public static class BugStateExtensions
	{
		/// <param name="state"></param>
		public static bool IsOpenState(this BugState state)
		{
			switch (state)
			{
				case BugState.Dev:
				case BugState.Planned:
				case BugState.Test_More_Info:
				case BugState.On_Hold:
				case BugState.Dev_Fix_Failed:
				case BugState.Blocked:
				case BugState.Blocked_Planned:
				case BugState.Test_Not_Seen:
					return true;
				default:
					return false;
			}
		}
	}
} // LORVIVIO.Interop.Bugstar namespace
