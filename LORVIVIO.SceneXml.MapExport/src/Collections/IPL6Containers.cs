using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.SceneXml.MapExport.Collections
{
    /// <summary>
    /// Base of the IPL (version 6) containers: the instances of one IPL file.
    /// </summary>
    public abstract class IPL6ContainerBase
    {
    }

    /// <summary>
    /// Streamed IPL: a flat list of instances, car generators and MILO associations.
    /// </summary>
    public class StreamedIPL6Container : IPL6ContainerBase
    {
        #region Properties
        public List<Instance6> Instances { get; private set; }
        public List<Instance6> CarGens { get; private set; }
        public List<Instance6> MiloPlus { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public StreamedIPL6Container()
        {
            this.Instances = new List<Instance6>();
            this.CarGens = new List<Instance6>();
            this.MiloPlus = new List<Instance6>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>Empties every list.</summary>
        public void Clear()
        {
            this.Instances.Clear();
            this.CarGens.Clear();
            this.MiloPlus.Clear();
        }

        /// <summary>The instance of the object, or null.</summary>
        public Instance6 Find(TargetObjectDef obj)
        {
            return (this.Instances.FirstOrDefault(i => i.Object == obj));
        }
        #endregion // Controller Methods
    }

    /// <summary>
    /// Main (non-streamed) IPL: instances as LOD trees (a LOD parent with its children below
    /// it), MILO instances, and the other sections of the file.
    /// </summary>
    public class StaticIPL6Container : IPL6ContainerBase
    {
        #region Properties
        public List<Tree<Instance6>> Instances { get; private set; }
        public List<Tree<Instance6>> MiloInstances { get; private set; }
        public List<Instance6> Blocks { get; private set; }
        public List<Instance6> CarGens { get; private set; }
        public List<Instance6> GarageAreas { get; private set; }
        public List<Instance6> TimeCycles { get; private set; }
        public List<Instance6> Twodfx { get; private set; }
        public List<Instance6> MiloPlus { get; private set; }
        public List<Instance6> VehicleNodes { get; private set; }
        public List<Instance6> VehicleLinks { get; private set; }
        public List<Instance6> PatrolNodes { get; private set; }
        public List<Instance6> PatrolLinks { get; private set; }
        public List<Instance6> SlowZones { get; private set; }

        /// <summary>Container LOD children: container name and child count.</summary>
        public Dictionary<String, int> ContainerLODChildren { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public StaticIPL6Container()
        {
            this.Instances = new List<Tree<Instance6>>();
            this.MiloInstances = new List<Tree<Instance6>>();
            this.Blocks = new List<Instance6>();
            this.CarGens = new List<Instance6>();
            this.GarageAreas = new List<Instance6>();
            this.TimeCycles = new List<Instance6>();
            this.Twodfx = new List<Instance6>();
            this.MiloPlus = new List<Instance6>();
            this.VehicleNodes = new List<Instance6>();
            this.VehicleLinks = new List<Instance6>();
            this.PatrolNodes = new List<Instance6>();
            this.PatrolLinks = new List<Instance6>();
            this.SlowZones = new List<Instance6>();
            this.ContainerLODChildren = new Dictionary<String, int>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// The tree node of the object's instance, in the instance and MILO instance trees, or
        /// null.
        /// </summary>
        public TreeNode<Instance6> FindInstance(TargetObjectDef obj)
        {
            foreach (Tree<Instance6> tree in this.Instances.Concat(this.MiloInstances))
            {
                TreeNode<Instance6> node = tree.Find(inst => inst.Object == obj);
                if (null != node)
                    return (node);
            }
            return (null);
        }
        #endregion // Controller Methods
    }

    /// <summary>
    /// IPL group: a group's static and streamed instances, written to their own files.
    /// </summary>
    public class GroupIPL6Container
    {
        #region Properties
        public String Name { get; private set; }
        public StreamedIPL6Container Static { get; private set; }
        public StreamedIPL6Container Streamed { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public GroupIPL6Container(String name)
        {
            this.Name = name;
            this.Static = new StreamedIPL6Container();
            this.Streamed = new StreamedIPL6Container();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>The object's static or streamed instance in the group, or null.</summary>
        public Instance6 Find(TargetObjectDef obj)
        {
            return (this.Static.Find(obj) ?? this.Streamed.Find(obj));
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport.Collections namespace
