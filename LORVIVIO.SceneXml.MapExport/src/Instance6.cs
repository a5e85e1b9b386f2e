using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml.MapExport.Util;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Instance of a scene object in an IPL (version 6) file: one comma-separated line in the
    /// file section of its kind.
    /// </summary>
    public class Instance6 : InstanceBase
    {
        #region Constants
        /// <summary>Link objects name their two nodes by Guid in these parameters.</summary>
        private static readonly String PARAM_NODE_A = "node a";
        private static readonly String PARAM_NODE_B = "node b";
        private static readonly String NULL_NAME = "null";
        #endregion // Constants

        #region Properties
        /// <summary>Placement kind of the object.</summary>
        public ObjectDef.InstanceType InstType { get; private set; }

        /// <summary>Tab indent of the instance line (its depth in the LOD tree).</summary>
        public int Indent { get; set; }

        /// <summary>Index of the instance in its file's inst section.</summary>
        public int Index { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Instance of the object: LOD distance from its attributes (with scene overrides); a
        /// plain instance is not streamed, a reference or HD object under a LOD parent is.
        /// </summary>
        public Instance6(Scene scene, TargetObjectDef obj, IDEReaderBasic reader)
            : base(scene, obj, reader)
        {
            this.InstType = obj.GetInstanceType();
            this.Indent = 0;
            this.Index = -1;
            this.LODDistance = SceneOverrideIntegrator.Instance.GetObjectLODDistance(obj);
            if (ObjectDef.InstanceType.TYPE_INSTANCE == this.InstType)
                this.StreamMode = StreamModeType.NotStreamed;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// inst line: name, flags, position, rotation (x, y, z, w), LOD parent index, block
        /// index, and the LOD distance when asked for.
        /// </summary>
        public String ToIPLInst(String[] blocks, bool withLODDistance)
        {
            List<Object> fields = new List<Object>() { this.Object.GetObjectName(), Flags.GetFlags(this.Object) };
            AddPlacement(fields);
            fields.Add(this.LODParentIndex);
            fields.Add(BlockIndex(blocks));
            if (withLODDistance)
                fields.Add(this.LODDistance);
            return (Join(fields));
        }

        public override String ToIPLInst(String[] blocks)
        {
            return (ToIPLInst(blocks, false));
        }

        /// <summary>
        /// miloinst line: name, MILO flags, position, rotation, LOD parent index, block index.
        /// </summary>
        public String ToIPLMiloInst(String[] blocks)
        {
            List<Object> fields = new List<Object>() { this.Object.GetObjectName(), Flags.GetMiloInstanceFlags(this.Object) };
            AddPlacement(fields);
            fields.Add(this.LODParentIndex);
            fields.Add(BlockIndex(blocks));
            return (Join(fields));
        }

        /// <summary>
        /// blok line: name, owner, exporting user, export time, point count and the four XY
        /// corners of the block's world bounds.
        /// </summary>
        public override String ToIPLBlock()
        {
            BoundingBox3f box = this.Object.WorldBoundingBox;
            String owner = this.Object.GetAttribute(AttrNames.BLOCK_OWNER, AttrDefaults.BLOCK_OWNER);
            List<Object> fields = new List<Object>() { this.Object.Name, owner, this.m_Scene.ExportUser,
                this.m_Scene.ExportTimestamp.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), 4 };
            if (null == box || box.IsEmpty)
                box = new BoundingBox3f(new Vector3f(), new Vector3f());
            fields.AddRange(new Object[] { box.Min.X, box.Min.Y, box.Max.X, box.Min.Y,
                box.Max.X, box.Max.Y, box.Min.X, box.Max.Y });
            return (Join(fields));
        }

        /// <summary>
        /// cars line: position, orientation (rotation about Z), model, the four colours, flags,
        /// alarm and locked chances.
        /// </summary>
        public override String ToIPLCarGen()
        {
            TargetObjectDef o = this.Object;
            Vector3f pos = o.NodeTransform.Translation;
            Vector3f eulers = o.NodeTransform.ToEulers();
            return (Join(new List<Object>() { pos.X, pos.Y, pos.Z, eulers.Z,
                o.GetAttribute(AttrNames.CARGEN_MODEL, AttrDefaults.CARGEN_MODEL),
                o.GetAttribute(AttrNames.CARGEN_COLOUR1, AttrDefaults.CARGEN_COLOUR1),
                o.GetAttribute(AttrNames.CARGEN_COLOUR2, AttrDefaults.CARGEN_COLOUR2),
                o.GetAttribute(AttrNames.CARGEN_COLOUR3, AttrDefaults.CARGEN_COLOUR3),
                o.GetAttribute(AttrNames.CARGEN_COLOUR4, AttrDefaults.CARGEN_COLOUR4),
                Flags.GetCarGenFlags(o),
                o.GetAttribute(AttrNames.CARGEN_ALARM_CHANCE, AttrDefaults.CARGEN_ALARM_CHANCE),
                o.GetAttribute(AttrNames.CARGEN_LOCKED_CHANCE, AttrDefaults.CARGEN_LOCKED_CHANCE) }));
        }

        /// <summary>
        /// 2dfx line: the IDE 2dfx line of the effect.
        /// </summary>
        public override String ToIPL2dfx()
        {
            return (new Definition(this.m_Scene, this.Object).ToIDE2dfx());
        }

        /// <summary>
        /// mlo+ line: name, flags, position, rotation, block index.
        /// </summary>
        public override String ToIPLMiloPlus(String[] blocks)
        {
            List<Object> fields = new List<Object>() { this.Object.GetObjectName(), Flags.GetMiloInstanceFlags(this.Object) };
            AddPlacement(fields);
            fields.Add(BlockIndex(blocks));
            return (Join(fields));
        }

        /// <summary>
        /// vnod line: position, density, special, disabled, street name.
        /// </summary>
        public override String ToIPLVehicleNode()
        {
            TargetObjectDef o = this.Object;
            Vector3f pos = o.NodeTransform.Translation;
            return (Join(new List<Object>() { pos.X, pos.Y, pos.Z,
                o.GetAttribute(AttrNames.VEHNOD_DENSITY, AttrDefaults.VEHNOD_DENSITY),
                o.GetAttribute(AttrNames.VEHNOD_SPECIAL, AttrDefaults.VEHNOD_SPECIAL) ? 1 : 0,
                o.GetAttribute(AttrNames.VEHNOD_DISABLED, AttrDefaults.VEHNOD_DISABLED) ? 1 : 0,
                o.GetAttribute(AttrNames.VEHNOD_STREETNAME, AttrDefaults.VEHNOD_STREETNAME) }));
        }

        /// <summary>
        /// link line: the indices of the two nodes (-1 when unknown), lanes in and out.
        /// </summary>
        public override String ToIPLVehicleLink(List<Guid> nodes)
        {
            TargetObjectDef o = this.Object;
            return (Join(new List<Object>() { NodeIndex(nodes, PARAM_NODE_A), NodeIndex(nodes, PARAM_NODE_B),
                o.GetAttribute(AttrNames.VEHLNK_LANES_IN, AttrDefaults.VEHLNK_LANES_IN),
                o.GetAttribute(AttrNames.VEHLNK_LANES_OUT, AttrDefaults.VEHLNK_LANES_OUT) }));
        }

        /// <summary>
        /// pnod line: position.
        /// </summary>
        public override String ToIPLPatrolNode()
        {
            Vector3f pos = this.Object.NodeTransform.Translation;
            return (Join(new List<Object>() { pos.X, pos.Y, pos.Z }));
        }

        /// <summary>
        /// plnk line: the indices of the two nodes (-1 when unknown).
        /// </summary>
        public override String ToIPLPatrolLink(List<Guid> nodes)
        {
            return (Join(new List<Object>() { NodeIndex(nodes, PARAM_NODE_A), NodeIndex(nodes, PARAM_NODE_B) }));
        }

        /// <summary>
        /// tcyc line: world box min and max, percentage, range, start and end hour, name.
        /// </summary>
        public override String ToIPLTimeCycle()
        {
            TargetObjectDef o = this.Object;
            BoundingBox3f box = o.WorldBoundingBox;
            return (Join(new List<Object>() { box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z,
                o.GetAttribute(AttrNames.TWODFX_TCYC_BOX_PERCENTAGE, AttrDefaults.TWODFX_TCYC_BOX_PERCENTAGE),
                o.GetAttribute(AttrNames.TWODFX_TCYC_BOX_RANGE, AttrDefaults.TWODFX_TCYC_BOX_RANGE),
                o.GetAttribute(AttrNames.TWODFX_TCYC_BOX_START_HOUR, AttrDefaults.TWODFX_TCYC_BOX_START_HOUR),
                o.GetAttribute(AttrNames.TWODFX_TCYC_BOX_END_HOUR, AttrDefaults.TWODFX_TCYC_BOX_END_HOUR),
                o.GetAttribute(AttrNames.TWODFX_TCYC_BOX_IDSTRING, AttrDefaults.TWODFX_TCYC_BOX_IDSTRING) }));
        }
        #endregion // Controller Methods

        #region Private Methods
        private void AddPlacement(List<Object> fields)
        {
            Matrix34f transform = this.Object.NodeTransform;
            Quaternionf rot = new Quaternionf(transform);
            fields.AddRange(new Object[] { transform.Translation.X, transform.Translation.Y,
                transform.Translation.Z, rot.X, rot.Y, rot.Z, rot.W });
        }

        /// <summary>
        /// Index of the block (scene container) the object is in, in the block name list; -1
        /// when it is in none.
        /// </summary>
        private int BlockIndex(String[] blocks)
        {
            if (null == blocks)
                return (-1);
            for (TargetObjectDef parent = this.Object.Parent; null != parent; parent = parent.Parent)
            {
                int index = Array.FindIndex(blocks, b => String.Equals(b, parent.Name, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    return (index);
            }
            return (-1);
        }

        private int NodeIndex(List<Guid> nodes, String parameter)
        {
            String value = this.Object.GetParameter<String>(parameter, null);
            Guid guid;
            if (null == nodes || String.IsNullOrEmpty(value) || !Guid.TryParse(value, out guid))
                return (-1);
            return (nodes.IndexOf(guid));
        }

        private static String Join(IEnumerable<Object> fields)
        {
            return (String.Join(", ", fields.Select(f => (f is float) ?
                ((float)f).ToString("0.######", CultureInfo.InvariantCulture) :
                (null == f ? NULL_NAME : Convert.ToString(f, CultureInfo.InvariantCulture)))));
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
