using System;
using System.Collections.Generic;

namespace LORVIVIO.Metadata.Data
{
    /// <summary>
    /// A tunable holding named member tunables, in definition order.
    /// </summary>
    public interface ITunableStructure : ITunable, IEnumerable<KeyValuePair<String, ITunable>>
    {
        /// <summary>
        /// Member tunable by name.
        /// </summary>
        ITunable this[String name] { get; set; }

        /// <summary>
        /// Whether a member tunable of that name exists.
        /// </summary>
        bool ContainsKey(String name);

        /// <summary>
        /// Member tunables in order.
        /// </summary>
        IEnumerable<ITunable> Values { get; }
    } // ITunableStructure
}
