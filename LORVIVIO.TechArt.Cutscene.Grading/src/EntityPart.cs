/*
 * Tracks one named part of an entity across frames. It resolves its EntityPartType from the parent
 * entity's type and collects one EntityPartData per cutscene frame index, which EntityPartDataList
 * returns in frame order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.TechArt.Cutscene.Grading
{
    public class EntityPart
    {
        #region Properties
        public Entity ParentEntity { get; private set; }

        public EntityPartType Type { get; private set; }
        public String Name { get; private set; }

        public List<EntityPartData> EntityPartDataList
        {
            get
            {
                return EntityPartDataDictionary.Values.OrderBy(f => f.ParentEntityData.ParentFrameData.CutsceneFrameIndex).ToList();
            }
        }

        Dictionary<Int32, EntityPartData> EntityPartDataDictionary { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public EntityPart(Entity ParentEntity, String Name)
        {
            this.ParentEntity = ParentEntity;

            // The dictionary indexer throws KeyNotFoundException if the name is not a part of the
            // parent entity's type.
            Type = ParentEntity.Type.PartsDictionary[Name];
            this.Name = Name;

            EntityPartDataDictionary = new Dictionary<int, EntityPartData>();
        }
        #endregion // Constructor(s)

        /// <summary>
        /// A second entry for the same frame index replaces the earlier one.
        /// </summary>
        internal void AddEntityPartData(Int32 CutsceneFrameIndex, EntityPartData TargetEntityPartFrameData)
        {
            EntityPartDataDictionary[CutsceneFrameIndex] = TargetEntityPartFrameData;
        }
    }
}
