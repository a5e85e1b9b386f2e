using System;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// A processed content (map container) known to the override system, by its internal game name.
    /// </summary>
    public class ProcessedContentRecord
    {
        #region Properties
        /// <summary>
        /// Unique id; set by the repository when the record is created.
        /// </summary>
        public Int32 Id { get; set; }

        /// <summary>
        /// Internal game name of the processed content.
        /// </summary>
        public String Name { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ProcessedContentRecord(Int32 id, String name)
        {
            this.Id = id;
            this.Name = name;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
