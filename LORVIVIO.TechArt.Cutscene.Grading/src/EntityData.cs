/*
 * Holds one entity's state at one frame: its positions, an active flag, and one EntityPartData per
 * part of the entity's type. The first constructor builds an active entry from frame and shot
 * info; the second builds an inactive placeholder for frames where the entity has no source data.
 * Both register with the entity by frame index before creating parts. The derived properties sum,
 * check or average the per-part values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.TechArt.Math;
using LORVIVIO.TechArt.Metadata.Objects;
using LORVIVIO.TechArt.Metadata.Serialization;

namespace LORVIVIO.TechArt.Cutscene.Grading
{
    public class EntityData
    {
        #region Properties
        public Entity TargetEntity { get; private set; }

        Dictionary<String, EntityPartData> EntityPartDataDictionary { get; set; }

        public List<EntityPartData> EntityPartDataList
        {
            get
            {
                return EntityPartDataDictionary.Values.ToList();
            }
        }

        public FrameData ParentFrameData { get; private set; }

        public Vector3 Position { get; private set; }
        public Vector3 RootPosition { get; private set; }
        public Vector3 RootRotation { get; private set; }
        #endregion // Properties

        #region Other Properties
        /// <summary>
        /// Sum of every part's ScreenFill; with no parts the result is 0.
        /// </summary>
        public Single ScreenFill
        {
            get
            {
                return EntityPartDataDictionary.Values.Select(p => p.ScreenFill).Sum();
            }
        }

        public Boolean Active
        {
            get;
            private set;
        }

        /// <summary>
        /// An inactive entry is never on screen; otherwise a single on-screen part is enough.
        /// </summary>
        public Boolean OnScreen
        {
            get
            {
                if (!Active)
                    return false;

                foreach (EntityPartData CurrentEntityPart in EntityPartDataDictionary.Values)
                {
                    if (CurrentEntityPart.OnScreen)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Averages the distances of on-screen parts only; with none, Enumerable.Average throws
        /// InvalidOperationException, so read this only when some part is on screen.
        /// </summary>
        public Single DistanceFromCamera
        {
            get
            {
                IEnumerable<Single> LowerResEntityDistanceList = from entityPartData in EntityPartDataList where entityPartData.OnScreen select entityPartData.DistanceFromCamera;

                return LowerResEntityDistanceList.Average();
            }
        }
        #endregion // Other Properties

        #region Constructor(s)
        internal EntityData(FrameData ParentFrameData, Entity TargetEntity, Int32 CutsceneFrameIndex, GradingFrameInfoEntity SourceFrameInfoEntity, GradingShotInfoEntity SourceShotInfoEntity)
        {
            this.ParentFrameData = ParentFrameData;
            this.TargetEntity = TargetEntity;

            Position = new Vector3(SourceFrameInfoEntity.Position);
            RootPosition = new Vector3(SourceFrameInfoEntity.RootPosition);
            RootRotation = new Vector3(SourceFrameInfoEntity.RootRotation);

            Active = true;

            EntityPartDataDictionary = new Dictionary<string, EntityPartData>();
            // Registered before the parts are built, so the entity already maps this frame to this
            // entry while the EntityPartData objects are constructed.
            this.TargetEntity.LinkEntityData(CutsceneFrameIndex, this);

            foreach (EntityPartType entityTypePart in this.TargetEntity.Type.PartsDictionary.Values)
            {
                // Part names come from the entity's type, and Entity's constructor filled
                // EntityPartDictionary from that same type, so this lookup finds every name.
                EntityPart TargetEntityPart = this.TargetEntity.EntityPartDictionary[entityTypePart.Name];

                GradingShotInfoEntityPart SourceShotInfoEntityPart = SourceShotInfoEntity.Parts.Where(part => part.Name == entityTypePart.Name).FirstOrDefault();
                GradingFrameInfoEntityPart SourceFrameInfoEntityPart = SourceFrameInfoEntity.Parts.Where(part => part.Name == entityTypePart.Name).FirstOrDefault();

                // A part gets full frame data only when both the frame info and the shot info list
                // it by name (the first match is used); otherwise it gets an empty EntityPartData,
                // which keeps one entry per part type.
                if ((SourceFrameInfoEntityPart != null) && (SourceShotInfoEntityPart != null))
                    EntityPartDataDictionary[entityTypePart.Name] = new EntityPartData(this, TargetEntityPart, CutsceneFrameIndex, SourceFrameInfoEntityPart, SourceShotInfoEntityPart.Color);
                else
                    EntityPartDataDictionary[entityTypePart.Name] = new EntityPartData(this, TargetEntityPart, CutsceneFrameIndex);
            }
        }

        /// <summary>
        /// Placeholder for a frame without source data: default vectors, Active set to false, and
        /// empty part data for every part type.
        /// </summary>
        internal EntityData(FrameData ParentFrameData, Entity TargetEntity, Int32 CutsceneFrameIndex)
        {
            this.ParentFrameData = ParentFrameData;
            this.TargetEntity = TargetEntity;

            Position = new Vector3();
            RootPosition = new Vector3();
            RootRotation = new Vector3();

            Active = false;

            EntityPartDataDictionary = new Dictionary<string, EntityPartData>();
            this.TargetEntity.LinkEntityData(CutsceneFrameIndex, this);

            foreach (EntityPartType entityTypePart in this.TargetEntity.Type.PartsDictionary.Values)
            {
                EntityPart TargetEntityPart = this.TargetEntity.EntityPartDictionary[entityTypePart.Name];
                EntityPartDataDictionary[entityTypePart.Name] = new EntityPartData(this, TargetEntityPart, CutsceneFrameIndex);
            }
        }
        #endregion // Constructor(s)
    }
}
