using System;
using System.IO;
using System.Reflection;

namespace LORVIVIO.Telemetry.Config
{
    /// <summary>
    /// A class for reading in telemetry configuration from a given source.
    /// </summary>
    class TelemetryConfigReader : IDisposable
    {
        /// <summary>
        /// True only for readers that opened the stream themselves, so a stream supplied by the
        /// caller is left open.
        /// </summary>
        private readonly bool _closeStream;
        private readonly Stream _stream;

        private TelemetryConfigReader(Stream stream, bool closeStream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            _stream = stream;
            _closeStream = closeStream;
        }

        /// <summary>
        /// Disposes of the reader and optionally its source stream.
        /// </summary>
        public void Dispose()
        {
            if (_closeStream)
            {
                _stream.Dispose();
            }
        }

        /// <summary>
        /// Creates an instance of a telemetry configuration reader using the specified stream for loading
        /// configuration.
        /// </summary>
        /// <param name="stream">The source stream that contains telemetry xml configuration.</param>
        /// <returns>
        /// An instance of a telemetry configuration reader, if successful; otherwise,
        /// returns <see cref="TelemetryConfigReader"/>
        /// </returns>
        internal static TelemetryConfigReader Create(Stream stream)
        {
            return new TelemetryConfigReader(stream, false);
        }

        /// <summary>
        /// Creates an instance of a telemetry configuration reader using the specified path for loading
        /// configuration.
        /// </summary>
        /// <param name="filepath">The source path that contains telemetry xml configuration.</param>
        /// <returns>
        /// An instance of a telemetry configuration reader, if successful; otherwise,
        /// returns <see cref="TelemetryConfigReader"/>
        /// </returns>
        internal static TelemetryConfigReader Create(string filepath)
        {
            // The reader owns this file stream and closes it on Dispose.
            return new TelemetryConfigReader(File.OpenRead(filepath), true);
        }

        /// <summary>
        /// Reads the contents of the source into a configuration instance and returns it.
        /// </summary>
        /// <returns>The telemetry configuration instance to process.</returns>
        internal TelemetryConfig ReadConfig()
        {
            // Reads elements directly under the root, whatever the root is named. Malformed XML
            // throws here.
            var configElement = System.Xml.Linq.XElement.Load(_stream);

            var config = new TelemetryConfig();
            ParseCompartmentKey(configElement, config);
            ParseServerAddress(configElement, config);
            ParseInitialisers(configElement, config);
            ParseModules(configElement, config);

            return config;
        }

        private void ParseCompartmentKey(System.Xml.Linq.XElement telemetryElement, TelemetryConfig config)
        {
            var compartmentKeyElem = telemetryElement.Element("CompartmentKey");
            if (compartmentKeyElem != null)
            {
                // An empty element yields an empty string, not null, so the config fallback in the
                // client will not replace it.
                config.CompartmentKey = (string) compartmentKeyElem;
            }
        }

        private void ParseServerAddress(System.Xml.Linq.XElement telemetryElement, TelemetryConfig config)
        {
            var serviceAddressElem = telemetryElement.Element("ServiceAddress");
            Uri result;
            // A missing or non-absolute address is silently ignored, leaving ServiceAddress null.
            if (serviceAddressElem != null && Uri.TryCreate((string) serviceAddressElem, UriKind.Absolute, out result))
            {
                config.ServiceAddress = result;
            }
        }

        private void ParseInitialisers(System.Xml.Linq.XElement telemetryElement, TelemetryConfig config)
        {
            var initialisersElem = telemetryElement.Element("Initialisers");
            if (initialisersElem != null)
            {
                // An Initialiser element with no Type attribute passes null to the factory, which
                // throws and aborts reading the whole config.
                foreach (var initialiserElem in initialisersElem.Elements("Initialiser"))
                {
                    var initialiser = CreateInitialiser(initialiserElem);
                    if (initialiser != null)
                    {
                        // Child elements set same-named public properties on the new instance
                        // before it is added.
                        ParseProperties(initialiserElem, initialiser);
                        config.AddInitialiser(initialiser);
                    }
                }
            }
        }

        private Extensibility.ITelemetryInitialiser CreateInitialiser(System.Xml.Linq.XElement initialiserElement)
        {
            TelemetryInitialiserFactory factory = new TelemetryInitialiserFactory();

            var type = (string) initialiserElement.Attribute("Type");
            return factory.CreateInitialiser(type);
        }

        private void ParseProperties<T>(System.Xml.Linq.XElement element, T target)
        {
            Type type = target.GetType();
            // Unknown element names are skipped. A value that will not convert, such as "abc" for
            // an int, throws FormatException.
            foreach (var propertyElem in element.Elements())
            {
                string name = propertyElem.Name.LocalName;
                var value = (string) propertyElem;

                PropertyInfo property = type.GetProperty(name);
                if (property != null)
                {
                    Type propertyType = property.PropertyType;
                    // ChangeType cannot produce a Uri or an enum, so such properties throw rather
                    // than being set.
                    object convertedValue = Convert.ChangeType(value, propertyType, System.Globalization.CultureInfo.InvariantCulture);

                    property.SetValue(target, convertedValue);
                }
            }
        }

        private void ParseModules(System.Xml.Linq.XElement telemetryElement, TelemetryConfig config)
        {
            var modulesElem = telemetryElement.Element("Modules");
            if (modulesElem != null)
            {
                // Modules are built the same way as initialisers, and a bad Type aborts reading
                // the config.
                foreach (var initialiserElem in modulesElem.Elements("Module"))
                {
                    var module = CreateModule(initialiserElem);
                    if (module != null)
                    {
                        ParseProperties(initialiserElem, module);
                        config.AddModule(module);
                    }
                }
            }
        }

        private Extensibility.ITelemetryModule CreateModule(System.Xml.Linq.XElement moduleElement)
        {
            TelemetryModuleFactory factory = new TelemetryModuleFactory();

            var type = (string)moduleElement.Attribute("Type");
            return factory.CreateModule(type);
        }
    }
}
