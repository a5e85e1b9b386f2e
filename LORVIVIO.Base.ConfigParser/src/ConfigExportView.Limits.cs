namespace LORVIVIO.Base.ConfigParser
{
    /// <summary>
    /// Export limits of the export configuration view; a value of zero or less means unset.
    /// </summary>
    public partial class ConfigExportView
    {
        /// <summary>
        /// Maximum ratio of an object's bounding-sphere radius to its LOD distance.
        /// </summary>
        public unsafe float GetBoundDrawableDistanceRatio()
        {
            return (m_pView->GetBoundDrawableDistanceRatio());
        }

        /// <summary>
        /// Maximum number of drawables per map section.
        /// </summary>
        public unsafe int GetDrawableCountLimit()
        {
            return (m_pView->GetDrawableCountLimit());
        }

        /// <summary>
        /// Maximum number of texture dictionaries per map section.
        /// </summary>
        public unsafe int GetTxdCountLimit()
        {
            return (m_pView->GetTxdCountLimit());
        }
    }
}
