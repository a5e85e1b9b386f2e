using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar.Dependencies
{
    /// <summary>
    /// Represents the information required to update a bug dependency when using bugstars rest API.
    /// </summary>
    public class DependencyUpdate
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DependencyUpdate"/> class.
        /// </summary>
        public DependencyUpdate()
        {
            // Both lists start empty so Serialize can loop over them; setting either to null makes
            // Serialize throw.
            this.Blockers = new List<Bug>();
            this.Dependents = new List<Bug>();
        }

        /// <summary>
        /// Gets or sets the bugs that are blocking the main bug.
        /// </summary>
        public List<Bug> Blockers { get; set; }

        /// <summary>
        /// Gets or sets the id of the bug being updated.
        /// </summary>
        public UInt32 Uid { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        public String Comment { get; set; }

        /// <summary>
        /// Gets or sets the dependency blockage type.
        /// </summary>
        public DependencyBlockageType DependencyBlockageType { get; set; }

        /// <summary>
        /// Gets or sets the dependency closed state.
        /// </summary>
        public DependencyClosedState DependencyClosedState { get; set; }

        /// <summary>
        /// Gets or sets the type of the dependency.
        /// </summary>
        public DependencyType DependencyType { get; set; }

        /// <summary>
        /// Gets or sets the bugs that the main bug is blocking.
        /// </summary>
        public List<Bug> Dependents { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether if an email notification for the dependency update should be sent.
        /// </summary>
        public bool EmailNotification { get; set; }

        /// <summary>
        /// Translates this class into an xml string for use with bugstars update dependency api.
        /// </summary>
        /// <returns> An xml string of the update dependency object. </returns>
        public String Serialize()
        {
            XElement dependentsXML = new XElement("dependents");
            foreach (Bug dependent in this.Dependents)
            {
                // Only each bug's Id is written; other bug fields are ignored.
                dependentsXML.Add(new XElement("id", dependent.Id));
            }

            XElement blockersXML = new XElement("blockers");
            foreach (Bug blocker in this.Blockers)
            {
                blockersXML.Add(new XElement("id", blocker.Id));
            }

            // Elements are written in a fixed order: uid, dependents, blockers, the three type
            // codes, comment, doNotEmail. doNotEmail is the inverse of EmailNotification,
            // lower-cased to "true" or "false" because bool.ToString gives "True" or "False". A
            // null Comment gives an empty comment element.
            XElement updateDependencyXML = new XElement("UpdateDependency",
                new XElement("uid", this.Uid),
                dependentsXML,
                blockersXML,
                new XElement("dependencyType", this.DependencyType.ToBugString()),
                new XElement("dependencyClosedState", this.DependencyClosedState.ToBugString()),
                new XElement("dependencyBlockageType", this.DependencyBlockageType.ToBugString()),
                new XElement("comment", this.Comment),
                new XElement("doNotEmail", (!this.EmailNotification).ToString().ToLower()));

            return updateDependencyXML.ToString();
        }
    }

    /// <summary>
    /// Static class containing logic for the enums that are used for the dependency update.
    /// These are extention methods on the class and invoked like object.toBugString().
    /// </summary>
    public static class UpdateDependencyUtil
    {
        /// <summary>
        /// Converts the current dependency blockage type to a string suitable for a update dependency bugstar rest call.
        /// </summary>
        /// <param name="dependency">The dependency blockage type.</param>
        /// <returns>A string suitable for updating bugstar using its rest api.</returns>
        public static String ToBugString(this DependencyBlockageType dependency)
        {
            // A value not listed here maps to an empty string, so its element is written empty.
            switch (dependency)
            {
                case DependencyBlockageType.Default:
                    return "Default";
                case DependencyBlockageType.Pipeline:
                    return "Pipeline";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Converts the current dependency closed state to a string suitable for a update dependency bugstar rest call.
        /// </summary>
        /// <param name="dependency">The dependency closed state.</param>
        /// <returns>A string suitable for updating bugstar using its rest api.</returns>
        public static String ToBugString(this DependencyClosedState dependency)
        {
            // A value not listed here maps to an empty string, so its element is written empty.
            switch (dependency)
            {
                case DependencyClosedState.Default:
                    return "Default";
                case DependencyClosedState.ClosedFixed:
                    return "CLOSED_FIXED";
                case DependencyClosedState.TestToVerify:
                    return "TEST_TO_VERIFY";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Converts the current dependency type to a string suitable for a update dependency bugstar rest call.
        /// </summary>
        /// <param name="dependency">The dependency type.</param>
        /// <returns>A string suitable for updating bugstar using its rest api.</returns>
        public static String ToBugString(this DependencyType dependency)
        {
            // A value not listed here maps to an empty string, so its element is written empty.
            switch (dependency)
            {
                case DependencyType.FinishFinish:
                    return "FINISHFINISH";
                case DependencyType.FinishStart:
                    return "FINISHSTART";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Converts the update dependency action to a string usable with the rest api.
        /// </summary>
        /// <param name="action">The update dependency action.</param>
        /// <returns>A string used with the update dependency rest api.</returns>
        public static String ToBugString(this UpdateDependencyAction action)
        {
            // An unlisted action returns null, not an empty string as the other converters do.
            switch (action)
            {
                case UpdateDependencyAction.AddDependents:
                    return "addDependents";
                case UpdateDependencyAction.RemoveDependents:
                    return "removeDependents";
                case UpdateDependencyAction.AddBlockers:
                    return "addBlockers";
                case UpdateDependencyAction.RemoveBlockers:
                    return "removeBlockers";
                default:
                    return null;
            }
        }
    }
}
