/*
 * Describes one export of a DCC source file: the files to convert, the edited source textures, the
 * target platforms, when it ran, how long it took and its state. It is a data contract and can
 * also be written to and read from XML by hand. Serialise writes one child element per property.
 * Deserialise reads the same element names back and returns false after logging on any failure.
 * The element names in the two methods must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Platform;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Pipeline.Automation.Common.Export
{
	[DataContract]
	public class ExportProcess
	{
		#region Properties
		
		/// <summary>
		/// Original DCC source file
		/// </summary>
		[DataMember]
		public string DCCSourceFilename { get; set; }

		/// <summary>
		/// Files that need converting.
		/// </summary>
		[DataMember]
		public IEnumerable<string> ExportFiles { get; set; }

		/// <summary>
		/// SourceFiles associated with DCCSourceFilename
		/// </summary>
		[DataMember]
		public IEnumerable<string> EditedSourceTextures { get; set; }

		/// <summary>
		/// Platforms to export.
		/// </summary>
		[DataMember]
		public IEnumerable<LORVIVIO.Platform.Platform> ExportPlatforms { get; set; }

		private DateTime m_dtExportAt;
		/// <summary>
		/// Time of export
		/// </summary>
		[DataMember]
		public DateTime ExportAt
		{
			get { return m_dtExportAt; }
			set { m_dtExportAt = value; }
		}

		private TimeSpan m_tsExportTime;

		/// <summary>Duration of export
		/// </summary>
		[DataMember]
		public TimeSpan ExportTime
		{
			get { return m_tsExportTime; }
			set { m_tsExportTime = value; }
		}

		[DataMember]
		public ExportState ExportState { get; set; }
		#endregion // Properties

		#region Constructor(s)
		public ExportProcess()
		{
		}

		public ExportProcess(string dccSourceFilename, IEnumerable<string> exportFiles, IEnumerable<string> sourceTextures, IEnumerable<LORVIVIO.Platform.Platform> exportPlatforms)
		{
			DCCSourceFilename = dccSourceFilename;
			// The inputs are copied into new lists, so later changes to the caller's sequences are
			// not seen; a null argument throws here.
			ExportFiles = new List<string>(exportFiles);
			// Both start at their default values: DateTime.MinValue, and a zero duration.
			ExportAt = new DateTime();
			ExportTime = new TimeSpan();
			ExportState = ExportState.Unknown;

			EditedSourceTextures = new List<string>(sourceTextures);
			ExportPlatforms = new List<LORVIVIO.Platform.Platform>(exportPlatforms);
		}
		#endregion // Constructor(s)

		#region Methods
		/// <summary>
		/// Serialise information to an XML element
		/// </summary>
		public virtual XElement Serialise()
		{
			// A null ExportPlatforms yields an empty element; the other two collections must be
			// non-null or Select throws.
			XElement xmlElem = new XElement("ExportProcess",
				new XElement("DCCSourceFilename", DCCSourceFilename),
				new XElement("EditedSourceTextures", EditedSourceTextures.Select(t => new XElement("Texture", t))),
				new XElement("ExportFiles", ExportFiles.Select(f => new XElement("File", f))),
				ExportPlatforms != null ? new XElement("ExportPlatforms", ExportPlatforms.Select(p => new XElement("Platform", p))) : new XElement("ExportPlatforms"),
				new XElement("ExportAt", ExportAt),
				new XElement("ExportTime", ExportTime),
				new XElement("ExportState", ExportState));
			return (xmlElem);
		}

		/// <summary>
		/// Deserialise information from an XML element
		/// </summary>
		/// <param name="xmlExportProcessElem"></param>
		public virtual bool Deserialise(XElement xmlExportProcessElem)
		{
			bool result = true;

			try
			{
				DCCSourceFilename = xmlExportProcessElem.XPathSelectElement("DCCSourceFilename").Value;
				// Enum.Parse expects member names, which is what Serialise writes, since XElement
				// turns enum content into text with ToString.
				ExportState = (ExportState)Enum.Parse(typeof(ExportState), xmlExportProcessElem.XPathSelectElement("ExportState").Value);
				
				var files = from xmlFileElem in xmlExportProcessElem.XPathSelectElements("ExportFiles/File")
							select (xmlFileElem.Value);
				ExportFiles = new List<string>(files).ToArray();

				var platforms = from xmlPlatformElem in xmlExportProcessElem.XPathSelectElements("ExportPlatforms/Platform")
								select ((LORVIVIO.Platform.Platform)Enum.Parse(typeof(LORVIVIO.Platform.Platform), xmlPlatformElem.Value));
				ExportPlatforms = platforms.ToArray();

				var textures = from xmlFileElem in xmlExportProcessElem.XPathSelectElements("EditedSourceTextures/Texture")
							   select (xmlFileElem.Value);
				EditedSourceTextures = new List<string>(textures).ToArray();

				ExportAt = DateTime.MinValue;
				// TryParse writes straight into the backing field; unparsable text leaves
				// DateTime.MinValue there rather than failing the whole read.
				DateTime.TryParse(xmlExportProcessElem.XPathSelectElement("ExportAt").Value, out m_dtExportAt);

				ExportTime = TimeSpan.MinValue;
				// Serialise stores a TimeSpan as an XML duration, so 90 seconds is written as
				// PT1M30S, and this explicit cast parses it back.
				ExportTime = (TimeSpan)xmlExportProcessElem.XPathSelectElement("ExportTime");
			}
			catch (Exception ex)
			{
				// Any missing element or unparsable value ends up here; properties assigned before
				// the failure keep their new values.
				Log.Log__Exception(ex, "Error deserialising Export Process.");
				result = false;
			}
			return (result);
		}
		#endregion // Methods
	} // ExportProcess
} // LORVIVIO.Pipeline.Automation.Common.Export
