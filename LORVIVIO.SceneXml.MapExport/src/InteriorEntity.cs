using System;
using System.Collections.Generic;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Interior (MLO) instance entity: the interior object plus the entities placed inside it.
    /// </summary>
    public class InteriorEntity : Entity
    {
        #region Constructor(s)
        public InteriorEntity(TargetObjectDef obj)
            : base(obj)
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Adds an entity inside the interior; the interior becomes its parent.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            entity.Parent = this;
            this.Children.Add(entity);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
