using System.Xml.Serialization;

namespace LORVIVIO.Editor.Controls.Settings.Serialisation
{
    /// <summary>
    /// The root element of a settings file: the groups of settings it holds.
    /// </summary>
    [XmlRoot("Settings")]
    public class XmlSettings
    {
        #region Properties
        /// <summary>
        /// Gets or sets the groups of settings; null when the file holds none.
        /// </summary>
        [XmlElement("Group")]
        public XmlSettingsGroup[] Groups { get; set; }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.Settings.Serialisation.XmlSettings {Class}
} // LORVIVIO.Editor.Controls.Settings.Serialisation {Namespace}
