/*
 * Enumerates the bug fields in this namespace as plain numbered values with no string attributes,
 * running from AssignedTo at 0 up to Custom at 17.
 */
namespace LORVIVIO.Interop.Bugstar.Application
{

    /// <summary>
    /// Csvdetailscolumn.site Bug Field data.
    /// </summary>
    public enum BugField
    {
        AssignedTo = 0,
        Id,
        Number,
        Reporter,
        Attempts,
        Verifications,
        Severity,
        Status,
        Creation,
        Summary,
        Product,
        Platform,
        Version,
        FixedInVersion,
        Component,
        Resolution,
        Description,
        Custom
    }
} // LORVIVIO.Interop.Bugstar.Application namespace
