/*
 * Groups overlays under a name together with an arbitrary container object; both constructors
 * create a fresh, empty observable collection, and the second one fills it from a supplied
 * sequence.
 */
using System.Collections.Generic;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D
{
    /// <summary>
    /// Represent a group of overlays
    /// </summary>
    public class ViewportOverlayGroup
    {
        #region Members
        /// <summary>
        /// Held as object with no type check, so any value, including null, is accepted.
        /// </summary>
        private object m_container;
        private LORVIVIO.Base.Collections.ObservableCollection<ViewportOverlay> m_overlays;
        private string m_name;
        #endregion // Members

        #region Properties
        public object Container
        {
            get { return m_container; }
            set { m_container = value; }
        }

        /// <summary>
        /// Settable, so callers may replace the whole collection; a replacement value is not
        /// checked for null.
        /// </summary>
        public LORVIVIO.Base.Collections.ObservableCollection<ViewportOverlay> Overlays
        {
            get { return m_overlays; }
            set { m_overlays = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        #endregion // Properties

        #region Constructor

        public ViewportOverlayGroup(string name, object container)
        {
            Name = name;
            Overlays = new LORVIVIO.Base.Collections.ObservableCollection<ViewportOverlay>();
            Container = container;
        }

        /// <summary>
        /// Overlays are added in enumeration order, with duplicates kept; an empty sequence leaves
        /// the group empty.
        /// </summary>
        public ViewportOverlayGroup(string name, IEnumerable<ViewportOverlay> overlayList, object container)
        {
            Name = name;
            Overlays = new LORVIVIO.Base.Collections.ObservableCollection<ViewportOverlay>();
            Container = container;
            // The adds sit between BeginUpdate and EndUpdate on the collection, so they form one
            // bracketed update rather than separate ones.
            Overlays.BeginUpdate();
            foreach (ViewportOverlay overlay in overlayList)
            {
                Overlays.Add(overlay);
            }
            Overlays.EndUpdate();
        }

        #endregion // Constructor
    }
} // LORVIVIO.Base.Windows.Controls.WpfViewport2D
