using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Represents a read only version of the application configuration.
    /// </summary>
    public class ReadOnlyApplicationConfig : ReadOnlyDataObject, IApplicationConfig, IHashable128Bit
    {
        #region Properties
        /// <summary>
        /// The application configuration this object is encapsulating.
        /// </summary>
        private ApplicationConfig ApplicationConfig { get; }

        /// <summary>
        /// The list of emails that represent the users that have administrator privileges.
        /// </summary>
        public IReadOnlyList<string> AdminUsers
        {
            get { return ((IApplicationConfig)this.ApplicationConfig).AdminUsers; }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyApplicationConfig"/> class.
        /// </summary>
        /// <param name="applicationConfig">
        /// The application configuration this instance will be encapsulating.
        /// </param>
        public ReadOnlyApplicationConfig(ApplicationConfig applicationConfig)
            : base(applicationConfig)
        {
            // Locks the wrapped config itself, so the caller's editable instance becomes read-only
            // too.
            applicationConfig.Lock();
            this.ApplicationConfig = applicationConfig;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates an editable copy of this object.
        /// </summary>
        /// <returns>
        /// The editable object that was created from this instance.
        /// </returns>
        public ApplicationConfig ToEditable()
        {
            // Returns an independent, unlocked deep copy; edits to it do not reach the wrapped
            // config.
            return this.ApplicationConfig.DeepCopy();
        }
        #endregion
    }
}
