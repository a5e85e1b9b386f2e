using System;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Data
{
	/// <summary>
	/// Declared on IModel, so every tunable can be handled wherever editor models are expected.
	/// </summary>
	public interface ITunable : IModel
	{
		/// <summary>
		/// Reference to the instantiated metadata file that defines this tunable.
		/// </summary>
		IMember Definition { get; }

		String ToXmlString();

		String Name { get; }

		/// <summary>
		/// The direct parent of the tunable, Does not check all the way through
		/// the tree
		/// </summary>
		IModel ParentModel { get; }

		bool CanInheritParent { get; }

		/// <summary>
		/// Nullable, so inheritance has a third state besides true and false; SetInheritParent
		/// takes the same values.
		/// </summary>
		bool? InheritParent { get; set; }

		void SetInheritParent(bool? newValue);

		void SetTunableValue(ITunable sourceTunable);

		bool HasSameValue(ITunable tunable);
		
		void SerialiseWithoutChildren(System.Xml.XmlWriter writer);
	} // ITunable
}
