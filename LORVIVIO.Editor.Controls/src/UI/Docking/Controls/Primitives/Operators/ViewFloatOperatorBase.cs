using System.Windows;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives.Operators
{
    /// <summary>
    /// Represents an operator that defines the basic behaviour when a view group
    /// or view item is dragged off the docking control and floats free.
    /// </summary>
    internal abstract class ViewFloatOperatorBase : ScopedViewOperator
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewFloatOperatorBase"/> class.
        /// </summary>
        /// <param name="manager">
        /// The manager that contains the view group being moved.
        /// </param>
        protected ViewFloatOperatorBase(RsDockingManager manager)
            : base(manager)
        {
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Method that contains the actual code of the operator.
        /// </summary>
        protected override void ExecuteOverride()
        {
            // When floating is refused nothing happens, and no window or target is created.
            if (!this.CanFloat())
            {
                return;
            }

            // The window is fetched before the target is built, although the abstract member docs
            // say the opposite; bookmark-based lookups rely on the bookmark still being in place
            // at this point.
            RsDockingFloatingWindow window = this.GetOrCreateWindow();
            RsViewGroupControl target = this.GetFloatingTarget();
            // A reused window keeps its existing content; only a new, empty window gets the
            // target.
            if (window.Content == null)
            {
                window.Content = target;
            }

            this.ShowWindow(window, target);
        }

        /// <summary>
        /// Determines whether the given item or group can float.
        /// </summary>
        /// <returns>
        /// True if the item or group can float; false if it can't.
        /// </returns>
        protected abstract bool CanFloat();

        /// <summary>
        /// Gets the group control that represents the group control that should be placed
        /// into the window.
        /// </summary>
        /// <returns>
        /// The group control that was created.
        /// </returns>
        protected abstract RsViewGroupControl GetFloatingTarget();

        /// <summary>
        /// Gets the window for this operator where it should perform its operations.
        /// This method will be called after <see cref="GetFloatingTarget"/>.
        /// </summary>
        /// <param name="newWindow">
        /// A value indicating whether the window returned was created new or was re-used.
        /// </param>
        /// <returns>
        /// The window for where this operator should perform its operations.
        /// </returns>
        protected abstract RsDockingFloatingWindow GetFloatingWindow(out bool newWindow);

        /// <summary>
        /// Performs any window customizations that are required once the window is shown.
        /// </summary>
        /// <param name="window">
        /// The newly created window that this operator created.
        /// </param>
        /// <param name="target">
        /// The target that was used to construct the window with.
        /// </param>
        protected virtual void OnWindowShown(
            RsDockingFloatingWindow window,
            RsViewGroupControl target)
        {
        }

        /// <summary>
        /// Gets the window for this operator where it should perform its operations. This
        /// method will be called after <see cref="GetFloatingTarget"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "Safety is guaranteed through the called method.")]
        private RsDockingFloatingWindow GetOrCreateWindow()
        {
            RsDockingFloatingWindow window = this.GetFloatingWindow(out bool newWindow);

            // Resources and bindings are attached only to new windows, so a reused window is not
            // bound twice.
            if (newWindow)
            {
                // The manager's resources are merged in so that a floating window, outside the
                // manager's tree, still resolves the same styles.
                window.Resources.MergedDictionaries.Add(this.Manager.Resources);
                BindingExtensions.Bind(
                    FrameworkElement.DataContextProperty,
                    window,
                    this.Manager);
                BindingExtensions.Bind(
                    UIEnvironment.ActualThemeProperty,
                    window,
                    this.Manager);
                BindingExtensions.Bind(
                    RsDockingManager.HideToolWindowIconsProperty,
                    window,
                    this.Manager);
            }

            return window;
        }

        /// <summary>
        /// Shows the window that has been created.
        /// </summary>
        /// <param name="window">
        /// The window to show.
        /// </param>
        /// <param name="target">
        /// The target that was used to construct the window with.
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "Parameter safety is checked in the calling method.")]
        private void ShowWindow(RsDockingFloatingWindow window, RsViewGroupControl target)
        {
            window.Show();
            // Activation follows Show, so the target is in a visible window when it is activated.
            Activator.Activate(this.Manager, target);
            this.OnWindowShown(window, target);
        }
        #endregion // Methods
    }
}
