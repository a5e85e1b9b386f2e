/*
 * FluentMigrator migration for the statistics database that builds the session schema in
 * dependency order. It first creates the Application, User and Machine tables, then
 * ApplicationSession, which refers to them and to itself. Next come ProfileSession and the
 * self-referencing ProfileSample tree, and last the joined ExportProfileSession table with its
 * platform and file link tables. Down drops the same tables in reverse order. Names must stay in
 * step with the NHibernate mappings.
 */
using FluentMigrator;
using LORVIVIO.Services.Persistence.Migrations;

namespace LORVIVIO.Services.Statistics.Data.Migrations
{
    /// <summary>
    /// Creates the tables of the application and profile sessions, as the mappings in
    /// LORVIVIO.Services.Statistics.Data.Mappings name them.
    /// </summary>
    [DatetimeMigration("statistics", 2015, 1, 1, 0, 0, "Application and profile session tables.")]
    public class CreateSessionTables : Migration
    {
        public override void Up()
        {
            // Each foreign key needs its target table to exist already, so lookup tables come
            // first.
            Create.Table("Application")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("ApplicationName").AsString(255).Nullable()
                .WithColumn("Version").AsString(255).Nullable()
                .WithColumn("Project").AsString(255).Nullable()
                .WithColumn("ToolsRoot").AsString(1024).Nullable()
                .WithColumn("LaunchLocation").AsString(1024).Nullable();

            Create.Table("User")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("UserName").AsString(255).Nullable()
                .WithColumn("Studio").AsString(255).Nullable();

            // LogicalProcessorCount and CoreCount are not nullable, so every machine row needs
            // them. MemoryCapacity is a decimal of 20 digits with no scale, wide enough for any
            // unsigned 64-bit value (up to about 1.8e19).
            Create.Table("Machine")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("MachineName").AsString(255).Nullable()
                .WithColumn("ProcessorName").AsString(255).Nullable()
                .WithColumn("LogicalProcessorCount").AsInt64().NotNullable()
                .WithColumn("CoreCount").AsInt64().NotNullable()
                .WithColumn("MemoryCapacity").AsDecimal(20, 0).NotNullable()
                .WithColumn("GraphicsCardName").AsString(255).Nullable();

            // SessionGuid is unique, so inserting a repeated guid fails. ParentSessionId refers
            // back to this table, so sessions can nest.
            Create.Table("ApplicationSession")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("SessionGuid").AsGuid().NotNullable().Unique()
                .WithColumn("OpenTimestamp").AsDateTime().NotNullable()
                .WithColumn("CloseTimestamp").AsDateTime().Nullable()
                .WithColumn("ExitCode").AsInt32().Nullable()
                .WithColumn("ParentSessionId").AsInt64().Nullable()
                    .ForeignKey("FK_ApplicationSession_ParentSession", "ApplicationSession", "Id")
                .WithColumn("ApplicationId").AsInt64().Nullable()
                    .ForeignKey("FK_ApplicationSession_Application", "Application", "Id")
                .WithColumn("UserId").AsInt64().Nullable()
                    .ForeignKey("FK_ApplicationSession_User", "User", "Id")
                .WithColumn("MachineId").AsInt64().Nullable()
                    .ForeignKey("FK_ApplicationSession_Machine", "Machine", "Id");

            // SessionGuid is not unique here. The parent is kept by guid with no foreign key, so
            // ParentSessionGuid need not match any row. Both times are required.
            Create.Table("ProfileSession")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("ApplicationSessionId").AsInt64().Nullable()
                    .ForeignKey("FK_ProfileSession_ApplicationSession", "ApplicationSession", "Id")
                .WithColumn("SessionGuid").AsGuid().NotNullable()
                .WithColumn("ParentSessionGuid").AsGuid().Nullable()
                .WithColumn("Name").AsString(255).Nullable()
                .WithColumn("StartTime").AsDateTime().NotNullable()
                .WithColumn("EndTime").AsDateTime().NotNullable();

            // ParentSampleId refers back to this table and builds the sample tree. Rows where it
            // is null are the top-level samples the ProfileSession mapping loads.
            Create.Table("ProfileSample")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("ProfileSessionId").AsInt64().Nullable()
                    .ForeignKey("FK_ProfileSample_ProfileSession", "ProfileSession", "Id")
                .WithColumn("ParentSampleId").AsInt64().Nullable()
                    .ForeignKey("FK_ProfileSample_ParentSample", "ProfileSample", "Id")
                .WithColumn("Metric").AsString(255).Nullable()
                .WithColumn("StartTime").AsDateTime().NotNullable()
                .WithColumn("EndTime").AsDateTime().NotNullable();

            // No identity column: the key is copied from the ProfileSession row, which the
            // joined-subclass mapping inserts first.
            Create.Table("ExportProfileSession")
                .WithColumn("ProfileSessionId").AsInt64().PrimaryKey()
                    .ForeignKey("FK_ExportProfileSession_ProfileSession", "ProfileSession", "Id")
                .WithColumn("IncredibuildEnabled").AsBoolean().NotNullable()
                .WithColumn("IncredibuildStandalone").AsBoolean().NotNullable()
                .WithColumn("IncredibuildForcedCPUCount").AsInt32().NotNullable()
                .WithColumn("PrivateBytesStart").AsInt64().NotNullable()
                .WithColumn("PrivateBytesEnd").AsInt64().NotNullable()
                .WithColumn("Success").AsBoolean().NotNullable()
                .WithColumn("ToolsVersion").AsString(255).Nullable();

            // No primary key, matching the mapping's bag, so one session can list the same
            // platform twice.
            Create.Table("ExportProfileSessionPlatform")
                .WithColumn("ExportProfileSessionId").AsInt64().NotNullable()
                    .ForeignKey("FK_ExportProfileSessionPlatform_Session", "ExportProfileSession", "ProfileSessionId")
                .WithColumn("Platform").AsInt32().NotNullable();

            Create.Table("ExportFile")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("Filepath").AsString(1024).Nullable();

            // This link table has no key of its own, so duplicate session and file pairs are not
            // prevented.
            Create.Table("ExportProfileSessionFile")
                .WithColumn("ExportProfileSessionId").AsInt64().NotNullable()
                    .ForeignKey("FK_ExportProfileSessionFile_Session", "ExportProfileSession", "ProfileSessionId")
                .WithColumn("ExportFileId").AsInt64().NotNullable()
                    .ForeignKey("FK_ExportProfileSessionFile_ExportFile", "ExportFile", "Id");
        }

        /// <summary>
        /// Drops in reverse order of creation, link tables first and lookup tables last, so no
        /// table is dropped while another still refers to it.
        /// </summary>
        public override void Down()
        {
            Delete.Table("ExportProfileSessionFile");
            Delete.Table("ExportFile");
            Delete.Table("ExportProfileSessionPlatform");
            Delete.Table("ExportProfileSession");
            Delete.Table("ProfileSample");
            Delete.Table("ProfileSession");
            Delete.Table("ApplicationSession");
            Delete.Table("Machine");
            Delete.Table("User");
            Delete.Table("Application");
        }
    }
} // LORVIVIO.Services.Statistics.Data.Migrations namespace
