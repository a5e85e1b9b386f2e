using System.ComponentModel;
using LORVIVIO.Metadata.Model;
using System.Xml;
using System.Collections.Generic;

namespace LORVIVIO.Metadata.Parser
{
	/// <summary>
	/// Describes one member of a parsed structure definition. Category and Description attributes
	/// group and label properties in the property grid, and Browsable(false) hides FriendlyTypeName
	/// and FriendlyUIName from it. Through IXmlLineInfo a member can report where in its source XML
	/// it was read. Postprocess runs only after the whole definition set has loaded, so
	/// cross-definition work belongs there, not in construction. Its lookup is passed by ref, so an
	/// implementation may replace the dictionary, and callers should use it afterwards rather than
	/// a copy taken earlier.
	/// </summary>
	public interface IMember :
		IXmlLineInfo
	{
		#region Properties
		/// <summary>
		/// Flag to indicate whether this is a submember. This value is set internally
		/// and no exposure is necessary at the time of this writing. Seemed hackish
		/// to be hiding it in an attribute.
		/// </summary>
		bool IsSubMember { get; set; }

		/// <summary>
		/// Reference to the definition's dictionary that this member was construsted
		/// with. This value is set internally.
		/// </summary>
		StructureDictionary Dictionary { get; }

		/// <summary>
		/// Reference to the source file of this structure definition.
		/// </summary>
		[CategoryAttribute("Common")]
		[DescriptionAttribute("Source filename for this structure definition.")]
		string Filename { get; }

		/// <summary>
		/// Reference to the parent structure definition of this member. This value is
		/// set internally.
		/// </summary>
		[DescriptionAttribute("Member definition field.")]
		[CategoryAttribute("Common")]
		Structure ParentStructure { get; }

		/// <summary>
		/// Name field.
		/// </summary>
		[DescriptionAttribute("Member name field.")]
		[CategoryAttribute("Common")]
		string Name { get; set; }

		/// <summary>
		/// Description field.
		/// </summary>
		[CategoryAttribute("Common")]
		[DescriptionAttribute("Member description field.")]
		string Description { get; set; }

		/// <summary>
		/// If true PARSER.InitObject() will not modify the member.
		/// </summary>
		[DescriptionAttribute("If true PARSER.InitObject() will not modify the member.")]
		[CategoryAttribute("Common")]
		bool NoInit { get; set; }

		/// <summary>
		/// If true does not create widgets for this member.
		/// </summary>
		[DescriptionAttribute("If true does not create widgets for this member.")]
		[CategoryAttribute("Common")]
		bool HideWidgets { get; set; }

		/// <summary>
		/// Which runtime-visitors will not be able to see this member.
		/// </summary>
		[DescriptionAttribute("Which runtime-visitors will not be able to see this member.")]
		[CategoryAttribute("Common")]
		string[] HideFrom { get; set; }

		/// <summary>
		/// Callback function when widget is modified.
		/// </summary>
		[DescriptionAttribute("Callback function when widget is modified.")]
		[CategoryAttribute("Events")]
		string WidgetChangedCallback { get; set; }

		/// <summary>
		/// Type of the object that this member represents.
		/// </summary>
		[BrowsableAttribute(false)]
		string FriendlyTypeName { get; }

		/// <summary>
		/// Friendly name used for displaying.
		/// </summary>
		[BrowsableAttribute(false)]
		string FriendlyUIName { get; }

		/// <summary>
		/// Value indicating whether the member can be edited live.
		/// </summary>
		[CategoryAttribute("Common")]
		[DescriptionAttribute("Value indicating whether the member can be edited live.")]
		bool CanLiveEdit { get; }
		#endregion // Properties

		#region Member Methods

		void Reset();

		/// <summary>
		/// Method that gets called by the parser after the entire definition set
		/// has been loaded to do any type specific postprocessing.
		/// </summary>
		void Postprocess(StructureDictionary defDict, ref Dictionary<int, object> lookup);

		/// <summary>
		/// Determines whether this item can be instanced. 
		/// </summary>
		/// <returns></returns>
		bool CanBeInstanced();
		#endregion // Member Methods
	}
}
