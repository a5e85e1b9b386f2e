/*
 * Provides the types for checking LOD hierarchies that span map sections.
 * LodHierarchyAcrossSections sorts branches, each a root entity with its child entities, into
 * SLOD3 and SLOD2 lists by the root's LOD level. ISingleLodHierarchyTest implementations inspect
 * such a hierarchy and append LodHierarchyFailure records. LodHierarchyDistanceTest checks that
 * each SLOD2 root's LOD distance is at least that of each of its children.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Base.Tasks;

namespace LORVIVIO.Model.Report.Reports.Map
{
    internal interface ISingleLodHierarchyTest
    {
        /// <summary>
        /// Implementations append failures to the list passed in; the shown implementation only
        /// adds to it and never replaces it through the ref.
        /// </summary>
        void TestHierarchy(LodHierarchyAcrossSections hierarchy, ref IList<ILodHierarchyFailure> failures);
    } // LodHierarchyTest interface

    internal class LodHierarchyDistanceTest : ISingleLodHierarchyTest
    {
        public void TestHierarchy(LodHierarchyAcrossSections hierarchy, ref IList<ILodHierarchyFailure> failures)
        {
            // Slod2 to Slod1
            foreach (LodBranch slod2Branch in hierarchy.SLOD2Branches)
            {
                float slod2Distance = slod2Branch.RootEntity.LodDistance;
                foreach (IEntity slod1Entity in slod2Branch.ChildEntities)
                {
                    // The comparison is strict, so equal distances pass. Example: a 500 m root
                    // with a 600 m child yields two failures. One is logged against the root in
                    // LodSection, and one against the child in its parent section, or null when
                    // that parent is not a map section.
                    if (slod2Distance < slod1Entity.LodDistance)
                    {
                        failures.Add(new LodHierarchyFailure(hierarchy.LodSection, slod2Branch.RootEntity,
                            String.Format("Lod distance for {0}({1}m) is smaller than its child {2}({3}m)",
                            slod2Branch.RootEntity.Name, slod2Distance, slod1Entity.Name, slod1Entity.LodDistance)));
                        failures.Add(new LodHierarchyFailure(slod1Entity.Parent as IMapSection, slod1Entity,
                            String.Format("Lod distance for {0}({1}m) is greater than its parent {2}({3}m)",
                            slod1Entity.Name, slod1Entity.LodDistance, slod2Branch.RootEntity.Name, 
                            slod2Distance)));
                    }
                }
            }
        } // TestHierarchy 
    }

    internal class LodHierarchyFailure : ILodHierarchyFailure
    {
        #region Properties
        public String ErrorMessage
        {
            get;
            set;
        }

        public IMapSection Section
        {
            get;
            set;
        }

        public IEntity Entity
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="LodHierarchyFailure"/> class.
        /// </summary>
        public LodHierarchyFailure(IMapSection section, IEntity entity, String msg)
        {
            Section = section;
            Entity = entity;
            ErrorMessage = msg;
        }
        #endregion // Constructor(s)
    } // LodHierarchyFailure class

    internal class LodBranch
    {
        public IEntity RootEntity
        {
            get;
            set;
        }

        public IList<IEntity> ChildEntities
        {
            get;
            set;
        }

        /// <summary>
        /// Stores the given children list reference, so later changes to that list show through the
        /// branch.
        /// </summary>
        public LodBranch(IEntity root, IList<IEntity> children)
        {
            RootEntity = root;
            ChildEntities = children;
        }
    } // LodBranch class

    internal class LodHierarchyAcrossSections
    {
        public IMapSection LodSection { get; set; }

        public IList<IMapSection> ContainerSections { get; set; }

        public IList<LodBranch> SLOD3Branches { get; set; }

        public IList<LodBranch> SLOD2Branches { get; set; }

        /// <summary>
        /// LodSection and ContainerSections stay null until the caller sets them.
        /// </summary>
        public LodHierarchyAcrossSections()
        {
            SLOD3Branches = new List<LodBranch>();
            SLOD2Branches = new List<LodBranch>();
        } // Constructor

        public void AddBranch(IEntity root, IList<IEntity> children)
        {
            // Roots at any LOD level other than SLOD3 or SLOD2 are dropped without recording a
            // branch.
            if (root.LodLevel == LodLevel.SLOD3)
            {
                SLOD3Branches.Add(new LodBranch(root, children));
            }
            else if (root.LodLevel == LodLevel.SLOD2)
            {
                SLOD2Branches.Add(new LodBranch(root, children));
            }
        } // AddBranch
    } // LodHierarchyAcrossSections class
} // LORVIVIO.Model.Report.Reports.Map
