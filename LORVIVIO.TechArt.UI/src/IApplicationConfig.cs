using System.Collections.Generic;
using LORVIVIO.TechArt.Data;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Read access to the application configuration file.
    /// </summary>
    public interface IApplicationConfig : IData
    {
        /// <summary>
        /// The emails of the users that have administrator privileges.
        /// </summary>
        IReadOnlyList<string> AdminUsers { get; }
    }
}
