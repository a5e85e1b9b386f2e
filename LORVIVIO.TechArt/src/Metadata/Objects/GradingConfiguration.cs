/*
 * Plain data classes that hold the grading settings as a tree. The root holds a data path, two
 * mailing lists and a list of entity types; each entity type holds parts, and each part holds
 * tunables and three kinds of scaler list. Every list and tunable is created by its initializer.
 * So a freshly built object, or one that Serializer reads from XML lacking those elements, has
 * empty lists and default tunables rather than nulls.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Metadata.Objects
{
    /// <summary>
    /// The cutscene grading settings (techart/etc/config/grading/config.xml): where captures are
    /// kept, who is mailed, and the entity types with their parts and scalers.
    /// </summary>
    public class GradingConfiguration
    {
        public String DataRootPath { get; set; }
        public List<String> SuccessMailingList { get; set; } = new List<String>();
        public List<String> FailureMailingList { get; set; } = new List<String>();
        public List<GradingConfigurationEntityType> EntityTypes { get; set; } = new List<GradingConfigurationEntityType>();
    }

    /// <summary>
    /// Its patterns are kept as plain strings; nothing here checks or compiles them.
    /// </summary>
    public class GradingConfigurationEntityType
    {
        public String Name { get; set; }
        public String CutType { get; set; }
        public String Pattern { get; set; }
        public String ModelExclusionPattern { get; set; }
        public String BoneExclusionPattern { get; set; }
        public List<GradingConfigurationEntityPartType> Parts { get; set; } = new List<GradingConfigurationEntityPartType>();
    }

    public class GradingConfigurationEntityPartType
    {
        public String Name { get; set; }
        public String Pattern { get; set; }
        public BoolTunable IsFace { get; set; } = new BoolTunable();
        public FloatTunable Complexity { get; set; } = new FloatTunable();
        public List<GradingConfigurationDistanceScaler> DistanceScalers { get; set; } = new List<GradingConfigurationDistanceScaler>();
        public List<GradingConfigurationMovementScaler> MovementScalers { get; set; } = new List<GradingConfigurationMovementScaler>();
        public List<GradingConfigurationFillScaler> FillScalers { get; set; } = new List<GradingConfigurationFillScaler>();
    }

    /// <summary>
    /// The three scaler classes share one shape: a named input tunable paired with a Value tunable.
    /// </summary>
    public class GradingConfigurationDistanceScaler
    {
        public String Name { get; set; }
        public FloatTunable Distance { get; set; } = new FloatTunable();
        public FloatTunable Value { get; set; } = new FloatTunable();
    }

    public class GradingConfigurationMovementScaler
    {
        public String Name { get; set; }
        public FloatTunable Movement { get; set; } = new FloatTunable();
        public FloatTunable Value { get; set; } = new FloatTunable();
    }

    public class GradingConfigurationFillScaler
    {
        public String Name { get; set; }
        public FloatTunable Fill { get; set; } = new FloatTunable();
        public FloatTunable Value { get; set; } = new FloatTunable();
    }
}
