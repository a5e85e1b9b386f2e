/*
 * Represents one tracked entity in a cutscene and ties together its resolved type, one EntityPart
 * per part type, and its per-frame EntityData. EntityData instances register themselves through
 * LinkEntityData, keyed by cutscene frame index, and EntityDataList returns them sorted by that
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LORVIVIO.TechArt.Math;
using LORVIVIO.TechArt.Metadata.Serialization;
using LORVIVIO.TechArt.Metadata.Objects;

namespace LORVIVIO.TechArt.Cutscene.Grading
{
    public class Entity
    {
        #region Properties
        public CutsceneData ParentCutsceneData { get; private set; }
        public String StreamName { get; private set; }
        public Int32 ID { get; private set; }
        public EntityType Type { get; private set; }

        public Dictionary<String, EntityPart> EntityPartDictionary { get; private set; }

        public List<EntityData> EntityDataList
        {
            get
            {
                return EntityDataDictionary.Values.OrderBy(f => f.ParentFrameData.CutsceneFrameIndex).ToList();
            }
        }

        /// <summary>
        /// One entry per cutscene frame index; linking a second EntityData for the same frame
        /// replaces the first.
        /// </summary>
        Dictionary<Int32, EntityData> EntityDataDictionary { get; set; }
        #endregion

        #region Other Properties
        /// <summary>
        /// Example: ID 3 on stream "cam_a" gives "Entity - 3 - cam_a".
        /// </summary>
        public String UniqueName
        {
            get
            {
                return String.Format("Entity - {0} - {1}", ID, StreamName);
            }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Configuration.ResolveEntityType throws for an unknown type name before any parts are
        /// built.
        /// </summary>
        internal Entity(CutsceneData ParentCutsceneData, String StreamName, String TypeName, Int32 ID)
        {
            this.ParentCutsceneData = ParentCutsceneData;
            this.StreamName = StreamName;
            this.ID = ID;
            this.Type = Configuration.ResolveEntityType(TypeName);

            EntityDataDictionary = new Dictionary<int, EntityData>();
            EntityPartDictionary = new Dictionary<string, EntityPart>();

            foreach (EntityPartType EntityTypePart in Type.PartsDictionary.Values)
            {
                EntityPartDictionary[EntityTypePart.Name] = new EntityPart(this, EntityTypePart.Name);
            }
        }
        #endregion // Constructor(s)

        internal void LinkEntityData(Int32 CutsceneFrameIndex, EntityData TargetEntityData)
        {
            EntityDataDictionary[CutsceneFrameIndex] = TargetEntityData;
        }

        public override string ToString()
        {
            return String.Format("[{0}][{1}]", StreamName, Type);
        }
    } // Entity
}
