using System;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// Description of a trailing (non-option) command line argument, for the usage text.
    /// </summary>
    public class TrailingArgument
    {
        #region Properties
        /// <summary>
        /// Name shown in the usage text.
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Description shown in the usage text.
        /// </summary>
        public String Description
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public TrailingArgument(String name, String description)
        {
            this.Name = name;
            this.Description = description;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.OS namespace
