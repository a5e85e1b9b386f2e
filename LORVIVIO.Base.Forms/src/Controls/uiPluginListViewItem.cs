/*
 * Builds one list row for a plugin, showing its name as the row text with version and description
 * as sub-items, and keeps the plugin reference on the row.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using LORVIVIO.Base.Plugins;

namespace LORVIVIO.Base.Controls
{
    class uiPluginListViewItem : ListViewItem
    {
        #region Properties
        private IPlugin m_Plugin;
        public IPlugin Plugin
        {
            get { return m_Plugin; }
            private set { m_Plugin = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <param name="plugin"></param>
        public uiPluginListViewItem(IPlugin plugin)
            : base()
        {
            // The plugin must be non-null, since its name, version and description are read right
            // away.
            this.Plugin = plugin;
            this.Text = this.Plugin.Name;
            // Sub-items are added in order Version then Description, to match the columns after
            // Plugin.
            this.SubItems.Add(new ListViewItem.ListViewSubItem(this, this.Plugin.Version.ToString()));
            this.SubItems.Add(new ListViewItem.ListViewSubItem(this, this.Plugin.Description));
        }

        /// <param name="text"></param>
        /// <param name="plugin"></param>
        public uiPluginListViewItem(String text, IPlugin plugin)
            : base(text)
        {
            // This overload adds no sub-items, so only the first column shows text.
            this.Plugin = plugin;
        }
        #endregion // Constructor(s)

    }

} // End of namespace LORVIVIO.Base.Controls
