namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// Defines default keys used for commonly serialized cutscene values across all
    /// project instances.  The values should never be modified.
    /// </summary>
    public static class StreamableCutsceneStat
    {
        /// <summary>
        /// The export zip filepath.
        /// </summary>
        public const string ExportZipFilepathString = "194C248E-50B6-4BCF-980A-AD92B9FD7BE4";

        /// <summary>
        /// True if this cutscene is actually a concatenation of smaller cutscene parts.
        /// </summary>
        public const string IsConcatString = "DEFD7039-46CF-427A-A0D7-0C28656FE077";

        /// <summary>
        /// Indicates if the cutscene has a branch.
        /// </summary>
        public const string HasBranchString = "2EEF6514-C227-498D-B37E-CB0C79E5EBB2";

        /// <summary>
        /// Duration of the cutscene section.
        /// </summary>
        public const string DurationString = "A592C8F2-10E5-4A2C-9A8D-3BFB51A1DC7C";

        /// <summary>
        /// Platform specific export data.
        /// </summary>
        public const string PlatformStatsString = "C1B5D740-C1F5-444B-A59A-D4B316A98A97";

        /// <summary>
        /// The export zip filepath.
        /// </summary>
        public static readonly StreamableStat ExportZipFilepath = new StreamableStat(ExportZipFilepathString, false);

        /// <summary>
        /// True if this cutscene is actually a concatenation of smaller cutscene parts.
        /// </summary>
        public static readonly StreamableStat IsConcat = new StreamableStat(IsConcatString, false);

        /// <summary>
        /// Indicates if the cutscene has a branch.
        /// </summary>
        public static readonly StreamableStat HasBranch = new StreamableStat(HasBranchString, false);

        /// <summary>
        /// Duration of the cutscene section.
        /// </summary>
        public static readonly StreamableStat Duration = new StreamableStat(DurationString, false);

        /// <summary>
        /// Platform specific export data.
        /// </summary>
        public static readonly StreamableStat PlatformStats = new StreamableStat(PlatformStatsString, false);
    }
}
