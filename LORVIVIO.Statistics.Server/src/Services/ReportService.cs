using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NHibernate.Criterion;
using NHibernate.Transform;
using System.ServiceModel;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.Reports;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Report;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{

    /// <summary>
    /// Provides access to the all of the reports.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ReportService : ServiceBase, IReportService
    {

        #region Properties

        private StatsReportCollection DataProviderCollection { get; set; }

        private IDictionary<string, IStatsReport> ReportLookup { get; set; }

        private IDictionary<string, IList<ServerReportParameterInfo>> ReportParameters { get; set; }

        private IDictionary<string, List<StylesheetInfo>> ReportStylesheets { get; set; }

        private ReportCache Cache { get; set; }

        private String ReportStylesheetBaseDir { get; set; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="server"></param>
        public ReportService(IServer server)
            : base(server)
        {
            // Lookups are filled lazily per report and read by concurrent calls, because the
            // service is a single instance with multiple concurrency. The parameter and stylesheet
            // dictionaries are written on first use of each report.
            ReportLookup = new Dictionary<string, IStatsReport>();
            ReportParameters = new ConcurrentDictionary<string, IList<ServerReportParameterInfo>>();
            ReportStylesheets = new ConcurrentDictionary<string, List<StylesheetInfo>>();
            StatsReportCollection.Initialise(server);
            // Reports are registered in name order, so the duplicate check below is deterministic.
            // The report name doubles as the public identifier for every other method.
            foreach (IStatsReport report in StatsReportCollection.Instance.AllReports.OrderBy(item => item.Name))
            {
                // Two reports with the same Name would make the identifier ambiguous, so
                // construction fails outright instead of letting one shadow the other.
                if (ReportLookup.ContainsKey(report.Name))
                {
                    throw new ArgumentException(
                        String.Format(
                            "Multiple reports with friendly name '{0}' exist.  " +
                            "This is not allowed.",
                            report.Name
                        )
                    );
                }
                ReportLookup[report.Name] = report;
                Log.Message("Registered Report: {0}.", report.Name);
            }

            // The cache and stylesheet directory come from server configuration and are fixed for
            // the service's lifetime.
            Cache = new ReportCache(server.ReportCacheDir);
            ReportStylesheetBaseDir = server.Config.Reports.StylesheetsDirectory;
        }

        #endregion

        #region IReportService Implementation

        /// <summary>
        /// Returns a string list of all the currently available reports.
        /// </summary>
        /// <returns></returns>
        public List<String> GetAvailableReportList()
        {
            return ReportLookup.Keys.ToList();
        }

        /// <summary>
        /// Gets the parameters for the report with the specified id.
        /// </summary>
        /// <param name="identifier"></param>
        public List<ReportParameter> GetReportParameters(string identifier)
        {
            EnsureReportIdentifierIsValid(identifier);
            // Parameters must be cached before reading ReportParameters[identifier], which has no
            // entry until CacheReportParameters runs for this report.
            CacheReportParameters(identifier);
            return
                (from item in ReportParameters[identifier]
                 select item.CreateReportParameter()).ToList();
        }

        /// <summary>
        /// Runs the report with the specified id with the parameters supplied.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the report to run.
        /// </param>
        /// <param name="forceRegen">
        /// Flag indicating whether to force the regeneration of the report or whether it
        /// is ok to return the cached version.
        /// </param>
        public Object RunReport(string identifier, bool forceRegen, List<ReportParameter> parameters)
        {
            EnsureReportIdentifierIsValid(identifier);
            // ConvertSuppliedParameters indexes ReportParameters by report name, so the cache must
            // be filled before the command runs.
            CacheReportParameters(identifier);

            // The same report instance is shared by every caller. Its parameter properties are
            // overwritten on each run.
            IStatsReport report = ReportLookup[identifier];
            return this.ExecuteCommand<object>(locator => RunReportCommand(locator, report, parameters, forceRegen), false);
        }

        /// <summary>
        /// Runs the report with the specified id with the parameters supplied.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the report to run.
        /// </param>
        /// <param name="forceRegen">
        /// Flag indicating whether to force the regeneration of the report or whether it
        /// is ok to return the cached version.
        /// </param>
        public IAsyncCommandResult RunReportAsync(string identifier, bool forceRegen, List<ReportParameter> parameters)
        {
            EnsureReportIdentifierIsValid(identifier);
            CacheReportParameters(identifier);

            IStatsReport report = ReportLookup[identifier];
            // A cache hit is answered at once with a completed result under a fresh Guid, which is
            // not tracked for later Query calls. A miss, or forceRegen, starts a tracked async
            // command.
            if (!forceRegen)
            {
                // Conversion also validates here, so bad parameters throw synchronously before any
                // async command is queued.
                IDictionary<ServerReportParameterInfo, Object> suppliedParameters =
                    ConvertSuppliedParameters(report, parameters);
                String key = Cache.CreateHashKey(suppliedParameters);
                Object cachedResults = Cache.GetCachedResults(report.Name, key);
                if (cachedResults != null)
                {
                    return new AsyncCommandResult(Guid.NewGuid())
                    {
                        Message = null,
                        Progress = 1.0,
                        Result = cachedResults
                    };
                }
            }
            
            return this.ExecuteAsyncCommand<object>(
                (locator, results) => RunReportAsyncCommand(locator, results, report, parameters, forceRegen),
                false
            );
        }

        /// <summary>
        /// Gets the stylesheet names for the stylesheets belonging to the specified report.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the report whose stylesheet names is being requested.
        /// </param>
        /// <returns></returns>
        public List<String> GetReportStylesheetNames(String identifier)
        {
            EnsureReportIdentifierIsValid(identifier);
            // Stylesheet names are read from disk once per report and then kept. Files added later
            // are not seen until the service restarts.
            CacheStylesheetNamesForReport(identifier);
            return ReportStylesheets[identifier].Select(item => item.Identifier).ToList();
        }

        /// <summary>
        /// Gets the data for the stylesheet belonging to the specified report with the
        /// specified name.
        /// </summary>
        /// <param name="identifier">
        /// The identifier of the report whose stylesheet is being requested.
        /// </param>
        /// <param name="stylesheet">
        /// The idenitifier that specifies the stylesheet to get.
        /// </param>
        /// <returns></returns>
        public Stream GetReportStylesheet(String identifier, String stylesheet)
        {
            EnsureReportIdentifierIsValid(identifier);
            CacheStylesheetNamesForReport(identifier);

            // Identifiers are file names without extension. If two files differ only by extension,
            // the first enumerated one wins.
            StylesheetInfo foundStylesheet =
                ReportStylesheets[identifier].FirstOrDefault(item => item.Identifier == stylesheet);
            if (foundStylesheet == null)
            {
                throw new ArgumentException(
                    String.Format(
                        "Report '{0}' doesn't have a stylesheet with name '{1}'.",
                        identifier,
                        stylesheet
                    )
                );
            }

            // A stylesheet listed earlier but since deleted from disk yields null rather than an
            // exception.
            if (File.Exists(foundStylesheet.Filepath))
            {
                using (FileStream file = File.OpenRead(foundStylesheet.Filepath))
                {
                    // The file is copied into memory so that the file handle closes before the
                    // stream is returned to WCF. Position is reset so the reader starts at the
                    // first byte.
                    MemoryStream cache = new MemoryStream();
                    file.CopyTo(cache);
                    cache.Position = 0;
                    return cache;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an array containing all the presets that are currently stored in the
        /// database.
        /// </summary>
        public List<ReportPreset> GetPresets()
        {
            return this.ExecuteReadOnlyCommand<List<ReportPreset>>(locator => GetPresetsCommand(locator));
        }

        /// <summary>
        /// Creates a new report preset with the values specified in the specified object.
        /// </summary>
        /// <param name="preset">
        /// The preset containing the values for the new preset.
        /// </param>
        /// <returns>
        /// The new preset
        /// </returns>
        public ReportPreset CreatePreset(ReportPreset preset)
        {
            return this.ExecuteCommand<ReportPreset>(locator => CreatePresetCommand(locator, preset), false);
        }

        /// <summary>
        /// Deletes the preset with the specified id.
        /// </summary>
        /// <param name="id">
        /// The id of the report preset that is to be deleted.
        /// </param>
        public void DeletePreset(string id)
        {
            // The id arrives as a string and is parsed here. A non-numeric id throws
            // FormatException before any database work.
            this.ExecuteCommand(locator => DeletePresetCommand(locator, long.Parse(id)), false);
        }

        /// <summary>
        /// Computes the hashes for the supplied input strings using the one at a time
        /// hash function.
        /// </summary>
        /// <param name="inputs"></param>
        public IDictionary<String, UInt32> ComputeHashes(IList<String> inputs)
        {
            // Duplicate inputs collapse to a single entry, because the dictionary is keyed by the
            // input string.
            IDictionary<String, UInt32> results = new Dictionary<String, UInt32>(inputs.Count);

            foreach (string input in inputs)
            {
                results[input] = OneAtATime.ComputeHash(input);
            }

            return results;
        }

        /// <summary>
        /// Queries a async operation. If found the results are return.
        /// </summary>
        /// <param name="guid">
        /// The guid of the task this method should return information about.
        /// </param>
        /// <returns>
        /// The async result tracked that has the guid that was passed.
        /// </returns>
        public IAsyncCommandResult Query(String guid)
        {
            // A malformed guid string throws FormatException.
            return QueryAsyncOperation(Guid.Parse(guid));
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Checks to see whether a report with the specified identifier exists.
        /// </summary>
        /// <param name="identifier"></param>
        private void EnsureReportIdentifierIsValid(string identifier)
        {
            if (!ReportLookup.ContainsKey(identifier))
            {
                throw new ArgumentException(
                    String.Format(
                        "Report with identifier '{0}' doesn't exist.",
                        identifier
                    )
                );
            }
        }

        /// <summary>
        /// Caches the report parameters for the specified report if parameters are found.
        /// </summary>
        /// <param name="identifier"></param>
        private void CacheReportParameters(String identifier)
        {
            // Only public instance properties marked with ReportParameterAttribute become
            // parameters. A report with none gets an empty list, which is still cached.
            if (!ReportParameters.ContainsKey(identifier))
            {
                List<ServerReportParameterInfo> parameterInfos = new List<ServerReportParameterInfo>();

                Type statsReportType = ReportLookup[identifier].GetType();
                // FlattenHierarchy has no effect on instance members. Inherited public instance
                // properties are returned anyway.
                PropertyInfo[] props = statsReportType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                foreach (PropertyInfo prop in props)
                {
                    // The attribute must be declared on the property itself, because inherit is
                    // false.
                    object[] attrs = prop.GetCustomAttributes(typeof(ReportParameterAttribute), false);
                    if (attrs.Any())
                    {
                        parameterInfos.Add(new ServerReportParameterInfo(prop));
                    }
                }

                ReportParameters[identifier] = parameterInfos;
            }
        }

        private void CacheStylesheetNamesForReport(String identifier)
        {
            if (!ReportStylesheets.ContainsKey(identifier))
            {
                List<StylesheetInfo> stylesheets = new List<StylesheetInfo>();

                // Each report's stylesheets live in a subdirectory named after the report
                // identifier. A missing directory caches an empty list.
                String stylesheetDir = Path.Combine(ReportStylesheetBaseDir, identifier);
                if (Directory.Exists(stylesheetDir))
                {
                    foreach (String file in Directory.EnumerateFiles(stylesheetDir))
                    {
                        stylesheets.Add(new StylesheetInfo(Path.GetFileNameWithoutExtension(file), file));
                    }
                }

                ReportStylesheets[identifier] = stylesheets;
            }
        }

        /// <summary>
        /// The command that gets called to run a report.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="report"></param>
        /// <param name="suppliedParameters"></param>
        /// <param name="forceRegen"></param>
        /// <returns></returns>
        private object RunReportCommand(IRepositoryLocator locator, IStatsReport report, IList<ReportParameter> suppliedParameters, bool forceRegen)
        {
            return RunReportCommon(locator, report, suppliedParameters, forceRegen);
        }

        private object RunReportAsyncCommand(IRepositoryLocator locator, IAsyncCommandResult results, IStatsReport report, IList<ReportParameter> suppliedParameters, bool forceRegen)
        {
            // The report instance is shared, so the handler is removed once this run ends; a later
            // run's progress does not reach this run's results object.
            ReportProgressEventHandler handler =
                (s, e) =>
                {
                    results.Progress = (double)e.Progress;
                    results.Message = e.Message;
                };
            report.ProgressChanged += handler;
            try
            {
                return RunReportCommon(locator, report, suppliedParameters, forceRegen);
            }
            finally
            {
                report.ProgressChanged -= handler;
            }
        }

        private object RunReportCommon(IRepositoryLocator locator, IStatsReport report, IList<ReportParameter> suppliedParameters, bool forceRegen)
        {
            try
            {
                Log.Profile("Executing {0} report", report.Name);

                IDictionary<ServerReportParameterInfo, Object> convertedParameters = ConvertSuppliedParameters(report, suppliedParameters);
                String key = Cache.CreateHashKey(convertedParameters);
                Object results = null;

                // A cached value of null counts as a miss, so the report is regenerated.
                if (!forceRegen && Cache.ContainsCachedResults(report.Name, key))
                {
                    Log.Message("Returning cached data.");
                    results = Cache.GetCachedResults(report.Name, key);
                }

                if (results == null)
                {
                    // Parameters are written onto the shared report object just before Generate,
                    // so concurrent runs of the same report take turns and each sees its own values.
                    lock (report)
                    {
                        SetReportParameters(ref report, convertedParameters);
                        results = report.Generate(new StatsDBReportContext() { Locator = locator, Log = Log, Server = Server });
                    }

                    // Under forceRegen the old entry is removed first, so the add below replaces
                    // it rather than colliding with it.
                    if (forceRegen)
                    {
                        Cache.RemoveCachedResults(report.Name, key);
                    }
                    // A report that answers no result (null) is not cached, as a cached null
                    // counts as a miss anyway.
                    if (results != null)
                    {
                        Cache.AddCachedResults(report.Name, key, results);
                    }
                }

                return results;
            }
            finally
            {
                Log.ProfileEnd();
            }
        }

        private IDictionary<ServerReportParameterInfo, Object> ConvertSuppliedParameters(IStatsReport report, IList<ReportParameter> suppliedParameters)
        {
            IDictionary<ServerReportParameterInfo, Object> convertedParameters =
                new Dictionary<ServerReportParameterInfo, Object>();

            IList<ServerReportParameterInfo> requiredParameters = ReportParameters[report.Name];
            // The count check rejects extra parameters as well as missing ones, despite its
            // message. With equal counts, a duplicate name can still hide a missing parameter
            // until the lookup below.
            if (suppliedParameters.Count != requiredParameters.Count)
            {
                throw new ArgumentException("Not enough report parameters supplied.");
            }
            else
            {
                foreach (ServerReportParameterInfo requiredParameter in requiredParameters)
                {
                    // Names are matched exactly and are case-sensitive. If a name is repeated, the
                    // first match is used.
                    ReportParameter suppliedParameter =
                        suppliedParameters.FirstOrDefault(item => item.Name == requiredParameter.Name);

                    if (suppliedParameter == null)
                    {
                        throw new ArgumentException(
                            String.Format(
                                "The '{0}' parameter wasn't present in the POSTed data.",
                                requiredParameter.Name
                            )
                        );
                    }
                    else if (requiredParameter.Required && suppliedParameter.Value == null)
                    {
                        // This string becomes the ArgumentNullException paramName, not its
                        // message.
                        throw new ArgumentNullException(
                            String.Format(
                                "No value was supplied for the required '{0}' parameter.",
                                requiredParameter.Name
                            )
                        );
                    }

                    Object value = requiredParameter.ConvertValue(suppliedParameter.Value);
                    // ValidateValue may replace the converted value, so its return value is what
                    // gets stored and hashed into the cache key.
                    value = requiredParameter.ValidateValue(value);
                    convertedParameters[requiredParameter] = value;
                }
            }

            return convertedParameters;
        }

        /// <summary>
        /// Sets the specified properties to the supplied values in the referenced report
        /// object.
        /// </summary>
        /// <param name="report"></param>
        /// <param name="parameters"></param>
        private void SetReportParameters(ref IStatsReport report, IDictionary<ServerReportParameterInfo, Object> parameters)
        {
            foreach (KeyValuePair<ServerReportParameterInfo, Object> parameter in parameters)
            {
                parameter.Key.PropertyInfo.SetValue(report, parameter.Value, null);
            }
        }

        /// <summary>
        /// Gets a list of all the available report presets from the database.
        /// </summary>
        /// <returns></returns>
        private List<ReportPreset> GetPresetsCommand(IRepositoryLocator locator)
        {
            // Only Id and Name are projected into the DTO, so the parameters are filled in
            // separately below. This takes two queries instead of one per preset.
            DetachedCriteria presetCrit = DetachedCriteria.For<Domain.Entities.Reports.ReportPreset>()
                .SetProjection(Projections.ProjectionList()
                    .Add(Projections.Property("Id"), "Id")
                    .Add(Projections.Property("Name"), "Name"))
                .SetResultTransformer(Transformers.AliasToBean(typeof(ReportPreset)));
            IList<ReportPreset> presets = locator.FindAll<Domain.Entities.Reports.ReportPreset, ReportPreset>(presetCrit);

            DetachedCriteria paramCrit = DetachedCriteria.For<Domain.Entities.Reports.ReportPresetParameter>()
                .SetProjection(Projections.ProjectionList()
                    .Add(Projections.Property("Preset.Id"), "PresetId")
                    .Add(Projections.Property("Key"), "Key")
                    .Add(Projections.Property("Value"), "Value"))
                .SetResultTransformer(Transformers.AliasToBean(typeof(ReportPresetParameter)));
            IList<ReportPresetParameter> parameters = locator.FindAll<Domain.Entities.Reports.ReportPresetParameter, ReportPresetParameter>(paramCrit);

            // Map the parameters to the report
            IDictionary<long, ReportPreset> presetMap = presets.ToDictionary(item => item.Id);
            foreach (ReportPresetParameter parameter in parameters)
            {
                // Parameters whose preset was not returned are skipped.
                if (presetMap.ContainsKey(parameter.PresetId))
                {
                    presetMap[parameter.PresetId].Parameters.Add(parameter);
                }
            }

            return presets.ToList();
        }

        /// <summary>
        /// Creates a new report preset in the database.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="presetDto">
        /// The dto class containing the information for the new preset.
        /// </param>
        /// <returns></returns>
        private ReportPreset CreatePresetCommand(IRepositoryLocator locator, ReportPreset presetDto)
        {
            Domain.Entities.Reports.ReportPreset preset = new Domain.Entities.Reports.ReportPreset();
            preset.Name = presetDto.Name;
            preset.Parameters = new List<Domain.Entities.Reports.ReportPresetParameter>();
            foreach (ReportPresetParameter param in presetDto.Parameters)
            {
                Domain.Entities.Reports.ReportPresetParameter paramEntity = new Domain.Entities.Reports.ReportPresetParameter();
                // Each parameter points back to its preset so the relationship is persisted from
                // both sides when the preset is saved.
                paramEntity.Preset = preset;
                paramEntity.Key = param.Key;
                paramEntity.Value = param.Value;
                preset.Parameters.Add(paramEntity);
            }

            locator.Save(preset);
            // The id is read after Save, so it reflects whatever the repository assigned to the
            // entity.
            presetDto.Id = preset.Id;
            return presetDto;
        }

        /// <summary>
        /// Deletes the preset with the specified id from the database.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="id">
        /// The id of the preset sto delete.
        /// </param>
        private void DeletePresetCommand(IRepositoryLocator locator, long id)
        {
            Domain.Entities.Reports.ReportPreset preset = locator.GetById<Domain.Entities.Reports.ReportPreset>(id);
            // An unknown id reaches Delete with whatever GetById returns for it.
            locator.Delete(preset);
        }

        #endregion
    } // ReportsService
} // LORVIVIO.Statistics.Server.Services
