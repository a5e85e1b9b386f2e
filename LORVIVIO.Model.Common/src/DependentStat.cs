using System;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Marks a table of streamable stats as belonging under another stat (for example an
    /// archetype's stats under the section's Archetypes stat), or a stat as computed from
    /// another stat loaded from the given source.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
    public class DependentStat : Attribute
    {
        /// <summary>
        /// Key of the stat depended on.
        /// </summary>
        public Guid ParentStat { get; private set; }

        /// <summary>
        /// The source the stat depended on must come from, or null for any.
        /// </summary>
        public DataSource? Source { get; private set; }

        public DependentStat(String parentStatGuid)
        {
            this.ParentStat = new Guid(parentStatGuid);
        }

        public DependentStat(String parentStatGuid, DataSource source)
            : this(parentStatGuid)
        {
            this.Source = source;
        }
    } // DependentStat
} // LORVIVIO.Model.Common namespace
