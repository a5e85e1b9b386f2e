using System;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.BoundsProcessor.SceneXml
{
    /// <summary>
    /// A placed reference to an object defined in another scene, whose collision is baked into
    /// the bounds of the map it is placed in.
    /// </summary>
    internal class RefObject
    {
        #region Constructor(s)

        internal RefObject(String name, String refName, bool isDynamic, String exportZipPathname,
            String processedZipPathname, Vector3f scale, Matrix34f localToWorldTransform, bool useFullMatrix,
            String collisionGroupName, String iplGroupName, String miloParentName, bool isNewDLC)
        {
            this.Name = name;
            this.RefName = refName;
            this.IsDynamic = isDynamic;
            this.ExportZipPathname = exportZipPathname;
            this.ProcessedZipPathname = processedZipPathname;
            this.Scale = scale;
            this.LocalToWorldTransform = localToWorldTransform;
            this.UseFullMatrix = useFullMatrix;
            this.CollisionGroupName = collisionGroupName;
            this.IPLGroupName = iplGroupName;
            this.MiloParentName = miloParentName;
            this.IsNewDLC = isNewDLC;
        }

        #endregion

        #region Properties

        /// <summary>Lower-cased name of the placed instance.</summary>
        internal String Name { get; private set; }

        /// <summary>Name of the referenced object; its bounds are "RefName.bnd".</summary>
        internal String RefName { get; private set; }

        internal bool IsDynamic { get; private set; }

        internal String ExportZipPathname { get; private set; }

        internal String ProcessedZipPathname { get; private set; }

        internal Vector3f Scale { get; private set; }

        /// <summary>The instance's transform as placed in the scene.</summary>
        internal Matrix34f LocalToWorldTransform { get; private set; }

        /// <summary>The instance keeps its full matrix at runtime (else its heading only).</summary>
        internal bool UseFullMatrix { get; private set; }

        /// <summary>
        /// The transform the game gives the instance: the full matrix when it keeps one, else the
        /// rotation about Z (its heading) and the translation.
        /// </summary>
        internal Matrix34f RuntimeLocalToWorldTransform
        {
            get
            {
                if (this.UseFullMatrix)
                    return this.LocalToWorldTransform;

                Matrix34f m = this.LocalToWorldTransform;
                double heading = System.Math.Atan2(m.A.Y, m.A.X);
                float cos = (float)System.Math.Cos(heading);
                float sin = (float)System.Math.Sin(heading);
                return new Matrix34f(new Vector3f(cos, sin, 0.0f), new Vector3f(-sin, cos, 0.0f),
                    new Vector3f(0.0f, 0.0f, 1.0f), m.D);
            }
        }

        /// <summary>Collision group whose stream zip replaces the map's, or null.</summary>
        internal String CollisionGroupName { get; private set; }

        internal String IPLGroupName { get; private set; }

        /// <summary>Name of the MILO (interior) the instance sits in, or null.</summary>
        internal String MiloParentName { get; private set; }

        internal bool IsNewDLC { get; private set; }

        #endregion
    }
}
