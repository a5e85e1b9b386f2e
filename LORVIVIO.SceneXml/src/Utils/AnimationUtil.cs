/*
 * Turns an object's keyframes for one named property into a start and end scaled to a global
 * animation range, where 0 is the global start and 1 the global end. Keyframes with state 1 set
 * the start from their earliest time; keyframes with state 0 set the end from their latest time
 * and a lower limit from their earliest. Values that fall outside the range or out of order fall
 * back to 0 and 1.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml.Utils
{
    /// <summary>
    /// Animation helper functions.
    /// </summary>
    public class AnimationUtil
    {
        #region Animation functions

        /// <summary>
        /// Finds the relative start and end of an animation so players can adjust and companiion
        /// easily.
        /// </summary>
        public static void CalculateRelativeAnimRange(TargetObjectDef def, String propertyName,
            float globalAnimStart, float globalAnimEnd, out float relativeAnimStart,
            out float relativeAnimEnd)
        {
            // Set up default values
            relativeAnimStart = 0f;
            // These defaults stay when the property has no keyframes, its list is empty, or the
            // global length is not positive.
            relativeAnimEnd = 1f;

            float globalAnimLength = globalAnimEnd - globalAnimStart;

            // Get the object's animations.
            List<sKeyFrame> keyframes;
            if (def.KeyedProperties.TryGetValue(propertyName, out keyframes))
            {
                if (keyframes.Count > 0)
                {
                    // Starting values that the first matching keyframe replaces.
                    int minT = 999999;
                    int minActive = 999999;
                    int maxActive = 0;

                    foreach (sKeyFrame k in keyframes)
                    {
                        if (k.m_nState == 1 && k.m_nTime < minT)
                            minT = k.m_nTime;
                        
                        if (k.m_nState == 0 && k.m_nTime > maxActive)
                            maxActive = k.m_nTime;

                        if (k.m_nState == 0 && k.m_nTime < minActive)
                            minActive = k.m_nTime;
                    }

                    if (globalAnimLength > 0)
                    {
                        // Example: global range 10 to 50 (length 40), earliest state-1 frame at
                        // 20, state-0 frames at 5 and 40, gives start 0.25, end 0.75 and min
                        // active -0.125.
                        relativeAnimStart = (minT - globalAnimStart) / globalAnimLength;
                        relativeAnimEnd = (maxActive - globalAnimStart) / globalAnimLength;
                        float relative_min_active = (minActive - globalAnimStart) / globalAnimLength;

                        // An end past the range, or before the start, falls back to 1.
                        if ((relativeAnimEnd > 1) || (relativeAnimEnd < relativeAnimStart))
                            relativeAnimEnd = 1;

                        // A start before the range, or before the earliest state-0 frame, falls
                        // back to 0; in the example 0.25 stays.
                        if ((relativeAnimStart < 0) || (relativeAnimStart < relative_min_active))
                            relativeAnimStart = 0;
                    }
                    else
                    {
                        Log.Log__DebugCtx(def.Name, "Object {0} has zero animation length!", def.Name);
                    }
                }
            }
            else
            {
                // Only a missing property is logged here; an empty keyframe list returns the
                // defaults without a message.
                Log.Log__MessageCtx(def.Name, "Object {0} doesn't have \"active\" keyframes.", def.Name);
            }
        }
        #endregion // Animation functions
    }

} // LORVIVIO.SceneXml.Utils namespace
