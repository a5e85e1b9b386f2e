using System.Linq;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Represents the method that will handle an attempted login using the perforce
    /// <see cref="PerforceLoginAttemptData"/> class.
    /// </summary>
    /// <param name="e">The event data from the attempted login.</param>
    /// <returns>True if the perforce login was successful; otherwise, false.</returns>
    public delegate bool PerforceLoginAttemptDelegate(PerforceLoginAttemptData e);
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
