/*
 * Holds one trigger and the jobs grouped under it, keyed by string; the constructor leaves the
 * trigger null and starts with an empty, non-null dictionary.
 */
using System.Collections.Generic;

namespace LORVIVIO.ToolsPortal.Classes
{
    public class AutomationTriggerGroupedJobs
    {
        public SimplifiedJobTriggerModel GroupJobTrigger { get; set; }
        public IDictionary<string, SimplifiedJobModel> GroupJobsDict { get; set; }

        public AutomationTriggerGroupedJobs()
        {
            this.GroupJobTrigger = null;
            this.GroupJobsDict = new Dictionary<string, SimplifiedJobModel>();
        }
    }
} // LORVIVIO.ToolsPortal.Classes namespace
