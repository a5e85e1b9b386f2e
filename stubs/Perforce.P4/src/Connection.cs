// Stand-in for the server, connection and command classes of the P4API.NET client library (Perforce.P4). The
// server address names a local folder that stands in for the Perforce server; commands run against it through
// the depot engine of the P4.Net stand-in (P4API), so both client libraries see the same depot. Nothing goes over
// a network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using P4API;
using P4API.Exceptions;

namespace Perforce.P4
{
    /// <summary>
    /// Server address (P4PORT); here the path of the folder that stands in for the server.
    /// </summary>
    public class ServerAddress
    {
        public String Uri { get; private set; }

        public ServerAddress(String uri)
        {
            this.Uri = uri;
        }

        public override String ToString()
        {
            return this.Uri;
        }
    }

    /// <summary>
    /// Passed where the server's time zone is needed to read and write dates.
    /// </summary>
    public class ServerTimeInfo
    {
    }

    public class ServerMetaData
    {
        public ServerTimeInfo ServerTimeInfo { get; private set; }

        public ServerMetaData()
        {
            this.ServerTimeInfo = new ServerTimeInfo();
        }
    }

    public class Server
    {
        public ServerAddress Address { get; internal set; }
        public ServerState State { get; internal set; }
        public ServerMetaData Metadata { get; private set; }

        public Server(ServerAddress address)
        {
            this.Address = address;
            this.Metadata = new ServerMetaData();
        }
    }

    /// <summary>
    /// Holds the delegates through which a connection reports output as it arrives.
    /// </summary>
    public class P4Server
    {
        public delegate void TaggedOutputDelegate(uint cmdId, int objId, TaggedObject obj);
        public delegate void ErrorDelegate(uint cmdId, int severity, int errorNumber, String data);
        public delegate void InfoResultsDelegate(uint cmdId, int msgId, int level, String data);
        public delegate void TextResultsDelegate(uint cmdId, String data);
        public delegate void CommandEchoDelegate(String data);
    }

    /// <summary>
    /// A ticket given by a login.
    /// </summary>
    public class Credential
    {
        public String UserName { get; private set; }
        public DateTime Expires { get; private set; }

        internal Credential(String userName, DateTime expires)
        {
            this.UserName = userName;
            this.Expires = expires;
        }
    }

    /// <summary>
    /// Connection to the server folder. User, client and password left unset are taken, as the client does, from
    /// the P4CONFIG file, the environment or the registry.
    /// </summary>
    public class Connection : IDisposable
    {
        internal P4Connection Engine { get; private set; }

        public Server Server { get; private set; }
        public String UserName { get; set; }
        public Client Client { get; set; }
        public String CurrentWorkingDirectory { get; set; }
        public TimeSpan CommandTimeout { get; set; }
        public ConnectionStatus Status { get; private set; }

        /// <summary>
        /// What the last command run on the connection gave back.
        /// </summary>
        public P4CommandResult LastResults { get; internal set; }

        public event P4Server.TaggedOutputDelegate TaggedOutputReceived;
        public event P4Server.ErrorDelegate ErrorReceived;
        public event P4Server.InfoResultsDelegate InfoResultsReceived;
        public event P4Server.TextResultsDelegate TextResultsReceived;
        public event P4Server.CommandEchoDelegate CommandEcho;

        public Connection(Server server)
        {
            this.Server = server;
            this.CommandTimeout = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// Opens the server folder and reads the client workspace; false (server offline) when the folder
        /// does not exist. options may hold "Password".
        /// </summary>
        public bool Connect(Options options)
        {
            String password = null;
            if (null != options)
                options.TryGetValue("Password", out password);
            P4Connection engine = new P4Connection
            {
                Port = this.Server.Address.Uri,
                User = String.IsNullOrEmpty(this.UserName) ? null : this.UserName,
                Client = (null != this.Client && !String.IsNullOrEmpty(this.Client.Name)) ? this.Client.Name : null,
                Password = password,
                CWD = this.CurrentWorkingDirectory,
                ExceptionLevel = P4ExceptionLevels.NoExceptionOnErrors,
            };
            try
            {
                engine.Connect();
            }
            catch (ServerNotConnected ex)
            {
                this.Server.State = ServerState.Offline;
                throw new P4Exception(ErrorSeverity.E_FATAL, ex.Message);
            }
            this.Engine = engine;
            if (String.IsNullOrEmpty(this.Server.Address.Uri))
                this.Server.Address = new ServerAddress(engine.Port);
            this.Server.State = ServerState.Online;
            this.Status = ConnectionStatus.Connected;
            this.UserName = engine.User;
            this.CurrentWorkingDirectory = engine.CWD;
            this.Client = new Client { Name = engine.Client, Connection = this };
            P4RecordSet spec = engine.Run("client", "-o", engine.Client);
            if (!spec.HasErrors() && spec.Records.Any())
                this.Client.FromSpec(spec.Records[0]);
            return true;
        }

        public bool Disconnect()
        {
            if (null != this.Engine)
                this.Engine.Disconnect();
            this.Engine = null;
            this.Status = ConnectionStatus.Disconnected;
            return true;
        }

        /// <summary>
        /// Logs in with the password; the server folder keeps the ticket.
        /// </summary>
        public Credential Login(String password, Options options = null)
        {
            EnsureConnected();
            try
            {
                this.Engine.Login(password);
            }
            catch (InvalidLogin ex)
            {
                throw new P4Exception(ErrorSeverity.E_FAILED, ex.Message);
            }
            return new Credential(this.UserName, DateTime.Now.AddHours(12));
        }

        public P4Command CreateCommand(String cmd, bool tagged, params String[] args)
        {
            return new P4Command(this, cmd, tagged, args);
        }

        public void CancelCommand(uint cmdId)
        {
        }

        public void Dispose()
        {
            this.Disconnect();
        }

        internal void EnsureConnected()
        {
            if (null == this.Engine)
                throw new P4Exception(ErrorSeverity.E_FATAL, "Not connected to the server.");
        }

        #region Output callbacks
        internal void Echo(String data)
        {
            if (null != this.CommandEcho)
                this.CommandEcho(data);
        }

        internal void Report(uint cmdId, P4CommandResult result)
        {
            if (null != this.TaggedOutputReceived && null != result.TaggedOutput)
            {
                for (int n = 0; n < result.TaggedOutput.Count; n++)
                    this.TaggedOutputReceived(cmdId, n, result.TaggedOutput[n]);
            }
            if (null != this.InfoResultsReceived)
            {
                foreach (P4ClientInfoMessage info in result.InfoOutput)
                    this.InfoResultsReceived(cmdId, info.MessageCode, info.MessageLevel, info.Message);
            }
            if (null != this.ErrorReceived)
            {
                foreach (P4ClientError error in result.ErrorList)
                    this.ErrorReceived(cmdId, (int)error.SeverityLevel, error.ErrorCode, error.ErrorMessage);
            }
            if (null != this.TextResultsReceived && null != result.TextOutput)
                this.TextResultsReceived(cmdId, result.TextOutput);
        }
        #endregion // Output callbacks
    }

