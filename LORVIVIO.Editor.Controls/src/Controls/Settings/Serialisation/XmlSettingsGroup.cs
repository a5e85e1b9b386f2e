using System.Xml.Serialization;

namespace LORVIVIO.Editor.Controls.Settings.Serialisation
{
    /// <summary>
    /// A group element of a settings file: the settings stored under one group id.
    /// </summary>
    public class XmlSettingsGroup
    {
        #region Properties
        /// <summary>
        /// Gets or sets the group id, a GUID in text form.
        /// </summary>
        [XmlAttribute("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the settings of the group.
        /// </summary>
        [XmlElement("Setting")]
        public XmlGroupSetting[] GroupSettings { get; set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Names the group by its id, for error messages.
        /// </summary>
        /// <returns>
        /// The group's description.
        /// </returns>
        public override string ToString()
        {
            return "Group " + this.Id;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Settings.Serialisation.XmlSettingsGroup {Class}
} // LORVIVIO.Editor.Controls.Settings.Serialisation {Namespace}
