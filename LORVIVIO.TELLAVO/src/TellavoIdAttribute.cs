using System;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// Number the online services (TELLAVO) use for an enum field, e.g. a platform's id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TellavoIdAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">TELLAVO id.</param>
        public TellavoIdAttribute(int id)
        {
            this.Id = id;
        }

        /// <summary>
        /// TELLAVO id, as given to the constructor.
        /// </summary>
        public int Id { get; private set; }
    } // TellavoIdAttribute
} // LORVIVIO.TELLAVO
