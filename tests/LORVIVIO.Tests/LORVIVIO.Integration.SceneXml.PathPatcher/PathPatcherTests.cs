/*
 * Drives the scene path patcher end to end. Each test writes small scene XML files into its own
 * temp folder and calls the program's non-public static Main through reflection with command-line
 * arguments. It then reloads the files to check which paths moved from the --from prefix to the
 * --to prefix. Run sets RS_TOOLSROOT only for the call, and the shared collection keeps these
 * tests from running alongside others that change that process-wide variable.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.PathPatcher
{
    /// <summary>
    /// Runs the program's entry point on SceneXml exports the tests make.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class PathPatcherTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder,
        /// which Dispose removes again.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "059-pathpatcher-" + Path.GetRandomFileName());

        public PathPatcherTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Delete failures are ignored, so cleanup never turns a finished test into a failure.
            try { Directory.Delete(_folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static int Run(params string[] args)
        {
            string saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            // The variable is process-wide, so the finally block puts the previous value back,
            // null included, even when Main throws.
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            try
            {
                // With throwOnError true, a missing program assembly fails the test at once. The
                // args array is wrapped in an object array so that Invoke passes it as Main's
                // single string[] parameter. Main's int result is the exit code the tests assert.
                MethodInfo main = Type.GetType("LORVIVIO.Integration.SceneXml.PathPatcher.Program, LORVIVIO.Integration.SceneXml.PathPatcher", true)
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                return ((int)main.Invoke(null, new object[] { args }));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
            }
        }

        private string Scene(string name, string sceneAttributes, string refPath)
        {
            string path = Path.Combine(_folder, name);
            // Parsing a throwaway x element turns raw attribute text into attributes, so callers
            // can pass a filename attribute or an empty string for none. The reference path sits
            // under a dummy object's children, so only a search through nested objects reaches it.
            new XElement("scene", XElement.Parse("<x " + sceneAttributes + "/>").Attributes(),
                new XElement("objects",
                    new XElement("object", new XAttribute("class", "dummy"),
                        new XElement("children",
                            new XElement("object", new XAttribute("class", "rsrefobject"),
                                new XElement("paramblocks", new XElement("paramblock",
                                    new XElement("parameter", new XAttribute("name", "filename"), new XAttribute("value", refPath))))))))).Save(path);
            return (path);
        }

        [Fact]
        public void SceneAndNestedRsRefPathsAreRewrittenIgnoringCase()
        {
            string from = Path.Combine(_folder, "old");
            string to = Path.Combine(_folder, "new");
            // The reference uses OLD while --from ends in old, so p.max only moves to the new
            // folder if prefixes match regardless of case.
            string file = Scene("a.xml", "filename=\"" + Path.Combine(from, "a.max") + "\"", Path.Combine(_folder, "OLD", "p.max"));

            // The file list is separated by semicolons, and the extra .txt entry must not make the
            // run return anything but 0.
            Assert.Equal(0, Run("--from", from, "--to", to, "--files", file + ";skipped.txt"));

            XElement scene = XElement.Load(file);
            Assert.Equal(Path.Combine(to, "a.max"), scene.Attribute("filename").Value);
            Assert.Equal(Path.Combine(to, "p.max"), scene.Descendants("parameter").Single().Attribute("value").Value);
        }

        [Fact]
        public void DirectoryWithoutTrailingSeparatorLeavesSiblingFoldersAlone()
        {
            string from = Path.Combine(_folder, "old");
            string to = Path.Combine(_folder, "new");
            Directory.CreateDirectory(Path.Combine(_folder, "scenes"));
            Directory.CreateDirectory(Path.Combine(_folder, "other"));
            string inside = Scene(Path.Combine("scenes", "a.xml"), "filename=\"" + Path.Combine(from, "a.max") + "\"", Path.Combine(from, "p.max"));
            string sibling = Scene(Path.Combine("other", "b.xml"), "filename=\"" + Path.Combine(from, "b.max") + "\"", Path.Combine(from, "q.max"));

            Assert.Equal(0, Run("--from", from, "--to", to, "--dir", Path.Combine(_folder, "scenes")));

            Assert.Equal(Path.Combine(to, "a.max"), XElement.Load(inside).Attribute("filename").Value);
            // b.xml lives in other, outside the --dir folder, so its filename keeps the old
            // prefix.
            Assert.Equal(Path.Combine(from, "b.max"), XElement.Load(sibling).Attribute("filename").Value);
        }

        [Fact]
        public void SceneWithoutFilenameFailsTheRun()
        {
            // An empty attribute string gives a scene element with no filename attribute, which
            // makes Main return 1.
            string file = Scene("b.xml", "", Path.Combine(_folder, "old", "p.max"));

            Assert.Equal(1, Run("--from", Path.Combine(_folder, "old"), "--to", Path.Combine(_folder, "new"), "--files", file));
        }
    }
}
