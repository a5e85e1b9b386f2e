/*
 * Gathers the names of the reports as static string fields, so code refers to one shared spelling
 * instead of repeating literals. The fields are static readonly rather than const, so the strings
 * are read from this assembly at run time, and a changed value reaches dependent assemblies
 * without their being recompiled. Nothing assigns any field after type initialisation. No two
 * fields share a value, so each string is unique within the class.
 */
namespace LORVIVIO.Statistics.Common.Vertica.Report
{
    /// <summary>
    /// Global report name cache that is used for both the service and the client
    /// </summary>
    public static class ReportNames
    {
        #region Fields
        /// <summary>
        /// The Profile values put Profile first, while the field names put the variant first.
        /// Combined and Divided each have a Diff counterpart whose value only adds Diff to the end.
        /// </summary>
        public static readonly string CombinedProfileStatReport = "ProfileCombined";

        public static readonly string CombinedDiffProfileStatReport = "ProfileCombinedDiff";

        public static readonly string DividedProfileStatReport = "ProfileDivided";

        public static readonly string DividedDiffProfileStatReport = "ProfileDividedDiff";

        /// <summary>
        /// Historical, Latest and Aggregate complete the Profile family, and their values follow
        /// the same Profile-then-variant pattern as the four above.
        /// </summary>
        public static readonly string HistoricalProfileStatReport = "ProfileHistorical";

        public static readonly string LatestProfileStatReport = "ProfileLatest";

        public static readonly string AggregateProfileStatReport = "ProfileAggregate";

        /// <summary>
        /// Several values are shortened forms of their field names, such as Cuts for Cutscene here
        /// and in the lights, performance and watched reports. To trace a string back to its field,
        /// search for the value, not the field name.
        /// </summary>
        public static readonly string CutsceneCaptureReport = "CutsceneCaptures";

        public static readonly string CutsceneLightsReport = "CutsLights";

        public static readonly string OnlineGamersReport = "OnlineGamers";
        
        public static readonly string BasicFpsPerformanceReport = "BasicFpsPerf";
        
        public static readonly string ClipUsageReport = "ClipUsage";
        
        public static readonly string CutscenePerformanceReport = "CutsPerf";
        
        public static readonly string CutscenePerformanceDetailsReport = "CutsPerfDetails";
        
        public static readonly string FpsDrawListPerformanceReport = "FpsDrawListPerf";
        
        public static readonly string FpsPerformanceReport = "FpsPerf";
        
        /// <summary>
        /// The value uses Mem here, while the four memory fields below spell Memory in full. The
        /// value text is what any string comparison sees, so keep each exactly as written.
        /// </summary>
        public static readonly string MemoryShortfallReport = "MemShortfall";
        
        public static readonly string MemoryPoolsReport = "MemoryPools";
        
        public static readonly string MemorySkeletonsReport = "MemorySkeletons";
        
        public static readonly string MemoryStoresReport = "MemoryStores";
        
        public static readonly string MemoryUsageReport = "MemoryUsage";
        
        public static readonly string MissionPerformanceReport = "MissionPerf";
        
        public static readonly string PhsyicsShapeCostReport = "PhysicsShapeCost";
        
        public static readonly string PerRankReport = "PerRankInfo";
        
        public static readonly string MissionParticipantReport = "MissionParticipant";

        /// <summary>
        /// NewMPBetting and the MPBetting value further down are separate strings. The New prefix
        /// sits at the very front of the value, not after MP.
        /// </summary>
        public static readonly string NewBettingReport = "NewMPBetting";

        public static readonly string WeatherReport = "MPWeather";

        public static readonly string CashPurchaseReport = "CashPurchase";

        public static readonly string CharacterCashReport = "CharacterCash";

        public static readonly string CharacterSkillsReport = "CharacterSkills";

        public static readonly string ConcurrentUsersReport = "ConcurrentUsers";

