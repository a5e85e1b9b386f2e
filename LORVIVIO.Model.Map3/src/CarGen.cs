using System;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Class encapsulating a map section car generator.
    /// </summary>
    public class CarGen : AssetBase, ICarGen
    {
        #region Properties

        /// <summary>
        /// Parent section for this car generator.
        /// </summary>
        public IMapSection ParentSection { get; protected set; }

        /// <summary>
        /// Position of the car gen.
        /// </summary>
        public Vector3f Position { get; set; }

        /// <summary>
        /// Orientation of the car gen.
        /// </summary>
        public Quaternionf Rotation { get; private set; }

        /// <summary>
        /// Transform of the car gen.
        /// </summary>
        public Matrix34f Transform { get; private set; }

        /// <summary>
        /// Flag indicating whether the car will be a police car.
        /// </summary>
        public bool IsPolice { get; set; }

        /// <summary>
        /// Flag indicating whether the car will be a fire truck.
        /// </summary>
        public bool IsFire { get; set; }

        /// <summary>
        /// Flag indicating whether the car will be an ambulance.
        /// </summary>
        public bool IsAmbulance { get; set; }

        /// <summary>
        /// Flag indicating whether this car generator has a specific model.
        /// </summary>
        public bool IsSpecificModel
        {
            // Both a null and an empty model name count as no specific model, so either source can
            // clear it.
            get { return (!String.IsNullOrEmpty(this.ModelName)); }
        }

        /// <summary>
        /// The specific model the car generator will use.
        /// </summary>
        public String ModelName { get; set; }

        /// <summary>
        /// Flag indicating whether the model setting is set to be high priority.
        /// </summary>
        public bool IsHighPriority { get; set; }

        #endregion // Properties

        /// <summary>
        /// Creates a car generator belonging to the given map section.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentSection"></param>
        public CarGen(String name, IMapSection parentSection)
            : base(name)
        {
            // The parent section is stored as given; this class only reads and reassigns it, never
            // validates it.
            this.ParentSection = parentSection;
        }

        /// <summary>
        /// Loads the car generator stats from an exported scene.
        /// </summary>
        /// <param name="sceneObject"></param>
        public void LoadStatsFromExportData(TargetObjectDef sceneObject)
        {
            // Only the translation is taken from the node transform; Rotation and Transform are
            // left unset by this loader.
            this.Position = sceneObject.NodeTransform.Translation;
            // Each attribute falls back to its default when absent, so an object missing every car
            // generator attribute still loads with defaults.
            this.IsPolice = sceneObject.GetAttribute(AttrNames.CARGEN_POLICE, AttrDefaults.CARGEN_POLICE);
            this.IsFire = sceneObject.GetAttribute(AttrNames.CARGEN_FIRETRUCK, AttrDefaults.CARGEN_FIRETRUCK);
            this.IsAmbulance = sceneObject.GetAttribute(AttrNames.CARGEN_AMBULANCE, AttrDefaults.CARGEN_AMBULANCE);
            // The model name default flows straight into ModelName, so IsSpecificModel depends on
            // that default being null or empty.
            this.ModelName = sceneObject.GetAttribute(AttrNames.CARGEN_MODEL, AttrDefaults.CARGEN_MODEL);
            this.IsHighPriority = sceneObject.GetAttribute(AttrNames.CARGEN_HIGH_PRIORITY, AttrDefaults.CARGEN_HIGH_PRIORITY) != 0;
        }

        /// <summary>
        /// Loads the car generator stats from a database stat dto.
        /// </summary>
        /// <param name="dto"></param>
        public void LoadStatsFromDatabase(CarGenStatDto dto)
        {
            // Like the scene loader, this sets position but leaves Rotation and Transform
            // untouched.
            this.Position = dto.Position;
            this.IsPolice = dto.IsPolice;
            this.IsFire = dto.IsFire;
            this.IsAmbulance = dto.IsAmbulance;
            // A null or empty model name from the record makes IsSpecificModel false.
            this.ModelName = dto.ModelName;
            this.IsHighPriority = dto.IsHighPriority;
        }

        /// <summary>
        /// Returns a string representation of this car generator.
        /// </summary>
        public override string ToString()
        {
            // The name and hash are written back to back with no separator, for example "CarGen:
            // [gen01]" followed directly by the hash.
            return String.Format("CarGen: [{0}]{1}", Name, Hash);
        }
    } // CarGen
} // LORVIVIO.Model.Map3 namespace
