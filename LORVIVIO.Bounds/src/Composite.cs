/*
 * Holds a composite bound as an array of children, each pairing a collision type, a child bound
 * and its transform into the parent, and writes or reads it in the text bound format. Save writes
 * a NumBounds count, then one boundflags line per child, then for each child its "bound:" index,
 * its own full text from its Save and a four-row matrix. Parse reads the same layout, dispatches
 * each child to the Parse of its type, and pairs flags, bounds and matrices by index before
 * building the children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Bounds
{
    /// <summary>
    /// Element data for composites.
    /// </summary>
    public class CompositeChild
    {
        /// <summary>
        /// The 'bind' (Matrix34f) for this child in its parent's system.
        /// </summary>
        public Matrix34f BoundToParentTransform { get; private set; }
        public LORVIVIO.Bounds.BNDFile.CollisionType CollisionType { get; private set; }
        public LORVIVIO.Bounds.BoundObject BoundObject { get; private set; }

        public CompositeChild(LORVIVIO.Bounds.BNDFile.CollisionType collisionType, BoundObject boundObject, Matrix34f boundToParentTransform)
        {
            CollisionType = collisionType;
            BoundObject = boundObject;
            BoundToParentTransform = boundToParentTransform;
        }
    }

    /// <summary>
    /// Represents a composite bound (medium.xml.versionX)
    ///   Bnd containing multiple child bounds
    /// </summary>
    public class Composite : BoundObject
    {
        public Composite(CompositeChild[] children)
        {
            Children = children;
        }

        public override void Save(StreamWriter streamWriter)
        {
            streamWriter.WriteLine("version: 1.10");
            streamWriter.WriteLine("type: composite");

            streamWriter.WriteLine();
            streamWriter.WriteLine("NumBounds: {0}", Children.Length);
            streamWriter.WriteLine();
            foreach (var child in Children)
            {
                // All flags come before any bound, in child order, because Parse reads them as a
                // block and pairs the nth flag with bound index n.
                streamWriter.WriteLine("boundflags: {0}", (int)child.CollisionType);
            }

            streamWriter.WriteLine();
            {
                int i = 0;
                foreach (var child in Children)
                {
                    // Indices are written as 0, 1, 2 and so on in array order, so a file saved
                    // here has every slot from 0 to Children.Length - 1 filled once.
                    streamWriter.WriteLine("bound: {0}", i++);
                    // The child writes its own "version:" and "type:" lines, which Parse reads
                    // before dispatching on the type.
                    child.BoundObject.Save(streamWriter);
                    streamWriter.WriteLine();
                    // The matrix follows the child's data, one row each for A, B, C and D with
                    // tab-separated components, matching where Parse calls
                    // ReadMatrix34fTokenValue.
                    streamWriter.WriteLine("matrix: {0}\t{1}\t{2}", child.BoundToParentTransform.A.X, child.BoundToParentTransform.A.Y, child.BoundToParentTransform.A.Z);
                    streamWriter.WriteLine("{0}\t{1}\t{2}", child.BoundToParentTransform.B.X, child.BoundToParentTransform.B.Y, child.BoundToParentTransform.B.Z);
                    streamWriter.WriteLine("{0}\t{1}\t{2}", child.BoundToParentTransform.C.X, child.BoundToParentTransform.C.Y, child.BoundToParentTransform.C.Z);
                    streamWriter.WriteLine("{0}\t{1}\t{2}", child.BoundToParentTransform.D.X, child.BoundToParentTransform.D.Y, child.BoundToParentTransform.D.Z);
                    streamWriter.WriteLine();
                }
            }
        }
        public CompositeChild[] Children { get; private set; }

        /// <summary>
        /// Parse.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="tokenCollection"></param>
        /// <returns></returns>
        internal static Composite Parse(string version, TokenCollection tokenCollection)
        {
            if (version == null)
                throw new ArgumentNullException("version");
            if (tokenCollection == null)
                throw new ArgumentNullException("tokenCollection");
            if (version != "1.10")
                throw new InvalidDataVersionException(
                    String.Format("Encountered unsupported version of '{0}' when parsing Composite", version));

            uint numBounds = tokenCollection.ReadUIntTokenValue("NumBounds:");
            var types = new BNDFile.CollisionType[numBounds];
            #region Boundflags
            {
                for (int i = 0; i < numBounds; i++)
                {
                    types[i] = (BNDFile.CollisionType)tokenCollection.ReadIntTokenValue("boundflags:");
                }
            }
            #endregion // Boundflags

            #region Bounds
            var boundToParentTransforms = new Matrix34f[numBounds];
            var boundObjects = new BoundObject[numBounds];
            {
                for (int i = 0; i < numBounds; i++)
                {
                    // The stored index, not the loop counter, picks the slot, so bounds may appear
                    // in any order; an index outside 0 to numBounds - 1 throws, and a repeated
                    // index overwrites the earlier bound.
                    int boundIndex = tokenCollection.ReadIntTokenValue("bound:");

                    String boundVersion = tokenCollection.ReadStringTokenValue("version:");
                    String boundType = tokenCollection.ReadStringTokenValue("type:");
                    // The child Parse is handed the version just read and consumes the child's own
                    // tokens, so the "matrix:" token is next when it returns.
                    if (boundType == "box")
                        boundObjects[boundIndex] = Box.Parse(boundVersion, tokenCollection);
                    else if (boundType == "bvh")
                        boundObjects[boundIndex] = BVH.Parse(boundVersion, tokenCollection);
                    else if (boundType == "capsule")
                        boundObjects[boundIndex] = Capsule.Parse(boundVersion, tokenCollection);
                    else if (boundType == "cylinder")
                        boundObjects[boundIndex] = Cylinder.Parse(boundVersion, tokenCollection);
                    else if (boundType == "geometry")
                        boundObjects[boundIndex] = Geometry.Parse(boundVersion, tokenCollection);
                    else if (boundType == "sphere")
                        boundObjects[boundIndex] = Sphere.Parse(boundVersion, tokenCollection);
                    else if (boundType == "geometry_curved")
                        boundObjects[boundIndex] = GeometryCurved.Parse(boundVersion, tokenCollection);
                    else
                        throw new InvalidDataFormatException(
                            String.Format("Encountered unrecognised definition of type '{0}' while parsing composite", boundType));

                    boundToParentTransforms[boundIndex] = tokenCollection.ReadMatrix34fTokenValue("matrix:");
                }
            }
            #endregion // Bounds

            var allChildren = new System.Collections.Generic.List<CompositeChild>();
            for (int i = 0; i < numBounds; ++i)
            {
                // Slots whose index never appeared stay null and are dropped, and each kept bound
                // takes the flag and matrix at its own index; for example, with numBounds 3 and
                // only indices 0 and 2 present, the result has two children carrying types[0] and
                // types[2].
                if (boundObjects[i] != null)
                {
                    allChildren.Add(new CompositeChild(types[i], boundObjects[i], boundToParentTransforms[i]));
                }
            }

            return new Composite(allChildren.ToArray());
        }

    } // Composite
}
