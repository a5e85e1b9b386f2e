/*
 * Builds CodeBuilder2Job instances in three ways: from a branch plus an XML element, as one job
 * per solution item of each dispatch group for a changelist, and as one merged job that stands in
 * for a set of compatible jobs. Every path ends in CreateNonPublicUsingActivator, which calls a
 * non-public instance constructor through reflection with an argument array, so the order and
 * types of the arguments must match a constructor of CodeBuilder2Job. A missing constructor, or
 * jobs whose properties differ, is logged through a static universal log and gives a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;


namespace LORVIVIO.Pipeline.Automation.Common.JobFactories
{
    public static class CodeBuilder2JobFactory
    {
        /// <summary>
        /// Returns null, after logging, when CodeBuilder2Job has no non-public constructor taking
        /// (IBranch, XElement).
        /// </summary>
        public static CodeBuilder2Job CreateJob(IBranch branch, XElement xelement)
        {
            return CreateUsingActivator(branch, xelement);
        }


        /// <summary>
        /// Jobs are created from the files in the changeList; There is one Job per solution item of each dispatch group described in the dispatchScheme.
        /// </summary>
        public static IEnumerable<CodeBuilder2Job> CreateJobsForChangelist(Changelist changelist,
                                                                           IEnumerable<FileMapping> changeListFileMappings, 
                                                                           DispatchScheme dispatchScheme,
                                                                           IEnumerable<string> monitoredPaths,
                                                                           IBranch branch)
        {
            ICollection<CodeBuilder2Job> result = new List<CodeBuilder2Job>();

            // An empty changelist gives an empty list. The mappings are enumerated again below by
            // Count and foreach, so a lazy sequence is evaluated several times.
            if (!changeListFileMappings.Any())
            {
                Log.ErrorCtx(LOG_CTX, "No files in changelist : this is unexpected.");
                return result;
            }

            // One id is created per call and passed to every job from every group, so all jobs
            // from this changelist carry the same trigger id.
            Guid triggerId = Guid.NewGuid();
            int totalJobsCreated = 0;
            foreach (DispatchGroup dispatchGroup in dispatchScheme.Groups)
            {
                Log.MessageCtx(LOG_CTX, "Considering dispatch group '{0}', which has {1} items", dispatchGroup.Name, dispatchGroup.Items.Count());
                // Sits inside the group loop, so the changelist's file list is logged once for
                // each group.
                Log.MessageCtx(LOG_CTX, "Creating CodeBuilder2Jobs from changelist {0} with the following {1} files:", changelist.Number, changeListFileMappings.Count());
                foreach (FileMapping fileMapping in changeListFileMappings)
                {
                    Log.MessageCtx(LOG_CTX, "\t'{0}'", fileMapping.DepotFilename);
                }

                // We've got a change to consider for processing.
                var filenames = new List<string>();
                // A new list is built for each group, and every job in that group gets this same
                // instance holding all the changelist's depot filenames, whichever group it
                // belongs to.
                foreach (FileMapping fm in changeListFileMappings)
                    filenames.Add(fm.DepotFilename);

                
                // Only SolutionItem entries make jobs; other item kinds are skipped. For example,
                // a group with three items, two of them solutions, makes two jobs, logged as 1/2
                // and 2/2.
                var solutionItems = dispatchGroup.Items.Where(dg => dg is SolutionItem);
                int countOfJobsToCreate = solutionItems.Count();
                int jobIndex = 0;

                Log.MessageCtx(LOG_CTX, " ");
                foreach (IItem item in solutionItems)
                {
                    SolutionItem solution = (SolutionItem)item;
                    // {4,12} right-aligns the platform in 12 characters and {5,-12} left-aligns
                    // the build config, so the columns line up across log lines.
                    Log.MessageCtx(LOG_CTX, "Creating CodeBuilder2Job ({0}/{1}) for {2} from changelist {3} : ({4,12}|{5,-12}) : \t{6}", jobIndex + 1, countOfJobsToCreate, dispatchGroup.MachineName, changelist.Number, solution.Platform, solution.BuildConfig, solution.SolutionFilename);

                    // The command lists and labels come from the item, not from the group.
                    CodeBuilder2Job job = CreateUsingActivator( changelist,
                                                                        filenames,
                                                                        solution, 
                                                                        branch, 
                                                                        monitoredPaths, 
                                                                        item.PrebuildCommands,
                                                                        item.PostbuildCommands,
                                                                        item.Labels,
                                                                        triggerId);
                    result.Add(job);                                                                                                      
                    ++jobIndex;

                }
                // After the inner loop, jobIndex equals the number of solution items in this
                // group, so the total adds up the jobs across all groups.
                totalJobsCreated += jobIndex;
            }

            Log.MessageCtx(LOG_CTX, 
                "Created {0} Codebuilder2 jobs for CL {1} with triggerId {2}", totalJobsCreated, changelist.Number, triggerId.ToString());
            return result;
        }


        /// <summary>
        /// Merges jobs into one. Each property read through Distinct().Single() must have exactly
        /// one value across all jobs. Single throws InvalidOperationException on an empty input or
        /// on two different values, such as Debug and Release build configs. That exception is
        /// caught below, and then both the return value and jobsConsumed are null.
        /// </summary>
        public static CodeBuilder2Job CreateConsumingJob(LORVIVIO.Configuration.CommandOptions options, 
                                                            IEnumerable<CodeBuilder2Job> jobsToConsume, 
                                                            out IEnumerable<CodeBuilder2Job> jobsConsumed)
        {
            try
            {
                String solutionFilename = jobsToConsume.Select(j => j.SolutionFilename).Distinct().Single();
                String targetDir = jobsToConsume.Select(j => j.TargetDir).Distinct().Single();
                var publishDir = jobsToConsume.Select(j => j.PublishDir).Distinct().Single();
                var buildConfig = jobsToConsume.Select(j => j.BuildConfig).Distinct().Single();
                var platform = jobsToConsume.Select(j => j.Platform).Distinct().Single();
                var tool = jobsToConsume.Select(j => j.Tool).Distinct().Single();
                var rebuild = jobsToConsume.Select(j => j.Rebuild).Distinct().Single();
                var requiresNotify = jobsToConsume.Select(j=>j.RequiresPostJobNotification).Distinct().Single();
                // SkipConsume is only checked for sameness; its value is not used.
                jobsToConsume.Select(j => j.SkipConsume).Distinct().Single();

                // Prebuild and postbuild commands and labels are taken from the first job without
                // checking that the other jobs have the same values.
                var firstJob = jobsToConsume.First();
                var prebuildCommands = firstJob.PrebuildCommands;
                var postbuildCommands = firstJob.PostbuildCommands;
                var labels = firstJob.Labels;
                // A first job with Normal priority makes a High merged job; any other priority
                // makes a Normal one.
                Priority priority = (firstJob.Priority == JobPriority.Normal) ? Priority.High : Priority.Normal;
                IEnumerable<ITrigger> triggers = jobsToConsume.Select(j => j.Trigger);

                SolutionItem si = new SolutionItem(
                    solutionFilename,
                    targetDir,
                    publishDir,
                    priority,
                    platform,
                    buildConfig,
                    tool,
                    rebuild,
                    prebuildCommands,
                    postbuildCommands,
                    labels,
                    -3,
                    requiresNotify
                );

                IBranch jobbranch;
                IProject project;
                // The project and branch are derived from the first job only. If that fails, the
                // method logs an error and returns null with jobsConsumed null.
                if (!jobsToConsume.First().GetProjectAndBranch(options, Log, out project, out jobbranch))
                {
                    Log.ErrorCtx(LOG_CTX, "Job binding: Couldn't derive project and branch for codebuilder job");
                    jobsConsumed = null;
                    return null;
                }

                // The new job receives the triggers of every consumed job. jobsConsumed is set to
                // the input sequence only when the merge succeeds.
                CodeBuilder2Job consumingJob = CreateUsingActivator(triggers, si, jobbranch);
                jobsConsumed = jobsToConsume;
                return consumingJob;
            }
            catch (System.InvalidOperationException e)
            {
                // Only InvalidOperationException is caught here; any other exception reaches the
                // caller.
                Log.ToolExceptionCtx(LOG_CTX, e, "Distinct binding of jobs has non single properties that would be bound");
            }
            jobsConsumed = null;
            return null;
        }

#region member objects 

        /// <summary>
        /// Wrap up activating the object, to allow us iterate approaches more quickly.
        /// </summary>
        private static CodeBuilder2Job CreateUsingActivator(IEnumerable<ITrigger> triggers, 
                                                            SolutionItem solutionItem,
                                                            IBranch branch)
        {
            // Each merged job gets a new id and a UTC creation time; DateTime.Now.ToUniversalTime
            // gives the same instant as DateTime.UtcNow.
            Guid id = Guid.NewGuid();
            var now = DateTime.Now.ToUniversalTime();
            return CreateNonPublicUsingActivator(new object[] { triggers, solutionItem, branch, id, now });
        }
        private static CodeBuilder2Job CreateUsingActivator(Changelist change,
                                                            IEnumerable<string> pathnamesToProcess,
                                                            SolutionItem solutionItem,
                                                            IBranch branch,
                                                            IEnumerable<string> monitoringPaths,
                                                            IEnumerable<string> prebuildCommands,
                                                            IEnumerable<string> postbuildCommands,
                                                            IEnumerable<string> labels,
                                                            Guid triggerId)
        {
            // The array order must match the parameter order of the changelist constructor of
            // CodeBuilder2Job, ending with the trigger id.
            return CreateNonPublicUsingActivator(new object[] { change,
                                                                        pathnamesToProcess,
                                                                        solutionItem,
                                                                        branch,
                                                                        monitoringPaths,
                                                                        prebuildCommands,
                                                                        postbuildCommands,
                                                                        labels,
                                                                        triggerId});
        }

        private static CodeBuilder2Job CreateUsingActivator(IBranch branch, XElement xelement)
        {
            return CreateNonPublicUsingActivator(new object[] { branch, xelement });
        }

        /// <summary>
        /// NonPublic | Instance lets reflection find non-public constructors, and the null binder
        /// picks an overload by the runtime types of the arguments. A MissingMethodException is
        /// logged and gives null; an exception thrown inside the constructor arrives wrapped in
        /// TargetInvocationException and is not caught.
        /// </summary>
        private static CodeBuilder2Job CreateNonPublicUsingActivator(object[] args)
        {
            try
            {
                return (CodeBuilder2Job)Activator.CreateInstance(typeof(CodeBuilder2Job),
                   System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, args, null);
            }
            catch (System.MissingMethodException ex)
            {
                Log.ToolExceptionCtx(LOG_CTX,ex, "Factory failed : constructor missing?");
            }
            return null;
        }
#endregion // member objects

#region static helpers   
        const string LOG_CTX = "CodeBuilder2JobFactory";
        private static IUniversalLog Log { get; set; }
        /// <summary>
        /// Runs before the first use of any static member, so Log is set before any factory method
        /// writes to it.
        /// </summary>
        static CodeBuilder2JobFactory()
        {
            LogFactory.Initialize();
            Log = LogFactory.CreateUniversalLog(LOG_CTX);
        }
#endregion // static helpers
    }
}
