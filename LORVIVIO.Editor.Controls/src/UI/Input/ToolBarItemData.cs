namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides information about a tool bar item to build.
    /// </summary>
    public struct ToolBarItemData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBarItemData"/> struct.
        /// </summary>
        /// <param name="name">
        /// The name of the tool bar.
        /// </param>
        public ToolBarItemData(string name)
        {
            // Band and index default to 0, so tool bars made with only a name all ask for the
            // first position of band 0.
            Band = 0;
            BandIndex = 0;
            Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBarItemData"/> struct.
        /// </summary>
        /// <param name="name">
        /// The name of the tool bar.
        /// </param>
        /// <param name="band">
        /// The index of the band the tool bar will be shown on.
        /// </param>
        public ToolBarItemData(string name, int band)
        {
            Band = band;
            BandIndex = 0;
            Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBarItemData"/> struct.
        /// </summary>
        /// <param name="name">
        /// The name of the tool bar.
        /// </param>
        /// <param name="band">
        /// The index of the band the tool bar will be shown on.
        /// </param>
        /// <param name="bandindex">
        /// The index in the band the tool bar will be shown at.
        /// </param>
        public ToolBarItemData(string name, int band, int bandindex)
        {
            Band = band;
            BandIndex = bandindex;
            // The name becomes the tool bar's escaped text and identifies it case-insensitively; a
            // null name throws when the tool bar is built.
            Name = name;
        }

        /// <summary>
        /// Gets or sets the band identifier.
        /// </summary>
        public int Band { get; set; }

        /// <summary>
        /// Gets or sets the band index.
        /// </summary>
        public int BandIndex { get; set; }

        /// <summary>
        /// Gets or sets the identifier of this tool bar.
        /// </summary>
        public string Name { get; set; }
    }
}
