/*
 * Runs the "opened" and "reconcile" commands for a workspace and turns their tagged output into
 * FileSpec objects. The public overloads differ only in how the files and options are passed, and
 * all of them funnel into one private runner with no command data. The runner builds a P4Command
 * on the given connection and runs it with the options. On success it maps each tagged record to a
 * FileSpec; on failure it throws.
 */
using LORVIVIO.Interop.Perforce;
using System;
using System.Collections.Generic;
using System.Linq;
using Perforce.P4;
using LORVIVIO.Interop.Perforce.Commands;

namespace LORVIVIO.Interop.Perforce.Extensions
{
    public static class ClientExtensions
    {
        public static IList<FileSpec> OpenedFiles(
            this Client client, Connection connection, GetOpenedFilesOptions options)
        {
            return runFileListCmd(client, connection, "opened", options);
        }

        public static IList<FileSpec> OpenedFiles(
            this Client client, Connection connection, GetOpenedFilesOptions options, params FileSpec[] files)
        {
            return runFileListCmd(client, connection, "opened", options, files);
        }

        /// <summary>
        /// The list overload converts the files to an array, so a null list throws before any
        /// command is run.
        /// </summary>
        public static IList<FileSpec> OpenedFiles(
                                    this Client client, Connection connection, IList<FileSpec> files, GetOpenedFilesOptions options)
        {
            return runFileListCmd(client, connection, "opened", options, files.ToArray());
        }

        public static IList<FileSpec> ReconcileFiles(
                  this Client client, Connection connection, ReconcileCmdOptions options)
        {
            return runFileListCmd(client, connection, "reconcile", options);
        }

        public static IList<FileSpec> ReconcileFiles(
            this Client client, Connection connection, ReconcileCmdOptions options, params FileSpec[] files)
        {
            return runFileListCmd(client, connection, "reconcile", options, files);
        }

        public static IList<FileSpec> ReconcileFiles(
            this Client client, Connection connection, IList<FileSpec> files, ReconcileCmdOptions options)
        {
            return runFileListCmd(client, connection, "reconcile", options, files.ToArray());
        }

        private static List<FileSpec> runFileListCmd(this Client client, Connection connection, string cmdName,
            Options options, params FileSpec[] files)
        {
            // No command data is supplied, so cmd.DataSet is left unset in the full runner.
            return runFileListCmd(client, connection, cmdName, options, null, files);
        }

        /// <summary>
        /// Private List API Command Wrapper.
        /// </summary>
        private static List<FileSpec> runFileListCmd(this Client client, Connection connection, string cmdName, Options options, string commandData,
                 params FileSpec[] files)
        {
            string[] strFiles = null;
            P4Command cmd = null;

            if (files != null)
            {
                // Only "add" and "reconcile" get plain path strings. Every other command, "opened"
                // included, gets escaped strings.
                if (cmdName == "add" || cmdName == "reconcile")
                {
                    strFiles = FileSpec.ToStrings(files, connection.Server.Metadata.ServerTimeInfo);
                }
                else
                {
                    strFiles = FileSpec.ToEscapedStrings(files, connection.Server.Metadata.ServerTimeInfo);
                }

                // An empty files array still takes this branch. The no-arguments branch below is
                // reached only when files is itself null.
                cmd = new P4Command(connection, cmdName, true, strFiles);
            }
            else
            {
                cmd = new P4Command(connection, cmdName, true);
            }

            if (!String.IsNullOrEmpty(commandData))
                cmd.DataSet = commandData;

            P4CommandResult r = cmd.Run(options);

            if (r.Success)
            {
                // A successful command with no tagged records returns null, not an empty list, so
                // callers must check for null.
                if (r.TaggedOutput != null && r.TaggedOutput.Count > 0)
                {
                    List<FileSpec> output = new List<FileSpec>();

                    foreach (TaggedObject obj in r.TaggedOutput)
                    {
                        FileSpec spec = null;
                        int rev = -1;
                        string path;
                        DepotPath depotPath = null;
                        ClientPath clientPath = null;
                        LocalPath localPath = null;

                        // The revision is taken from workRev first, then haveRev, then rev. It
                        // stays -1 when none of these keys is present, but becomes 0 when the
                        // chosen value does not parse, because TryParse writes 0 on failure.
                        if (obj.ContainsKey("workRev"))
                        {
                            int.TryParse(obj["workRev"], out rev);
                        }
                        else if (obj.ContainsKey("haveRev"))
                        {
                            int.TryParse(obj["haveRev"], out rev);
                        }
                        else if (obj.ContainsKey("rev"))
                        {
                            int.TryParse(obj["rev"], out rev);
                        }

                        if (obj.ContainsKey("depotFile"))
                        {
                            path = obj["depotFile"];
                            depotPath = new DepotPath(PathSpec.UnescapePath(path));
                        }

                        if (obj.ContainsKey("clientFile"))
                        {
                            path = obj["clientFile"];

                            // A clientFile starting with "//" is treated as client syntax.
                            // Anything else is taken as a local path and is set as both the client
                            // path and the local path.
                            if (path.StartsWith("//"))
                            {
                                clientPath = new ClientPath(PathSpec.UnescapePath(path));
                            }
                            else
                            {
                                clientPath = new ClientPath(PathSpec.UnescapePath(path));
                                localPath = new LocalPath(PathSpec.UnescapePath(path));
                            }
                        }

                        // A "path" field replaces any local path set from clientFile, and it is
                        // used without unescaping.
                        if (obj.ContainsKey("path"))
                        {
                            localPath = new LocalPath(obj["path"]);
                        }

                        // Any of the three paths can be null when its key was absent from the
                        // record.
                        spec = new FileSpec(depotPath, clientPath, localPath, new Revision(rev));

                        output.Add(spec);
                    }

                    return output;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Any failed run throws P4Exception with the result's error list, so callers never
                // receive a partial list.
                throw new P4Exception(r.ErrorList);
            }
        }
    }
}
