// Stand-in for the connection class of the P4.Net client library (P4API.P4Connection), working against a local
// folder that stands in for the Perforce server: the Port setting names that folder. Nothing goes over a network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using P4API.Exceptions;

namespace P4API
{
    /// <summary>
    /// Connection to the server folder named by Port. Settings left unset are taken, as the real client does,
    /// from the P4CONFIG file found from the working directory upwards, then the environment, then the
    /// registry (Software\perforce\environment).
    /// </summary>
    public class P4Connection : IDisposable
    {
        private static readonly Regex REGEX_CHANGE_CREATED = new Regex(@"^Change (\d+) created");

        private LocalServer m_server;

        public String Port { get; set; }
        public String User { get; set; }
        public String Client { get; set; }
        public String Password { get; set; }
        public String Host { get; set; }
        public String CWD { get; set; }
        public String CallingProgram { get; set; }
        public String CallingVersion { get; set; }
        public P4ExceptionLevels ExceptionLevel { get; set; }

        public P4Connection()
        {
            this.ExceptionLevel = P4ExceptionLevels.NoExceptionOnWarnings;
        }

        /// <summary>
        /// Fills unset settings and opens the server folder; throws when the folder does not exist.
        /// </summary>
        public void Connect()
        {
            if (String.IsNullOrEmpty(this.CWD))
                this.CWD = Directory.GetCurrentDirectory();
            this.Port = this.Port ?? Setting("P4PORT") ?? "perforce:1666";
            this.User = this.User ?? Setting("P4USER") ?? Environment.UserName;
            this.Client = this.Client ?? Setting("P4CLIENT") ?? Environment.MachineName;
            this.Host = this.Host ?? Setting("P4HOST") ?? Environment.MachineName;
            this.Password = this.Password ?? Setting("P4PASSWD");

            String root = Path.GetFullPath(Path.Combine(this.CWD, this.Port));
            if (!Directory.Exists(root))
                throw new ServerNotConnected(String.Format("Connect to server failed; check $P4PORT ({0}).", this.Port));
            m_server = new LocalServer(root);
        }

        public void Disconnect()
        {
            m_server = null;
        }

        public void Dispose()
        {
            this.Disconnect();
        }

        /// <summary>
        /// True when connected and, as asked, logged in and using an existing client workspace.
        /// </summary>
        public bool IsValidConnection(bool checkLogin, bool checkClient)
        {
            if (null == m_server)
                return false;
            String[] errors = m_server.Execute(this, "login", new[] { "-s" }, null).Errors.ToArray();
            if (checkLogin && errors.Length > 0)
                return false;
            return !checkClient || m_server.ClientExists(this.Client);
        }

        public bool IsValidConnection()
        {
            return this.IsValidConnection(false, false);
        }

        /// <summary>
        /// Logs the user in with the password; the ticket is kept by the server folder.
        /// </summary>
        public void Login(String password)
        {
            EnsureConnected();
            LocalServer.Output output = m_server.Login(this, password);
            if (output.Errors.Count > 0)
                throw new InvalidLogin(String.Join(Environment.NewLine, output.Errors));
        }

        /// <summary>
        /// Runs a command and returns its tagged records.
        /// </summary>
        public P4RecordSet Run(String command, params String[] args)
        {
            LocalServer.Output output = Execute(command, args, null);
            return new P4RecordSet(output.Records.ToArray(), output.Infos.ToArray(),
                output.Warnings.ToArray(), output.Errors.ToArray());
        }

        /// <summary>
        /// Runs a command and returns its text output.
        /// </summary>
        public P4UnParsedRecordSet RunUnParsed(String command, params String[] args)
        {
            LocalServer.Output output = Execute(command, args, null);
            return new P4UnParsedRecordSet(output.Texts.ToArray(), output.Warnings.ToArray(), output.Errors.ToArray());
        }

