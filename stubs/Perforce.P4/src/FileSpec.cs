// Stand-in for the path, version and file specifications of the P4API.NET client library (Perforce.P4): depot,
// client and local paths, revision and changelist specifiers, and the file specs built from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Perforce.P4
{
    #region Paths
    /// <summary>
    /// A path in depot ("//depot/..."), client ("//client/...") or local syntax.
    /// </summary>
    public abstract class PathSpec
    {
        private static readonly String[,] ESCAPES = { { "%", "%25" }, { "@", "%40" }, { "#", "%23" }, { "*", "%2A" } };

        public String Path { get; protected set; }

        protected PathSpec(String path)
        {
            this.Path = path;
        }

        /// <summary>
        /// Replaces the characters the server reserves (@ # % *) with their %xx forms.
        /// </summary>
        public static String EscapePath(String path)
        {
            if (null == path)
                return null;
            StringBuilder sb = new StringBuilder(path);
            for (int n = 0; n < ESCAPES.GetLength(0); n++)
                sb.Replace(ESCAPES[n, 0], ESCAPES[n, 1]);
            return sb.ToString();
        }

        /// <summary>
        /// Turns %xx forms back into the characters the server reserves.
        /// </summary>
        public static String UnescapePath(String path)
        {
            if (null == path)
                return null;
            StringBuilder sb = new StringBuilder(path);
            for (int n = ESCAPES.GetLength(0) - 1; n >= 0; n--)
                sb.Replace(ESCAPES[n, 1], ESCAPES[n, 0]);
            return sb.ToString();
        }

        public override String ToString()
        {
            return this.Path;
        }
    }

    public class DepotPath : PathSpec
    {
        public DepotPath(String path) : base(path) { }
    }

    public class ClientPath : PathSpec
    {
        public ClientPath(String path) : base(path) { }
    }

    public class LocalPath : PathSpec
    {
        public LocalPath(String path) : base(path) { }
    }
    #endregion // Paths

    #region Versions
    /// <summary>
    /// Revision specifier appended to a path ("#3", "@1234", "@label", ...).
    /// </summary>
    public abstract class VersionSpec
    {
        public static readonly VersionSpec Head = new HeadRevision();
        public static readonly VersionSpec None = new NoneRevision();
    }

    /// <summary>
    /// A revision number; negative means no revision is named.
    /// </summary>
    public class Revision : VersionSpec
    {
        public int Rev { get; private set; }

        public Revision(int rev)
        {
            this.Rev = rev;
        }

        public override String ToString()
        {
            return (this.Rev < 0) ? String.Empty : "#" + this.Rev;
        }
    }

    public class HeadRevision : VersionSpec
    {
        public override String ToString() { return "#head"; }
    }

    public class NoneRevision : VersionSpec
    {
        public override String ToString() { return "#none"; }
    }

    public class ChangelistIdVersion : VersionSpec
    {
        public int ChangelistId { get; private set; }

        public ChangelistIdVersion(int changelistId)
        {
            this.ChangelistId = changelistId;
        }

        public override String ToString() { return "@" + this.ChangelistId; }
    }

    public class LabelNameVersion : VersionSpec
    {
        public String LabelName { get; private set; }

        public LabelNameVersion(String labelName)
        {
            this.LabelName = labelName;
        }

        public override String ToString() { return "@" + this.LabelName; }
    }

    public class ClientNameVersion : VersionSpec
    {
        public String ClientName { get; private set; }

        public ClientNameVersion(String clientName)
        {
            this.ClientName = clientName;
        }

        public override String ToString() { return "@" + this.ClientName; }
    }
    /// <summary>
    /// The state of the files at a date and time ("@2024/01/31:12:00:00").
    /// </summary>
    public class DateTimeVersion : VersionSpec
    {
        public DateTime Version { get; private set; }

        public DateTimeVersion(DateTime version)
        {
            this.Version = version;
        }

        public override String ToString() { return "@" + this.Version.ToString("yyyy/MM/dd:HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// A range of versions ("@12,@40").
    /// </summary>
    public class VersionRange : VersionSpec
    {
        public VersionSpec Lower { get; private set; }
        public VersionSpec Upper { get; private set; }

        public VersionRange(VersionSpec lower, VersionSpec upper)
        {
            this.Lower = lower;
            this.Upper = upper;
        }

        public override String ToString() { return this.Lower + "," + this.Upper; }
    }
    #endregion // Versions

    /// <summary>
    /// A file named by any of its paths, at an optional version.
    /// </summary>
    public class FileSpec
    {
        public DepotPath DepotPath { get; set; }
        public ClientPath ClientPath { get; set; }
        public LocalPath LocalPath { get; set; }
        public VersionSpec Version { get; set; }

        public FileSpec()
        {
        }

        public FileSpec(PathSpec path, VersionSpec version)
        {
            this.DepotPath = path as DepotPath;
            this.ClientPath = path as ClientPath;
            this.LocalPath = path as LocalPath;
            this.Version = version;
        }

        public FileSpec(DepotPath depotPath, ClientPath clientPath, LocalPath localPath, VersionSpec version)
        {
            this.DepotPath = depotPath;
            this.ClientPath = clientPath;
            this.LocalPath = localPath;
            this.Version = version;
        }

        /// <summary>
        /// The same file with no version.
        /// </summary>
        public FileSpec StripVersion()
        {
            return new FileSpec(this.DepotPath, this.ClientPath, this.LocalPath, null);
        }

        /// <summary>
        /// Specs of the depot paths, client paths or local paths, with no version.
        /// </summary>
        public static IList<FileSpec> DepotSpecList(IList<String> paths)
        {
            return paths.Select(p => new FileSpec(new DepotPath(p), null)).ToList();
        }

        public static IList<FileSpec> ClientSpecList(IList<String> paths)
        {
            return paths.Select(p => new FileSpec(new ClientPath(p), null)).ToList();
        }

        public static IList<FileSpec> LocalSpecList(IList<String> paths)
        {
            return paths.Select(p => new FileSpec(new LocalPath(p), null)).ToList();
        }

        /// <summary>
        /// The path a command is given: depot, else client, else local.
        /// </summary>
        private PathSpec CommandPath
        {
            get { return (PathSpec)this.DepotPath ?? (PathSpec)this.ClientPath ?? this.LocalPath; }
        }

        public override String ToString()
        {
            PathSpec path = this.CommandPath;
            return ((null != path) ? path.Path : String.Empty) + ((null != this.Version) ? this.Version.ToString() : String.Empty);
        }

        /// <summary>
        /// This spec as a command argument, with the reserved characters in the path escaped.
        /// </summary>
        public String ToEscapedString(ServerTimeInfo timeInfo = null)
        {
            return ToEscapedStrings(new[] { this }, timeInfo)[0];
        }

        /// <summary>
        /// The specs as command arguments, paths as given.
        /// </summary>
        public static String[] ToStrings(IList<FileSpec> specs, ServerTimeInfo timeInfo = null)
        {
            return (null != specs) ? specs.Select(s => s.ToString()).ToArray() : null;
        }

        /// <summary>
        /// The specs as command arguments, with the reserved characters in the paths escaped.
        /// </summary>
        public static String[] ToEscapedStrings(IList<FileSpec> specs, ServerTimeInfo timeInfo = null)
        {
            if (null == specs)
                return null;
            return specs.Select(s =>
            {
                PathSpec path = s.CommandPath;
                String text = (null != path) ? path.Path : String.Empty;
                // A local path keeps its wildcards, as the client does.
                if (!(path is LocalPath))
                    text = PathSpec.EscapePath(text).Replace("%2A", "*");
                return text + ((null != s.Version) ? s.Version.ToString() : String.Empty);
            }).ToArray();
        }
    }
}
