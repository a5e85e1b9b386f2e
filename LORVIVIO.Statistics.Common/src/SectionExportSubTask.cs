namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// The steps a map section's export is timed in.
    /// </summary>
    public enum SectionExportSubTask
    {
        /// <summary>
        /// Writing the section's scene out of the modelling package.
        /// </summary>
        Export,

        /// <summary>
        /// Processing the exported files into the section's platform data.
        /// </summary>
        Process
    } // SectionExportSubTask
} // LORVIVIO.Statistics.Common namespace