        public static readonly string CutscenesWatchedReport = "CutsWatched";

        public static readonly string FreemodeAmbientMissionsReport = "FreemodeAmbientMissions";

        public static readonly string FreemodeMatchesReport = "FreemodeMatches";

        public static readonly string FreemodeRacesReport = "FreemodeRaces";

        public static readonly string KillDeathReport = "KillDeath";

        public static readonly string MissionsAttemptsReport = "MissionAttempts";

        public static readonly string MissionDeathsReport = "MissionDeaths";

        public static readonly string MPAverageBetCountReport = "MPAverageBets";

        public static readonly string MPBettingReport = "MPBetting";

        public static readonly string MPDeathmatchInjuryReport = "MPDeathmatchInjury";

        public static readonly string MPEarningsReport = "MPEarnings";

        public static readonly string MPExpenditureReport = "MPExpenditure";

        public static readonly string MPHourlyCashReport = "MPHourlyCash";

        /// <summary>
        /// Unlike its neighbours, this value keeps the Report suffix from the field name.
        /// </summary>
        public static readonly string MPInvitesReport = "MPInvitesReport";

        public static readonly string MPTopRankedGamersReport = "MPTopRankedGamers";

        public static readonly string MPTransactionHistoryReport = "MPTransactionHistory";

        public static readonly string MPTutorialReport = "MPTutorial";

        /// <summary>
        /// OnlineGamerCount is distinct from the OnlineGamers value above, so the two fields cannot
        /// be swapped.
        /// </summary>
        public static readonly string OnlineGamerCountReport = "OnlineGamerCount";

        public static readonly string RadioStationListenerReport = "RadioStationListener";

        public static readonly string ShopPurchasesReport = "ShopPurchases";

        public static readonly string SPCheaterReport = "SPCheaters";

        public static readonly string VideoViewerReport = "Videos";

        public static readonly string VehicleDistanceDrivenReport = "VehicleDistanceDriven";

        public static readonly string WantedLevelReport = "WantedLevels";

        /// <summary>
        /// The value text is spelled differently from the field name, so anything matching on the
        /// string must use the value exactly as it stands here.
        /// </summary>
        public static readonly string WeaponModPurchaseReport = "WeaponModPuchases";

        public static readonly string WebsiteVisitsReport = "WebsiteVisits";

        /// <summary>
        /// The PerUser fields below mirror several reports above, such as wanted levels, website
        /// visits, hourly cash, SP cheats and mission attempts. They carry a PerUser prefix on both
        /// the field and the value.
        /// </summary>
        public static readonly string PerUserClothChangesReport = "PerUserClothChanges";

        public static readonly string PerUserFriendActivitiesReport = "PerUserFriendActivities";

        public static readonly string PerUserMiniGameMedalsReport = "PerUserMiniGameMedals";

        public static readonly string PerUserMissionAttemptReport = "PerUserMissionAttempt";

        public static readonly string PerUserMissionCashReport = "PerUserMissionCash";

        public static readonly string PerUserMPHourlyCashReport = "PerUserMPHourlyCash";

        public static readonly string PerUserOddJobReport = "PerUserOddJobs";

        public static readonly string PerUserPropChangesReport = "PerUserPropChanges";

        public static readonly string PerUserSPCheatsReport = "PerUserSPCheats";

        public static readonly string PerUserWantedLevelsReport = "PerUserWantedLevels";

        public static readonly string PerUserWebsiteVisitsReport = "PerUserWebsiteVisits";

        /// <summary>
        /// Summary and Details form a pair with the same MissionContent prefix, in the same way as
        /// CutsPerf and CutsPerfDetails.
        /// </summary>
        public static readonly string MissionContentSummaryReport = "MissionContentSummary";

        public static readonly string MissionContentDetailsReport = "MissionContentDetails";
        #endregion
    } // ReportNames
} // LORVIVIO.Statistics.Common.Vertica.Report
