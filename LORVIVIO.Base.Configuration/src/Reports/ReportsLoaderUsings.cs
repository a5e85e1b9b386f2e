// The reports.xml loader's pieces that stand in LORVIVIO.Configuration (src/Reports/AutomatedReports.cs and
// ReportGeneratorConfig.cs, built with this assembly) name IEnvironment and the report types of this namespace
// without importing them.
global using IEnvironment = LORVIVIO.Base.IEnvironment;
global using LORVIVIO.Base.Configuration.Reports;
