/*
 * Builds XGE XML interface projects in code, writes them with Project.Write and runs them through
 * XGE.Start. It then checks the written XML and an order.txt to which each shell task appends its
 * word. Each test gets its own scratch directory as the project working directory, so relative
 * paths in the tasks land there and Order reads back the run order. The constructor points the
 * Incredibuild install directory variable at the test binaries so XGE.Start finds its console
 * there. That variable, like the current directory, is process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Interop.Incredibuild;
using LORVIVIO.Interop.Incredibuild.XGE;
using Xunit;
using XgeEnvironment = LORVIVIO.Interop.Incredibuild.XGE.Environment;

namespace LORVIVIO.Tests.InteropIncredibuild
{
    /// <summary>
    /// XGE XML interface files written by XmlInterfaceWriter and run through XGE.Start by the
    /// xgConsole stand-in (copied beside the tests), with real processes.
    /// </summary>
    public class XgeBuildTests : IDisposable
    {
        private readonly String _dir;

        public XgeBuildTests()
        {
            // A GUID keeps concurrent or leftover runs from sharing a directory.
            _dir = Path.Combine(Path.GetTempPath(), "062-scratch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            System.Environment.SetEnvironmentVariable(Incredibuild.INSTALL_DIR_VARIABLE, AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            // The recursive delete also removes order.txt, the XML and any logs.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// A task that appends its word to order.txt (exit code 1 when fail).
        /// </summary>
        private static TaskJob Append(String word, bool fail = false)
        {
            TaskJob task = new TaskJob(word);
            task.Caption = "Append " + word;
            // With fail, the echo still runs before exit 1, so a failing task leaves its word in
            // order.txt. Append("b1", true) runs: echo b1 >> order.txt; exit 1.
            task.Parameters = String.Format("-c \"echo {0} >> order.txt{1}\"", word, fail ? "; exit 1" : String.Empty);
            return (task);
        }

        private Project NewProject(Tool shell)
        {
            Project project = new Project("Build", new XgeEnvironment("Default", new[] { shell }));
            // The order.txt in each task is relative, so it resolves to this scratch directory.
            project.WorkingDirectory = _dir;
            return (project);
        }

        private String[] Order()
        {
            String file = Path.Combine(_dir, "order.txt");
            // Each line is trimmed of whitespace around echo's output. No file means no task ran,
            // giving an empty array.
            return (File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Trim()).ToArray() : new String[0]);
        }

        [Fact]
        public void ProjectWithTaskGroupsRunsInDependencyOrder()
        {
            Tool shell = new Tool("Shell", "/bin/sh", String.Empty) { AllowRemote = false };
            TaskGroup compile = new TaskGroup("Compile", new[] { Append("c1"), Append("c2") }, tool: shell);
            TaskGroup pack = new TaskGroup("Pack", new[] { Append("p1") }, tool: shell);
            pack.TaskGroupDependencies.Add(compile);
            Project project = NewProject(shell);
            // The dependent group is added first; the writer orders it after Compile.
            project.TaskGroups.Add(pack);
            project.TaskGroups.Add(compile);

            String xml = Path.Combine(_dir, "build.xml");
            // The logs subdirectory is not created here; the log assertion below needs it to exist
            // after Start.
            String log = Path.Combine(_dir, "logs", "build.log");
            project.Write(xml);
            bool result = XGE.Start("Test build", xml, log, false, true, false);

            Assert.True(result);
            // Compile must be written first even though it was added second.
            Assert.Equal(new[] { "Compile", "Pack" }, XDocument.Load(xml).Root.Element("Project").Elements("TaskGroup")
                .Select(g => (String)g.Attribute("Name")));
            // Both compile tasks finish before p1 because Pack depends on the Compile group.
            Assert.Equal(new[] { "c1", "c2", "p1" }, Order());
            Assert.Contains("Task: p1", File.ReadAllText(log));
        }

        [Fact]
        public void FailedTaskFailsTheBuildAndSkipsItsDependents()
        {
            Tool shell = new Tool("Shell", "/bin/sh", String.Empty);
            TaskJob broken = Append("b1", true);
            broken.Tool = shell;
            TaskJob after = Append("a1");
            after.Tool = shell;
            // a1 depends on b1 and is added first, so only the dependency, not the add order, can
            // put b1 first.
            after.Dependencies.Add(broken);
            Project project = NewProject(shell);
            project.Tasks.Add(after);
            project.Tasks.Add(broken);

            String xml = Path.Combine(_dir, "build.xml");
            project.Write(xml);

            // b1 exits 1, so Start returns false and a1 never runs. b1's word is still in the file
            // because the echo came before the exit.
            Assert.False(XGE.Start("Test build", xml, Path.Combine(_dir, "build.log"), false, false, false));
            Assert.Equal(new[] { "b1" }, Order());
        }

        [Fact]
        public void TaskGroupAmongProjectTasksIsWrittenWithItsTasks()
        {
            Tool shell = new Tool("Shell", "/bin/sh", String.Empty);
            // Created with null tasks and environment; r1 is added afterwards through the
            // interface's Tasks list.
            ITaskJobGroup group = new TaskGroup("Rage", null, null, shell, null);
            group.Tasks.Add(Append("r1"));
            IProject project = NewProject(shell);
            project.Tasks.AddRange(new ITask[] { group });

            String xml = Path.Combine(_dir, "build.xml");
            project.Write(xml);

            // The group is the only child of Project, written as a TaskGroup element that carries
            // its tool and its own Task element.
            XElement written = XDocument.Load(xml).Root.Element("Project").Elements().Single();
            Assert.Equal("TaskGroup", written.Name.LocalName);
            Assert.Equal("Shell", (String)written.Attribute("Tool"));
            Assert.Equal("r1", (String)written.Element("Task").Attribute("Name"));
        }

        [Fact]
        public void TaskGroupWithItsOwnEnvironmentHasItDeclared()
        {
            Tool shell = new Tool("Shell", "/bin/sh", String.Empty);
            Tool packer = new Tool("Packer", "/bin/sh", String.Empty);
            Project project = NewProject(shell);
            project.TaskGroups.Add(new TaskGroup("Pack", new[] { Append("p1") }, new XgeEnvironment("Packing", new[] { packer }), packer));

            String xml = Path.Combine(_dir, "build.xml");
            project.Write(xml);

            // The project's Default environment is declared before the group's Packing
            // environment.
            Assert.Equal(new[] { "Default", "Packing" }, XDocument.Load(xml).Root.Element("Environments")
                .Elements("Environment").Select(e => (String)e.Attribute("Name")));
        }

        [Fact]
        public void ProjectIsWrittenToABareFilename()
        {
            Tool shell = new Tool("Shell", "/bin/sh", String.Empty);
            Project project = NewProject(shell);
            project.Tasks.Add(Append("b1"));

            String saved = Directory.GetCurrentDirectory();
            // The current directory is process-wide, so it is restored in finally. Write must
            // resolve the bare name against it.
            Directory.SetCurrentDirectory(_dir);
            try
            {
                project.Write("build.xml");
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
            }

            Assert.True(File.Exists(Path.Combine(_dir, "build.xml")));
        }

        [Fact]
        public void ProjectWithoutDefaultEnvironmentIsRejected()
        {
            Project project = new Project("Build");
            // The one-argument constructor gives no environment, and Write refuses the project
            // with ConfigurationException.
            Assert.Throws<ConfigurationException>(() => project.Write(Path.Combine(_dir, "build.xml")));
        }
    }
}
