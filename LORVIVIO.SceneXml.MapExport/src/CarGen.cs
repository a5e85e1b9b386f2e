using System;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Car generator of a map section: its scene object, and whether a container already holds it.
    /// </summary>
    public class CarGen
    {
        #region Properties
        /// <summary>
        /// Car generator scene object.
        /// </summary>
        public TargetObjectDef Object { get; private set; }

        /// <summary>
        /// Whether the generator has been placed in a container.
        /// </summary>
        public bool HasContainer { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public CarGen(TargetObjectDef obj)
        {
            this.Object = obj;
            this.HasContainer = false;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.SceneXml.MapExport namespace
