/*
 * Represents one grid cell, with integer X/Y coordinates and a 3D bounding box, that collects
 * collision bound objects. Freeze walks those objects to compute statistics from the geometry that
 * overlaps the box: height range, average height, slope range, average slope and a deduplicated
 * list of material types. The expected order is to construct the cell, call AddBoundObject any
 * number of times, then call Freeze once; after that, adds throw. Read the heights only when
 * HasValidBounds is true. The static Load and Save methods move collections of cells through
 * DataContract XML.
 */
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Logging;
using LORVIVIO.Bounds;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
{
    /// <summary>
    /// Serialized with DataContractSerializer, so only DataMember properties are written. The bound
    /// objects are never saved, and a loaded cell carries just its coordinates, box, flags,
    /// statistics and materials.
    /// </summary>
    [DataContract]
    public class InputCell
    {
        #region Private member data

        /// <summary>
        /// Filled by AddBoundObject, replaced with an empty list by Reset, and read during Freeze.
        /// </summary>
        private ICollection<BoundObject> _boundObjects;

        #endregion // Private member data

        #region Public properties

        [DataMember]
        public Guid Id { get; private set; }

        [DataMember]
        public Int32 X { get; private set; }

        [DataMember]
        public Int32 Y { get; private set; }

        [DataMember]
        public BoundingBox3f BoundingBox { get; private set; }

        public IEnumerable<BoundObject> BoundObjects
        {
            get
            {
                return _boundObjects;
            }
        }

        /// <summary>
        /// Set at the end of Freeze; once it is true, AddBoundObject throws. Reset does not clear
        /// it.
        /// </summary>
        [DataMember]
        public bool Frozen { get; private set; }

        /// <summary>
        /// Set when any primitive's box intersects the cell box, or unconditionally by a Box bound
        /// object. HasValidBounds returns this value.
        /// </summary>
        [DataMember]
        public bool FoundCollision { get; private set; }

        /// <summary>
        /// Reset sets this to float.MaxValue and MaximumHeight to float.MinValue, so the first
        /// sampled Z replaces both. If nothing is sampled they keep those values.
        /// </summary>
        [DataMember]
        public float MinimumHeight { get; private set; }

        [DataMember]
        public float MaximumHeight { get; private set; }

        [DataMember]
        public float AverageHeight { get; private set; }

        /// <summary>
        /// Slopes are angles in radians from Math.Acos, so they lie between 0 and π when the plane
        /// value is within -1 to 1.
        /// </summary>
        [DataMember]
        public float MaximumSlope { get; private set; }

        [DataMember]
        public float MinimumSlope { get; private set; }

        [DataMember]
        public float AverageSlope { get; private set; }

        /// <summary>
        /// Lower-case material types, each stored once, in the order they are first met.
        /// </summary>
        [DataMember]
        public List<string> MaterialList { get; private set; }
        #endregion // Public properties

        #region Public methods
        public InputCell(int x, int y, BoundingBox3f box)
        {
            this.FoundCollision = false;
            this.Frozen = false;
            // Each cell gets a new Id, and OutputCellCollection.Find matches output cells to input
            // cells by this value.
            this.Id = Guid.NewGuid();
            this.X = x;
            this.Y = y;
            this.BoundingBox = box;
            this.MaterialList = new List<string>();
            // This call must come after MaterialList is assigned, because Reset clears that list.
            // Reset also creates the empty bound-object list and sets the height sentinels.
            Reset();
        }

        /// <summary>
        /// Load InputCells from a file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static IEnumerable<InputCell> Load(String filename)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                // ReadObject builds the whole collection before returning, so the file can be
                // closed as soon as this returns.
                return (Load(fs));
            }
        }

        /// <summary>
        /// Load InputCells from a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static IEnumerable<InputCell> Load(Stream stream)
        {
            // A fresh quotas object leaves the reader's default size limits in place.
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas()))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(IEnumerable<InputCell>));
                // The true argument makes the serializer check that the root element matches the
                // IEnumerable<InputCell> contract, which is the same contract Save writes.
                return ((IEnumerable<InputCell>)serializer.ReadObject(reader, true));
            }
        }

        /// <summary>
        /// Save InputCells to a file
        /// </summary>
        /// <param name="inputCells"></param>
        /// <param name="filename"></param>
        public static void Save(IEnumerable<InputCell> inputCells, String filename)
        {
            // File.Create overwrites any existing file with the same name.
            using (System.IO.FileStream stream = System.IO.File.Create(filename))
            {
                Save(inputCells, stream);
            }
        }

        /// <summary>
        /// Save InputCells to a stream
        /// </summary>
        /// <param name="inputCells"></param>
        /// <param name="stream"></param>
        public static void Save(IEnumerable<InputCell> inputCells, Stream stream)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(IEnumerable<InputCell>));
            // Indentation only makes the XML readable. CloseOutput is not set, so the stream stays
            // open for the caller.
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                // Disposing the writer at the end of the using block flushes the XML into the
                // stream.
                serializer.WriteObject(writer, inputCells);
            }
        }

        /// <summary>
        /// Reset all the values on this cell
        /// </summary>
        public void Reset()
        {
            // Clears the bound objects, statistics and materials, but leaves Frozen, Id, X, Y and
            // the box unchanged.
            this._boundObjects = new List<BoundObject>();
            MinimumHeight = float.MaxValue;
            MaximumHeight = float.MinValue;
            AverageHeight = 0;
            MaximumSlope = 0;
            MinimumSlope = 0;
            AverageSlope = 0;
            FoundCollision = false;
            MaterialList.Clear();
        }

        /// <summary>
        /// Add a bound object to this cell.
        /// </summary>
        /// <param name="boundObj"></param>
        public void AddBoundObject(BoundObject boundObj)
        {
            if (this.Frozen)
            {
                throw new NotSupportedException("Cell is frozen; cannot be modified.");
            }
            this._boundObjects.Add(boundObj);
        }

        /// <summary>
        /// Sample counts used inside Freeze to turn the running sums in AverageSlope and
        /// AverageHeight into means.
        /// </summary>
        private int averageSlopeCount = 0;
        private int averageHeightCount = 0;

        /// <summary>
        /// Freeze this cell, to calculate averages and stats from the input bound objects
        /// </summary>
        public void Freeze()
        {
            // Only the averages and their counts restart here. The min/max heights and slopes
            // carry on from whatever they held, which after Reset are the starting values.
            this.averageSlopeCount = 0;
            this.AverageSlope = 0;
            this.averageHeightCount = 0;
            this.AverageHeight = 0;
            // Compute averages and statistics from bound objects.
            foreach (BoundObject boundObj in this._boundObjects)
            {
                // Helper function will recurse into composites to ensure we can handle any
                // composite configuration.
                FreezeBoundObject(boundObj);
                // Helper function will recurse into composites to ensure we can handle any 
                // composite configuration.
                CollectBoundMaterials(boundObj);
            }
            // The averages we have calculated need to be divided by the amount counted to get the true averages.
            if (averageSlopeCount > 0)
                this.AverageSlope /= averageSlopeCount;
            // Example: vertex heights 2, 4 and 6 give a sum of 12 and a count of 3, so
            // AverageHeight becomes 4. With no samples the averages stay 0.
            if (averageHeightCount > 0)
                this.AverageHeight /= averageHeightCount;

            // Set last, after every statistic has been computed; from here on AddBoundObject
            // throws.
            this.Frozen = true;
        }

        /// <summary>
        /// Returns if this InputCell has found any collision within its bounds or not and therefore has valid min/max/slope data.
        /// </summary>
        public bool HasValidBounds()
        {
            // A cell with no overlapping geometry still holds the float.MaxValue and
            // float.MinValue height sentinels, so callers check this before using the heights.
            return FoundCollision;
        }
        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Folds one bound object into the height statistics and slope ranges. A Composite recurses
        /// into every child, a BVH or Geometry samples its overlapping primitives, and a Box adds
        /// its vertical extent. Any other type throws; Freeze calls this before
        /// CollectBoundMaterials, so that object's materials are never gathered.
        /// </summary>
        private void FreezeBoundObject(BoundObject boundObj)
        {
            if (boundObj is Composite)
            {
                Composite composite = (Composite)boundObj;
                foreach (CompositeChild child in composite.Children)
                {
                    FreezeBoundObject(child.BoundObject);
                }
            }
            else if (boundObj is BVH)
            {
                BVH bvh = (BVH)boundObj;

                for (int i = 0; i < bvh.Primitives.Count(); i++)
                {
                    BVHPrimitive primitive = bvh.Primitives[i];

                    // The primitive's box is computed from the full vertex position array. Only
                    // primitives whose box intersects the cell box contribute.
                    BoundingBox3f boundingBox = primitive.GetBoundingBox(bvh.Verts.Select(v => v.Position).ToArray());
                    if (this.BoundingBox.Intersects(boundingBox))
                    {
                        FoundCollision = true;
                        // Find the maximums and minimums (heights) for each cell as well as the average.
                        IEnumerable<Int32> primIndices = primitive.GetVertexIndices();
                        // Every vertex of an overlapping primitive is one height sample, so a
                        // vertex shared by two overlapping primitives is counted twice in the
                        // average.
                        foreach (Int32 index in primIndices)
                        {
                            Vector3f p = bvh.Verts[index].Position;
                            if (p.Z > MaximumHeight)
                                MaximumHeight = p.Z;
                            if (p.Z < MinimumHeight)
                                MinimumHeight = p.Z;

                            this.averageHeightCount++;
                            this.AverageHeight += p.Z;
                        }
                    }
                }

                // Now find the min/max slopes for this BVH containing this cell.
                for (int i = 0; i < bvh.Primitives.Length; i++)
                {
                    // A second pass over all primitives; FreezeSlope repeats the intersection test
                    // itself.
                    BVHPrimitive primitive = bvh.Primitives[i];

                    FreezeSlope(primitive, bvh.Verts.Select(v => v.Position).ToArray());
                }
            }
            else if (boundObj is Geometry)
            {
                Geometry geom = (Geometry)boundObj;
                
                // Uses the same sampling as the BVH branch, with the geometry's own vertices and
                // primitives.
                for (int i = 0; i < geom.Primitives.Count(); i++)
                {
                    BVHPrimitive primitive = geom.Primitives[i];

                    BoundingBox3f boundingBox = primitive.GetBoundingBox(geom.Verts.Select(v => v.Position).ToArray());
                    
                    if (this.BoundingBox.Intersects(boundingBox))
                    {
                        this.FoundCollision = true;
                        // Find the maximums and minimums (heights) for each cell as well as the average.
                        IEnumerable<Int32> primIndices = primitive.GetVertexIndices();
                        foreach (Int32 index in primIndices)
                        {
                            Vector3f p = geom.Verts[index].Position;
                            if (p.Z > MaximumHeight)
                                MaximumHeight = p.Z;
                            if (p.Z < MinimumHeight)
                                MinimumHeight = p.Z;

                            this.averageHeightCount++;
                            this.AverageHeight += p.Z;
                        }
                    }
                }
                
                // Now find the min/max slopes for this geometry containing this cell.
                for (int i = 0; i < geom.Primitives.Length; i++)
                {
                    BVHPrimitive primitive = geom.Primitives[i];

                    FreezeSlope(primitive, geom.Verts.Select(v => v.Position).ToArray());
                }                
            }
            else if (boundObj is Box)
            {
                // Marked as a collision without testing the box against the cell bounds.
                this.FoundCollision = true;

                Box box = (Box)boundObj;
                // Example: centroid Z of 10 and size Z of 4 give a max Z of 12 and a min Z of 8.
                // Only the top, 12, is added to the average.
                Vector3f max = box.Centroid + box.Size / 2.0f;
                Vector3f min = box.Centroid - box.Size / 2.0f;

                if (max.Z > MaximumHeight)
                    MaximumHeight = max.Z;
                if (min.Z < MinimumHeight)
                    MinimumHeight = min.Z;

                this.averageHeightCount++;
                this.AverageHeight += max.Z;
            }
            else
            {
                throw new NotSupportedException(String.Format("BoundObject type not supported: '{0}'.",
                    boundObj.GetType().ToString()));
            }
        }

        /// <summary>
        /// Adds slope samples for a triangle or quad whose box overlaps the cell; other primitive
        /// kinds contribute nothing.
        /// </summary>
        private void FreezeSlope(BVHPrimitive prim, Vector3f[] verts)
        {
            BoundingBox3f boundingBox = prim.GetBoundingBox(verts);

            if (!this.BoundingBox.Intersects(boundingBox))
            {
                return;
            }

            if (prim is BVHTriangle)
            {
                BVHTriangle triangle = (BVHTriangle)prim;
                Plane tPlane = new Plane(verts[triangle.Index0], verts[triangle.Index1], verts[triangle.Index2]);
                // The slope is the arc cosine of the plane's Z value: Z of 1 gives 0, Z of 0.5
                // gives about 1.047 (60 degrees), and Z of 0 gives π/2.
                float slope = (float) Math.Acos(tPlane.Z);
                if (slope > this.MaximumSlope)
                    this.MaximumSlope = slope;
                // Reset leaves MinimumSlope at 0, so the first sample (count 0) overwrites it
                // instead of being compared with that 0.
                if (this.averageSlopeCount == 0 || slope < this.MinimumSlope)
                    this.MinimumSlope = slope;

                this.AverageSlope += slope;
                this.averageSlopeCount++;
            }
            else if (prim is BVHQuad)
            {                
                BVHQuad quad = (BVHQuad)prim;
                // A quad is split into triangles 0-1-2 and 0-2-3, and each half is one slope
                // sample, which is why the count rises by 2.
                Plane tPlane = new Plane(verts[quad.Index0], verts[quad.Index1], verts[quad.Index2]);
                float tSlope = (float) Math.Acos(tPlane.Z);
                if (tSlope > this.MaximumSlope)
                    this.MaximumSlope = tSlope;
                if (this.averageSlopeCount == 0 || tSlope < this.MinimumSlope)
                    this.MinimumSlope = tSlope;

                this.AverageSlope += tSlope;

                Plane qPlane = new Plane(verts[quad.Index0], verts[quad.Index2], verts[quad.Index3]);
                float qSlope = (float) Math.Acos(qPlane.Z);
                if (qSlope > this.MaximumSlope)
                    this.MaximumSlope = qSlope;
                // No count check is needed here, because the first half has already set
                // MinimumSlope if this is the cell's first sample.
                if (qSlope < this.MinimumSlope)
                    this.MinimumSlope = qSlope;

                this.AverageSlope += qSlope;

                this.averageSlopeCount += 2;
            }
        }        

        /// <summary>
        /// Recurses like FreezeBoundObject but also accepts Capsule, Cylinder and Sphere. Non-BVH
        /// leaves add all their materials regardless of position, while a BVH adds only the
        /// materials of primitives that overlap the cell.
        /// </summary>
        private void CollectBoundMaterials(BoundObject boundObj)
        {
            if (boundObj is Composite)
            {
                Composite composite = (Composite)boundObj;
                foreach (CompositeChild child in composite.Children)
                {
                    CollectBoundMaterials(child.BoundObject);
                }
            }
            else if (boundObj is BVH)
            {
                CollectBVHMaterials((BVH)boundObj);
            }
            else if (boundObj is Geometry)
            {   
                Geometry geometry = (Geometry)boundObj;
                CollectBoundMaterial(geometry.Materials);
            }
            else if (boundObj is Box)
            {
                Box box = (Box)boundObj;
                CollectBoundMaterial(box.Materials);
            }
            else if (boundObj is Capsule)
            {
                Capsule capsule = (Capsule)boundObj;
                CollectBoundMaterial(capsule.Materials);
            }
            else if (boundObj is Cylinder)
            {
                Cylinder cylinder = (Cylinder)boundObj;
                CollectBoundMaterial(cylinder.Materials);
            }
            else if (boundObj is Sphere)
            {
                Sphere sphere = (Sphere)boundObj;
                CollectBoundMaterial(sphere.Materials);
            }
            else
            {
                throw new NotSupportedException(String.Format("BoundObject type not supported to gather materials from: '{0}'.",
                    boundObj.GetType().ToString()));
            }
        }

        private void CollectBoundMaterial(string[] materialList)
        {   
            foreach (string material in materialList)
            {
                string mat = "";
                // The material type is the first '|' token, lower-cased: "Grass|Soft|X" gives
                // "grass". A name with no '|' yields one token, leaves mat empty and is skipped.
                String [] tokens = material.ToLower().Split(new char[] { '|' });
                // Material type should always be the first token, if it exists.
                if (tokens.Length > 1)
                    mat = tokens[0];

                // The Contains check keeps MaterialList free of duplicates.
                if (!String.IsNullOrEmpty(mat) && !this.MaterialList.Contains(mat))
                {
                    this.MaterialList.Add(mat);
                }
            }
        }

        private void CollectBVHMaterials(BVH bvh)
        {
            // Primitive kinds other than the six listed are passed over without error.
            foreach (BVHPrimitive primitive in bvh.Primitives)
            {
                if (!this.IsBVHPrimitiveInCellBoundary(primitive, bvh))
                {
                    continue; // Skip primitives not in the boundry.
                }

                if (primitive is BVHBox)
                {
                    BVHBox box = (BVHBox)primitive;
                    CollectBVHMaterial(bvh, box.MaterialIndex);
                }
                else if (primitive is BVHQuad)
                {
                    BVHQuad quad = (BVHQuad)primitive;
                    CollectBVHMaterial(bvh, quad.MaterialIndex);
                }
                else if (primitive is BVHTriangle)
                {
                    BVHTriangle tri = (BVHTriangle)primitive;
                    CollectBVHMaterial(bvh, tri.MaterialIndex);
                }
                else if (primitive is BVHCapsule)
                {
                    BVHCapsule capsule = (BVHCapsule)primitive;
                    CollectBVHMaterial(bvh, capsule.MaterialIndex);
                }
                else if (primitive is BVHCylinder)
                {
                    BVHCylinder cylinder = (BVHCylinder)primitive;
                    CollectBVHMaterial(bvh, cylinder.MaterialIndex);
                }
                else if (primitive is BVHSphere)
                {
                    BVHSphere sphere = (BVHSphere)primitive;
                    CollectBVHMaterial(bvh, sphere.MaterialIndex);
                }
            }
        }

        private void CollectBVHMaterial(BVH bvh, int materialIndex)
        {
            string mat = "";
            // materialIndex indexes the BVH's material name array directly.
            string materialName = bvh.Materials[materialIndex];

            // Applies the same first-token rule as CollectBoundMaterial.
            String[] tokens = materialName.ToLower().Split(new char[] { '|' });
            // Material type should always be the first token, if it exists.
            if (tokens.Length > 1)
                mat = tokens[0];

            if (!String.IsNullOrEmpty(mat) && !this.MaterialList.Contains(mat))
            {
                this.MaterialList.Add(mat);
            }
        }

        private bool IsBVHPrimitiveInCellBoundary(BVHPrimitive prim, BVH bvh)
        {
            // Builds the position array and bounding box the same way FreezeBoundObject does, so
            // both agree on which primitives count as inside the cell.
            BoundingBox3f boundingBox = prim.GetBoundingBox(bvh.Verts.Select(v => v.Position).ToArray());
            return (this.BoundingBox.Intersects(boundingBox));
        }
        #endregion // Private methods
    } // InputCell
} // LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner
