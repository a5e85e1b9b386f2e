/*
 * Extension methods for one entity's data in one frame: looking up the data for a given part and
 * adding up the part grade values. The filtered grade sum is the lowest level of the part-type
 * filter that cutscene and shot grade queries pass down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.TechArt.Metadata.Objects;
namespace LORVIVIO.TechArt.Cutscene.Grading.Analysis
{
    public static class EntityDataExtensions
    {
        #region Extension Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetEntityData"></param>
        /// <param name="TargetEntityPart"></param>
        /// <returns></returns>
        public static EntityPartData GetEntityPartData(this EntityData TargetEntityData, EntityPart TargetEntityPart)
        {
            // Compares parts with ==, so it gives the first entry for that exact part object, or
            // null when the entity has no data for it.
            return (TargetEntityData.EntityPartDataList.Where(entityPartData => entityPartData.TargetEntityPart == TargetEntityPart).FirstOrDefault());
        }        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetEntityData"></param>
        /// <returns></returns>
        public static float GetGradeValue(this EntityData TargetEntityData)
        {
            float GradeValue = 0.0f;
            foreach (EntityPartData targetEntityPartData in TargetEntityData.EntityPartDataList)
            {
                // Each part's GradeValue is already 0 when the part is off screen, so off-screen
                // parts add nothing.
                GradeValue += targetEntityPartData.GradeValue;
            }
            return (GradeValue);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetEntityData"></param>
        /// <param name="QueryPartTypeList"></param>
        /// <returns></returns>
        public static float GetGradeValue(this EntityData TargetEntityData, List<EntityPartType> QueryPartTypeList)
        {
            float GradeValue = 0.0f;
            foreach (EntityPartData targetEntityPartData in TargetEntityData.EntityPartDataList)
            {
                // Filters on the part's type object through List.Contains. An empty query list
                // gives 0, and a type listed twice is still counted once per part.
                if (QueryPartTypeList.Contains(targetEntityPartData.TargetEntityPart.Type))
                {
                    GradeValue += targetEntityPartData.GradeValue;
                }
            }
            return (GradeValue);
        }
        #endregion // Extension Methods
    } // EntityDataExtensions Class
} // LORVIVIO.TechArt.Cutscene.Grading.Analysis namespace
