using System;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Extension (2dfx) of an archetype or entity: the extension's scene object and the object it
    /// belongs to.
    /// </summary>
    public class Extension
    {
        #region Properties
        /// <summary>
        /// Extension scene object (light, particle effect, ladder, spawn point...).
        /// </summary>
        public TargetObjectDef Object { get; private set; }

        /// <summary>
        /// Scene object the extension is attached to.
        /// </summary>
        public TargetObjectDef Parent { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="obj">Extension scene object.</param>
        /// <param name="parent">Object the extension is attached to.</param>
        public Extension(TargetObjectDef obj, TargetObjectDef parent)
        {
            this.Object = obj;
            this.Parent = parent;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.SceneXml.MapExport namespace
