namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Lazily creates one resource table per icon enumeration on first access; the properties do no
    /// locking.
    /// </summary>
    public static class EnumIconResources
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="Platform"/> property.
        /// </summary>
        private static EnumIconResources<PlatformIcon> _platform;

        /// <summary>
        /// The private field used for the <see cref="Studio"/> property.
        /// </summary>
        private static EnumIconResources<StudioIcon> _studio;

        /// <summary>
        /// The private field used for the <see cref="Symbol"/> property.
        /// </summary>
        private static EnumIconResources<Symbol> _symbol;

        /// <summary>
        /// The private field used for the <see cref="System"/> property.
        /// </summary>
        private static EnumIconResources<SystemIcon> _system;
        #endregion Fields

        #region Properties
        public static EnumIconResources<PlatformIcon> Platform
        {
            get
            {
                if (_platform == null)
                {
                    _platform = new EnumIconResources<PlatformIcon>();
                }

                return _platform;
            }
        }

        public static EnumIconResources<StudioIcon> Studio
        {
            get
            {
                if (_studio == null)
                {
                    _studio = new EnumIconResources<StudioIcon>();
                }

                return _studio;
            }
        }

        public static EnumIconResources<Symbol> Symbol
        {
            get
            {
                if (_symbol == null)
                {
                    _symbol = new EnumIconResources<Symbol>();
                }

                return _symbol;
            }
        }

        public static EnumIconResources<SystemIcon> System
        {
            get
            {
                if (_system == null)
                {
                    _system = new EnumIconResources<SystemIcon>();
                }

                return _system;
            }
        }
        #endregion Properties
    } // LORVIVIO.Editor.UI.Media.Imaging.EnumIconResources {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
