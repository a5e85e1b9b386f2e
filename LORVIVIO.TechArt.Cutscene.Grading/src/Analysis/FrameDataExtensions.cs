/*
 * Queries over one frame's entity data list. The counts split entries by their OnScreen flag. The
 * lookups filter by entity or by entity type. The grade sums add each entry's own grade, either
 * across all part types or only the queried ones, and give zero for an empty frame. The two time
 * helpers turn the cutscene-wide and shot-local frame indexes into time spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.TechArt.Cutscene.Grading.Analysis
{
    public static class FrameDataExtensions
    {
        #region Extension Methods

        public static int GetOnScreenEntityCount(this FrameData TargetFrameData)
        {
             return (TargetFrameData.EntityDataList.Where(entityData => entityData.OnScreen).Count());
        }

        public static int GetOffScreenEntityCount(this FrameData TargetFrameData)
        {
            return (TargetFrameData.EntityDataList.Where(entityData => !entityData.OnScreen).Count());
        }

        public static EntityData GetEntityData(this FrameData TargetFrameData, Entity TargetEntity)
        {
            // Returns the first entry whose entity matches, or the default value when the frame
            // holds none, so callers must handle that case.
            return (TargetFrameData.EntityDataList.Where(entityData => entityData.TargetEntity == TargetEntity).FirstOrDefault());
        }

        public static List<EntityData> GetEntityDataList(this FrameData TargetFrameData, EntityType TargetEntityType)
        {
            // ToList builds a new list on each call, so adding or removing items does not change
            // the frame's own list.
            return (TargetFrameData.EntityDataList.Where(entityData => entityData.TargetEntity.Type == TargetEntityType).ToList());
        }

        public static float GetGradeValue(this FrameData TargetFrameData)
        {
            float GradeValue = 0;

            foreach (EntityData CurrentEntityData in TargetFrameData.EntityDataList)
            {
                GradeValue += CurrentEntityData.GetGradeValue();
            }

            return GradeValue;
        }

        public static float GetGradeValue(this FrameData TargetFrameData, List<EntityPartType> QueryPartTypeList)
        {
            float GradeValue = 0;

            foreach (EntityData CurrentEntityData in TargetFrameData.EntityDataList)
            {
                GradeValue += CurrentEntityData.GetGradeValue(QueryPartTypeList);
            }

            return GradeValue;
        }

        public static TimeSpan GetCutsceneTime(this FrameData TargetFrameData)
        {
            // Dividing by 30.0 keeps the fraction, so frame 45 gives 1.5 seconds rather than a
            // whole second.
            return TimeSpan.FromSeconds(TargetFrameData.CutsceneFrameIndex / 30.0);
        }

        public static TimeSpan GetShotTime(this FrameData TargetFrameData)
        {
            return TimeSpan.FromSeconds(TargetFrameData.ShotFrameIndex / 30.0);
        }

        #endregion
    }
}
