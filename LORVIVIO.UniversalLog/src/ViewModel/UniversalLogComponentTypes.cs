using System.Xml.Serialization;

namespace LORVIVIO.UniversalLog.ViewModel
{
    /// <summary>
    /// Represents the different components of a asset that can be processed.
    /// </summary>
    public enum UniversalLogComponentTypes : int
    {
        /// <summary>
        /// Represents the error messages of a mission description
        /// </summary>
        Error,

        /// <summary>
        /// Represents the warning messages of a mission description
        /// </summary>
        Warning,
        
        /// <summary>
        /// Represents the information messages of a mission description
        /// </summary>
        Message,

        /// <summary>
        /// Represents the debugging messages of a mission description
        /// </summary>
        DebugMessage,

        /// <summary>
        /// Profiling has no doc comment; its meaning comes from the viewer code that uses it.
        /// </summary>
        Profiling
    } // UniversalLogComponentTypes
}
