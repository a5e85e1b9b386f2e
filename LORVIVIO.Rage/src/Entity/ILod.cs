using System.Collections.Generic;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// One detail level of a LOD group and the models it draws.
    /// </summary>
    public interface ILod
    {
        LodLevel Level { get; }

        IEnumerable<IModel> Models { get; }
    }

    /// <summary>
    /// Base of the LOD entries: the level, its name as written in the file and the models.
    /// </summary>
    public abstract class LodBase : EntityBase, ILod
    {
        public LodLevel Level { get; protected set; }

        /// <summary>
        /// Level name as written in the type file (high, med, low, vlow).
        /// </summary>
        public string LevelName { get; protected set; }

        /// <summary>
        /// Tab depth the model lines are written at.
        /// </summary>
        public int Depth { get; protected set; }

        public IEnumerable<IModel> Models { get; protected set; }
    }
} // LORVIVIO.Rage.Entity namespace
