/*
 * Loads five ordered name lists from an XML document and turns integer indexes into names, as the
 * SpawnPoint XML constructor does for type, group and model set ids. Each list keeps the document
 * order of its Item elements, so index N gives the N-th matching Item's text. Duplicate names are
 * kept. An index outside a list's range gives a fixed default: "UNKNOWN" for type names and "NONE"
 * for the others.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LORVIVIO.Model.Asset
{
    public class SpawnPointLookupTables
    {
        #region Constants
        private const string TypeNameDefaultValue = "UNKNOWN";
        private const string PedModelSetNameDefaultValue = "NONE";
        private const string VehicleSetNameDefaultValue = "NONE";
        private const string GroupNameDefaultValue = "NONE";
        private const string InteriorNameDefaultValue = "NONE";
        /// <summary>
        /// The leading "//" matches LookUps anywhere in the document. Items from several matching
        /// sections are appended in document order.
        /// </summary>
        private const string XmlTypeNamePath = "//LookUps/TypeNames/Item";
        private const string XmlPedNamePath = "//LookUps/PedModelSetNames/Item";
        private const string XmlVehicleNamePath = "//LookUps/VehicleModelSetNames/Item";
        private const string XmlGroupNamePath = "//LookUps/GroupNames/Item";
        private const string XmlInteriorNamePath = "//LookUps/InteriorNames/Item";
        #endregion // Constants

        #region Member Data
        private List<String> typeNames;
        private List<String> pedModelSetNames;
        private List<String> vehicleModelSetNames;
        private List<String> groupNames;
        private List<String> interiorNames;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Each list is filled once, here. An empty document gives empty lists, and then every
        /// lookup returns its default.
        /// </summary>
        public SpawnPointLookupTables(XDocument document)
        {
            this.typeNames = new List<String>();
            this.pedModelSetNames = new List<String>();
            this.vehicleModelSetNames = new List<String>();
            this.groupNames = new List<String>();
            this.interiorNames = new List<String>();

            foreach (XElement elem in document.XPathSelectElements(XmlTypeNamePath))
            {
                if (elem != null)
                {
                    this.typeNames.Add(elem.Value);
                }
            }

            foreach (XElement elem in document.XPathSelectElements(XmlPedNamePath))
            {
                if (elem != null)
                {
                    this.pedModelSetNames.Add(elem.Value);
                }
            }

            foreach (XElement elem in document.XPathSelectElements(XmlVehicleNamePath))
            {
                if (elem != null)
                {
                    this.vehicleModelSetNames.Add(elem.Value);
                }
            }

            foreach (XElement elem in document.XPathSelectElements(XmlGroupNamePath))
            {
                if (elem != null)
                {
                    this.groupNames.Add(elem.Value);
                }
            }

            foreach (XElement elem in document.XPathSelectElements(XmlInteriorNamePath))
            {
                if (elem != null)
                {
                    this.interiorNames.Add(elem.Value);
                }
            }
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Retrieves the type name for a Local Type enum (or integer).
        /// </summary>
        public string GetTypeName(int index)
        {
            // For example, with 3 type names, indexes 0 to 2 return names, while 3 or -1 return
            // "UNKNOWN". With 0 names, Count - 1 is -1, so every index takes the default branch.
            if (index > this.typeNames.Count - 1 || index < 0)
            {
                return TypeNameDefaultValue;
            }

            return this.typeNames[index];
        }

        /// <summary>
        /// Retrieves the ped model set name for a Ped Model Set Id enum (or integer).
        /// </summary>
        public string GetPedModelSetName(int index)
        {
            // Uses the same bounds rule as GetTypeName, with "NONE" as the fallback.
            if (index > this.pedModelSetNames.Count - 1 || index < 0)
            {
                return PedModelSetNameDefaultValue;
            }

            return this.pedModelSetNames[index];
        }

        /// <summary>
        /// Retrieves the group name for a Group enum (or integer).
        /// </summary>
        public string GetGroupName(int index)
        {
            // Uses the same bounds rule, with "NONE" as the fallback for out-of-range group ids.
            if (index > this.groupNames.Count - 1 || index < 0)
            {
                return GroupNameDefaultValue;
            }

            return this.groupNames[index];
        }

        /// <summary>
        /// Retrieves the vehicle model set name for a Vehicle Model Set Id enum (or integer).
        /// </summary>
        public string GetVehicleModelSetName(int index)
        {
            // Uses the same bounds rule as the other lookups, with "NONE" as the fallback.
            if (index > this.vehicleModelSetNames.Count - 1 || index < 0)
            {
                return VehicleSetNameDefaultValue;
            }

            return this.vehicleModelSetNames[index];
        }

        /// <summary>
        /// Interior names follow the same index-to-name rule, with "NONE" as the default.
        /// </summary>
        public string GetInteriorName(int index)
        {
            if (index > this.interiorNames.Count - 1 || index < 0)
            {
                return InteriorNameDefaultValue;
            }

            return this.interiorNames[index];
        }
        #endregion // Methods
    }
}