        /// <summary>
        /// Fetches a spec form ("label", "change", "client", "user", "branch"): the command run with -o.
        /// </summary>
        public P4Form Fetch_Form(String formCommand, params String[] args)
        {
            LocalServer.Output output = Execute(formCommand, new[] { "-o" }.Concat(args).ToArray(), null);
            P4Form form = new P4Form(formCommand);
            foreach (KeyValuePair<String, String> field in output.Records[0].Fields)
                form.Fields[field.Key] = field.Value;
            foreach (KeyValuePair<String, String[]> field in output.Records[0].ArrayFields)
                form.ArrayFields[field.Key] = field.Value;
            return form;
        }

        /// <summary>
        /// Saves a spec form: its command run with -i.
        /// </summary>
        public P4UnParsedRecordSet Save_Form(P4Form form)
        {
            LocalServer.Output output = Execute(form.FormCommand, new[] { "-i" }, form);
            return new P4UnParsedRecordSet(output.Texts.ToArray(), output.Warnings.ToArray(), output.Errors.ToArray());
        }

        /// <summary>
        /// Creates a numbered pending changelist with the description.
        /// </summary>
        public P4PendingChangelist CreatePendingChangelist(String description)
        {
            P4Form form = Fetch_Form("change");
            form.Fields["Description"] = description;
            form.ArrayFields.Remove("Files");
            P4UnParsedRecordSet result = Save_Form(form);
            Match match = REGEX_CHANGE_CREATED.Match(result.Messages.FirstOrDefault() ?? "");
            return new P4PendingChangelist(this, int.Parse(match.Groups[1].Value), description);
        }

        /// <summary>
        /// Server time (seconds since 1970 UTC) to local time.
        /// </summary>
        public DateTime ConvertDate(int p4Date)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(p4Date).ToLocalTime();
        }

        /// <summary>
        /// Server time, as seconds since 1970 or as "yyyy/MM/dd HH:mm:ss", to local time.
        /// </summary>
        public DateTime ConvertDate(String p4Date)
        {
            int seconds;
            if (int.TryParse(p4Date, out seconds))
                return ConvertDate(seconds);
            return DateTime.ParseExact(p4Date, new[] { "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd" },
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal);
        }

        private LocalServer.Output Execute(String command, String[] args, P4Form input)
        {
            EnsureConnected();
            LocalServer.Output output = m_server.Execute(this, command, args, input);
            if (output.Errors.Count > 0 && this.ExceptionLevel != P4ExceptionLevels.NoExceptionOnErrors)
                throw new RunException(output.Errors.ToArray());
            if (output.Warnings.Count > 0 && this.ExceptionLevel == P4ExceptionLevels.ExceptionOnBothErrorsAndWarnings)
                throw new RunException(output.Warnings.ToArray());
            return output;
        }

        private void EnsureConnected()
        {
            if (null == m_server)
                this.Connect();
        }

        /// <summary>
        /// A setting from the P4CONFIG file, the environment or the registry, in that order.
        /// </summary>
        private String Setting(String name)
        {
            String configName = Environment.GetEnvironmentVariable("P4CONFIG") ?? RegistrySetting("P4CONFIG");
            if (!String.IsNullOrEmpty(configName))
            {
                for (DirectoryInfo dir = new DirectoryInfo(this.CWD); dir != null; dir = dir.Parent)
                {
                    String configFile = Path.Combine(dir.FullName, configName);
                    if (!File.Exists(configFile))
                        continue;
                    foreach (String line in File.ReadAllLines(configFile))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0 && line.Substring(0, eq).Trim() == name)
                            return line.Substring(eq + 1).Trim();
                    }
                    break;
                }
            }
            return Environment.GetEnvironmentVariable(name) ?? RegistrySetting(name);
        }

        private static String RegistrySetting(String name)
        {
            try
            {
                foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                {
                    using (RegistryKey key = hive.OpenSubKey(@"Software\perforce\environment"))
                    {
                        String value = (null != key) ? key.GetValue(name) as String : null;
                        if (null != value)
                            return value;
                    }
                }
            }
            catch (Exception)
            {
                // No registry on this system: the setting is unset.
            }
            return null;
        }
    }
}
