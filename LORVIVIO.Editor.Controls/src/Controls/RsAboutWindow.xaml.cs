using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a window that hosts an about box.
    /// </summary>
    public partial class RsAboutWindow : RsWindow, INonClientArea
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="RsAboutWindow"/> class.
        /// </summary>
        /// <param name="assembly">
        /// The assembly the about box represents.
        /// </param>
        /// <param name="config">
        /// The configuration used to display specific settings.
        /// </param>
        public RsAboutWindow(Assembly assembly, IConfig config)
        {
            InitializeComponent();

            // Bindings with BindsDirectlyToSource and no path pass the object itself as the value,
            // so the about box's change callbacks fire with these arguments.
            this.SetBinding(RsAboutBox.AssemblyProperty, assembly);
            // A null config is allowed and makes the about box show its default project and
            // branch.
            this.SetBinding(RsAboutBox.ConfigProperty, config);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsAboutWindow"/> class.
        /// </summary>
        /// <param name="assembly">
        /// The assembly the about box represents.
        /// </param>
        [Obsolete("This constructor is obsolete, use the constructor with IConfig.")]
        public RsAboutWindow(Assembly assembly)
            : this(assembly, null)
        {
        }

        /// <summary>
        /// Binds an about box property straight to a fixed object rather than to a path on it.
        /// </summary>
        private void SetBinding(DependencyProperty dependencyProperty, Object source)
        {
            Binding b = new Binding()
            {
                Source = source,
                BindsDirectlyToSource = true,
            };
            this.AboutBoxControl.SetBinding(dependencyProperty, b);
        }

        #endregion // Constructor(s)

        #region INonClientArea Implementation

        /// <summary>
        /// Reporting the whole window as caption lets the user drag it from any point; child
        /// controls that implement INonClientArea, such as RsAboutWindowTextBox, can report client
        /// instead.
        /// </summary>
        NcHitTestResult INonClientArea.HitTest(Point point)
        {
            return NcHitTestResult.Caption;
        }

        #endregion // INonClientArea Implementation
    } // RsAboutWindow
} // LORVIVIO.Editor.Controls
