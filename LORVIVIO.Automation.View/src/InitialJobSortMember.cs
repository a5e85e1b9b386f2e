/*
 * Lists ten job fields as enum values, numbered in declaration order.
 */
namespace LORVIVIO.Automation.View
{
    public enum InitialJobSortMember
    {
        /// <summary>
        /// Id is zero, so it is the default of an unset value.
        /// </summary>
        Id,

        State,

        Priority,

        Changelist,

        Username,

        SubmittedAt,

        ProcessedAt,

        DownloadSize,

        DownloadProgress,

        ProcessingHost,
    }
}
