/*
 * Builds a vehicle road graph from a scene. Every object flagged as a vehicle node becomes a
 * VehicleNode keyed by its guid, with its values taken from the object's attribute table or from
 * defaults. Every vehicle link object becomes a VehicleNodeLink between two node guids. All nodes
 * must be loaded before MarryLinks runs, because it resolves each link's guids to node objects
 * through the dictionary. Nodes and Links return the live collections themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Map3
{

    public class VehiclePath : LORVIVIO.Model.Common.AssetBase
    {
        #region Fields

        /// <summary>
        /// Keyed by scene object guid, so a duplicate guid makes the Add in the constructor throw.
        /// </summary>
        Dictionary<Guid, VehicleNode> nodes;
        List<VehicleNodeLink> links;

        #endregion

        #region Constructor

        public VehiclePath(Scene scene, bool dontUseForNavigation)
        {
            nodes = new Dictionary<Guid, VehicleNode>();
            links = new List<VehicleNodeLink>();

            foreach (TargetObjectDef obj in scene.Objects.Where(obj => obj.IsVehicleNode()))
            {
                VehicleNode node = new VehicleNode();
                node.Position = obj.NodeTransform.Translation;
                node.StreetName = GetAttribute(obj, AttrNames.VEHNOD_STREETNAME, AttrDefaults.VEHNOD_STREETNAME);
                node.Density = GetNumeric(obj, AttrNames.VEHNOD_DENSITY, AttrDefaults.VEHNOD_DENSITY);
                node.LanesIn = GetNumeric(obj, AttrNames.VEHLNK_LANES_IN, AttrDefaults.VEHLNK_LANES_IN);
                node.LanesOut = GetNumeric(obj, AttrNames.VEHLNK_LANES_OUT, AttrDefaults.VEHLNK_LANES_OUT);
                // The default here is a boolean turned into 0 or 1, so a missing attribute gives
                // None or ParallelParking. A stored integer is cast to the enum as is, so 2 gives
                // PerpendicularParking.
                node.SpecialUse = (VehicleNodeSpecialUse)GetNumeric(obj, AttrNames.VEHNOD_SPECIAL, AttrDefaults.VEHNOD_SPECIAL ? 1 : 0);
                node.IsDisabled = GetBoolean(obj, AttrNames.VEHNOD_DISABLED, AttrDefaults.VEHNOD_DISABLED);

                node.Guid = obj.Guid;
                nodes.Add(obj.Guid, node);
            }

            foreach (TargetObjectDef linkObj in scene.Objects.Where(obj => obj.IsVehicleLink()))
            {
                VehicleNodeLink link = new VehicleNodeLink();

                // Only the first two reference guids are read, and a link with fewer than two
                // throws on indexing.
                link.Node1 = linkObj.GenericReferenceGuids[0];
                link.Node2 = linkObj.GenericReferenceGuids[1];

                link.IsShortCut = GetBoolean(linkObj, AttrNames.VEHLNK_SHORTCUT, AttrDefaults.VEHLNK_SHORTCUT);

                // The no-navigation flag is checked only when dontUseForNavigation is true, and a
                // flagged link is then skipped entirely. Otherwise the flag is ignored.
                if (dontUseForNavigation)
                {
                    bool noNavigate = GetBoolean(linkObj, AttrNames.VEHLNK_NONAVIGATION, AttrDefaults.VEHLNK_NONAVIGATION);
                    if (noNavigate) continue;
                }

                links.Add(link);
            }

            // Must run after both loops; a link naming a guid with no loaded node throws
            // KeyNotFoundException.
            MarryLinks();
        }

        // The guids of the nodes we loaded are in Node1 and Node2 when we really want references to the node objects
        void MarryLinks()
        {
            for (int objIdx = 0; objIdx < links.Count; objIdx++)
            {
                links[objIdx].FirstNode = nodes[links[objIdx].Node1];
                links[objIdx].SecondNode = nodes[links[objIdx].Node2];
            }
        }

        #endregion

        #region Properties

        public Dictionary<Guid, VehicleNode> Nodes
        {
            get { return nodes; }
        }
        public List<VehicleNodeLink> Links
        {
            get { return links; }
        }

        #endregion

        #region Private functions

        string GetAttribute(TargetObjectDef objectDef, string attrName, string defaultValue)
        {
            if (!objectDef.Attributes.ContainsKey(attrName))
            {
                return defaultValue;
            }

            return objectDef.Attributes[attrName].ToString();
        }

        /// <summary>
        /// The default applies only when the key is absent; a present but non-integer value makes
        /// int.Parse throw.
        /// </summary>
        int GetNumeric(TargetObjectDef objectDef, string attrName, int defaultValue)
        {
            if (!objectDef.Attributes.ContainsKey(attrName))
            {
                return defaultValue;
            }

            return int.Parse(objectDef.Attributes[attrName].ToString());
        }

        bool GetBoolean(TargetObjectDef objectDef, string attrName, bool defaultValue)
        {
            if (!objectDef.Attributes.ContainsKey(attrName))
            {
                return defaultValue;
            }

            // bool.Parse accepts only "True" or "False", ignoring case and surrounding whitespace,
            // and throws on anything else such as "1".
            return bool.Parse(objectDef.Attributes[attrName].ToString());
        }

        #endregion

    } // VehiclePath

    /// <summary>
    /// Values count up from zero in declaration order and match the integers cast in the
    /// constructor, so reordering members changes what stored numbers mean.
    /// </summary>
    public enum VehicleNodeSpecialUse
    {
        None,
        ParallelParking,
        PerpendicularParking,
        DropoffGoods,
        DriveThrough,
        DriveThroughWindow,
        DropoffGoodsUnload,
        HidingNode,
        SmallworkVehicles,
        PetrolStation,
        PedCrossing,
        DropoffPassengers,
        DropOffPassengersUnload,
        OpenSpace,
        PedAssistedMovement,
        TrafficLight,
        GiveWay,
        ForceJunction,
    };

} // LORVIVIO.Model.Map3 namespace
