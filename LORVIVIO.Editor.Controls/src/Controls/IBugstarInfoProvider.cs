using System.Collections.Generic;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// The interface that defines the expected behaviour for a view model that is used to show
    /// a report bug dialog.
    /// </summary>
    public interface IBugstarInfoProvider
    {
        /// <summary>
        /// Gets the bugstar component that bug should be added.
        /// </summary>
        string BugstarComponent { get; }

        /// <summary>
        /// Gets the name of the bugstar project the bug should be added to.
        /// </summary>
        string BugstarProjectName { get; }

        /// <summary>
        /// Gets the default owner of the bug that is reported from this tool.
        /// </summary>
        string DefaultBugOwner { get; }

        /// <summary>
        /// Gets the product name that is displayed inside the report bug view; can be null or an
        /// empty string to use the product name from the view model that this interface is
        /// implemented on.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Gets the id of the bugstar component that new bugs are raised against; zero for
        /// none.
        /// </summary>
        long BugstarComponentId { get; }

        /// <summary>
        /// Gets the tags that new bugs are given.
        /// </summary>
        List<string> BugstarTags { get; }

        /// <summary>
        /// Gets the user names that new bugs are copied to.
        /// </summary>
        List<string> DefaultBugCCList { get; }
    }
} // LORVIVIO.Editor.Controls
