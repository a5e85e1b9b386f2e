/*
 * Loads the cutscene grading settings from an XML file under the tools root and exposes them as
 * static state for the rest of the grading code. The static constructor syncs the file from
 * Perforce, deserializes it and builds one EntityType per configured entry. It then splits every
 * part type into face and core lists. SaveEntityTypeChanges writes edited entity types back to the
 * same file. The class also resolves the shot data directory, turns grade values into rounded
 * times, and exposes scaler switches that reset scaler edit times on every part type when they
 * change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Metadata.Serialization;
using LORVIVIO.TechArt.SourceControl;


namespace LORVIVIO.TechArt.Cutscene.Grading
{
    static public class Configuration
    {
        #region Variables
        /// <summary>
        /// Deserialized settings kept for the process lifetime; SaveEntityTypeChanges rewrites its
        /// entity types and writes it back to _gradingConfigurationFilePath.
        /// </summary>
        static GradingConfiguration _gradingConfiguration;
        static string _gradingConfigurationFilePath;


        /// <summary>
        /// All three flags start on; the matching properties below reset scaler edit times only
        /// when one actually changes.
        /// </summary>
        static Boolean _UseMovementScalers = true;
        static Boolean _UseDistanceScalers = true;
        static Boolean _UseFillScalers = true;


        #endregion

        #region Constants
        /// <summary>
        /// Shared core config; its ToolsRoot is the base of the grading config path that the static
        /// constructor builds.
        /// </summary>
        public static IConfig Core = ConfigFactory.CreateConfig();
        #endregion

        #region Properties
        /// <summary>
        /// Keyed by entity type name using the default case-sensitive comparer; a duplicate name in
        /// the config file leaves only the last entry.
        /// </summary>
        static Dictionary<String, EntityType> _entityTypeDictionary = new Dictionary<string, EntityType>();
        /// <summary>
        /// Builds a new list on each call, so changes to the returned list do not touch the
        /// dictionary; the EntityType objects themselves are shared.
        /// </summary>
        public static List<EntityType> EntityTypeList
        {
            get
            {
                return _entityTypeDictionary.Values.ToList();
            }
        }

        public static List<EntityPartType> FaceEntityPartTypeList { get; private set; }

        public static List<EntityPartType> CoreEntityPartTypeList { get; private set; }
        #endregion

        #region Static Constructor(s)
        /// <summary>
        /// Runs once, before the class is first used; if it throws (missing file, unreadable XML),
        /// the runtime wraps the error in TypeInitializationException and every later access to
        /// Configuration fails the same way.
        /// </summary>
        static Configuration()
        {
            // Load config file.
            _gradingConfigurationFilePath = Path.Combine(Core.ToolsRoot, "techart", "etc", "config", "grading", "config.xml");

            // Syncs the config file to its head revision before the existence check, so a file
            // that is in the depot but not yet local can still load.
            Perforce.GetHeadRevision(_gradingConfigurationFilePath);

            // Check if file setting doesn't exits
            if (!File.Exists(_gradingConfigurationFilePath))
                throw (new Exception(String.Format("Missing configuration file: {0}", _gradingConfigurationFilePath)));

            _gradingConfiguration = Serializer.Deserialize<GradingConfiguration>(Path.Combine(Core.ToolsRoot, "techart", "etc", "config", "grading", "config.xml"));

            foreach (GradingConfigurationEntityType CurrentGradingEntityType in _gradingConfiguration.EntityTypes)
                _entityTypeDictionary[CurrentGradingEntityType.Name] = new EntityType(CurrentGradingEntityType);

            // Part types are split by name alone: any name containing "face" in any case (e.g.
            // "Face_Upper") goes to FaceEntityPartTypeList, and all others go to
            // CoreEntityPartTypeList; the IsFace value is not consulted here.
            FaceEntityPartTypeList = EntityTypeList.SelectMany(entityType => entityType.PartsDictionary.Values, (entityType, entityPartType) => new { entityType, entityPartType }).Where(e => e.entityPartType.Name.ToLower().Contains("face")).Select(e => e.entityPartType).ToList();
            CoreEntityPartTypeList = EntityTypeList.SelectMany(entityType => entityType.PartsDictionary.Values, (entityType, entityPartType) => new { entityType, entityPartType }).Where(e => !e.entityPartType.Name.ToLower().Contains("face")).Select(e => e.entityPartType).ToList();
        }

        #endregion

        /// <summary>
        /// Exact, case-sensitive lookup; Entity's constructor relies on it to fail at once, with
        /// the unknown name in the message.
        /// </summary>
        internal static EntityType ResolveEntityType(String TypeName)
        {
            if (_entityTypeDictionary.ContainsKey(TypeName))
                return _entityTypeDictionary[TypeName];

            throw (new Exception(String.Format("Unknown entity type encountered - {0}", TypeName)));
        }
        #region Methods
        /// <summary>
        /// Rebuilds the whole EntityTypes section from the in-memory EntityType objects, then
        /// serializes the full configuration over the file it was loaded from. Other sections, such
        /// as DataRootPath and the mailing lists, are written back as loaded. Parts and scalers are
        /// written in dictionary and list order.
        /// </summary>
        public static void SaveEntityTypeChanges()
        {
            _gradingConfiguration.EntityTypes.Clear();
            foreach (EntityType CurrentEntityType in EntityTypeList)
            {
                GradingConfigurationEntityType NewGradingConfigurationEntityType = new GradingConfigurationEntityType();
                NewGradingConfigurationEntityType.Name = CurrentEntityType.Name;
                NewGradingConfigurationEntityType.CutType = CurrentEntityType.CutTypeName;
                NewGradingConfigurationEntityType.Pattern = CurrentEntityType.Pattern;
                NewGradingConfigurationEntityType.BoneExclusionPattern = CurrentEntityType.BoneExclusionPattern;
                NewGradingConfigurationEntityType.ModelExclusionPattern = CurrentEntityType.ModelExclusionPattern;

                foreach (EntityPartType CurrentEntityPartType in CurrentEntityType.PartsDictionary.Values)
                {
                    GradingConfigurationEntityPartType NewGradingConfigurationEntityPartType = new GradingConfigurationEntityPartType();
                    NewGradingConfigurationEntityPartType.Name = CurrentEntityPartType.Name;
                    NewGradingConfigurationEntityPartType.Pattern = CurrentEntityPartType.Pattern;
                    NewGradingConfigurationEntityPartType.IsFace.Value = CurrentEntityPartType.IsFace;
                    NewGradingConfigurationEntityPartType.Complexity.Value = CurrentEntityPartType.Complexity;

                    // Each scaler's RangeValue becomes the Distance, Movement or Fill threshold of
                    // its config entry, and Value becomes that entry's Value.
                    foreach(Scaler CurrentScaler in CurrentEntityPartType.DistanceScalerList)
                    {
                        GradingConfigurationDistanceScaler NewGradingConfigurationDistanceScaler = new GradingConfigurationDistanceScaler();
                        NewGradingConfigurationDistanceScaler.Name = CurrentScaler.Name;
                        NewGradingConfigurationDistanceScaler.Distance.Value = CurrentScaler.RangeValue;
                        NewGradingConfigurationDistanceScaler.Value.Value = CurrentScaler.Value;

                        NewGradingConfigurationEntityPartType.DistanceScalers.Add(NewGradingConfigurationDistanceScaler);
                    }

                    foreach (Scaler CurrentScaler in CurrentEntityPartType.MovementScalerList)
                    {
                        GradingConfigurationMovementScaler NewGradingConfigurationMovementScaler = new GradingConfigurationMovementScaler();
                        NewGradingConfigurationMovementScaler.Name = CurrentScaler.Name;
                        NewGradingConfigurationMovementScaler.Movement.Value = CurrentScaler.RangeValue;
                        NewGradingConfigurationMovementScaler.Value.Value = CurrentScaler.Value;

                        NewGradingConfigurationEntityPartType.MovementScalers.Add(NewGradingConfigurationMovementScaler);
                    }

                    foreach (Scaler CurrentScaler in CurrentEntityPartType.FillScalerList)
                    {
                        GradingConfigurationFillScaler NewGradingConfigurationFillScaler = new GradingConfigurationFillScaler();
                        NewGradingConfigurationFillScaler.Name = CurrentScaler.Name;
                        NewGradingConfigurationFillScaler.Fill.Value = CurrentScaler.RangeValue;
                        NewGradingConfigurationFillScaler.Value.Value = CurrentScaler.Value;

                        NewGradingConfigurationEntityPartType.FillScalers.Add(NewGradingConfigurationFillScaler);
                    }

                    NewGradingConfigurationEntityType.Parts.Add(NewGradingConfigurationEntityPartType);
                }

                _gradingConfiguration.EntityTypes.Add(NewGradingConfigurationEntityType);
            }

            Serializer.Serialize(_gradingConfigurationFilePath, _gradingConfiguration);
        }
        #endregion // Methods
        #region Paths

        /// <summary>
        /// Replaces the $(assets) token in the configured data root with the project's default
        /// branch assets path; a root without the token comes back unchanged.
        /// </summary>
        public static String GetShotDataZipFileDirectoryPath(IProject TargetProject)
        {
            return (_gradingConfiguration.DataRootPath.Replace("$(assets)", TargetProject.DefaultBranch.Assets));
        }

        #endregion // Paths

        /// <summary>
        /// Splits a grade value into whole days of 27000, hours of 3600 and minutes of 60 by
        /// repeated subtraction, drops any remainder, then rounds the minutes up to a quarter hour.
        /// Example: 30000 gives 1 day with 3000 left, so 0 hours and 50 minutes; 50 is over 45, so
        /// hours become 1 and minutes 0, returning 1.01:00:00. Zero or a negative value skips every
        /// loop and yields 15 minutes.
        /// </summary>
        public static TimeSpan ConvertGradeValueToGradeTime(Single GradeValue)
        {
            Int32 GradeValueDaysActual = 0;
            for (; GradeValue >= 27000; GradeValue -= 27000)
            {
                ++GradeValueDaysActual;
            }

            Int32 GradeValueHoursActual = 0;
            for (; GradeValue >= 3600; GradeValue -= 3600)
            {
                ++GradeValueHoursActual;
            }

            Int32 GradeValueMinutesActual = 0;
            for (; GradeValue >= 60; GradeValue -= 60)
            {
                ++GradeValueMinutesActual;
            }

            // Minutes 0 to 15 report 15, 16 to 30 report 30, 31 to 45 report 45, and anything
            // above 45 carries into the next hour.
            Int32 GradeValueMinutesReported;
            if (GradeValueMinutesActual > 45)
            {
                if (GradeValueHoursActual < 7)
                    ++GradeValueHoursActual;
                else
                {
                    ++GradeValueDaysActual;
                    GradeValueHoursActual = 0;
                }
                GradeValueMinutesReported = 0;
            }
            else if (GradeValueMinutesActual > 30)
                GradeValueMinutesReported = 45;
            else if (GradeValueMinutesActual > 15)
                GradeValueMinutesReported = 30;
            else
                GradeValueMinutesReported = 15;

            // After the day loop, less than 27000 remains, so 7 whole hours leave at most 29
            // minutes; 7 hours with 30 reported rolls over into the next day. Example: 26000 gives
            // 7 hours and 13 minutes, reported as 15, while 26300 gives 7 hours and 18 minutes,
            // reported as 30, which becomes 1 day.
            if ((GradeValueHoursActual == 7) && (GradeValueMinutesReported == 30))
            {
                ++GradeValueDaysActual;
                GradeValueHoursActual = 0;
                GradeValueMinutesReported = 0;
            }

            return (new TimeSpan(GradeValueDaysActual, GradeValueHoursActual, GradeValueMinutesReported, 0));
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the loaded list through it.
        /// </summary>
        public static String[] GetFailureMailingList()
        {
            return _gradingConfiguration.FailureMailingList.ToArray();
        }

        public static String[] GetSuccessMailingList()
        {
            return _gradingConfiguration.SuccessMailingList.ToArray();
        }

        /// <summary>
        /// Setting the current value does nothing; a real change calls ResetScalerEditTimes on
        /// every part type, and the two properties below follow the same pattern.
        /// </summary>
        public static Boolean UseMovementScalers
        {
            get
            {
                return _UseMovementScalers;
            }
            set
            {
                if (value != _UseMovementScalers)
                {
                    _UseMovementScalers = value;
                    ResetScalerEditTimes();
                }
            }
        }

        public static Boolean UseDistanceScalers
        {
            get
            {
                return _UseDistanceScalers;
            }
            set
            {
                if (value != _UseDistanceScalers)
                {
                    _UseDistanceScalers = value;
                    ResetScalerEditTimes();
                }
            }
        }

        public static Boolean UseFillScalers
        {
            get
            {
                return _UseFillScalers;
            }
            set
            {
                if (value != _UseFillScalers)
                {
                    _UseFillScalers = value;
                    ResetScalerEditTimes();
                }
            }
        }

        /// <summary>
        /// Walks each part type of each entity type through EntityTypeList and calls that part
        /// type's own ResetScalerEditTimes.
        /// </summary>
        public static void ResetScalerEditTimes()
        {
            EntityTypeList.SelectMany(entityType => entityType.PartsDictionary.Values, (entityType, entityPartType) => entityPartType).ToList().ForEach(entityPartType => { entityPartType.ResetScalerEditTimes(); });
        }

        /// <summary>
        /// Produces "part [shot]", e.g. "intro [sh01]"; CutsceneData finds shot zips with the
        /// matching "Name [*" search pattern.
        /// </summary>
        public static String GetFormatedShotName(String cutscenePartName, String shotName)
        {
            return String.Format("{0} [{1}]", cutscenePartName, shotName);
        }
    } // Configuration
} // LORVIVIO.TechArt.Cutscene.Grading
