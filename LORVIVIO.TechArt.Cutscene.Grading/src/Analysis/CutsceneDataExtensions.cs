/*
 * Extension methods that answer whole-cutscene questions by walking its shots, their frames and
 * its entity list. Frame-based methods flatten every shot's frames, in shot order, into one new
 * list on each call, so a frame index is a position across the whole cutscene. Grade totals add up
 * the per-shot grade values, and the per-shot values come from the frames and entity parts below
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace LORVIVIO.TechArt.Cutscene.Grading.Analysis
{
    /// <summary>
    /// 
    /// </summary>
    public static class CutsceneDataExtensions
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <returns></returns>
        public static int GetShotCount(this CutsceneData TargetCutsceneData)
        {
            // Counts shots only; a cutscene with shots that hold no frames still counts those
            // shots.
            return (TargetCutsceneData.ShotDataList.Count());
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <returns></returns>
        public static int GetFrameCount(this CutsceneData TargetCutsceneData)
        {
            // Builds the full flattened frame list just to count it, so each call walks every
            // shot.
            return (TargetCutsceneData.GetFrameDataList().Count());
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <param name="FrameIndex"></param>
        /// <returns></returns>
        public static FrameData GetFrameData(this CutsceneData TargetCutsceneData, int FrameIndex)
        {
            // FrameIndex is a position in the flattened list, not a shot-local index: with shots
            // of 40 and 60 frames, index 45 is the sixth frame of the second shot. An index
            // outside 0 to count minus one throws ArgumentOutOfRangeException from the list
            // indexer.
            return (TargetCutsceneData.GetFrameDataList()[FrameIndex]);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <returns></returns>
        public static TimeSpan GetTimeSpan(this CutsceneData TargetCutsceneData)
        {
            // Assumes a fixed rate of 30 frames per second; for example, 450 frames gives a
            // 15-second span. Floating-point division keeps partial seconds, so 45 frames gives
            // 1.5 seconds.
            return (TimeSpan.FromSeconds(TargetCutsceneData.GetFrameCount() / 30.0));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <param name="ShotName"></param>
        /// <returns></returns>
        public static ShotData GetShotData(this CutsceneData TargetCutsceneData, String ShotName)
        {
            // Matches against FullName, the "PART [shot]" form, not the bare shot name. It returns
            // null when nothing matches and the first match when several share a name.
            return (TargetCutsceneData.ShotDataList.Where(shotData => shotData.FullName == ShotName).FirstOrDefault());
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <returns></returns>
        public static List<FrameData> GetFrameDataList(this CutsceneData TargetCutsceneData)
        {
            // Concatenates each shot's FrameDataList in shot order into a new list, so changes to
            // the result do not alter any shot.
            return (TargetCutsceneData.ShotDataList.SelectMany(shotData => shotData.FrameDataList, (shotData, frameData) => frameData).ToList());
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <returns></returns>
        public static FrameData GetLastFrameData(this CutsceneData TargetCutsceneData)
        {
            // An empty shot list gives null instead of throwing.
            if (TargetCutsceneData.ShotDataList.LastOrDefault() == null)
            {
                return (null);
            }
            else
            {
                // Looks only at the last shot, so if that shot has no frames the result is null
                // even when earlier shots have frames.
                return (TargetCutsceneData.ShotDataList.LastOrDefault().FrameDataList.LastOrDefault());
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <returns></returns>
        public static FrameData GetFirstFrameData(this CutsceneData TargetCutsceneData)
        {
            // An empty shot list gives null instead of throwing.
            if (TargetCutsceneData.ShotDataList.FirstOrDefault() == null)
            {
                return (null);
            }
            else
            {
                // Looks only at the first shot, so if that shot has no frames the result is null
                // even when later shots have frames.
                return (TargetCutsceneData.ShotDataList.FirstOrDefault().FrameDataList.FirstOrDefault());
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <returns></returns>
        public static int GetEntityCount(this CutsceneData TargetCutsceneData)
        {
            // Counts the cutscene-level entity list, not per-frame entity data.
            return (TargetCutsceneData.EntityList.Count());
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <param name="TargetEntityType"></param>
        /// <returns></returns>
        public static int GetEntityCount(this CutsceneData TargetCutsceneData, EntityType TargetEntityType)
        {
            // Compares entity types with ==, so only entities holding this exact type object are
            // counted.
            return (TargetCutsceneData.EntityList.Where(entity => entity.Type == TargetEntityType).Count());
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <returns></returns>
        public static float GetGradeValue(this CutsceneData TargetCutsceneData)
        {
            // With no shots the total stays 0.
            float gradeValue = 0.0f;
            foreach (ShotData TargetShotData in TargetCutsceneData.ShotDataList)
            {
                // Each shot supplies its own grade value, and the cutscene grade is their plain
                // sum.
                gradeValue += TargetShotData.GetGradeValue();
            }
            return (gradeValue);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="TargetCutsceneData"></param>
        /// <param name="QueryPartTypeList"></param>
        /// <returns></returns>
        public static float GetGradeValue(this CutsceneData TargetCutsceneData, List<EntityPartType> QueryPartTypeList)
        {
            float gradeValue = 0.0f;
            foreach (ShotData TargetShotData in TargetCutsceneData.ShotDataList)
            {
                // The same part-type filter is passed down to every shot, so only matching parts
                // add to the total.
                gradeValue += TargetShotData.GetGradeValue(QueryPartTypeList);
            }
            return (gradeValue);
        }
    } // CutsceneData Extensions
} // LORVIVIO.TechArt.Cutscene.Grading.Analysis namespace
