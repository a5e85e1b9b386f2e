/*
 * Rolls grades and lengths up from a part's shots. Grades are summed shot by shot, the frame count
 * adds each shot's frame count, and the time span is derived from that total.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.TechArt.Cutscene.Grading.Analysis
{
    public static class PartExtensions
    {
        #region Extension Methods

        public static float GetGradeValue(this Part TargetPart)
        {
            float GradeValue = 0;

            foreach (ShotData CurrentShotData in TargetPart.ShotDataList)
            {
                GradeValue += CurrentShotData.GetGradeValue();
            }

            return GradeValue;
        }

        public static float GetGradeValue(this Part TargetPart, List<EntityPartType> QueryPartTypeList)
        {
            float GradeValue = 0;

            foreach (ShotData CurrentShotData in TargetPart.ShotDataList)
            {
                GradeValue += CurrentShotData.GetGradeValue(QueryPartTypeList);
            }

            // Only this filtered total is multiplied by ComplexityScaler; the unfiltered overload
            // above returns the raw sum over shots.
            return GradeValue * TargetPart.ComplexityScaler;
        }

        public static int GetFrameCount(this Part TargetPart)
        {
            return (TargetPart.ShotDataList.Select(shotData => shotData.GetFrameCount()).Sum());
        }

        public static TimeSpan GetTimeSpan(this Part TargetPart)
        {
            // Integer division drops leftover frames, so 59 frames gives 1 second.
            return TimeSpan.FromSeconds(TargetPart.GetFrameCount() / 30);
        }

        #endregion
    }
}
