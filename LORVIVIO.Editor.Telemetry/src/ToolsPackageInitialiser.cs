/*
 * Tags each telemetry item that supports properties with whether the application runs from a
 * package. The flag is fixed in the constructor.
 */
namespace LORVIVIO.Editor.Telemetry
{
    using LORVIVIO.Configuration;
    using LORVIVIO.Telemetry;
    using LORVIVIO.Telemetry.DataContracts;
    using LORVIVIO.Telemetry.Extensibility;

    public class ToolsPackageInitialiser : ITelemetryInitialiser
    {
        private readonly bool _isPackagedApplication;

        public ToolsPackageInitialiser(bool isPackagedApplication)
        {
            this._isPackagedApplication = isPackagedApplication;
        }

        #region ITelemetryInitialiser Interface Methods
        /// <summary>
        /// Initializes telemetry with additional information.
        /// </summary>
        /// <param name="telemetry">
        /// Telemetry object to initialize.
        /// </param>
        public void Initialise(ITelemetry telemetry)
        {
            ISupportsProperties telemetryProperty = telemetry as ISupportsProperties;
            if (null != telemetryProperty)
            {
                // bool.ToString yields "True" or "False", so the flag is sent as a text property
                // rather than as a metric.
                telemetryProperty.Properties["IsPackaged"] = this._isPackagedApplication.ToString();
            }
        }
        #endregion // ITelemetryInitialiser Interface Methods
    }
}
