using NHibernate.Mapping.ByCode;
using NHibernate.Type;
using LORVIVIO.Services.Persistence.Mappings;
using LORVIVIO.Services.Statistics.Data.Entities;

namespace LORVIVIO.Services.Statistics.Data.Mappings
{
    /// <summary>
    /// Mapping of <see cref="Application"/> to the Application table.
    /// </summary>
    public class ApplicationMap : DomainEntityBaseMap<Application>
    {
        public ApplicationMap()
        {
            this.Property(x => x.ApplicationName);
            this.Property(x => x.Version);
            this.Property(x => x.Project);
            this.Property(x => x.ToolsRoot);
            this.Property(x => x.LaunchLocation);
        }
    }

    /// <summary>
    /// Mapping of <see cref="User"/> to the User table.
    /// </summary>
    public class UserMap : DomainEntityBaseMap<User>
    {
        public UserMap()
        {
            this.Property(x => x.UserName);
            this.Property(x => x.Studio);
        }
    }

    /// <summary>
    /// Mapping of <see cref="Machine"/> to the Machine table.
    /// </summary>
    public class MachineMap : DomainEntityBaseMap<Machine>
    {
        public MachineMap()
        {
            this.Property(x => x.MachineName);
            this.Property(x => x.ProcessorName);
            this.Property(x => x.LogicalProcessorCount);
            this.Property(x => x.CoreCount);
            this.Property(x => x.MemoryCapacity);
            this.Property(x => x.GraphicsCardName);
        }
    }

    /// <summary>
    /// Mapping of <see cref="ApplicationSession"/> to the ApplicationSession table; timestamps
    /// are kept and read back as UTC.
    /// </summary>
    public class ApplicationSessionMap : DomainEntityBaseMap<ApplicationSession>
    {
        public ApplicationSessionMap()
        {
            this.Property(x => x.SessionGuid);
            this.Property(x => x.OpenTimestamp, m => m.Type<UtcDateTimeType>());
            this.Property(x => x.CloseTimestamp, m => m.Type<UtcDateTimeType>());
            this.Property(x => x.ExitCode);
            this.ManyToOne(x => x.ParentSession, m => { m.Column("ParentSessionId"); m.ForeignKey("FK_ApplicationSession_ParentSession"); });
            this.ManyToOne(x => x.Application, m => { m.Column("ApplicationId"); m.ForeignKey("FK_ApplicationSession_Application"); });
            this.ManyToOne(x => x.User, m => { m.Column("UserId"); m.ForeignKey("FK_ApplicationSession_User"); });
            this.ManyToOne(x => x.Machine, m => { m.Column("MachineId"); m.ForeignKey("FK_ApplicationSession_Machine"); });
        }
    }
} // LORVIVIO.Services.Statistics.Data.Mappings namespace
