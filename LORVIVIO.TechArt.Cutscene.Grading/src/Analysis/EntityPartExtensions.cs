/*
 * Helpers for one entity part. One counts the data entries flagged OnScreen. The other adds the
 * GradeValue stored in each entry of the part's data list, which gives zero for an empty list.
 */
using System;
using System.Linq;

namespace LORVIVIO.TechArt.Cutscene.Grading.Analysis
{
    public static class EntityPartExtensions
    {
        #region Extension Methods

        public static int GetOnScreenFrameCount(this EntityPart TargetEntityPart)
        {
            return (TargetEntityPart.EntityPartDataList.Where(entityPartData => entityPartData.OnScreen).Count());
        }

        public static float GetGradeValue(this EntityPart TargetEntityPart)
        {
            float GradeValue = 0;

            foreach (EntityPartData CurrentEntityPartData in TargetEntityPart.EntityPartDataList)
            {
                GradeValue += CurrentEntityPartData.GradeValue;
            }

            return GradeValue;
        }

        #endregion
    }
}
