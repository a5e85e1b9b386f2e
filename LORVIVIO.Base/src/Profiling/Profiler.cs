/*
 * Times nested named tasks: ProfilerFactory hands out either a Profiler that builds a tree of Task
 * objects or a StubProfiler whose calls do nothing. Profiler keeps a root task and a current task.
 * StartTask attaches each new task under the current one and makes it current, and StopTask stops
 * a task and steps current back to its parent. WriteLog writes the tree depth-first as
 * comma-separated lines. Start and stop calls need to nest, because StopTask moves up from the
 * current task, not from the task passed in.
 */
using System.IO;
using System;

namespace LORVIVIO.Base.Profiling
{
    [Obsolete("Use Universal Log profiling messages.")]
    public static class ProfilerFactory
    {
        #region Factory functions
        public static IProfiler CreateProfiler()
        {
            return new Profiler();
        }

        public static IProfiler CreateStubProfiler()
        {
            return new StubProfiler();
        }
        #endregion //Factory functions
    }

    [Obsolete("Use Universal Log profiling messages.")]
    class Profiler : IProfiler
    {
        #region IProfiler functions
        /// <summary>
        /// The first task started becomes the root; later ones become children of whatever task is
        /// current, so starting a task after the root was stopped still adds it under the root.
        /// </summary>
        public ITask StartTask(string taskName)
        {
            Task newTask = new Task(taskName);
            if (rootTask_ != null)
            {
                currentTask_.AddChildTask(newTask);
                currentTask_ = newTask;
            }
            else
            {
                rootTask_ = currentTask_ = newTask;
            }

            return newTask;
        }

		/// <summary>
		/// The cast to Task means only tasks created by this profiler can be passed.
		/// </summary>
		public void StopTask(ITask task)
        {
            Task castTask = (Task)task;
            castTask.Stop();

            // Set the current task to be the parent in the tree (if it exists)
            // Don't let stop tasks take the top task away
            if (currentTask_.Parent != null)
                currentTask_ = currentTask_.Parent;
        }

        /// <summary>
        /// Creates the output directory if it is missing; File.CreateText overwrites any existing
        /// file.
        /// </summary>
        public void WriteLog(string pathname)
        {
            string outputPath = System.IO.Path.GetDirectoryName(pathname);
            if (!string.IsNullOrEmpty(outputPath) && !System.IO.Directory.Exists(outputPath))
                System.IO.Directory.CreateDirectory(outputPath);

            using (StreamWriter file = File.CreateText(pathname))
            {
                OutputProfileTaskRecursive(rootTask_, file, 0);
            }
        }
        #endregion // IProfiler functions

        #region Static Internal functions
        /// <summary>
        /// Each line puts the name after hierarchyLevel commas and pads with more commas so the
        /// elapsed time lands in a fixed column. At level 2, a task Load taking 12 ms gives
        /// ",,Load,,,,,,,,12" (2 + 8 = 10 commas). Below 10 levels of depth no padding is written
        /// and the time shifts right.
        /// </summary>
        static void OutputProfileTaskRecursive(Task task, StreamWriter writer, int hierarchyLevel)
        {
            for (int i = 0; i < hierarchyLevel; ++i)
                writer.Write(',');
            writer.Write(task.Name);

            for (int i = maxNumIndents_; i > hierarchyLevel; --i)
                writer.Write(',');
            writer.WriteLine(task.ElapsedMilliseconds);

            if (task.Children != null)
            {
                foreach (var child in task.Children)
                {
                    OutputProfileTaskRecursive(child, writer, hierarchyLevel + 1);
                }
            }
        }

        #endregion

        #region Member variables
        private Task rootTask_;
        private Task currentTask_;

        /// <summary>
        /// Number of commas written before the elapsed-time column.
        /// </summary>
        private static int maxNumIndents_ = 10;
        #endregion
    }

    /* StubProfiler is used when we don't want to actually profile the code (e.g. on consoles).
     * It replaces Profiler in the interface and functionally does nothing to profile the code, but does compile.
     */
    [Obsolete("Use Universal Log profiling messages.")]
    class StubProfiler : IProfiler
    {
        #region IProfiler functions
        public StubProfiler()
        {
            
        }

        /// <summary>
        /// One StubTask is created for the type and returned for every StartTask call.
        /// </summary>
        static StubProfiler()
        {
            stubTask_ = new StubTask();
        }

        public ITask StartTask(string taskName)
        {
            return stubTask_;
        }

        public void StopTask(ITask task)
        {
            
        }

        public void WriteLog(string pathname)
        {
            
        }
        #endregion

        #region Member variables
        private static StubTask stubTask_;
        #endregion
    }

    [Obsolete("Use Universal Log profiling messages.")]
    class StubTask : ITask
    {
        internal StubTask()
        {
        }

        #region ITask functions
        public void Stop()
        {
            
        }
        #endregion
    }
}
