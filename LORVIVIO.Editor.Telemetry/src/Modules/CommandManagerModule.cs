namespace LORVIVIO.Editor.Telemetry.Modules
{
    using System;
    using System.Collections.Generic;
    using LORVIVIO.Telemetry;
    using LORVIVIO.Telemetry.Extensibility;
    using System.Windows.Input;
    using System.Windows;

    /// <summary>
    /// Command manager telemetry module.
    /// </summary>
    public class CommandManagerModule : ITelemetryModule
    {
        #region Fields
        /// <summary>
        /// The element whose routed commands are recorded; set once and never null.
        /// </summary>
        private readonly UIElement _attachedUiElement;

        /// <summary>
        /// Telemetry client instance.
        /// </summary>
        private TelemetryClient _telemetryClient;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandManagerModule"/> class.
        /// </summary>
        /// <param name="attachedUiElement">
        /// <see cref="UIElement"/> to hook up command telemetry for.
        /// </param>
        public CommandManagerModule(UIElement attachedUiElement)
        {
            if (attachedUiElement == null)
            {
                throw new ArgumentNullException("attachedUiElement");
            }

            _attachedUiElement = attachedUiElement;
        }
        #endregion // Constructor(s)

        #region ITelemetryModule Interface Methods
        /// <summary>
        /// Initializes the module with given telemetry configuration.
        /// </summary>
        /// <param name="config">
        /// Telemetry configuration with which to initialize this module.
        /// </param>
        public void Initialise(TelemetryConfig config)
        {
            // The module keeps its own client built from the shared config, so its events get the
            // same initialisers as the application client.
            _telemetryClient = new TelemetryClient(config);
            // The preview event is routed tunnelling, so the handler sees commands before they
            // run, including ones handled lower in the tree; it does not mark them handled.
            _attachedUiElement.AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(this.OnCommandPreviewExecute));
        }
        #endregion // ITelemetryModule Interface Methods

        #region Event Callbacks
        /// <summary>
        /// On command preview execute handler.
        /// </summary>
        private void OnCommandPreviewExecute(object sender, ExecutedRoutedEventArgs routedEventArgs)
        {
            // Commands that are not routed commands are ignored.
            RoutedCommand routedCommand = routedEventArgs.Command as RoutedCommand;
            if (routedCommand != null)
            {
                Dictionary<string, string> eventProperties = new Dictionary<string, string>();
                eventProperties.Add("CommandName", routedCommand.Name);
                // OriginalSource is assumed non-null here; ToString gives its type name unless the
                // type overrides it.
                eventProperties.Add("CommandOriginalSource", routedEventArgs.OriginalSource.ToString());

                if (routedEventArgs.Parameter != null)
                {
                    // Parameters are recorded through ToString, which may be only a type name for
                    // complex objects.
                    eventProperties.Add("CommandParameter", routedEventArgs.Parameter.ToString());
                }

                // If it's a solvitra routed command, then it has additional information with it that we can extract.
                SolvitraRoutedCommand solvitraRoutedCommand = routedCommand as SolvitraRoutedCommand;
                if (solvitraRoutedCommand != null)
                {
                    // Category and Description are added only for this command type; other routed
                    // commands send just name, source and parameter.
                    eventProperties.Add("CommandCategory", solvitraRoutedCommand.Category);
                    eventProperties.Add("CommandDescription", solvitraRoutedCommand.Description);
                }

                // Only routed commands reach this point; a null Name or null Category still gets a
                // key, with a null value.
                _telemetryClient.TrackEvent("RoutedCommand", eventProperties);
            }
        }
        #endregion // Event Callbacks
    } // LORVIVIO.Editor.Telemetry.Modules.CommandManagerModule {Class}
} // LORVIVIO.Editor.Telemetry.Modules {Namespace}
