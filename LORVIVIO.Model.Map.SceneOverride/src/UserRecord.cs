using System;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// A user that submits overrides, by login name.
    /// </summary>
    public class UserRecord
    {
        #region Properties
        /// <summary>
        /// Unique id; set by the repository when the record is created.
        /// </summary>
        public Int32 Id { get; set; }

        /// <summary>
        /// User/login name.
        /// </summary>
        public String Name { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public UserRecord(Int32 id, String name)
        {
            this.Id = id;
            this.Name = name;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
