/*
 * Turns occlusion scene objects into occluder entries in an XML list. Each subclass of the
 * abstract Model writes one "Item" element under the parent element passed to AddToXmlDocument.
 * Box writes the node's centre, the local box size and the Z rotation as scaled integers. Mesh
 * writes the world bounds as eight float vertices plus a fixed triangle index list. The world
 * bounding box is read once in the base constructor and kept, while Box reads the node transform
 * each time it writes.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.SceneXml.MapExport.Occlusion
{
    /// <summary>
    /// Occluder model made from an occlusion scene object.
    /// </summary>
    public abstract class Model
    {
        #region Properties
        /// <summary>Occlusion scene object.</summary>
        public TargetObjectDef Object { get; private set; }

        /// <summary>World bounds of the occluder.</summary>
        public BoundingBox3f WorldBoundingBox { get; private set; }

        /// <summary>Size in bytes of the occluder's game data.</summary>
        public abstract int DataSize { get; }
        #endregion // Properties

        #region Constructor(s)
        protected Model(TargetObjectDef obj)
        {
            this.Object = obj;
            // Snapshot taken at construction; later changes to the object's world box are not seen
            // by Mesh.
            this.WorldBoundingBox = obj.WorldBoundingBox;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>Adds the occluder's element to its list element.</summary>
        public abstract void AddToXmlDocument(XElement parentElement);
        #endregion // Controller Methods
    }

    /// <summary>
    /// Box occluder: centre, size and rotation about Z of the box object.
    /// </summary>
    public class Box : Model
    {
        /// <summary>Box occluders are seven 16-bit values.</summary>
        public override int DataSize { get { return (14); } }

        public Box(TargetObjectDef obj)
            : base(obj)
        {
        }

        public override void AddToXmlDocument(XElement parentElement)
        {
            BoundingBox3f local = this.Object.LocalBoundingBox;
            Vector3f centre = this.Object.NodeTransform.Translation;
            // An empty local box gives a zero size instead of subtracting the corners of an unset
            // box.
            Vector3f size = local.IsEmpty ? new Vector3f() : local.Max - local.Min;
            Vector3f eulers = this.Object.NodeTransform.ToEulers();
            XElement item = new XElement("Item");
            // Positions and sizes are written in quarter units: 10.3 × 4 = 41.2 rounds to 41.
            // Math.Round rounds halves to even by default, so 0.625 × 4 = 2.5 gives 2.
            Xml.CreateElementWithValueAttribute(item, "iCenterX", (int)System.Math.Round(centre.X * 4.0f));
            Xml.CreateElementWithValueAttribute(item, "iCenterY", (int)System.Math.Round(centre.Y * 4.0f));
            Xml.CreateElementWithValueAttribute(item, "iCenterZ", (int)System.Math.Round(centre.Z * 4.0f));
            Xml.CreateElementWithValueAttribute(item, "iLength", (int)System.Math.Round(size.X * 4.0f));
            Xml.CreateElementWithValueAttribute(item, "iWidth", (int)System.Math.Round(size.Y * 4.0f));
            Xml.CreateElementWithValueAttribute(item, "iHeight", (int)System.Math.Round(size.Z * 4.0f));
            // Only the Z Euler angle is kept, as cosine and sine scaled to the signed 16-bit
            // range. An angle of 0 gives 32767 and 0, and π/2 gives about 0 and 32767. Rotation
            // about X and Y is dropped.
            Xml.CreateElementWithValueAttribute(item, "iCosZ", (int)System.Math.Round(System.Math.Cos(eulers.Z) * 32767.0));
            Xml.CreateElementWithValueAttribute(item, "iSinZ", (int)System.Math.Round(System.Math.Sin(eulers.Z) * 32767.0));
            parentElement.Add(item);
        }
    }

    /// <summary>
    /// Mesh occluder: the object's bounds as a closed mesh of eight vertices and twelve
    /// triangles.
    /// </summary>
    public class Mesh : Model
    {
        /// <summary>
        /// Index triples into the eight vertices in the order AddToXmlDocument writes them, one
        /// byte per index. The 36 entries give twelve triangles and also make up the index part of
        /// DataSize.
        /// </summary>
        private static readonly byte[] TRIANGLES = {
            0, 2, 1, 1, 2, 3,  4, 5, 6, 5, 7, 6,  0, 1, 4, 1, 5, 4,
            2, 6, 3, 3, 6, 7,  0, 4, 2, 2, 4, 6,  1, 3, 5, 3, 7, 5 };

        /// <summary>Vertices are three floats; indices are bytes.</summary>
        public override int DataSize { get { return (8 * 12 + TRIANGLES.Length); } }

        public Mesh(TargetObjectDef obj)
            : base(obj)
        {
        }

        public override void AddToXmlDocument(XElement parentElement)
        {
            // Uses the world axis-aligned bounds captured at construction, so a rotated object is
            // exported as its upright enclosing box.
            BoundingBox3f box = this.WorldBoundingBox;
            XElement item = new XElement("Item");
            Xml.CreateElementWithVectorAttributes(item, "bmin", box.Min);
            Xml.CreateElementWithVectorAttributes(item, "bmax", box.Max);
            Xml.CreateElementWithValueAttribute(item, "dataSize", this.DataSize);
            XElement verts = new XElement("verts");
            verts.SetAttributeValue("content", "float_array");
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            // Vertex i takes the max coordinate on an axis when that axis's bit is set: bit 0 for
            // X, bit 1 for Y, bit 2 for Z. For example, i = 5 (binary 101) gives (Max.X, Min.Y,
            // Max.Z). The triangle indices refer to this order.
            for (int i = 0; i < 8; ++i)
            {
                // Invariant culture keeps a dot as the decimal separator whatever the machine's
                // locale. Values are tab-separated, one vertex per line.
                text.AppendFormat(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\n",
                    (i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y,
                    (i & 4) == 0 ? box.Min.Z : box.Max.Z);
            }
            verts.Add(new XText(text.ToString()));
            item.Add(verts);
            // 8 vertices × 3 floats × 4 bytes = 96, the same vertex byte count used in DataSize.
            Xml.CreateElementWithValueAttribute(item, "numVertsInBytes", 8 * 12);
            Xml.CreateElementWithValueAttribute(item, "numTris", TRIANGLES.Length / 3);
            XElement tris = new XElement("tris");
            tris.SetAttributeValue("content", "char_array");
            // Indices are written in table order, tab-separated.
            tris.Add(new XText(String.Join("\t", TRIANGLES)));
            item.Add(tris);
            parentElement.Add(item);
        }
    }

} // LORVIVIO.SceneXml.MapExport.Occlusion namespace
