using System.Xml.Serialization;

namespace LORVIVIO.Editor.Controls.Settings.Serialisation
{
    /// <summary>
    /// A setting element of a settings file: a name and its value as text.
    /// </summary>
    public class XmlGroupSetting
    {
        #region Properties
        /// <summary>
        /// Gets or sets the name of the setting.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the setting as text.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.Settings.Serialisation.XmlGroupSetting {Class}
} // LORVIVIO.Editor.Controls.Settings.Serialisation {Namespace}
