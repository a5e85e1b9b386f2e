/*
 * Search kinds and share kinds with explicit numbers, so the declaration order can change without
 * changing the values.
 */
namespace LORVIVIO.Interop.Bugstar.Search
{

    public enum SearchType
    {
        PublicSearch = 0,

        Graph = 1,
        
        RestReportInstance = 2,

        Group = 3
    }

	/// <summary>
	/// Global is 0, so it is the default share type.
	/// </summary>
	public enum ShareType
	{
	    Global = 0,
		Shared = 1,
		Modifiable = 2,
	}
} // LORVIVIO.Interop.Bugstar.Search namespace
