using System;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A named task that loads map statistics for one level.
    /// </summary>
    public class MapTask : Task
    {
        #region Properties
        /// <summary>
        /// The level whose map the task loads stats for.
        /// </summary>
        public ILevel Level { get; private set; }

        /// <summary>
        /// Name of the task, for logs.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Whether the task can run now: once the level's map hierarchy is set on the level,
        /// since the loaders reach the hierarchy through it.
        /// </summary>
        public bool CanRunTask
        {
            get { return this.Level == null || this.Level.MapHierarchy != null; }
        }
        #endregion // Properties

        #region Constructor(s)
        public MapTask(ILevel level, String name, Action<object> action, object state, CancellationToken token)
            : base(action, state, token)
        {
            this.Level = level;
            this.Name = name;
        }
        #endregion // Constructor(s)

        #region Object Overrides
        public override string ToString()
        {
            return this.Name;
        }
        #endregion // Object Overrides
    } // MapTask
} // LORVIVIO.Model.Map3 namespace
