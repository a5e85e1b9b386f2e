using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using LORVIVIO.Base.Plugins;

namespace LORVIVIO.Base.Controls
{
    /// <summary>
    /// Control for informing users and debugging the plugin status
    /// </summary>
    public class uiPluginListView : ListView
    {
        #region Properties
        private List<IPlugin> m_Plugins;

        [Browsable(true), Description("List of plugins shown in view.")]
        public List<IPlugin> Plugins
        {
            get { return m_Plugins; }
            set
            {
                m_Plugins = value;
                // Every assignment clears the existing items before adding items for the new list,
                // so each plugin is shown once.
                this.Items.Clear();
                Repopulate();
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public uiPluginListView()
            : base()
        {
            // The field is null at this point, so the Repopulate call triggered here adds nothing.
            this.Plugins = null;
            Initialise();
        }
        #endregion // Constructor(s)

        #region Private Methods
        private void Initialise()
        {
            this.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.View = View.Details;
            this.Columns.Add("Plugin", 80);
            this.Columns.Add("Version", 80);
            this.Columns.Add("Description", 180);
            // Plugins is still null when this runs from the constructor, so no rows are added.
            Repopulate();
        }

        private void Repopulate()
        {
            // No plugin rows are added in the designer, which avoids dereferencing plugins there.
            if (!this.DesignMode && (this.Plugins != null))
            {
                foreach (IPlugin plugin in this.Plugins)
                {
                    this.Items.Add(new uiPluginListViewItem(plugin));
                }
            }
        }
        #endregion // Private Methods
    }

} // End of namespace LORVIVIO.Base.Controls
