using System;
using System.IO;
using System.Reflection;
using LORVIVIO.Tests.Configuration;

namespace LORVIVIO.Tests.Animation
{
    /// <summary>
    /// Runs an animation program's entry point with RS_TOOLSROOT at toolsroot/, the engine tools being the
    /// stand-ins in the repository's bin/.
    /// </summary>
    internal static class AnimationProgram
    {
        public static int Run(string assembly, string program, params string[] args)
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            MethodInfo main = Type.GetType(program + ".Program, " + assembly, true)
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            return ((int)main.Invoke(null, new object[] { args }));
        }

        /// <summary>An engine tool (stand-in) in bin/.</summary>
        public static string Tool(string name)
        {
            return Path.Combine(Path.GetDirectoryName(ToolsRoot.Directory), "bin", name + ".exe");
        }

        /// <summary>
        /// A new empty folder beside the test assembly (not under the temp folder: the concatenation
        /// program deletes inputs found there as its own temp files).
        /// </summary>
        public static string NewFolder(string name)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "anim-" + name + "-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a file under root, making its folders.</summary>
        public static string Write(string root, string relative, string text)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
