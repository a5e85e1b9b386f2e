using System;
using System.Linq;
using System.Xml;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Common;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar.Search
{
	/// <summary>
	/// This class represents a Report that we have access to on the Bugstar web service.
	/// </summary>
	public class Report : BugstarObject
	{
		#region Properties
		/// <summary>
		/// Bugstar REST query for this report.
		/// </summary>
        public override IRestQuery Query
        {
            get
            {
                // Gives "<user query>/Reports/<id>".
                return new BugstarQueryBuilder(User.Query)
                {
                    RelativeQuery = String.Format("{0}/{1}",
                        Commands.BugstarReports,
                        this.Id)
                }.ToQuery();
            }
        }

		/// <summary>
		/// Gets the user this report belongs to
		/// </summary>
		public User User
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets the report name
		/// </summary>
		public string Name
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets the report description
		/// </summary>
		public string Description
		{
			get;
			protected set;
		}

		/// <summary>
        /// Gets the report sub type. This dictates how the report stylesheet will be applied to the data
		/// </summary>
		public ReportSubType SubType
		{
			get;
			protected set;
		}
		
		/// <summary>
		/// Stream associated with report's data.
		/// </summary>
		public System.IO.Stream DataStream
		{
			// Runs a new query on every read. The caller owns the returned stream and must dispose
			// it.
			get { return Connection.RunQuery(this.Query); }
		}

		/// <summary>
		/// Stream associated with report's stylesheet.
		/// </summary>
        public System.IO.Stream StylesheetStream
        {
            get 
            {
                // Resolves to "<report query>/Stylesheet". As with DataStream, each read is a new
                // request whose stream the caller disposes.
                BugstarQueryBuilder bqb = new BugstarQueryBuilder(Query);
                bqb.RelativeQuery = Commands.BugstarStylesheet;
                return Connection.RunQuery(bqb.ToQuery()); 
            }
        }
		#endregion // Properties

		#region Constructor(s)
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="user"></param>
		public Report(User user)
			: base(user.Connection)
		{
			this.User = user;
		}

		/// <summary>
		/// Constructor; from a report XML element.
		/// </summary>
		public Report(User user, System.Xml.Linq.XElement xmlElement)
			: this(user)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(xmlElement.ToString());
			this.Deserialise(xmlDoc.DocumentElement);
		}
		#endregion // Constructor(s)

		#region Methods
		public override void Deserialise(XmlNode node)
		{
			// Parse the basic properties via the base class
			base.Deserialise(node);

            XmlNode nameNode = node.SelectSingleNode("name");
            if (null != nameNode)
            {
                Name = nameNode.InnerText;
            }

			XmlNode descriptionNode = node.SelectSingleNode("description");
			if (null != descriptionNode)
			{
				Description = descriptionNode.InnerText;
			}

			XmlNode subTypeNode = node.SelectSingleNode("subType");
			// With no subType node the text stays "Unknown" and falls to the default case.
			String subType = "Unknown";
			if (null != subTypeNode)
			{
				subType = subTypeNode.InnerText;
			}
			switch (subType)
			{
				case "report":
					this.SubType = ReportSubType.Report;
					break;
				case "screen":
					this.SubType = ReportSubType.Screen;
					break;
				case "notification":
					this.SubType = ReportSubType.Notification;
					break;
				case "flashReport":
					this.SubType = ReportSubType.FlashReport;
					break;
				// Unlike Graph, an unrecognised value does not throw.
				default:
					this.SubType = ReportSubType.Unknown;
					break;
			}
		}
		#endregion // Methods

        #region Static methods
		/// <summary>
		/// Gets report using a id and user
		/// </summary>
		/// <param name="user">User that the report is related to</param>
		/// <param name="id">Report id</param>
		/// <returns></returns>
		public static Report GetReportById(User user, uint id)
        {
            // Fetches the user's whole report list to find one id. Returns null when none matches.
            System.Collections.Generic.List<Report> matchingReports = user.Reports.ToList();
            return matchingReports.Find(item => item.Id == id);
        }
	#endregion // Static methods
	}
}
