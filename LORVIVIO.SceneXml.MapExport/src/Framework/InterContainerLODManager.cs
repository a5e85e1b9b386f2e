using System;
using LORVIVIO.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
	/// <summary>
	/// Self initialising singleton class that intialises and manages
	/// the inter container (intra conatiner-fragment) LOD objects.
	/// </summary>
	public partial class InterContainerLODManager
	{
		/// <summary>
		/// Get's / intialises the singleton instance.
		/// </summary>
		public static InterContainerLODManager Instance
		{
			get
			{
				// The instance is created lazily on first access. Initialise must still be called
				// before any lookup uses the scene collection or content tree helper.
				if (instance_ == null)
				{
					instance_ = new InterContainerLODManager();
				}
				return instance_;
			}
		}
		private static InterContainerLODManager instance_;

		/// <summary>
		/// Private constructor to support singleton pattern.
		/// </summary>
		private InterContainerLODManager()
		{
		}

		/// <summary>
		/// Initialise the instance data with a scene collection.
		/// </summary>
		public void Initialise(SceneCollection sceneCollection, LORVIVIO.Pipeline.Content.ContentTreeHelper contentTreeHelper)
		{
			// Both references replace any earlier ones, so the last Initialise call decides the
			// context for every later lookup.
			sceneCollection_ = sceneCollection;
			contentTreeHelper_ = contentTreeHelper;
		}

		/// <summary>
		/// Get the number of child LOD objects the specified SLOD2 object has.
		/// </summary>
		/// <param name="slod2ObjectDef">Specified SLOD2 object.</param>
		/// <returns>Number of child LOD objects the specifid SLOD2 object has.</returns>
		public int GetSLOD2ObjectChildCount(TargetObjectDef slod2ObjectDef)
		{
			// The result is the length of the child array, so 0 means no SLOD1 objects point at
			// this SLOD2.
			return GetSLOD2ObjectLODChildren(slod2ObjectDef).Length;
		}

		#region Private Methods
        /// <summary>
        /// Returns all sceneXml nodes corresponding to exportzip nodes for district map containers in
        /// which the specified sceneXml file is an intermediate asset (meaning that the map container
        /// may contain objects that reference objects within the specified sceneXml file).
        /// </summary>
        private IEnumerable<LORVIVIO.Pipeline.Core.IContentNode> GetDistrictMapContainerSceneXmlNodes(
            LORVIVIO.Configuration.IBranch branch, string sceneXmlFilename)
        {
            // The chain goes from the scene XML file to its export zip, then to the combine output
            // built from that zip. The combine's full input set gives the sibling map containers
            // that share that output.
            LORVIVIO.Pipeline.Core.IContentNode sceneXmlNode = this.contentTreeHelper_.CreateFile(sceneXmlFilename);
            LORVIVIO.Pipeline.Core.IContentNode exportZip = this.contentTreeHelper_.GetExportZipNodeFromSceneXmlNode(sceneXmlNode);
            LORVIVIO.Pipeline.Core.IContentNode combine = this.contentTreeHelper_.GetCombineOutputForNodes(new LORVIVIO.Pipeline.Core.IContentNode[] { exportZip });

            System.Collections.Generic.HashSet<LORVIVIO.Pipeline.Core.IContentNode> allMapNodes = this.contentTreeHelper_.GetAllInputsForNode(combine);
            LORVIVIO.Pipeline.Core.IContentNode[] mapContainers = allMapNodes.Where(node => this.contentTreeHelper_.ExportNodeIsMapContainer(node)).ToArray();
            
            List<LORVIVIO.Pipeline.Core.IContentNode> mapContainerSceneXmlNodes = new List<LORVIVIO.Pipeline.Core.IContentNode>();
            mapContainerSceneXmlNodes.AddRange(this.contentTreeHelper_.GetSceneXmlNodesFromExportZipNodes(mapContainers));

            // If this is a dlc branch we must also check against the equivalent map containers in the core
            // (they might also be referencing this scene).
            if (branch.Project.IsDLC)
            {
                LORVIVIO.Configuration.IBranch parentBranch = branch.Project.Config.CoreProject.Branches[branch.Name];
                // The core path is made by swapping the branch export root in a lower-cased copy
                // of the path, so the returned path is all lower case.
                string parentSceneXmlFilename = sceneXmlFilename.ToLower().Replace(branch.Export.ToLower(), parentBranch.Export.ToLower());
                
                IEnumerable<LORVIVIO.Pipeline.Core.IContentNode> parentMapContainerSceneXmlNodes =
                    GetDistrictMapContainerSceneXmlNodes(parentBranch, parentSceneXmlFilename);

                // Core containers are merged by name, ignoring case. Where a DLC container and a
                // core container share a name, the DLC one is kept.
                List<string> foundNames = mapContainerSceneXmlNodes.Select(n => n.Name).ToList();
                foreach (LORVIVIO.Pipeline.Core.IContentNode parentNode in parentMapContainerSceneXmlNodes)
                {
                    if (!foundNames.Contains(parentNode.Name, StringComparer.OrdinalIgnoreCase))
                    {
                        mapContainerSceneXmlNodes.Add(parentNode);
                    }
                }
            }

            return mapContainerSceneXmlNodes;
        }

        /// <summary>
        /// Returns all sceneXml nodes corresponding to exportzip nodes for district LOD map containers in
        /// which the specified sceneXml file is an intermediate asset (meaning that the LOD container may
        /// contain objects that reference objects within the specifie d sceneXml file).
        /// </summary>
        private IEnumerable<LORVIVIO.Pipeline.Core.IContentNode> GetDistrictLODMapContainerSceneXmlNodes(
            LORVIVIO.Configuration.IBranch branch, string sceneXmlFilename)
        {
            LORVIVIO.Pipeline.Core.IContentNode sceneXmlNode = this.contentTreeHelper_.CreateFile(sceneXmlFilename);
            LORVIVIO.Pipeline.Core.IContentNode exportZip = this.contentTreeHelper_.GetExportZipNodeFromSceneXmlNode(sceneXmlNode);
            LORVIVIO.Pipeline.Core.IContentNode combine = this.contentTreeHelper_.GetCombineOutputForNodes(new LORVIVIO.Pipeline.Core.IContentNode[] { exportZip });

            System.Collections.Generic.HashSet<LORVIVIO.Pipeline.Core.IContentNode> allMapNodes = this.contentTreeHelper_.GetAllInputsForNode(combine);
            // The same content-tree walk as for map containers, but it keeps LOD containers
            // instead.
            IEnumerable<LORVIVIO.Pipeline.Core.IContentNode> lodContainers = allMapNodes.Where(node => this.contentTreeHelper_.ExportNodeIsLODContainer(node));

            List<LORVIVIO.Pipeline.Core.IContentNode> lodContainerSceneXmlNodes = new List<LORVIVIO.Pipeline.Core.IContentNode>();
            lodContainerSceneXmlNodes.AddRange(this.contentTreeHelper_.GetSceneXmlNodesFromExportZipNodes(lodContainers));

            // If this is a dlc branch we must also check against the equivalent map containers in the core
            // (they might also be referencing this scene).
            if (branch.Project.IsDLC)
            {
                List<LORVIVIO.Pipeline.Core.IContentNode> dlcReferencedLODContainers = lodContainerSceneXmlNodes;
                // ToList materialises the core equivalents before they are appended, so the list
                // is not enumerated while it is being changed.
                var coreReferencedLODContainers = 
                    dlcReferencedLODContainers.Select(node => this.contentTreeHelper_.GetCoreBranchEquivalent(branch, node)).ToList();
                
                // Add in any extra lod containers from the core; duplicates are removed below.
                if (coreReferencedLODContainers.Any())
                {
                    lodContainerSceneXmlNodes.AddRange(coreReferencedLODContainers);
                }
            }

            // Distinct relies on node equality to drop DLC and core entries that resolve to the
            // same node.
            return lodContainerSceneXmlNodes.Distinct();
        }
		
		/// <summary>
		/// Collects into the caller's collection, so results from several scenes can build up in
		/// one list.
		/// </summary>
		private static void GetSLOD2ObjectLODChildrenFromScene(TargetObjectDef slod2ObjectDef, Scene childContainerScene, ICollection<TargetObjectDef> lodChildren)
		{
			foreach (TargetObjectDef objectDef in childContainerScene.Objects)
			{
				GetSLOD2ObjectLODChildrenRecursive(slod2ObjectDef, objectDef, lodChildren);
			}
		}

		private static void GetSLOD2ObjectLODChildrenRecursive(TargetObjectDef slod2ObjectDef, TargetObjectDef childContainerObjectDef, ICollection<TargetObjectDef> lodChildren)
		{
			// Containers are only walked through. Only leaf objects are tested as candidates.
			if (childContainerObjectDef.IsContainer())
			{
				foreach (TargetObjectDef childObjectDef in childContainerObjectDef.Children)
				{
					GetSLOD2ObjectLODChildrenRecursive(slod2ObjectDef, childObjectDef, lodChildren);
				}
			}
			else if (childContainerObjectDef.IsObject())
			{
				// A match needs an SLOD1 object whose LOD parent is a container LOD reference
				// whose RefName equals the SLOD2 name, ignoring case.
				if (childContainerObjectDef.LODLevel == ObjectDef.LodLevel.SLOD1 &&
					childContainerObjectDef.LOD.Parent != null && childContainerObjectDef.LOD.Parent.IsContainerLODRefObject() &&
					String.Compare(childContainerObjectDef.LOD.Parent.RefName, slod2ObjectDef.Name, true) == 0)
				{
					lodChildren.Add(childContainerObjectDef);
				}
			}
		}

		private static int GetObjectIMAPIndexFromScene(string objectName, Scene scene, string iplGroupName)
		{
			// Returns -1 when the object is not in that IPL group's ordered list.
			int index = -1;

			List<TargetObjectDef> imapObjects = GetObjectsFromSceneInIMAPOrder(scene, iplGroupName);
			for (int i = 0; i < imapObjects.Count; ++i)
			{
				// Names are compared ignoring case, and the first match in the sorted order wins.
				if (String.Compare(objectName, imapObjects[i].Name, true) == 0)
				{
					return i;
				}
			}

			return index;
		}

		private static List<TargetObjectDef> GetObjectsFromSceneInIMAPOrder(Scene scene, string iplGroupName)
		{
			List<TargetObjectDef> imapObjects = new List<TargetObjectDef>();

			foreach (TargetObjectDef objectDef in scene.Objects)
			{
				GetObjectsFromSceneRecursive(objectDef, imapObjects, iplGroupName);
			}

			// Sort the list so the order is consistent with that generated in IPLData.
			imapObjects.Sort(CompareObjectDefsOnLODData);

			return imapObjects;
		}

		private static void GetObjectsFromSceneRecursive(TargetObjectDef objectDef, ICollection<TargetObjectDef> imapObjects, string iplGroupName)
		{
			if (objectDef.IsContainer())
			{
				foreach (TargetObjectDef childObjectDef in objectDef.Children)
				{
					GetObjectsFromSceneRecursive(childObjectDef, imapObjects, iplGroupName);
				}
			}
			else if (objectDef.IsObject() && !objectDef.DontExportIPL() && !objectDef.HasShadowMeshLink())
			{
				// An object with no IPL group attribute reads as an empty group, so it matches
				// only an empty iplGroupName.
				string ipl = objectDef.GetAttribute<string>(AttrNames.OBJ_IPL_GROUP, String.Empty);
				if (String.Equals(iplGroupName, ipl, StringComparison.OrdinalIgnoreCase))
				{
					imapObjects.Add(objectDef);
				}
			}
		}

		/// <summary>
		/// Given two map objects, compares them on LOD information (parenting / levels).
		/// </summary>
		/// <remarks>
		/// In IPLData.cs we sort the map objects into LOD order... thus all parents are first.
		/// (there are no orphanHDs, as we create them).
		/// </remarks>
		/// <param name="lhs">LHS map object.</param>
		/// <param name="rhs">RHS map object.</param>
		private static int CompareObjectDefsOnLODData(TargetObjectDef lhs, TargetObjectDef rhs)
		{
			// Direct LOD parent and child links are checked first. The level comparison applies
			// only to objects with no such link.
			if (TargetObjectDef.IsLODParentOf(lhs, rhs))
			{
				return 1;
			}
			else if (TargetObjectDef.IsLODChildOf(lhs, rhs))
			{
				return -1;
			}

			// With no direct link, the higher numeric LOD level sorts earlier. For example, levels
			// 3 and 1 give -1, so 3 comes first.
			int lhsLod = (int)lhs.LODLevel;
			int rhsLod = (int)rhs.LODLevel;

			if (lhsLod > rhsLod)
			{
				return -1;
			}
			else if (lhsLod < rhsLod)
			{
				return 1;
			}
			return 0;
		}

		private static TargetObjectDef GetObjectDefFromScene(string refName, Scene scene)
		{
			// Depth-first search that returns the first object whose name matches, ignoring case,
			// or null if none does.
			foreach (TargetObjectDef objectDef in scene.Objects)
			{
				TargetObjectDef foundObjectDef = GetObjectDefFromSceneRecursive(refName, objectDef);
				if (foundObjectDef != null)
				{
					return foundObjectDef;
				}
			}

			return null;
		}
		
		private static TargetObjectDef GetObjectDefFromSceneRecursive(string refName, TargetObjectDef objectDef)
		{
			// Containers are never returned, even when their own name matches.
			if (objectDef.IsContainer())
			{
				foreach (TargetObjectDef childObjectDef in objectDef.Children)
				{
					TargetObjectDef foundObjectDef = GetObjectDefFromSceneRecursive(refName, childObjectDef);
					if (foundObjectDef != null)
					{
						return foundObjectDef;
					}
				}
			}
			else if (objectDef.IsObject())
			{
				if (String.Compare(refName, objectDef.Name, true) == 0)
				{
					return objectDef;
				}
			}

			return null;
		}


		#endregion

        private SceneCollection sceneCollection_;
        private LORVIVIO.Pipeline.Content.ContentTreeHelper contentTreeHelper_;
	}

} // LORVIVIO.SceneXml.MapExport.Framework namespace
