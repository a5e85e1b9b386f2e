using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// The interface that defines the expected behaviour for a view model that is used to display
    /// the users details, providing the ability to capture bug reports from users.
    /// </summary>
    public interface IProductInfoProvider
    {
        /// <summary>
        /// Gets the product name that is displayed inside the report bug view; can be null or an
        /// empty string to use the product name from the view model that this interface is
        /// implemented on.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Gets the version number for this application.
        /// </summary>
        string Version { get; }
    }
} // LORVIVIO.Editor.Controls
