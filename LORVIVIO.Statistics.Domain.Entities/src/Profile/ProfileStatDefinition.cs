namespace LORVIVIO.Statistics.Domain.Entities.Profile
{
    /// <summary>
    /// The definition of a profile stat the online services keep for each player. A definition
    /// that is no longer sent is kept but made inactive.
    /// </summary>
    public class ProfileStatDefinition : DomainEntityBase
    {
        #region Constructor(s)
        public ProfileStatDefinition()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The id of the stat in the online services.
        /// </summary>
        public virtual int TellavoId { get; set; }
        public virtual string Name { get; set; }
        public virtual string Type { get; set; }
        public virtual string DefaultValue { get; set; }
        public virtual string Comment { get; set; }
        public virtual bool Active { get; set; }
        #endregion // Properties
    } // ProfileStatDefinition
} // LORVIVIO.Statistics.Domain.Entities.Profile namespace
