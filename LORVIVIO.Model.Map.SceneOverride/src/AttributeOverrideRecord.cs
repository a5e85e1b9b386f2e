/*
 * Holds one entity's overrides: eight render and reflection flags, a low streaming priority flag
 * and an integer priority, next to the identity, position, user and submission-time fields passed
 * on to EntityRecordBase. The scene override manager fetches one by entity key from its repository
 * and reads each value through its attribute getters.
 */
using System;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// Render, shadow and streaming attribute overrides for one entity.
    /// </summary>
    public class AttributeOverrideRecord : EntityRecordBase
    {
        #region Properties
        /// <summary>
        /// Every value has a private setter and is set only in the constructor, so a record never
        /// changes after creation and a different override needs a new record.
        /// </summary>
        public Boolean DontCastShadows { get; private set; }
        public Boolean DontRenderInShadows { get; private set; }
        public Boolean DontRenderInReflections { get; private set; }
        /// <summary>
        /// Each Only flag is stored independently of its Dont counterpart; any rule between a pair
        /// is left to whoever reads them.
        /// </summary>
        public Boolean OnlyRenderInReflections { get; private set; }
        public Boolean DontRenderInWaterReflections { get; private set; }
        public Boolean OnlyRenderInWaterReflections { get; private set; }
        public Boolean DontRenderInMirrorReflections { get; private set; }
        public Boolean OnlyRenderInMirrorReflections { get; private set; }
        public Boolean StreamingPriorityLow { get; private set; }
        public Int32 Priority { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Base fields come first, then the ten override values in property order, then the
        /// submission time, which also goes to the base; with this many adjacent Booleans a swapped
        /// pair still compiles, so named arguments keep callers readable.
        /// </summary>
        public AttributeOverrideRecord(Int32 contentId, UInt32 hash, UInt32 guid, String modelName,
            Single posX, Single posY, Single posZ, Int32 userId,
            Boolean dontCastShadows, Boolean dontRenderInShadows,
            Boolean dontRenderInReflections, Boolean onlyRenderInReflections,
            Boolean dontRenderInWaterReflections, Boolean onlyRenderInWaterReflections,
            Boolean dontRenderInMirrorReflections, Boolean onlyRenderInMirrorReflections,
            Boolean streamingPriorityLow, Int32 priority, Int64 utcFileTimeSubmitted)
            : base(contentId, hash, guid, modelName, posX, posY, posZ, userId, utcFileTimeSubmitted)
        {
            this.DontCastShadows = dontCastShadows;
            this.DontRenderInShadows = dontRenderInShadows;
            this.DontRenderInReflections = dontRenderInReflections;
            this.OnlyRenderInReflections = onlyRenderInReflections;
            this.DontRenderInWaterReflections = dontRenderInWaterReflections;
            this.OnlyRenderInWaterReflections = onlyRenderInWaterReflections;
            this.DontRenderInMirrorReflections = dontRenderInMirrorReflections;
            this.OnlyRenderInMirrorReflections = onlyRenderInMirrorReflections;
            this.StreamingPriorityLow = streamingPriorityLow;
            this.Priority = priority;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
