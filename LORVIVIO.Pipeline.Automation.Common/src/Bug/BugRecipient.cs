/*
 * Describes who receives a bug about a job and for which outcomes. BugRule is a flags enum, so
 * rules combine. NotifyStringToRule builds a rule from the notification file's text, and
 * BugRecipient keeps the values it is built with, read-only after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Pipeline.Automation.Common.Bug
{
    /// <summary>
    /// When a bug is filed for a job.
    /// </summary>
    [Flags]
    public enum BugRule
    {
        /// <summary>
        /// Never has no flag set, so HasFlag(Never) is true for every rule.
        /// </summary>
        Never = 0,
        /// <summary>
        /// Each rule is its own bit: OnErrors is 1 and OnWarnings is 2.
        /// </summary>
        OnErrors = 1 << 0,
        OnWarnings = 1 << 1,
    }

    /// <summary>
    /// Who and how a bug for a job is filed.
    /// </summary>
    public interface IBugRecipient
    {
        String Owner { get; }
        String Qa { get; }
        String Reviewer { get; }
        IEnumerable<String> CcList { get; }
        String Component { get; }
        String Tag { get; }
        String Class { get; }
        String Priority { get; }
        BugRule Rule { get; }
        float EstimatedTime { get; }
    } // IBugRecipient

    /// <summary>
    /// A bug recipient from the notification file.
    /// </summary>
    public sealed class BugRecipient : IBugRecipient
    {
        public String Owner { get; private set; }
        public String Qa { get; private set; }
        public String Reviewer { get; private set; }
        public IEnumerable<String> CcList { get; private set; }
        public String Component { get; private set; }
        public String Tag { get; private set; }
        public String Class { get; private set; }
        public String Priority { get; private set; }
        public BugRule Rule { get; private set; }
        public float EstimatedTime { get; private set; }

        /// <summary>
        /// Stores every argument as given, nulls included; nothing is validated.
        /// </summary>
        public BugRecipient(String owner, String qa, String reviewer, IEnumerable<String> ccList, String component, String tag,
            String bugClass, String priority, BugRule rule, float estimatedTime)
        {
            this.Owner = owner;
            this.Qa = qa;
            this.Reviewer = reviewer;
            this.CcList = ccList;
            this.Component = component;
            this.Tag = tag;
            this.Class = bugClass;
            this.Priority = priority;
            this.Rule = rule;
            this.EstimatedTime = estimatedTime;
        }

        /// <summary>
        /// Rule from its comma-separated words ("errors", "warnings", "all").
        /// </summary>
        public static BugRule NotifyStringToRule(String ruleString)
        {
            // Words are trimmed but compared case-sensitively; unknown words are ignored, and an
            // empty string gives Never. For "errors, warnings" the loop ORs 1 and 2 into 3. The
            // word "all" sets both flags, and no later word can clear them. A null string throws
            // on Split.
            BugRule rule = BugRule.Never;
            foreach (String element in ruleString.Split(',').Select(s => s.Trim()))
            {
                if (element == "errors")
                    rule |= BugRule.OnErrors;
                else if (element == "warnings")
                    rule |= BugRule.OnWarnings;
                else if (element == "all")
                    rule = BugRule.OnErrors | BugRule.OnWarnings;
            }
            return (rule);
        }
    } // BugRecipient
} // LORVIVIO.Pipeline.Automation.Common.Bug namespace
