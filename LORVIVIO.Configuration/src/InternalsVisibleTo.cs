// The reports.xml loader's pieces in src/Reports (AutomatedReports, ReportGeneratorConfig) build with
// LORVIVIO.Base.Configuration, whose ReportsConfig creates them; they derive from ConfigBase and create
// ParameterList, internal to this assembly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LORVIVIO.Base.Configuration")]
