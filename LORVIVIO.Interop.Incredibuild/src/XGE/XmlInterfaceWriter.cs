/*
 * Writes one or more build projects to a single XML file for the distributed build console. Both
 * Save overloads check their arguments and each project's default environment, then build the
 * document through the private Serialise for the project list. That method gathers the
 * environments used across all projects, writes each one once under Environments, and then writes
 * every project. Project and task-group serialisation each sort a copy of their tasks with a
 * topological comparer built from each task's transitive dependencies, and they recurse into
 * nested task groups. Each tool is written by one of two overloads, chosen by whether it
 * implements ITool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Command;
using LORVIVIO.Base.Comparer;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// XGE XML Interface writer.
    /// </summary>
    public class XmlInterfaceWriter
    {
        #region Constants

        /// <summary>
        /// Written as the FormatVersion attribute on the root BuildSet element.
        /// </summary>
        private const int XmlInterfaceFormatVersion = 1;

        #endregion

        #region Methods

        /// <summary>
        /// Writes the project out to the XGE XML interface file.
        /// </summary>
        public void Save(Project project, string filename)
        {
            // All checks run before any folder or file is touched, so a rejected call leaves the
            // disk unchanged.
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (String.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }

            if (project.DefaultEnvironment == null)
            {
                throw new ConfigurationException("Project requires a Default Environment.");
            }

            // The document holds the declaration, a comment stamped with the local generation
            // time, and the BuildSet root wrapping a one-element project array.
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XComment(String.Format("Generated at {0}.", DateTime.Now)),
                Serialise(new Project[] { project })
                );

            // Creates the parent folder first so Save does not fail on a fresh output path; a bare
            // filename with no folder part has no folder to create.
            String directory = Path.GetDirectoryName(filename);
            if (!String.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            doc.Save(filename);
        }

        /// <summary>
        /// Writes multiple projects out to a single XGE XML interface file.
        /// </summary>
        /// <param name="projects"></param>
        /// <param name="filename"></param>
        public void Save(IEnumerable<Project> projects, String filename)
        {
            // The sequence is enumerated several times: here, in the environment check loop, and
            // twice inside Serialise. A lazily built sequence is therefore re-evaluated each time.
            if (projects == null)
            {
                throw new ArgumentNullException("projects");
            }

            if (projects.None())
            {
                throw new ArgumentOutOfRangeException("projects", "List of XGE projects cannot be empty.");
            }

            if (String.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }

            // Every project is validated before the document is built, so one project without a
            // default environment stops the whole save.
            foreach (Project project in projects)
            {
                if (project.DefaultEnvironment == null)
                {
                    throw new ConfigurationException("Project requires a Default Environment.");
                }
            }

            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XComment(String.Format("Generated at {0}.", DateTime.Now)),
                Serialise(projects)
                );

            String directory = Path.GetDirectoryName(filename);
            if (!String.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            doc.Save(filename);
        }

        /// <summary>
        /// Serialises the projects to XGE XML.
        /// </summary>
        /// <param name="projects"></param>
        /// <returns></returns>
        private XElement Serialise(IEnumerable<Project> projects)
        {
            // Environments from all projects are merged, and Distinct removes repeats under
            // Environment's equality, so a shared environment is listed once.
            IEnumerable<Environment> uniqueEnvironments = projects.SelectMany(project => GetUniqueEnvironments(project)).Distinct();
            if (uniqueEnvironments.None())
            {
                throw new NotSupportedException("XGE XML Interface Projects require at least one Environment.");
            }

            XElement xmlBuildSet = new XElement("BuildSet");
            xmlBuildSet.SetAttributeValue("FormatVersion", XmlInterfaceFormatVersion.ToString());

            // The Environments element is added before any Project element, so the environments
            // come first in the file.
            XElement xmlEnvironments = new XElement("Environments");
            xmlBuildSet.Add(xmlEnvironments);

            foreach (Environment environment in uniqueEnvironments)
            {
                xmlEnvironments.Add(this.Serialise(environment));
            }

            // Projects follow in the caller's order, and each one refers to its environments only
            // by name.
            foreach (Project project in projects)
            {
                XElement xmlProject = this.Serialise(project);
                xmlBuildSet.Add(xmlProject);
            }

            return (xmlBuildSet);
        }

        /// <summary>
        /// Serialise the project to XGE XML.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        private XElement Serialise(Project project)
        {
            XElement xmlProject = new XElement("Project");
            xmlProject.SetAttributeValue("Name", project.Name);
            // Env holds only the name, which must match an entry written under Environments.
            xmlProject.SetAttributeValue("Env", project.DefaultEnvironment.Name);
            if (!String.IsNullOrEmpty(project.WorkingDirectory))
                xmlProject.SetAttributeValue("WorkingDir", project.WorkingDirectory);

            // Sorting works on a copy, so the project's own task collection keeps its order. The
            // comparer sees each task's dependencies flattened transitively, keeping only
            // command-line tasks.
            List<ICommandLineTask> sortedTasks = project.Tasks.ToList();
            sortedTasks.Sort(new TopologicalComparer<ICommandLineTask>(s => s.Dependencies.Flatten(f => f.Dependencies).OfType<ICommandLineTask>()));
            foreach (ICommandLineTask task in sortedTasks)
            {
                xmlProject.Add(this.Serialise(task));
            }

            // Task groups are ordered only by their group-to-group dependencies; their task
            // dependencies play no part in this sort.
            List<TaskGroup> sortedTaskGroup = project.TaskGroups.ToList();
            sortedTaskGroup.Sort(new TopologicalComparer<TaskGroup>(s => s.TaskGroupDependencies.Flatten(f => f.TaskGroupDependencies).OfType<TaskGroup>()));
            foreach (TaskGroup taskGroup in sortedTaskGroup)
            {
                xmlProject.Add(this.Serialise(taskGroup));
            }

            return (xmlProject);
        }

        /// <summary>
        /// Serialise the Environment to XGE XML.
        /// </summary>
        /// <param name="environment"></param>
        /// <returns></returns>
        private XElement Serialise(Environment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            XElement xmlEnv = new XElement("Environment");
            xmlEnv.SetAttributeValue("Name", environment.Name);

            XElement xmlTools = new XElement("Tools");
            xmlEnv.Add(xmlTools);
            foreach (ICommandLineTool tool in environment.Tools)
            {
                // The check happens at run time, but the cast picks the ITool overload at compile
                // time. Tools without ITool get the fixed defaults of the other overload.
                if (tool is ITool)
                    xmlTools.Add(this.Serialise(tool as ITool));
                else
                    xmlTools.Add(this.Serialise(tool));
            }

            XElement xmlVariables = new XElement("Variables");
            xmlEnv.Add(xmlVariables);
            // Each variable becomes a Name/Value element, written in the collection's enumeration
            // order.
            foreach (KeyValuePair<String, String> variable in environment.Variables)
            {
                XElement xmlVariable = new XElement("Variable");
                xmlVariable.SetAttributeValue("Name", variable.Key);
                xmlVariable.SetAttributeValue("Value", variable.Value);
                xmlVariables.Add(xmlVariable);
            }
            return (xmlEnv);
        }

        /// <summary>
        /// Serialise the Tool to XGE XML.
        /// </summary>
        /// <param name="tool"></param>
        /// <returns></returns>
        private XElement Serialise(ICommandLineTool tool)
        {
            if (tool == null)
            {
                throw new ArgumentNullException("tool");
            }

            XElement xmlTool = new XElement("Tool");
            xmlTool.SetAttributeValue("Name", tool.Name);

            // Any mode other than AllowDistributed, including unrecognised values, is written as
            // FALSE.
            switch (tool.ExecutionMode)
            {
                case CommandLineToolExecutionMode.LocalOnly:
                default:
                    xmlTool.SetAttributeValue("AllowRemote", "FALSE");
                    break;
                case CommandLineToolExecutionMode.AllowDistributed:
                    xmlTool.SetAttributeValue("AllowRemote", "TRUE");
                    break;
            }

            // A null Path or Parameters omits that attribute, because SetAttributeValue removes an
            // attribute when given null.
            xmlTool.SetAttributeValue("Path", tool.Path);
            xmlTool.SetAttributeValue("Params", tool.Parameters);
            // This overload has no source for these settings, so it writes empty prefixes, the
            // "*.*" mask, and no local restart.
            xmlTool.SetAttributeValue("OutputPrefix", String.Empty);
            xmlTool.SetAttributeValue("OutputFileMasks", "*.*");
            xmlTool.SetAttributeValue("GroupPrefix", String.Empty);
            xmlTool.SetAttributeValue("AllowRestartOnLocal", "FALSE");

            // Only Yes gives TRUE; every other value falls through to FALSE.
            switch (tool.SingleInstancePerHost)
            {
                case CommandLineToolSingleInstancePerHost.No:
                default:
                    xmlTool.SetAttributeValue("SingleInstancePerAgent", "FALSE");
                    break;
                case CommandLineToolSingleInstancePerHost.Yes:
                    xmlTool.SetAttributeValue("SingleInstancePerAgent", "TRUE");
                    break;
            }

            // A time limit of zero or less leaves the attribute out.
            if (tool.TimeLimit > 0)
                xmlTool.SetAttributeValue("TimeLimit", tool.TimeLimit.ToString());

            // A null, empty or whitespace-only AutoRecover is omitted.
            if (!String.IsNullOrWhiteSpace(tool.AutoRecover))
                xmlTool.SetAttributeValue("AutoRecover", tool.AutoRecover);

            return (xmlTool);
        }

        /// <summary>
        /// Serialise the Tool to XGE XML.
        /// </summary>
        /// <param name="tool"></param>
        /// <returns></returns>
        private XElement Serialise(ITool tool)
        {
            if (tool == null)
            {
                throw new ArgumentNullException("tool");
            }

            XElement xmlTool = new XElement("Tool");
            xmlTool.SetAttributeValue("Name", tool.Name);
            // Unlike the other overload, prefixes, masks and flags come from the tool itself.
            // Flags are written in the same upper-case TRUE/FALSE form.
            xmlTool.SetAttributeValue("OutputPrefix", tool.OutputPrefix);
            xmlTool.SetAttributeValue("OutputFileMasks", tool.Masks);
            xmlTool.SetAttributeValue("AllowRemote", (tool.AllowRemote ? "TRUE" : "FALSE"));
            xmlTool.SetAttributeValue("Path", tool.Path);
            xmlTool.SetAttributeValue("Params", tool.Parameters);
            xmlTool.SetAttributeValue("GroupPrefix", tool.GroupPrefix);
            xmlTool.SetAttributeValue("AllowRestartOnLocal", (tool.AllowRestartOnLocal ? "TRUE" : "FALSE"));
            xmlTool.SetAttributeValue("SingleInstancePerAgent", (tool.SingleInstancePerAgent ? "TRUE" : "FALSE"));
            if (tool.TimeLimit > 0)
                xmlTool.SetAttributeValue("TimeLimit", tool.TimeLimit.ToString());
            if (!String.IsNullOrWhiteSpace(tool.AutoRecover))
                xmlTool.SetAttributeValue("AutoRecover", tool.AutoRecover);

            return (xmlTool);
        }

        /// <summary>
        /// Serialise the Task Group to XGE XML.
        /// </summary>
        /// <param name="taskGroup"></param>
        /// <returns></returns>
        private XElement Serialise(TaskGroup taskGroup)
        {
            if (taskGroup == null)
            {
                throw new ArgumentNullException("taskGroup");
            }

            XElement xmlTaskGroup = new XElement("TaskGroup");

            if (!String.IsNullOrEmpty(taskGroup.Name))
            {
                xmlTaskGroup.SetAttributeValue("Name", taskGroup.Name);
            }

            if (null != taskGroup.Tool)
            {
                xmlTaskGroup.SetAttributeValue("Tool", taskGroup.Tool.Name);
            }

            // Only direct dependencies are listed, not transitive ones. Union merges task and
            // group names and drops duplicates, so tasks "A","B" and group "A" give "A;B".
            IEnumerable<String> taskDependenciesNames = taskGroup.TaskDependencies.Select(t => t.Name);
            IEnumerable<String> taskGroupDependenciesNames = taskGroup.TaskGroupDependencies.Select(t => t.Name);
            String dependsOn = String.Join(";", taskDependenciesNames.Union(taskGroupDependenciesNames));
            // With no dependencies, the joined string is empty and DependsOn is left out.
            if (!String.IsNullOrEmpty(dependsOn))
            {
                xmlTaskGroup.SetAttributeValue("DependsOn", dependsOn);
            }

            if (!String.IsNullOrEmpty(taskGroup.WorkingDirectory))
            {
                xmlTaskGroup.SetAttributeValue("WorkingDir", taskGroup.WorkingDirectory);
            }

            if (taskGroup.Environment != null)
            {
                xmlTaskGroup.SetAttributeValue("Env", taskGroup.Environment.Name);
            }

            // StopOnErrors is always written, even when false.
            xmlTaskGroup.SetAttributeValue("StopOnErrors", (taskGroup.StopOnErrors ? "TRUE" : "FALSE"));

            if (!String.IsNullOrEmpty(taskGroup.WorkingDirectory) && Directory.Exists(taskGroup.WorkingDirectory))
            {
                // Only makes any sense setting new Working Directory if it exists;
                // otherwise XGE XML Interface just errors.
                xmlTaskGroup.SetAttributeValue("WorkingDir", taskGroup.WorkingDirectory);
            }

            // Sub-tasks are sorted the same way as project tasks, and any TaskGroup among them is
            // written through the group overload.
            List<ICommandLineTask> sortedTasks = taskGroup.SubTasks.ToList();
            sortedTasks.Sort(new TopologicalComparer<ICommandLineTask>(s => s.Dependencies.Flatten(f => f.Dependencies).OfType<ICommandLineTask>()));
            foreach (ICommandLineTask task in sortedTasks)
            {
                xmlTaskGroup.Add(this.Serialise(task));
            }

            // Nested groups are written after the group's tasks, in stored order without sorting,
            // and each recurses through this same method.
            foreach (TaskGroup subTaskGroup in taskGroup.SubTaskGroups)
            {
                xmlTaskGroup.Add(this.Serialise(subTaskGroup));
            }

            return (xmlTaskGroup);
        }

        /// <summary>
        /// Serialise the Task to XGE XML.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private XElement Serialise(ICommandLineTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            // A task group added among the tasks is written as a group with its sub-tasks.
            if (task is TaskGroup)
                return (this.Serialise((TaskGroup)task));

            XElement xmlTask = new XElement("Task");
            xmlTask.SetAttributeValue("Name", task.Name);
            // A null SourceFile or Parameters leaves that attribute out, because SetAttributeValue
            // removes on null.
            xmlTask.SetAttributeValue("SourceFile", task.SourceFile);
            if (!String.IsNullOrEmpty(task.FriendlyName))
                xmlTask.SetAttributeValue("Caption", task.FriendlyName);
            // File lists are joined with ';', so "a.obj" and "b.obj" give "a.obj;b.obj". An empty
            // list omits the attribute.
            if (task.OutputFiles.Any())
            {
                String outputFiles = String.Join(";", task.OutputFiles);
                xmlTask.SetAttributeValue("OutputFiles", outputFiles);
            }
            if (task.InputFiles.Any())
            {
                String inputFiles = String.Join(";", task.InputFiles);
                xmlTask.SetAttributeValue("InputFiles", inputFiles);
            }
            if (task.Tool != null)
            {
                xmlTask.SetAttributeValue("Tool", task.Tool.Name);
            }
            xmlTask.SetAttributeValue("Params", task.Parameters);
            xmlTask.SetAttributeValue("SkipIfProjectFailed", (task.SkipIfProjectFailed ? "TRUE" : "FALSE"));

            // Only direct dependency names are written here, even though sorting used the
            // transitive set.
            IEnumerable<String> taskNames = task.Dependencies.Select(t => t.Name);
            String dependsOn = String.Join(";", taskNames);
            if (!String.IsNullOrEmpty(dependsOn))
                xmlTask.SetAttributeValue("DependsOn", dependsOn);

            if (!String.IsNullOrEmpty(task.WorkingDirectory))
            {
                xmlTask.SetAttributeValue("WorkingDir", task.WorkingDirectory);
            }

            // StopOnErrors is always present, as it is for task groups.
            xmlTask.SetAttributeValue("StopOnErrors", (task.StopOnErrors ? "TRUE" : "FALSE"));

            return (xmlTask);
        }

        /// <summary>
        /// Return the unique list of task/task group environments for a project.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        private IEnumerable<Environment> GetUniqueEnvironments(Project project)
        {
            // The default environment and environments of task groups listed among the
            // project's tasks or in its TaskGroups are collected.
            List<LORVIVIO.Interop.Incredibuild.XGE.Environment> environments = new List<LORVIVIO.Interop.Incredibuild.XGE.Environment>();
            // The list can hold repeats; the caller removes them with Distinct. The default
            // environment comes first, then environments of task groups found among Tasks, then
            // those of TaskGroups.
            if (project.DefaultEnvironment != null)
                    environments.Add(project.DefaultEnvironment);
            foreach (ICommandLineTask task in project.Tasks)
            {
                if (task is LORVIVIO.Interop.Incredibuild.XGE.TaskGroup)
                {
                    if ((task as LORVIVIO.Interop.Incredibuild.XGE.TaskGroup).Environment != null)
                        environments.Add((task as LORVIVIO.Interop.Incredibuild.XGE.TaskGroup).Environment);
                }
            }
            foreach (TaskGroup taskGroup in project.TaskGroups)
            {
                if (taskGroup.Environment != null)
                    environments.Add(taskGroup.Environment);
            }
            return (environments);
        }

        #endregion
    }
} // LORVIVIO.Interop.Incredibuild.XGE namespace
