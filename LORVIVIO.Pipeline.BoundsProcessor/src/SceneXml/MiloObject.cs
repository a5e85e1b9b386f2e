using System;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.BoundsProcessor.SceneXml
{
    /// <summary>
    /// A MILO (interior) node found in a scene.
    /// </summary>
    internal class MiloObject
    {
        #region Constructor(s)

        internal MiloObject(String name, Matrix34f worldToMiloTransformMatrix, bool isNewDLC)
        {
            this.Name = name;
            this.WorldToMiloTransformMatrix = worldToMiloTransformMatrix;
            this.IsNewDLC = isNewDLC;
        }

        #endregion

        #region Properties

        /// <summary>Lower-cased node name.</summary>
        internal String Name { get; private set; }

        /// <summary>Maps world space into the MILO's local space.</summary>
        internal Matrix34f WorldToMiloTransformMatrix { get; private set; }

        internal bool IsNewDLC { get; private set; }

        #endregion
    }
}
