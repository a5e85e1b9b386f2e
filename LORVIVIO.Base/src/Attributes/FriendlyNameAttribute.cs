using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Readable name for an enum field or a property (used as a column heading in reports).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="friendlyName">Readable name.</param>
        public FriendlyNameAttribute(String friendlyName)
        {
            this.FriendlyName = friendlyName;
        }

        /// <summary>
        /// Readable name, as given to the constructor.
        /// </summary>
        public String FriendlyName { get; private set; }
    }

} // LORVIVIO.Base.Attributes namespace
