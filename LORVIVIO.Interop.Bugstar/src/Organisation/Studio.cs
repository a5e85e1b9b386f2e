/*
 * Represents a Bugstar studio built from an XML element returned by the connection's REST service.
 * The constructor passes the element to Deserialise, which sets Id and Name from its attributes.
 * The Query property then rebuilds the "Studios/{id}" query from the loaded Id. The two static
 * methods run a query through a connection and wrap each returned element in a Studio. They log
 * any exception instead of rethrowing it, so callers get null or a shorter array on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;

namespace LORVIVIO.Interop.Bugstar.Organisation
{
    public class Studio : BugstarObject
    {
        #region Constants
        private const string LogCtx = "Bugstar:Studio";
        #endregion // Constants

        #region Constructor(s)
        public Studio(BugstarConnection connection, XElement xmlElement)
            : base(connection)
        {
            // Deserialise runs after the base constructor; an exception for a missing attribute
            // propagates out of this constructor to the caller.
            Deserialise(xmlElement);
        }
        #endregion // Constructor(s)

        #region Properties
        public String Name { get; protected set; }
        #endregion // Properties

        #region BugstarObject Methods
        public override IRestQuery Query
        {
            get
            {
                // Built fresh on each get, so the query always reflects the current Id.
                BugstarQueryBuilder bqb = new BugstarQueryBuilder(this.Connection.RESTService);
                bqb.RelativeQuery =
                    String.Format("{0}/{1}",
                        "Studios", Id);

                return (bqb.ToQuery());
            }
        }
        #endregion // BugstarObject Methods

        #region Static Methods
        /// <summary>
        /// Get a single studio from its integer id.
        /// </summary>
        public static Studio GetStudioById(BugstarConnection connection, uint id)
        {
            Studio studio = null;
            try
            {
                BugstarQueryBuilder bqb = new BugstarQueryBuilder(connection.RESTService);
                bqb.RelativeQuery = String.Format("{0}/{1}",
                    "Studios", id);

                XDocument xmlDoc = connection.RunQueryWithXmlResult(bqb.ToQuery());
                // Only the document's root element is checked, so a root with any other name
                // leaves studio null without logging anything.
                XElement xmlStudio = xmlDoc.Element("studio");
                if (null != xmlStudio)
                {
                    studio = new Studio(connection, xmlStudio);
                }
            }
            catch (Exception ex)
            {
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting information for studio '{0}'.", id);
            }

            // This is null either when the query failed or when the response had no root "studio"
            // element.
            return (studio);
        }

        /// <summary>
        /// Return an array of studios from Bugstar.
        /// </summary>
        public static Studio[] GetStudios(BugstarConnection connection)
        {
            List<Studio> studios = new List<Studio>();
            try
            {
                BugstarQueryBuilder bqb = new BugstarQueryBuilder(connection.RESTService);
                bqb.RelativeQuery = "Studios";
                BugstarQuery query = bqb.ToQuery();
                XDocument xmlDoc = connection.RunQueryWithXmlResult(query);
                // This selects elements named "studios" nested under a root "studios" element;
                // each match is treated as one studio.
                IEnumerable<XElement> xmlStudios = xmlDoc.XPathSelectElements("studios/studios");
                foreach (XElement xmlStudio in xmlStudios)
                {
                    Studio studio = new Studio(connection, xmlStudio);
                    studios.Add(studio);
                }
            }
            catch (Exception ex)
            {
                // Studios built before the exception stay in the list and are still returned.
                BugstarConnection.Log.ToolExceptionCtx(LogCtx, ex,
                    "Unhandled exception while getting the studio list.");
            }
            return (studios.ToArray());
        }
        #endregion // Static Methods

        #region Private Methods
        protected override void Deserialise(XElement node)
        {
            XAttribute idAttr = node.Attribute("id");
            if (null != idAttr)
            {
                uint id = 0;
                // If the id attribute is present but not a valid uint, such as "-1", Id keeps its
                // prior value and no exception is thrown.
                if (UInt32.TryParse(idAttr.Value, out id))
                    this.Id = id;
            }
            else
            {
                throw (new System.Runtime.Serialization.SerializationException(
                    "'id' attribute missing for studio."));
            }

            XAttribute nameAttr = node.Attribute("name");
            if (null == nameAttr)
            {
                // This is checked after Id is set, so the message carries the parsed id; an empty
                // name attribute passes.
                throw (new ArgumentException(String.Format(
                    "Name attribute missing for project (id: {0}).", this.Id)));
            }
            this.Name = nameAttr.Value;
        }
        #endregion // Private Methods
    }
}
