// Stand-in for the command options of the P4API.NET client library (Perforce.P4): the flags of each command
// turned into its command-line switches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Perforce.P4
{
    /// <summary>
    /// Command-line switches of a command: switch to value (null for a switch without one), in the order set.
    /// </summary>
    public class Options : Dictionary<String, String>
    {
        private readonly List<String> m_order = new List<String>();

        public Options()
        {
        }

        /// <summary>
        /// sync switches; maxItems above 0 limits the files synced (-m).
        /// </summary>
        public Options(SyncFilesCmdFlags flags, int maxItems)
        {
            if (flags.HasFlag(SyncFilesCmdFlags.Force))
                this["-f"] = null;
            if (flags.HasFlag(SyncFilesCmdFlags.Preview))
                this["-n"] = null;
            if (flags.HasFlag(SyncFilesCmdFlags.ServerOnly))
                this["-k"] = null;
            if (maxItems > 0)
                this["-m"] = maxItems.ToString();
        }

        /// <summary>
        /// integrate switches: the change to open the targets in (above 0), the most files to integrate (above 0),
        /// and the branch, stream and parent stream when named.
        /// </summary>
        public Options(IntegrateFilesCmdFlags flags, int changeList, int maxFiles, String branch, String stream, String parentStream)
        {
            if (flags.HasFlag(IntegrateFilesCmdFlags.Propagate))
                this["-t"] = null;
            if (flags.HasFlag(IntegrateFilesCmdFlags.Replicate))
                this["-r"] = null;
            if (changeList > 0)
                this["-c"] = changeList.ToString();
            if (maxFiles > 0)
                this["-m"] = maxFiles.ToString();
            if (null != branch)
                this["-b"] = branch;
            if (null != stream)
                this["-S"] = stream;
            if (null != parentStream)
                this["-P"] = parentStream;
        }

        public new String this[String key]
        {
            get { return base[key]; }
            set
            {
                if (!this.ContainsKey(key))
                    m_order.Add(key);
                base[key] = value;
            }
        }

        /// <summary>
        /// The switches and their values as arguments, before any file arguments.
        /// </summary>
        public IList<String> ToArguments()
        {
            List<String> args = new List<String>();
            foreach (String key in m_order.Where(k => this.ContainsKey(k)).Concat(this.Keys.Except(m_order)))
            {
                args.Add(key);
                if (null != base[key])
                    args.Add(base[key]);
            }
            return args;
        }
    }

    #region sync
    [Flags]
    public enum SyncFilesCmdFlags
    {
        None = 0x00,
        Force = 0x01,
        Preview = 0x02,
        ServerOnly = 0x04,
    }

    public class SyncFilesCmdOptions : Options
    {
        /// <summary>
        /// maxItems above 0 limits the files synced (-m).
        /// </summary>
        public SyncFilesCmdOptions(SyncFilesCmdFlags flags, int maxItems = 0)
            : base(flags, maxItems)
        {
        }
    }
    #endregion // sync

    #region integrate and resolve
    [Flags]
    public enum IntegrateFilesCmdFlags
    {
        None = 0x00,
        Propagate = 0x01,
        Replicate = 0x02,
    }

    [Flags]
    public enum ResolveFilesCmdFlags
    {
        None = 0x00,
        ForceResolve = 0x01,
    }
    #endregion // integrate and resolve

    #region fstat
    [Flags]
    public enum GetFileMetadataCmdFlags
    {
        None = 0x00,
        Opened = 0x01,
        ExcludeLocalPath = 0x02,
    }

    public class GetFileMetaDataCmdOptions : Options
    {
        /// <summary>
        /// filter (-F), taggedFields (-T) and maxItems (-m, when above 0); the rest name what fstat's
        /// changelist (-e) and attribute (-A) filters are given.
        /// </summary>
        public GetFileMetaDataCmdOptions(GetFileMetadataCmdFlags flags, String filter, String taggedFields,
            int maxItems, String afterChangelist, String byChangelist, String attribPattern)
        {
            // The afterChangelist argument and the ExcludeLocalPath flag have no effect in this
            // stub, whereas P4API.NET turns both into fstat switches.
            if (flags.HasFlag(GetFileMetadataCmdFlags.Opened))
                this["-Ro"] = null;
            if (!String.IsNullOrEmpty(filter))
                this["-F"] = filter;
            if (!String.IsNullOrEmpty(taggedFields))
                this["-T"] = taggedFields;
            if (maxItems > 0)
                this["-m"] = maxItems.ToString();
            if (!String.IsNullOrEmpty(byChangelist))
                this["-e"] = byChangelist;
            if (!String.IsNullOrEmpty(attribPattern))
                this["-A"] = attribPattern;
        }
    }
    #endregion // fstat

    #region client and clients
    [Flags]
    public enum ClientCmdFlags
    {
        None = 0x00,
        Output = 0x01,
        Delete = 0x02,
    }

    public class ClientCmdOptions : Options
    {
        public ClientCmdOptions(ClientCmdFlags flags, String template, String stream, int changelist)
        {
            // The stream argument is ignored in this stub, unlike P4API.NET, which passes a named
            // stream on to the client command as -S.
            if (flags.HasFlag(ClientCmdFlags.Output))
                this["-o"] = null;
            if (flags.HasFlag(ClientCmdFlags.Delete))
                this["-d"] = null;
            if (!String.IsNullOrEmpty(template))
                this["-t"] = template;
        }
    }

    [Flags]
    public enum ClientsCmdFlags
    {
        None = 0x00,
        IgnoreCase = 0x01,
        Unloaded = 0x02,
    }

    public class ClientsCmdOptions : Options
    {
        public ClientsCmdOptions(ClientsCmdFlags flags, String userName, String nameFilter, int maxItems, String stream)
        {
            // The stream argument is ignored here, while P4API.NET uses it with -S to limit the
            // listed clients to that stream.
            if (flags.HasFlag(ClientsCmdFlags.Unloaded))
                this["-U"] = null;
            if (!String.IsNullOrEmpty(userName))
                this["-u"] = userName;
            if (!String.IsNullOrEmpty(nameFilter))
                this[flags.HasFlag(ClientsCmdFlags.IgnoreCase) ? "-E" : "-e"] = nameFilter;
            if (maxItems > 0)
                this["-m"] = maxItems.ToString();
        }
    }
    #endregion // client and clients

    #region changes and describe
    [Flags]
    public enum ChangesCmdFlags
    {
        None = 0x00,
        IncludeIntegrations = 0x01,
        FullDescription = 0x02,
    }

    public class ChangesCmdOptions : Options
    {
        public ChangesCmdOptions(ChangesCmdFlags flags, String clientName, int maxItems, ChangeListStatus status,
            String userName = null)
        {
            if (flags.HasFlag(ChangesCmdFlags.IncludeIntegrations))
                this["-i"] = null;
            if (flags.HasFlag(ChangesCmdFlags.FullDescription))
                this["-l"] = null;
            if (!String.IsNullOrEmpty(clientName))
                this["-c"] = clientName;
            if (maxItems > 0)
                this["-m"] = maxItems.ToString();
            if (ChangeListStatus.None != status)
                this["-s"] = status.ToString().ToLowerInvariant();
            if (!String.IsNullOrEmpty(userName))
                this["-u"] = userName;
        }
    }

    public class DescribeCmdOptions : Options
    {
    }
    #endregion // changes and describe

    #region Options of the commands the wrappers only pass on
    public class GetOpenedFilesOptions : Options { }
    public class AddFilesCmdOptions : Options { }
    public class DeleteFilesCmdOptions : Options { }
    public class ReopenCmdOptions : Options { }
    public class ResolveCmdOptions : Options { }
    public class RevertCmdOptions : Options { }
    public class ShelveFilesCmdOptions : Options { }
    public class UnshelveFilesCmdOptions : Options { }
    public class LockCmdOptions : Options { }
    public class UnlockFilesCmdOptions : Options { }
    #endregion // Options of the commands the wrappers only pass on
}
