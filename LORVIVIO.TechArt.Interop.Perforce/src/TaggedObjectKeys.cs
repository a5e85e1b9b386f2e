/*
 * String constants to pass as keys to TaggedObject lookups such as GetValueOrDefault. Because they
 * are const, their values are compiled into each caller, so changing one means rebuilding every
 * caller.
 */
namespace LORVIVIO.TechArt.Interop.Perforce
{
	public static class TaggedObjectKeys
	{
		public const string ACTION = "action";
		/// <summary>
		/// The constant names differ from the key text; for example, CHANGELIST holds "change".
		/// Search by value when matching raw output.
		/// </summary>
		public const string CHANGELIST = "change";
		public const string CLIENT_FILE_PATH = "clientFile";
		public const string DEPOT_FILE_PATH = "depotFile";
		public const string FROM_DEPOT_FILE_PATH = "fromFile";
		public const string HAVE_REVISION = "haveRev";
		public const string HEAD_ACTION = "headAction";
		public const string HEAD_REVISION = "headRev";
		public const string HEAD_TIME = "headTime";
		public const string LOCAL_FILE_PATH = "path";
		public const string REVISION = "rev";
		public const string SUBMITTED_CHANGELIST_NUMBER = "submittedChange";
		public const string WORK_REVISION = "workRev";
		public const string TYPE = "type";
		public const string USER = "user";
		public const string CLIENT = "client";
	}
}
