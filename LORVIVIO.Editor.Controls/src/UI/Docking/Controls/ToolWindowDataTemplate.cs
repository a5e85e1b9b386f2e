using System;
using System.Windows;
using System.Windows.Data;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents a data template that also provides the bindings used to set up the
    /// tool windows generated for its items.
    /// </summary>
    public class ToolWindowDataTemplate : DataTemplate
    {
        #region Fields
        private BindingBase _iconBinding;

        private BindingBase _idBinding;

        private BindingBase _isHiddenBinding;

        /// <summary>
        /// Tracks whether TitleTemplate was assigned at all, so that explicitly assigning null
        /// still overrides the tool window's own template.
        /// </summary>
        private bool _isTitleTemplateSet;

        private BindingBase _titleBinding;

        private DataTemplate _titleTemplate;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindowDataTemplate"/> class.
        /// </summary>
        public ToolWindowDataTemplate()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the binding object that binds to the tool window icon
        /// property.
        /// </summary>
        public BindingBase Icon
        {
            get { return this._iconBinding; }
            set
            {
                // Every setter checks this first, because a template must not change once WPF has
                // sealed it on first use.
                this.CheckSealed();
                this._iconBinding = value;
            }
        }

        /// <summary>
        /// Gets or sets the binding object that binds to the tool window
        /// identification property.
        /// </summary>
        public BindingBase Id
        {
            get { return this._idBinding; }
            set
            {
                this.CheckSealed();
                this._idBinding = value;
            }
        }

        /// <summary>
        /// Gets or sets the binding object that binds to the tool window
        /// is hidden property.
        /// </summary>
        public BindingBase IsHidden
        {
            get { return this._isHiddenBinding; }
            set
            {
                this.CheckSealed();
                this._isHiddenBinding = value;
            }
        }

        /// <summary>
        /// Gets or sets the binding object that binds to the tool window title property.
        /// </summary>
        public BindingBase Title
        {
            get { return this._titleBinding; }
            set
            {
                this.CheckSealed();
                this._titleBinding = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> object that will be used when
        /// loading the title container content for tool windows.
        /// </summary>
        public DataTemplate TitleTemplate
        {
            get { return this._titleTemplate; }
            set
            {
                this.CheckSealed();
                this._titleTemplate = value;
                this._isTitleTemplateSet = true;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Setups the specified tool window using all the settings provided by this
        /// data template.
        /// </summary>
        /// <param name="toolWindow">
        /// The tool window to setup.
        /// </param>
        internal void SetupToolWindow(RsToolWindow toolWindow)
        {
            // Only bindings that were supplied are applied, so unset ones leave the tool window's
            // own values in place.
            if (this.Icon != null)
            {
                toolWindow.Bind(RsDockingView.IconProperty, this.Icon);
            }

            if (this.Id != null)
            {
                toolWindow.Bind(RsToolWindow.IdProperty, this.Id);
            }

            if (this.IsHidden != null)
            {
                toolWindow.Bind(RsToolWindow.IsHiddenProperty, this.IsHidden);
            }

            if (this.Title != null)
            {
                toolWindow.Bind(RsDockingView.TitleProperty, this.Title);
            }

            if (this.TitleTemplate != null && this.Title != null)
            {
                toolWindow.Bind(RsDockingView.TitleProperty, this.Title);
            }

            // This test uses the set flag rather than a null check, so an explicitly null template
            // clears the tool window's template.
            if (this._isTitleTemplateSet)
            {
                toolWindow.TitleTemplate = this.TitleTemplate;
            }
        }

        /// <summary>
        /// Throws an exception if this template has been sealed.
        /// </summary>
        private void CheckSealed()
        {
            if (this.IsSealed)
            {
                // Thrown without a message whenever any setter runs after sealing.
                throw new InvalidOperationException();
            }
        }
        #endregion
    }
}
