namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// A colour resource that carries no colour of its own and returns whatever the lookup holds
    /// for ResourceId.
    /// </summary>
    public sealed class ProxyColourResource : ColourResource
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ProxyColourResource"/> class.
        /// </summary>
        public ProxyColourResource()
        {
        }
        #endregion Constructors

        #region Properties
        public ThemeResourceId ResourceId { get; set; }
        #endregion Properties

        #region Methods
        internal override ColourAndBrush GetColourAndBrush(IColourResourceLookup lookup)
        {
            // The lookup result is returned as is, so this resource shares the looked-up colour
            // and brush.
            return lookup[this.ResourceId];
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Media.ProxyColourResource {Class}
} // LORVIVIO.Editor.UI.Media {Namespace}
