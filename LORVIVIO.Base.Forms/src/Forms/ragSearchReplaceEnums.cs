/*
 * Enumerations naming the four search/replace operations and the six outcomes an operation can
 * report.
 */
namespace LORVIVIO.Base.Forms
{
    public enum rageSearchReplaceType
    {
        Find,
        Replace,
        FindAll,
        ReplaceAll
    }

    public enum rageSearchReplaceResult
    {
        Found,
        Error,
        PastEndOfFile,
        PastStartOfSearch,
        NotFound,
        Cancelled
    }
}
