using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Thrown when a member lacks an attribute that is read from it.
    /// </summary>
    public class AttributeNotFoundException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">Names the member and the missing attribute.</param>
        public AttributeNotFoundException(String message)
            : base(message)
        {
        }
    }

} // LORVIVIO.Base.Attributes namespace
