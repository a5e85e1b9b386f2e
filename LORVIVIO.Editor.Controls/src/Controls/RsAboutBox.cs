using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Base;
using LORVIVIO.Base.Reflection;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents an about box.
    /// </summary>
    public class RsAboutBox : ContentControl
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Assembly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AssemblyProperty =
            DependencyProperty.Register(
            "Assembly",
            typeof(Assembly),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(null, OnAssemblyChanged));

        /// <summary>
        /// Identifies the <see cref="Config"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConfigProperty =
            DependencyProperty.Register(
            "Config",
            typeof(IConfig),
            typeof(RsAboutBox),
            new PropertyMetadata(null, OnConfigChanged));

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="BuildTime"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _buildTimePropertyKey =
            DependencyProperty.RegisterReadOnly(
            "BuildTime",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(AboutControlResources.DefaultBuildTime));

        /// <summary>
        /// Identifies the <see cref="BuildTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BuildTimeProperty =
            _buildTimePropertyKey.DependencyProperty;

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="ConfigurationName"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _configurationNamePropertyKey =
            DependencyProperty.RegisterReadOnly(
            "ConfigurationName",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(AboutControlResources.DefaultConfiguration));

        /// <summary>
        /// Identifies the <see cref="ConfigurationName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ConfigurationNameProperty =
            _configurationNamePropertyKey.DependencyProperty;

        /// <summary>
        /// The default copyright value.
        /// </summary>
        private const String CopyrightDefault = "© 2019 Northwind Studio.";

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="Copyright"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _copyrightPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "Copyright",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(CopyrightDefault));

        /// <summary>
        /// Identifies the <see cref="Copyright"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CopyrightProperty =
            _copyrightPropertyKey.DependencyProperty;

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="Description"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _descriptionPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "Description",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(String.Empty));

        /// <summary>
        /// Identifies the <see cref="Description"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            _descriptionPropertyKey.DependencyProperty;

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="Edition"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _editionPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "Edition",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(AboutControlResources.DefaultEdition));

        /// <summary>
        /// Identifies the <see cref="Edition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EditionProperty =
            _editionPropertyKey.DependencyProperty;

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="HelpLink"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _helpLinkPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "HelpLink",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="HelpLink"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HelpLinkProperty =
            _helpLinkPropertyKey.DependencyProperty;

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="ProductName"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _productNamePropertyKey =
            DependencyProperty.RegisterReadOnly(
            "ProductName",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(AboutControlResources.DefaultProductName));

        /// <summary>
        /// Identifies the <see cref="ProductName"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ProductNameProperty =
            _productNamePropertyKey.DependencyProperty;

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="VersionNumber"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _versionNumberPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "VersionNumber",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(AboutControlResources.DefaultVersion));

        /// <summary>
        /// Identifies the <see cref="VersionNumber"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VersionNumberProperty =
            _versionNumberPropertyKey.DependencyProperty;

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="ToolsBranch"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _toolsBranchPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "ToolsBranch",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(AboutControlResources.DefaultToolsBranch));

        /// <summary>
        /// Identifies the <see cref="ToolsBranch"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolsBranchProperty =
            _toolsBranchPropertyKey.DependencyProperty;

        /// <summary>
        /// Defines the private dependency property key __with__ the registered read-only
        /// <see cref="Project"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey _projectPropertyKey =
            DependencyProperty.RegisterReadOnly(
            "Project",
            typeof(string),
            typeof(RsAboutBox),
            new FrameworkPropertyMetadata(AboutControlResources.DefaultProject));

        /// <summary>
        /// Identifies the <see cref="Project"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ProjectProperty =
            _projectPropertyKey.DependencyProperty;

        #endregion // Dependency Properties

        #region Constructor(s)

        /// <summary>
        /// Custom static constructor.
        /// </summary>
        static RsAboutBox()
        {
            // Points the default style key at this type so the control looks up its own theme
            // template; without it the ContentControl template would be used and none of these
            // properties would be shown.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsAboutBox),
                new FrameworkPropertyMetadata(typeof(RsAboutBox)));
        }

        #endregion // Constructor(s)

        #region Properties

        /// <summary>
        /// Gets a value indicating the assembly that this about box represents.
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                return (Assembly)this.GetValue(AssemblyProperty);
            }
            // Callers cannot set this from code, but the public dependency property can still be
            // bound or set by identifier, which is how RsAboutWindow supplies the assembly.
            private set
            {
                this.SetValue(AssemblyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the configuration instance for us to use to display specific settings.
        /// </summary>
        public IConfig Config
        {
            get
            {
                return (IConfig)this.GetValue(ConfigProperty);
            }
            set
            {
                this.SetValue(ConfigProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating the build time for the assembly this about box represents.
        /// </summary>
        public string BuildTime
        {
            get { return (string)this.GetValue(BuildTimeProperty); }
            private set { this.SetValue(_buildTimePropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the configuration name for the assembly this about box
        /// represents.
        /// </summary>
        public string ConfigurationName
        {
            get { return (string)this.GetValue(ConfigurationNameProperty); }
            private set { this.SetValue(_configurationNamePropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the copyright of the assembly this about box represents.
        /// </summary>
        public string Copyright
        {
            get { return (string)this.GetValue(CopyrightProperty); }
            private set { this.SetValue(_copyrightPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the description of the assembly this about box represents.
        /// </summary>
        public string Description
        {
            get { return (string)this.GetValue(DescriptionProperty); }
            private set { this.SetValue(_descriptionPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the edition of the assembly this about box represents.
        /// </summary>
        public string Edition
        {
            get { return (string)this.GetValue(EditionProperty); }
            private set { this.SetValue(_editionPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the help link of the assembly this about box represents.
        /// </summary>
        public string HelpLink
        {
            get { return (string)this.GetValue(HelpLinkProperty); }
            private set { this.SetValue(_helpLinkPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the product name of the assembly this about box represents.
        /// </summary>
        public string ProductName
        {
            get { return (string)this.GetValue(ProductNameProperty); }
            private set { this.SetValue(_productNamePropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the version number of the assembly this about box represents.
        /// </summary>
        public string VersionNumber
        {
            get { return (string)this.GetValue(VersionNumberProperty); }
            private set { this.SetValue(_versionNumberPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the tools branch information for the assembly this about box
        /// represents.
        /// </summary>
        public string ToolsBranch
        {
            get { return (string)this.GetValue(ToolsBranchProperty); }
            private set { this.SetValue(_toolsBranchPropertyKey, value); }
        }

        /// <summary>
        /// Gets a value indicating the project information for the assembly this about box
        /// represents.
        /// </summary>
        public string Project
        {
            get { return (string)this.GetValue(ProjectProperty); }
            private set { this.SetValue(_projectPropertyKey, value); }
        }

        #endregion // Properties

        #region Event Callback

        /// <summary>
        /// Gets called when the <see cref="Assembly"/> dependency property changes.
        /// Updates object properties from the assembly.
        /// </summary>
        private static void OnAssemblyChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on RsAboutBox, so this guard only matters if the
            // metadata is reused by a derived or foreign owner.
            RsAboutBox aboutBox = obj as RsAboutBox;
            if (aboutBox == null)
            {
                return;
            }

            Assembly newAssembly = e.NewValue as Assembly;
            // Clearing the assembly restores every value to the same default its metadata
            // declares, so an about box that is reused shows no stale details.
            if (newAssembly == null)
            {
                // Project and ToolsBranch are not reset here because they come from Config, not
                // from the assembly.
                aboutBox.BuildTime = AboutControlResources.DefaultBuildTime;
                aboutBox.ConfigurationName = AboutControlResources.DefaultConfiguration;
                aboutBox.Copyright = CopyrightDefault;
                aboutBox.Description = String.Empty;
                aboutBox.Edition = AboutControlResources.DefaultEdition;
                aboutBox.ProductName = AboutControlResources.DefaultProductName;
                aboutBox.VersionNumber = AboutControlResources.DefaultVersion;
                aboutBox.HelpLink = null;
                return;
            }

            // A build time that cannot be resolved because of time zone data is shown as
            // DateTime.MinValue rather than failing the whole about box; other exceptions still
            // propagate.
            DateTime buildTime;
            try
            {
                buildTime = newAssembly.GetUtcBuildTime();
            }
            catch (InvalidTimeZoneException)
            {
                buildTime = DateTime.MinValue;
            }
            catch (TimeZoneNotFoundException)
            {
                buildTime = DateTime.MinValue;
            }

            // The build time is formatted with the user's current culture, so the displayed text
            // varies by machine; the "(UTC)" suffix assumes GetUtcBuildTime returns UTC.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // With a failed lookup this reads, for example, "Build Time 01/01/0001 00:00:00 (UTC)"
            // in an en-GB culture.
            aboutBox.BuildTime = "Build Time " + buildTime.ToString(culture) + " (UTC)";

            // A debug build of the assembly is labelled as the development version and anything
            // else as the release version.
            if (newAssembly.IsAssemblyDebugBuild())
            {
                aboutBox.ConfigurationName = AboutControlResources.DevelopmentVersion;
            }
            else
            {
                aboutBox.ConfigurationName = AboutControlResources.ReleaseVersion;
            }

            aboutBox.Copyright = newAssembly.GetCopyright(CopyrightDefault);
            aboutBox.Description = newAssembly.GetDescription(String.Empty);
            aboutBox.Edition = newAssembly.GetEdition();
            aboutBox.ProductName =
                newAssembly.GetProductName(AboutControlResources.DefaultProductName);
            aboutBox.VersionNumber = newAssembly.GetVersion().ToString();

            string helpLink = null;
            // The help link from tool configuration takes priority; it is looked up only when the
            // running application exposes typed services, so in other hosts this block is skipped.
            ITypedServiceProvider serviceProvider = Application.Current as ITypedServiceProvider;
            if (serviceProvider != null)
            {
                IConfigProvider configProvider = serviceProvider.GetService<IConfigProvider>();
                IProductInfoService productInfo =
                    serviceProvider.GetService<IProductInfoService>();

                IApplication app;
                // All three conditions must hold: both services present and the product's unique
                // name found in the application collection.
                if (configProvider != null && productInfo != null &&
                    configProvider.ApplicationCollection.TryGetApplication(
                        productInfo.UniqueName, out app))
                {
                    helpLink = app.HelpLink;
                }
            }

            // Falls back to the assembly's own help link when the configuration yields none or
            // supplies a null link for the application.
            if (helpLink == null)
            {
                helpLink = newAssembly.GetHelpLink();
            }

            aboutBox.HelpLink = helpLink;
        }

        /// <summary>
        /// Gets called when the <see cref="Config"/> dependency property changes.
        /// </summary>
        private static void OnConfigChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            RsAboutBox aboutBox = obj as RsAboutBox;
            if (aboutBox == null)
            {
                return;
            }

            IConfig newConfig = e.NewValue as IConfig;
            // A null config restores the resource defaults, mirroring the reset done for a null
            // assembly.
            if (newConfig == null)
            {
                SetConfigValues(
                    aboutBox,
                    AboutControlResources.DefaultProject,
                    AboutControlResources.DefaultToolsBranch);
            }
            else
            {
                // Assumes Project can be cast to IProject and that CurrentToolsBranch is non-null;
                // otherwise the callback throws while the property is being set.
                SetConfigValues(
                    aboutBox,
                    ((IProject)newConfig.Project).FriendlyName,
                    newConfig.CurrentToolsBranch.FriendlyName);
            }
        }

        /// <summary>
        /// Sets the configuration values for the specific about box object.
        /// </summary>
        /// <param name="aboutBox">
        /// The about box to set the values for.
        /// </param>
        /// <param name="project">
        /// The name of the project the current branch comes from.
        /// </param>
        /// <param name="toolsBranch">
        /// The name of the tools branch the current settings file comes from.
        /// </param>
        private static void SetConfigValues(
            RsAboutBox aboutBox,
            string project,
            string toolsBranch)
        {
            aboutBox.Project = project;
            aboutBox.ToolsBranch = toolsBranch;
        }

        #endregion // Event Callback
    } // RsAboutBox
} // LORVIVIO.Editor.Controls