    /// <summary>
    /// One command with its arguments; Run sends it to the server folder.
    /// </summary>
    public class P4Command
    {
        private static int s_lastId;

        private readonly Connection m_connection;

        public String Cmd { get; private set; }
        public String[] Args { get; private set; }
        public bool TaggedOutput { get; private set; }
        public uint CommandId { get; private set; }

        /// <summary>
        /// Form text given to a command run with "-i".
        /// </summary>
        public String DataSet { get; set; }

        public P4Command(Connection connection, String cmd, bool taggedOutput, params String[] args)
        {
            m_connection = connection;
            this.Cmd = cmd;
            this.TaggedOutput = taggedOutput;
            this.Args = args ?? new String[0];
            this.CommandId = (uint)Interlocked.Increment(ref s_lastId);
        }

        public P4Command(Repository repository, String cmd, bool taggedOutput, params String[] args)
            : this(repository.Connection, cmd, taggedOutput, args)
        {
        }

        public P4CommandResult Run()
        {
            return this.Run(null);
        }

        /// <summary>
        /// Runs the command with the option switches before its arguments; throws P4Exception when it
        /// reports errors of P4Exception.MinThrowLevel or above.
        /// </summary>
        public P4CommandResult Run(Options options)
        {
            m_connection.EnsureConnected();
            P4Connection engine = m_connection.Engine;
            String[] args = ((null != options) ? options.ToArguments() : new List<String>()).Concat(this.Args).ToArray();
            m_connection.Echo(String.Format("{0} {1}", this.Cmd, String.Join(" ", args)).Trim());

            P4CommandResult result = new P4CommandResult
            {
                Cmd = this.Cmd, CmdArgs = args, TimeStamp = DateTime.UtcNow, ErrorList = new P4ClientErrorList(),
                InfoOutput = new P4ClientInfoMessageList(),
            };
            String[] messages, warnings, errors;
            if (null != this.DataSet && args.Contains("-i"))
            {
                P4UnParsedRecordSet set = engine.Save_Form(SpecForm.Parse(this.Cmd, this.DataSet));
                messages = set.Messages; warnings = set.Warnings; errors = set.Errors;
            }
            else if (this.TaggedOutput)
            {
                P4RecordSet set = engine.Run(this.Cmd, args);
                messages = set.Messages; warnings = set.Warnings; errors = set.Errors;
                // No tagged output is null, as the client library gives it.
                if (set.Records.Any())
                {
                    result.TaggedOutput = new TaggedObjectList();
                    result.TaggedOutput.AddRange(set.Records.Select(ToTagged));
                }
            }
            else
            {
                P4UnParsedRecordSet set = engine.RunUnParsed(this.Cmd, args);
                messages = set.Messages; warnings = set.Warnings; errors = set.Errors;
                result.TextOutput = String.Join(Environment.NewLine, set.Messages);
            }
            result.InfoOutput.AddRange(messages.Select(m => new P4ClientInfoMessage { Message = m, MessageLevel = (int)ErrorSeverity.E_INFO }));
            result.ErrorList.AddRange(errors.Select(e => new P4ClientError(ErrorSeverity.E_FAILED, e)));
            result.ErrorList.AddRange(warnings.Select(w => new P4ClientError(ErrorSeverity.E_WARN, w)));
            result.Success = !result.ErrorList.Any(e => e.SeverityLevel >= P4Exception.MinThrowLevel);
            m_connection.Report(this.CommandId, result);
            m_connection.LastResults = result;
            if (!result.Success)
                throw new P4Exception(result.ErrorList.Where(e => e.SeverityLevel >= P4Exception.MinThrowLevel).ToList());
            return result;
        }

        /// <summary>
        /// A record as a tagged object; multi-valued fields are numbered.
        /// </summary>
        private static TaggedObject ToTagged(P4Record record)
        {
            TaggedObject obj = new TaggedObject();
            foreach (KeyValuePair<String, String> field in record.Fields)
                obj[field.Key] = field.Value;
            foreach (KeyValuePair<String, String[]> field in record.ArrayFields)
            {
                for (int n = 0; n < field.Value.Length; n++)
                    obj[field.Key + n] = field.Value[n];
            }
            return obj;
        }
    }
}
