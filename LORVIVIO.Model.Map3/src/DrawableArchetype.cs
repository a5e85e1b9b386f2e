using System;
using System.Collections.Generic;
using LORVIVIO.SceneXml;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// 
    /// </summary>
    public class DrawableArchetype : SimpleMapArchetypeBase, IDrawableArchetype
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        public DrawableArchetype(String name, IMapSection parent)
            : base(name, parent)
        {
        }
        #endregion // Constructor(s)

        #region IStreamableObject Interface Functions
        /// <summary>
        /// Requests the database for statistics about this object; any listeners will be
        /// notified when this call completes via property change notification.
        /// </summary>
        /// <param name="statsToLoad">List of statistics to load.</param>
        /// <param name="async">Whether or not the request is synchronous.</param>
        public override void RequestStatistics(IEnumerable<StreamableStat> statsToLoad, bool @async)
        {
            // Loading is handed to the section's map hierarchy with the async flag unchanged.
            // Results arrive as property change notifications rather than as a return value.
            this.ParentSection.MapHierarchy.RequestStatisticsForDrawable(this, statsToLoad, @async);
        }
        #endregion // IStreamableObject Interface Functions

        #region Overrided Functions
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The name is bracketed and the hash follows with no space. For example, name "rock"
            // and hash 42 give "Drawable Archetype: [rock]42".
            return String.Format("Drawable Archetype: [{0}]{1}", this.Name, this.Hash);
        }
        #endregion // Overrided Functions
    } // DrawableArchetype
}
