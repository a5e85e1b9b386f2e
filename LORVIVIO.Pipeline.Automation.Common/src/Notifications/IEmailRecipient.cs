using System;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Automation.Common.Notifications
{
    /// <summary>
    /// When a recipient is notified.
    /// </summary>
    [Flags]
    public enum NotificationRule
    {
        Never = 0,
        OnCompleted = 1 << 0,
        OnWarnings = 1 << 1,
        OnErrors = 1 << 2,
        OnExceptions = 1 << 3,
        OnShutdown = 1 << 4,
        OnStartup = 1 << 5,
        OnGeneralAlert = 1 << 6,
        OnAssigned = 1 << 7,
        OnAll = OnCompleted | OnWarnings | OnErrors | OnExceptions | OnShutdown | OnStartup | OnGeneralAlert | OnAssigned,
        All = OnAll,
    }

    /// <summary>
    /// A location a recipient watches, with its own rule.
    /// </summary>
    public class MonitoringLocation
    {
        public String Location { get; private set; }
        public NotificationRule Rule { get; private set; }

        public MonitoringLocation(String location, NotificationRule rule)
        {
            this.Location = location;
            this.Rule = rule;
        }
    } // MonitoringLocation

    /// <summary>
    /// Someone notified by email.
    /// </summary>
    public interface IEmailRecipient
    {
        String Name { get; }
        String Email { get; }
        NotificationRule Rule { get; }
        IEnumerable<MonitoringLocation> MonitoringLocations { get; }
    } // IEmailRecipient

    /// <summary>
    /// Sends mail meant for addresses matching a pattern to another address instead.
    /// </summary>
    public class EmailRedirect
    {
        public String Email { get; private set; }
        public String Name { get; private set; }

        public EmailRedirect(String email, String name)
        {
            this.Email = email;
            this.Name = name;
        }
    } // EmailRedirect
} // LORVIVIO.Pipeline.Automation.Common.Notifications namespace
