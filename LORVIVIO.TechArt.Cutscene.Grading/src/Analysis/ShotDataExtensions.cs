/*
 * Shot-level helpers that find a shot's position in its parent cutscene, count and time its
 * frames, and sum its frame grades, optionally only for the queried part types. The unfiltered sum
 * can then be turned into a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.TechArt.Cutscene.Grading.Analysis
{
    public static class ShotDataExtensions
    {
        #region Extension Methods

        public static int GetIndex(this ShotData TargetShotData)
        {
            // The position comes from searching the parent cutscene's shot list, so it depends on
            // the shot being stored in that list.
            return TargetShotData.ParentCutsceneData.ShotDataList.IndexOf(TargetShotData);
        }

        public static int GetFrameCount(this ShotData TargetShotData)
        {
            return TargetShotData.FrameDataList.Count();
        }

        public static TimeSpan GetTimeSpan(this ShotData TargetShotData)
        {
            // The frame count is divided as an integer, so a 45-frame shot gives 1 second, not
            // 1.5.
            return TimeSpan.FromSeconds(TargetShotData.GetFrameCount() / 30);
        }

        public static float GetGradeValue(this ShotData TargetShotData)
        {
            float GradeValue = 0;

            foreach (FrameData CurrentFrameData in TargetShotData.FrameDataList)
            {
                GradeValue += CurrentFrameData.GetGradeValue();
            }

            return GradeValue;
        }

        public static float GetGradeValue(this ShotData TargetShotData, List<EntityPartType> QueryPartTypeList)
        {
            float GradeValue = 0;

            foreach (FrameData CurrentFrameData in TargetShotData.FrameDataList)
            {
                GradeValue += CurrentFrameData.GetGradeValue(QueryPartTypeList);
            }

            return GradeValue;
        }

        public static TimeSpan GetGradeTime(this ShotData TargetShotData)
        {
            // Uses the unfiltered grade sum and leaves the conversion to time to Configuration.
            return Configuration.ConvertGradeValueToGradeTime(TargetShotData.GetGradeValue());
        }

        #endregion
    }
}
