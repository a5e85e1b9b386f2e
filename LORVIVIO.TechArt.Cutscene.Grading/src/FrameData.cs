/*
 * One captured frame of a shot: camera position and field of view, frame indices at cutscene, shot
 * and source level, the frame image, and per-entity data keyed by resolved Entity. The constructor
 * matches each frame entity to its shot-level entry by ID, asks the parent shot to resolve it to a
 * shared Entity so the same ID maps to one object across frames, and builds its EntityData. The
 * image is read fully at construction, because the shot deletes the extracted files right after
 * building its frames. EnsureEntityData later adds placeholder entries for entities missing from
 * this frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Math;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Metadata.Serialization;
namespace LORVIVIO.TechArt.Cutscene.Grading
{
    /// <summary>
    /// 
    /// </summary>
    public class FrameData
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public int CutsceneFrameIndex { get; internal set; }
        /// <summary>
        /// 
        /// </summary>
        public int ShotFrameIndex { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public int SourceFrameIndex { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public String ImageDataFilePath { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public string CutsceneTime
        {
            get
            {
                // Integer division truncates to whole seconds at 30 frames per second, so frames
                // 90 to 119 all show "00:00:03".
                return (new TimeSpan(0, 0, this.CutsceneFrameIndex / 30).ToString());
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public string ShotTime
        {
            get
            {
                // Same whole-second truncation as CutsceneTime, but counted from the start of the
                // shot.
                return (new TimeSpan(0, 0, this.ShotFrameIndex / 30).ToString());
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public ShotData ParentShotData { get; private set; }
        /// <summary>
        /// Keyed by the resolved Entity, so each entity has at most one data entry per frame.
        /// </summary>
        private Dictionary<Entity, EntityData> EntityDataDictionary { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public List<EntityData> EntityDataList { get { return (this.EntityDataDictionary.Values.ToList()); } }
        /// <summary>
        /// 
        /// </summary>
        public Vector3 CameraPosition { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public float CameraFOV { get; private set; }
        /// <summary>
        /// 
        /// </summary>
        public BitmapFrame Image { get; private set; }
        #endregion // Properties
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="SourceFrameInfo"></param>
        /// <param name="SourceShotInfo"></param>
        internal FrameData(ShotData ParentShotData, int CutsceneFrameIndex, GradingFrameInfo SourceFrameInfo, GradingShotInfo SourceShotInfo, String FrameImageDataFilePath)
        {
            this.ParentShotData = ParentShotData;
            this.ImageDataFilePath = FrameImageDataFilePath;
            // Comes from the caller's running counter and not from the frame file, which gives
            // each frame a position across the whole cutscene.
            this.CutsceneFrameIndex = CutsceneFrameIndex;
            this.ShotFrameIndex = SourceFrameInfo.FrameIndex.Value;
            this.SourceFrameIndex = SourceFrameInfo.SourceFrameIndex.Value;
            this.CameraPosition = new Vector3(SourceFrameInfo.CameraPosition);
            this.CameraFOV = SourceFrameInfo.CameraFOV.Value;


            this.EntityDataDictionary = new Dictionary<Entity, EntityData>();
            foreach (GradingFrameInfoEntity frameInfoEntity in SourceFrameInfo.Entities)
            {
                // Null when the shot info has no entity with this ID; that null is passed on to
                // the resolver and to EntityData.
                GradingShotInfoEntity shotInfoEntity = SourceShotInfo.Entities.FirstOrDefault(sourceShotInfoEntity => sourceShotInfoEntity.ID == frameInfoEntity.ID);
                // Resolution goes through the parent shot so that repeated IDs across frames give
                // the same Entity object.
                Entity targetEntity = this.ParentShotData.ResolveEntity(frameInfoEntity, shotInfoEntity);
                EntityData targetEntityData = new EntityData(this, targetEntity, this.CutsceneFrameIndex, frameInfoEntity, shotInfoEntity);
                // A repeated entity in one frame replaces the earlier entry instead of throwing.
                this.EntityDataDictionary[targetEntity] = targetEntityData;
            }
            #region Load BitmapFrame
            // BitmapCacheOption.OnLoad reads the whole file now, so the image stays usable after
            // ShotData deletes the temporary extraction directory.
            this.Image = BitmapFrame.Create(new Uri(FrameImageDataFilePath), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            #endregion // Load BitmapFrame
        }
        #endregion // Constructor(s)
        #region Public Methods
        /// <summary>
        /// Makes sure that the given entity has an EntityData entry for this frame and returns it
        /// </summary>
        /// <param name="TargetEntity"></param>
        /// <returns></returns>
        public EntityData EnsureEntityData(Entity TargetEntity)
        {
            // Missing entities get data from the three-argument EntityData constructor; existing
            // entries are returned unchanged, so repeated calls do not duplicate.
            if (!this.EntityDataDictionary.ContainsKey(TargetEntity))
            {
                this.EntityDataDictionary[TargetEntity] = new EntityData(this, TargetEntity, this.CutsceneFrameIndex);
            }
            return (this.EntityDataDictionary[TargetEntity]);
        }
        #endregion // Public Methods
    } // FrameData
} // LORVIVIO.TechArt.Cutscene.Grading
