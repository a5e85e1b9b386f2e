using System;

namespace LORVIVIO.MapViewer.Overlays
{
    /// <summary>
    /// Thrown when an overlay template lacks an element its overlay needs.
    /// </summary>
    public class OverlayTemplateFormatException : Exception
    {
        #region Constructor
        public OverlayTemplateFormatException(string elementName)
            : base(String.Format("The overlay template has no valid '{0}' element.", elementName))
        {
            this.ElementName = elementName;
        }
        #endregion // Constructor

        #region Properties
        public string ElementName { get; private set; }
        #endregion // Properties
    } // LORVIVIO.MapViewer.Overlays.OverlayTemplateFormatException {Class}
} // LORVIVIO.MapViewer.Overlays {Namespace}
