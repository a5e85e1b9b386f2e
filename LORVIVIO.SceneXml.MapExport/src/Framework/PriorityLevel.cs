using System;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// Static class containing entity definition priority level constants and conversion routines.
    /// </summary>
    internal static class PriorityLevel
    {
        /// <summary>
        /// Gets the priority level of a specified map entity.
        /// </summary>
        /// <param name="entity">Map entity.</param>
        /// <returns>An fwEntityDef_ePriorityLevel value.</returns>
        internal static fwEntityDef_ePriorityLevel Get(Entity entity)
        {
            // Objects with no priority default to required.
            fwEntityDef_ePriorityLevel priority = fwEntityDef_ePriorityLevel.PRI_REQUIRED;
            if (entity.Object.HasPriority())
            {
                // The stored priority is cast as-is, with no range check. An out-of-range number
                // passes through here and is caught only in AsXml.
                priority = (fwEntityDef_ePriorityLevel)entity.Object.GetPriority();
            }
            
            return (priority);
        }

        /// <summary>
        /// Converts an fwEntityDef_ePriorityLevel enum value to an XElement instance.
        /// </summary>
        /// <param name="priority">Entity priority level.</param>
        /// <returns>An XElement instance containing the priorityLevel.</returns>
        internal static XElement AsXml(this fwEntityDef_ePriorityLevel priority)
        {
            XElement priorityNode = null;
            // Names are spelled out per member, so the XML text does not depend on the enum member
            // names.
            switch (priority)
            {
                case fwEntityDef_ePriorityLevel.PRI_REQUIRED:
                    priorityNode = Xml.CreateElementWithText(null, 
                        "priorityLevel", "PRI_REQUIRED");
                    break;
                case fwEntityDef_ePriorityLevel.PRI_OPTIONAL_HIGH:
                    priorityNode = Xml.CreateElementWithText(null, 
                        "priorityLevel", "PRI_OPTIONAL_HIGH");
                    break;
                case fwEntityDef_ePriorityLevel.PRI_OPTIONAL_MEDIUM:
                    priorityNode = Xml.CreateElementWithText(null, 
                        "priorityLevel", "PRI_OPTIONAL_MEDIUM");
                    break;
                case fwEntityDef_ePriorityLevel.PRI_OPTIONAL_LOW:
                    priorityNode = Xml.CreateElementWithText(null, 
                        "priorityLevel", "PRI_OPTIONAL_LOW");
                    break;
                // An unknown priority is logged as an error, and the method returns null. Callers
                // must handle a null element.
                default:
                    Log.Log__ErrorCtx("Invalid priority flag {0} on object.", 
                        priority.ToString("d"));
                    break;
            }

            return (priorityNode);
        }
    }
} // LORVIVIO.SceneXml.MapExport.Framework namespace
