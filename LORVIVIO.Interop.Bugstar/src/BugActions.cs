/*
 * Records which next workflow actions the server allows on a bug, as one flag per action. The XML
 * constructor reads these flags from a nextActions root element. The two static helpers fetch that
 * document from a project's Bugs/{id}/NextActions query and pass it to that constructor.
 * CopyActions overwrites every flag, while MergeActions ANDs them, so merging the actions of
 * several bugs leaves only the actions allowed on all of them.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using LORVIVIO.Interop.Bugstar.Organisation;
using BugstarLog = LORVIVIO.Interop.Bugstar.BugstarLog;

namespace LORVIVIO.Interop.Bugstar
{
	/// <summary>
	/// Holds various specific actions that are to be performed
	/// </summary>
	public class BugActions
	{
		#region Properties
		
		public bool CanResolve { get; set; }
		public bool CanWaive { get; set; }
		public bool CanMarkAsDuplicate { get; set; }
		public bool CanMarkAsNotSeen { get; set; }
		public bool CanRequestMoreInfo { get; set; }
		public bool CanClose { get; set; }
		public bool CanMarkAsNotInBuild { get; set; }
		public bool CanReopen { get; set; }
		public bool CanInitiate { get; set; }
		public bool CanPostpone { get; set; }
		public bool CanMarkOnHold { get; set; }
		public bool CanMarkOffHold { get; set; }
		public bool CanAddHoursOrResolve { get; set; }
		public bool CanAddHoursOnly { get; set; }
		#endregion

		/// <summary>
		/// Leaves every flag false. Because MergeActions uses AND, merging into a fresh instance
		/// keeps every flag false, so seed it with CopyActions before merging.
		/// </summary>
		public BugActions()
		{

		}

		/// <summary>
		/// Constructor, from a XML Document.
		/// </summary>
		/// <param name="xmlDoc"></param>
		public BugActions(XDocument xmlDoc)
		{
			// A null document yields an object with every flag false rather than throwing.
			if (xmlDoc == null)
			{
				return;
			}

			// Element on an XDocument only matches the root, so flags are read only when the root
			// element is named nextActions; any other root leaves every flag false.
			XElement defectXmlElem = xmlDoc.Element("nextActions");

			if (defectXmlElem != null)
			{
				CanResolve = GetBoolFromChildElement(defectXmlElem, "resolve");
				CanWaive = GetBoolFromChildElement(defectXmlElem, "waive");
				CanMarkAsDuplicate = GetBoolFromChildElement(defectXmlElem, "markAsDuplicate");
				CanMarkAsNotSeen = GetBoolFromChildElement(defectXmlElem, "markAsNotSeen");
				CanRequestMoreInfo = GetBoolFromChildElement(defectXmlElem, "requestMoreInfo");
				CanClose = GetBoolFromChildElement(defectXmlElem, "close");
				CanMarkAsNotInBuild = GetBoolFromChildElement(defectXmlElem, "notInBuild");
				CanReopen = GetBoolFromChildElement(defectXmlElem, "reopen");
				CanInitiate = GetBoolFromChildElement(defectXmlElem, "initiate");
				CanPostpone = GetBoolFromChildElement(defectXmlElem, "postpone");
				CanMarkOnHold = GetBoolFromChildElement(defectXmlElem, "onHold");
				CanMarkOffHold = GetBoolFromChildElement(defectXmlElem, "offHold");
				CanAddHoursOrResolve = GetBoolFromChildElement(defectXmlElem, "addHoursOrResolve");

				// Derived rather than read: true only when addHoursOrResolve is offered without
				// resolve. For example, addHoursOrResolve true with resolve false gives true, and
				// both true gives false.
				CanAddHoursOnly = CanAddHoursOrResolve && !CanResolve;
			}
		}

		/// <summary>
		/// Returns the next available actions for the bug with the given id.
		/// </summary>
		/// <param name="project"></param>
		/// <param name="id"></param>
		public static BugActions GetAvailableBugById(Project project, uint id)
		{
			// For id 42 the relative query is Bugs/42/NextActions, built on top of the project's
			// query URI.
			var querybuilder = new BugstarQueryBuilder(project.Query)
			{RelativeQuery = $"Bugs/{id}/NextActions"};
			var query = querybuilder.ToQuery();

			try
			{
				// Connection errors and XML errors alike are caught below, logged with the id, and
				// returned as null, so callers must check the result for null.
				return new BugActions(project.Connection.RunQueryWithXmlResult(query));
			}
			catch (Exception ex)
			{
				BugstarLog.Log.ToolException(ex, $"Error getting bug actions from ID {id}.");

				return null;
			}
		}

		/// <summary>
		/// Returns the next available actions for the bug with the given id, awaiting on the rest request.
		/// </summary>
		/// <param name="project"></param>
		/// <param name="id"></param>
		public static async Task<BugActions> GetAvailableBugByIdAsync(Project project, uint id)
		{
			BugstarQueryBuilder queryBuilder = new BugstarQueryBuilder(project.Query)
			{ RelativeQuery = $"Bugs/{id}/NextActions" };
			var query = queryBuilder.ToQuery();

			try
			{
				// Same request as the synchronous version, but awaited; a failure is likewise
				// logged and returned as null.
				return new BugActions(await project.Connection.RunQueryWithXmlResultAsync(query));
			}
			catch (Exception ex)
			{
				BugstarLog.Log.ToolException(ex, $"Error getting bug actions from ID {id}.");

				return null;
			}
		}

		/// <summary>
		/// Copies the actions from the given bugactions to this object.
		/// </summary>
		/// <param name="otherActions"></param>
		public void CopyActions(BugActions otherActions)
		{
			// Every flag, including the derived CanAddHoursOnly, is copied as is without being
			// recomputed; otherActions must not be null.
			CanResolve = otherActions.CanResolve;
			CanWaive = otherActions.CanWaive;
			CanMarkAsDuplicate = otherActions.CanMarkAsDuplicate;
			CanMarkAsNotSeen = otherActions.CanMarkAsNotSeen;
			CanRequestMoreInfo = otherActions.CanRequestMoreInfo;
			CanClose = otherActions.CanClose;
			CanMarkAsNotInBuild = otherActions.CanMarkAsNotInBuild;
			CanReopen = otherActions.CanReopen;
			CanInitiate = otherActions.CanInitiate;
			CanPostpone = otherActions.CanPostpone;
			CanMarkOnHold = otherActions.CanMarkOnHold;
			CanMarkOffHold = otherActions.CanMarkOffHold;
			CanAddHoursOrResolve = otherActions.CanAddHoursOrResolve;
			CanAddHoursOnly = otherActions.CanAddHoursOnly;
		}

		/// <summary>
		/// Merges the actions from the other bug action object with this one.
		/// </summary>
		/// <param name="otherActions"></param>
		public void MergeActions(BugActions otherActions)
		{
			// Each pair is ANDed, so an action stays allowed only if both objects allow it; true
			// with false gives false.
			CanResolve = CanResolve && otherActions.CanResolve;
			CanWaive = CanWaive && otherActions.CanWaive;
			CanMarkAsDuplicate = CanMarkAsDuplicate && otherActions.CanMarkAsDuplicate;
			CanMarkAsNotSeen = CanMarkAsNotSeen && otherActions.CanMarkAsNotSeen;
			CanRequestMoreInfo = CanRequestMoreInfo && otherActions.CanRequestMoreInfo;
			CanClose = CanClose && otherActions.CanClose;
			CanMarkAsNotInBuild = CanMarkAsNotInBuild && otherActions.CanMarkAsNotInBuild;
			CanReopen = CanReopen && otherActions.CanReopen;
			CanInitiate = CanInitiate && otherActions.CanInitiate;
			CanPostpone = CanPostpone && otherActions.CanPostpone;
			CanMarkOnHold = CanMarkOnHold && otherActions.CanMarkOnHold;
			CanMarkOffHold = CanMarkOffHold && otherActions.CanMarkOffHold;
			CanAddHoursOrResolve = CanAddHoursOrResolve && otherActions.CanAddHoursOrResolve;
			// Merged directly, not recomputed from the merged CanAddHoursOrResolve and CanResolve.
			CanAddHoursOnly = CanAddHoursOnly && otherActions.CanAddHoursOnly;
		}

		private bool GetBoolFromChildElement(XElement parent, String elementName, bool defaultValue = false)
		{
			// TryParse writes false to the out value when the text is missing or is not true or
			// false (case-insensitive), so any absent or malformed child element reads as false.
			bool.TryParse(parent?.Element(elementName)?.Value, out defaultValue);
			return defaultValue;
		}
	}
}
