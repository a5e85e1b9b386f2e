/*
 * Holds one recipient's name, email address and notification rule, and turns a comma-separated
 * rule string into NotificationRule flags. The constructor stores its arguments as given, and the
 * private setters keep them fixed after construction. NotifyStringToRule is static and depends
 * only on its input string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Pipeline.Automation.Common.Notifications
{
    /// <summary>
    /// Notification recipient.
    /// </summary>
    public sealed class NotificationRecipient : IEmailRecipient
    {
        #region Properties
        /// <summary>
        /// Recipient name.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Recipient email address.
        /// </summary>
        public String Email { get; private set; }

        /// <summary>
        /// Recipient notification rule.
        /// </summary>
        public NotificationRule Rule { get; private set; }

        /// <summary>
        /// Monitoring locations.
        /// </summary>
        public IEnumerable<MonitoringLocation> MonitoringLocations { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="email"></param>
        /// <param name="notify"></param>
        public NotificationRecipient(String name, String email, NotificationRule notify)
        {
            Name = name;
            Email = email;
            Rule = notify;
            // The list starts empty rather than null, so callers can enumerate locations without a
            // null check.
            MonitoringLocations = new List<MonitoringLocation>();
        }
        #endregion // Constructor

        #region Static Methods
        /// <summary>
        /// Convert string to NotificationRule.
        /// </summary>
        /// <param name="ruleString"></param>
        /// <returns></returns>
        public static NotificationRule NotifyStringToRule(String ruleString)
        {
            // The result starts at Never and gains flags by bitwise OR, so elements combine:
            // "completed, errors" yields OnCompleted | OnErrors.
            NotificationRule rule = NotificationRule.Never;
            // A null ruleString throws NullReferenceException here. An empty string splits into
            // one empty element that matches no case, so the result stays Never.
            String[] rules = ruleString.Split(new char[] { ',' });
            List<String> ruleElements = rules.Select(s => s.Trim()).ToList();

            // Matching is exact and case-sensitive after trimming. The switch has no default, so
            // "Errors" or an unknown word is ignored.
            foreach (String element in ruleElements)
            {
                switch (element)
                {
                    case "none":
                        break;
                    case "completed":
                        rule |= NotificationRule.OnCompleted;
                        break;
                    case "warnings":
                        rule |= NotificationRule.OnWarnings;
                        break;
                    case "errors":
                        rule |= NotificationRule.OnErrors;
                        break;
                    case "exceptions":
                        rule |= NotificationRule.OnExceptions;
                        break;
                    case "shutdown":
                        rule |= NotificationRule.OnShutdown;
                        break;
                    case "startup":
                        rule |= NotificationRule.OnStartup;
                        break;
                    case "alert":
                        rule |= NotificationRule.OnGeneralAlert;
                        break;
                    // The plural "alerts" sets exceptions, shutdown, startup and general alerts
                    // together, while "alert" sets only OnGeneralAlert.
                    case "alerts":
                        rule |= NotificationRule.OnExceptions;
                        rule |= NotificationRule.OnShutdown;
                        rule |= NotificationRule.OnStartup;
                        rule |= NotificationRule.OnGeneralAlert;
                        break;
                    case "assigned":
                        rule |= NotificationRule.OnAssigned;
                        break;
                    // Assigning instead of ORing drops flags from earlier elements, but later
                    // elements are still ORed onto OnAll.
                    case "all":
                        rule = NotificationRule.OnAll;
                        break;
                }
            }
            return (rule);
        }
        #endregion // Static Methods
    } // NotificationRecipient
} // LORVIVIO.Pipeline.Automation.Common.Notifications
