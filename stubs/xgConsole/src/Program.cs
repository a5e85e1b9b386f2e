// Stands in for the XGE console host program (xgConsole.exe): reads the XGE XML interface file it is
// given and runs its tasks as local processes, one at a time, in dependency order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace XgConsole
{
    /// <summary>
    /// One task of the build, with the settings it inherits from its groups, project and environment.
    /// </summary>
    internal class BuildTask
    {
        public String Name;
        public String Caption;
        public String ToolName;
        public String Params;
        public String WorkingDir;
        public String EnvName;
        public bool StopOnErrors;
        public bool SkipIfProjectFailed;
        public List<String> DependsOn = new List<String>();
        public List<BuildTask> Dependencies = new List<BuildTask>();
    }

    /// <summary>
    /// A tool of an environment.
    /// </summary>
    internal class BuildTool
    {
        public String Path;
        public String Params;
        public String SuccessExitCodes;
        public String WarningExitCodes;
    }

    /// <summary>
    /// An environment: its tools and variables.
    /// </summary>
    internal class BuildEnvironment
    {
        public Dictionary<String, BuildTool> Tools = new Dictionary<String, BuildTool>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<String, String> Variables = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
    }

    internal static class Program
    {
        private const int NoErrors = 0, Errors = 1, Fatal = 2;

        private static TextWriter s_log;
        private static readonly Object s_lock = new Object();

        private static int Main(String[] args)
        {
            String file = null, logFile = null;
            bool stopOnErrors = false;
            foreach (String arg in args)
            {
                // A switch is /NAME or /NAME=value; anything else (also an absolute path) is the file.
                if (!Regex.IsMatch(arg, @"^/[A-Za-z_]+(=|$)"))
                    file = file ?? arg;
                else if (arg.StartsWith("/LOG=", StringComparison.OrdinalIgnoreCase))
                    logFile = arg.Substring(5).Trim('"');
                else if (arg.Equals("/STOPONERRORS", StringComparison.OrdinalIgnoreCase))
                    stopOnErrors = true;
                else if (arg.Equals("/STOP", StringComparison.OrdinalIgnoreCase))
                    return (NoErrors); // Builds run inside this process; none is left to stop.
            }
            if (null == file)
            {
                Console.Error.WriteLine("Usage: xgConsole <XGE XML interface file> [/LOG=file] [/STOPONERRORS]");
                return (Fatal);
            }

            using (s_log = String.IsNullOrEmpty(logFile) ? TextWriter.Null : new StreamWriter(logFile))
            {
                try
                {
                    return (Build(Path.GetFullPath(file), stopOnErrors));
                }
                catch (Exception ex)
                {
                    Write("Fatal error: {0}", ex.Message);
                    return (Fatal);
                }
            }
        }

        private static void Write(String format, params Object[] args)
        {
            String line = String.Format(format, args);
            lock (s_lock)
            {
                Console.WriteLine(line);
                s_log.WriteLine(line);
            }
        }

        /// <summary>
        /// Run every project of the build set; the console's exit code.
        /// </summary>
        private static int Build(String file, bool stopOnErrors)
        {
            XElement buildSet = XDocument.Load(file).Root;
            Dictionary<String, BuildEnvironment> environments = new Dictionary<String, BuildEnvironment>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement xmlEnv in buildSet.Elements("Environments").Elements("Environment"))
            {
                BuildEnvironment env = new BuildEnvironment();
                foreach (XElement xmlTool in xmlEnv.Elements("Tools").Elements("Tool"))
                {
                    env.Tools[(String)xmlTool.Attribute("Name")] = new BuildTool()
                    {
                        Path = (String)xmlTool.Attribute("Path") ?? String.Empty,
                        Params = (String)xmlTool.Attribute("Params") ?? String.Empty,
                        SuccessExitCodes = (String)xmlTool.Attribute("SuccessExitCodes") ?? "0",
                        WarningExitCodes = (String)xmlTool.Attribute("WarningExitCodes") ?? String.Empty,
                    };
                }
                foreach (XElement xmlVar in xmlEnv.Elements("Variables").Elements("Variable"))
                    env.Variables[(String)xmlVar.Attribute("Name")] = (String)xmlVar.Attribute("Value") ?? String.Empty;
                environments[(String)xmlEnv.Attribute("Name")] = env;
            }

            int result = NoErrors;
            foreach (XElement xmlProject in buildSet.Elements("Project"))
            {
                int projectResult = BuildProject(xmlProject, environments, stopOnErrors);
                result = Math.Max(result, projectResult);
                if (Fatal == projectResult)
                    break;
            }
            Write("{0}", NoErrors == result ? "Build succeeded." : "Build failed.");
            return (result);
        }

        /// <summary>
        /// Run the tasks of one project in dependency order.
        /// </summary>
        private static int BuildProject(XElement xmlProject, Dictionary<String, BuildEnvironment> environments, bool stopOnErrors)
        {
            Write("Project: {0}", (String)xmlProject.Attribute("Name"));
            List<BuildTask> tasks = new List<BuildTask>();
            // Names of groups and tasks, to the tasks they stand for.
            Dictionary<String, List<BuildTask>> named = new Dictionary<String, List<BuildTask>>(StringComparer.OrdinalIgnoreCase);
            Collect(xmlProject, null, (String)xmlProject.Attribute("Env"), (String)xmlProject.Attribute("WorkingDir"),
                new List<String>(), false, tasks, named);

            foreach (BuildTask task in tasks)
            {
                foreach (String dependency in task.DependsOn)
                {
                    if (!named.ContainsKey(dependency))
                    {
                        Write("Fatal error: '{0}' depends on unknown task or group '{1}'.", task.Name, dependency);
                        return (Fatal);
                    }
                    task.Dependencies.AddRange(named[dependency].Where(t => t != task));
                }
            }

            // Order: a task runs once all its dependencies have run.
            List<BuildTask> order = new List<BuildTask>();
            HashSet<BuildTask> placed = new HashSet<BuildTask>();
            while (order.Count < tasks.Count)
            {
                BuildTask next = tasks.FirstOrDefault(t => !placed.Contains(t) && t.Dependencies.All(placed.Contains));
                if (null == next)
                {
                    Write("Fatal error: cyclic task dependencies.");
                    return (Fatal);
                }
                order.Add(next);
                placed.Add(next);
            }

            HashSet<BuildTask> failed = new HashSet<BuildTask>();
            // Each task here waits for the previous one to exit, even when the two share no
            // dependency. XGE itself can run such independent tasks at the same time, and can
            // distribute them to other machines.
            foreach (BuildTask task in order)
            {
                if (task.Dependencies.Any(failed.Contains) || (task.SkipIfProjectFailed && failed.Any()))
                {
                    Write("Task: {0} skipped.", task.Name);
                    failed.Add(task);
                    continue;
                }
                if (!RunTask(task, environments))
                {
                    failed.Add(task);
                    if (stopOnErrors || task.StopOnErrors)
                        break;
                }
            }
            return (failed.Any() ? Errors : NoErrors);
        }

        /// <summary>
        /// Gather the tasks below an element; groups pass their tool, environment, working
        /// directory, dependencies and StopOnErrors down to their tasks.
        /// </summary>
        private static List<BuildTask> Collect(XElement parent, String tool, String env, String workingDir,
            List<String> dependsOn, bool stopOnErrors, List<BuildTask> tasks, Dictionary<String, List<BuildTask>> named)
        {
            List<BuildTask> below = new List<BuildTask>();
            foreach (XElement xml in parent.Elements())
            {
                String name = (String)xml.Attribute("Name");
                List<String> deps = new List<String>(dependsOn);
                deps.AddRange(((String)xml.Attribute("DependsOn") ?? String.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                List<BuildTask> these;
                if ("TaskGroup" == xml.Name.LocalName)
                {
                    these = Collect(xml, (String)xml.Attribute("Tool") ?? tool, (String)xml.Attribute("Env") ?? env,
                        (String)xml.Attribute("WorkingDir") ?? workingDir, deps,
                        stopOnErrors || IsTrue(xml, "StopOnErrors"), tasks, named);
                }
                else if ("Task" == xml.Name.LocalName)
                {
                    BuildTask task = new BuildTask()
                    {
                        Name = name ?? String.Format("Task {0}", tasks.Count + 1),
                        Caption = (String)xml.Attribute("Caption"),
                        ToolName = (String)xml.Attribute("Tool") ?? tool,
                        Params = (String)xml.Attribute("Params") ?? String.Empty,
                        WorkingDir = (String)xml.Attribute("WorkingDir") ?? workingDir,
                        EnvName = env,
                        StopOnErrors = stopOnErrors || IsTrue(xml, "StopOnErrors"),
                        SkipIfProjectFailed = IsTrue(xml, "SkipIfProjectFailed"),
                        DependsOn = deps,
                    };
                    tasks.Add(task);
                    these = new List<BuildTask>() { task };
                }
                else
                    continue;

                below.AddRange(these);
                if (null != name)
                {
                    if (!named.ContainsKey(name))
                        named[name] = new List<BuildTask>();
                    named[name].AddRange(these);
                }
            }
            return (below);
        }

        private static bool IsTrue(XElement xml, String attribute)
        {
            return (String.Equals((String)xml.Attribute(attribute), "TRUE", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Run one task's tool as a process; whether its exit code counts as success.
        /// </summary>
        private static bool RunTask(BuildTask task, Dictionary<String, BuildEnvironment> environments)
        {
            Write("Task: {0}", task.Name);
            BuildEnvironment env;
            BuildTool tool;
            if (null == task.EnvName || !environments.TryGetValue(task.EnvName, out env))
            {
                Write("Error executing task '{0}': unknown environment '{1}'.", task.Name, task.EnvName);
                return (false);
            }
            if (null == task.ToolName || !env.Tools.TryGetValue(task.ToolName, out tool))
            {
                Write("Error executing task '{0}': unknown tool '{1}'.", task.Name, task.ToolName);
                return (false);
            }

            String path = Subst(tool.Path, env);
            String args = String.Join(" ", new String[] { Subst(tool.Params, env), Subst(task.Params, env) }
                .Where(a => !String.IsNullOrWhiteSpace(a)));
            // Task parameters are Windows command lines, where a backslash is an ordinary character;
            // Mono reads the argument string the shell's way, where it escapes the next one.
            if ('/' == Path.DirectorySeparatorChar)
                args = args.Replace("\\", "\\\\");
            ProcessStartInfo info = new ProcessStartInfo(path, args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            if (!String.IsNullOrEmpty(task.WorkingDir))
                info.WorkingDirectory = Subst(task.WorkingDir, env);
            foreach (KeyValuePair<String, String> variable in env.Variables)
                info.EnvironmentVariables[variable.Key] = Subst(variable.Value, env);

            int exitCode;
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo = info;
                    process.OutputDataReceived += (s, e) => { if (null != e.Data) Write("{0}", e.Data); };
                    process.ErrorDataReceived += (s, e) => { if (null != e.Data) Write("{0}", e.Data); };
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Write("Error executing {0} {1}: {2}", path, args, ex.Message);
                return (false);
            }

            bool success = InCodes(exitCode, tool.SuccessExitCodes) || InCodes(exitCode, tool.WarningExitCodes);
            Write("| {0} finished, exit code {1}{2}.", task.Caption ?? task.Name, exitCode, success ? String.Empty : " (failed)");
            return (success);
        }

        /// <summary>
        /// Replace $(Name) with the environment's variable, else the process environment's.
        /// </summary>
        private static String Subst(String value, BuildEnvironment env)
        {
            return (Regex.Replace(value ?? String.Empty, @"\$\((?<name>[^)]+)\)", m =>
            {
                String name = m.Groups["name"].Value, replacement;
                if (env.Variables.TryGetValue(name, out replacement))
                    return (replacement);
                return (System.Environment.GetEnvironmentVariable(name) ?? m.Value);
            }));
        }

        /// <summary>
        /// Whether a code is in a list such as "0,2,10-20".
        /// </summary>
        private static bool InCodes(int code, String codes)
        {
            foreach (String part in (codes ?? String.Empty).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                String[] range = part.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                int low, high;
                if (1 == range.Length && Int32.TryParse(range[0].Trim(), out low) && low == code)
                    return (true);
                if (2 == range.Length && Int32.TryParse(range[0].Trim(), out low) && Int32.TryParse(range[1].Trim(), out high)
                    && code >= low && code <= high)
                    return (true);
            }
            return (false);
        }
    }
}
