/*
 * Wraps a Perforce connection so that connecting checks how long the login ticket has left and,
 * when it has run out, asks the user for a password in a dialog, retrying up to ten times. The
 * ticket expiry is static, so every instance in the process shares one cached expiry time, and a
 * single log is created once for all instances. Command runs are logged and then passed to the
 * base connection. Helpers read and write Perforce settings in the registry, write record set
 * messages to a log, pull the new changelist number from submit output, collect depot filenames,
 * and test whether a file exists on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using P4API;
using P4API.Exceptions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Windows.Dialogs;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.SourceControl.Perforce.Util;

namespace LORVIVIO.SourceControl.Perforce
{
    
    /// <summary>
    /// Main Perforce wrapper class to P4API DLL.
    /// </summary>
    public class P4 : P4Connection
    {
        #region Properties
        /// <summary>
        /// Registry key searched by Run_Set under both the current user and the local machine
        /// hives.
        /// </summary>
        public static readonly String REG_USER_SET = @"Software\perforce\environment";
        /// <summary>
        /// Captures the new number from submit output; for "Change 12 renamed change 15 and
        /// submitted." group 1 is "15". The digits are optional, so group 1 can be empty.
        /// </summary>
        private static readonly Regex REGEX_SUBMITTED_CHANGELIST = new Regex(@"^Change\s*\d*\s*renamed\s*change\s*(\d*)\s*and\s*submitted\.\s*$");

        /// <summary>
        /// Internal log object.
        /// </summary>
        public static IUniversalLog Log
        {
            get;
            private set;
        }

        /// <summary>
        /// Ticket Expiry
        /// </summary>
        private static DateTime TicketExpiry
        {
            // Shared by all instances. default(DateTime) means the expiry is not yet known, which
            // makes Connect query the server.
            get;
            set;
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor; Enables P4 exceptions by default.
        /// </summary>
        public P4()
        {
            this.ExceptionLevel = P4API.P4ExceptionLevels.NoExceptionOnWarnings;
        }

        static P4()
        {
            // Runs once per process before first use, so Log is ready before any instance method
            // runs.
            LogFactory.Initialize(null, true);
            Log = LogFactory.CreateUniversalLog("Perforce");
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Connect to Perforce, prompt the user to login if required
        /// </summary>
        public void Connect()
        {
            // Retry flag, so we can attempt to reconnect multiple times
            bool connected = false;
            // Counts attempts; the loop stops after ten even if no attempt connected.
            int retries = 0;
            do
            {
                Log.Message("{0} [{1}]: connect", this.Port, this.User);

                // Connect raises the exception level below, so the caller's level is saved here
                // and restored in the finally block.
                P4ExceptionLevels exceptionLevel = this.ExceptionLevel;
                try
                {
                    // First let's see if we're already logged in if there is no expiry time
                    try
                    {
                        base.Connect();
                        // Throwing on warnings too means a failed "login -s" ends in the catch
                        // below, which then decides whether to prompt.
                        this.ExceptionLevel = P4ExceptionLevels.ExceptionOnBothErrorsAndWarnings;
                        if (TicketExpiry == default(DateTime))
                        {
                            P4RecordSet set = Run("login", "-s");
                            // TicketExpiration is the number of seconds left; a value of 3600 sets
                            // the expiry one hour from now in UTC.
                            TicketExpiry = DateTime.UtcNow.AddSeconds(int.Parse(set[0].Fields["TicketExpiration"]));
                        }
                        if (TicketExpiry < DateTime.UtcNow)
                        {
                            PerformLogin();
                        }
                        // Checked again because PerformLogin may have been cancelled or failed and
                        // left the expiry in the past. Only this branch sets connected.
                        if (TicketExpiry >= DateTime.UtcNow)
                        {
                            Log.Message("Successfully connected to the Perforce server.");
                            connected = true;
                        }
                    }
                    catch
                    {
                        // With no known or an expired ticket the user is prompted. With a ticket
                        // that is still valid, the failure is taken to be on the server side, and
                        // the loop waits 30 seconds before trying again.
                        if (TicketExpiry == default(DateTime) || TicketExpiry < DateTime.UtcNow)
                        {
                            PerformLogin();
                        }
                        else
                        {
                            Log.Warning("Failed to connect but ticket is still valid. Is perforce having issues?");
                            System.Threading.Thread.Sleep(30000);
                        }
                    }
                }
                finally
                {
                    this.ExceptionLevel = exceptionLevel;
                }

                // Even after a successful login from the catch block, connected stays false, so
                // the next pass must confirm the connection through the try path.
                retries++;

            } while (!connected && retries < 10);
        }

        /// <summary>
        /// Prompt the user to login to perforce
        /// </summary>
        private void PerformLogin()
        {
            try
            {
                // Fixed title, message and image.
                string title = "Perforce Login";
                string message = "Please enter your Perforce login details below:";
                string schemePack = System.IO.Packaging.PackUriHelper.UriSchemePack;
                // Pack URI for the logo image stored as a resource in this assembly, shown in the
                // login dialog.
                Uri image = new Uri("pack://application:,,,/LORVIVIO.SourceControl.Perforce;component/Data/p4logo.png");

                // Login dialog
                LoginViewModel viewmodel = new LoginViewModel(null, title, message, image);
                viewmodel.Username = System.Environment.GetEnvironmentVariable("USERNAME");
                // The username comes from the USERNAME environment variable and cannot be edited,
                // so the user only supplies a password.
                viewmodel.IsUsernameReadOnly = true;
                LoginWindow dlg = new LoginWindow(viewmodel);
                // ShowDialog returns a nullable bool; GetValueOrDefault treats null as a cancel.
                if (dlg.ShowDialog().GetValueOrDefault() == true)
                {
                    Log.Message("Logging into the server with user password...");
                    this.Login(viewmodel.Password);
                    // Reconnects after logging in, then refreshes the shared expiry so Connect's
                    // recheck sees a future time.
                    base.Connect();
                    P4RecordSet set = Run("login", "-s");
                    TicketExpiry = DateTime.UtcNow.AddSeconds(int.Parse(set[0].Fields["TicketExpiration"]));
                }
                else
                {
                    Log.Error("Perforce login canceled by user.  We will not be connected to the server.");
                }
            }
            catch (P4APIExceptions ex)
            {
                // Only P4API exceptions are logged here; any other exception goes back to the
                // caller.
                Log.Exception(ex, "Unhandled exception during Perforce connection ({0} [{1}]).", this.Port, this.User);
            }
        }

        /// <summary>
        /// Connect to Perforce, do not prompt the user to login if required
        /// </summary>
        public void Connect(string password)
        {
            // Unlike Connect(), this never shows a dialog and never reads or updates TicketExpiry.
            Log.Message("{0} [{1}]: connect", this.Port, this.User);

            // Attempt to connect with a ticket first.
            try
            {
                base.Connect();
                P4RecordSet set = Run("login", "-s");
            }
            catch
            {
                // Any failure of the connect or the ticket check falls through to a password login
                // followed by a reconnect.
                base.Login(password);
                base.Connect();
            }
        }

        public String Run_Set(String key)
        {
            String value = null;
            // The current user's setting wins; the local machine value is read only when the user
            // has none. Returns null if neither hive holds the key.
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(REG_USER_SET);
            if (subKey != null) value = (String)subKey.GetValue(key);
            if (null == value)
            {
                subKey = Registry.LocalMachine.OpenSubKey(REG_USER_SET);
                if (subKey != null) value = (String)subKey.GetValue(key);
            }

            return (value);
        }

        public void Run_Set(String key, String value)
        {
            // Writes only to the current user hive, creating the key if it is absent.
            RegistryKey subKey = Registry.CurrentUser.CreateSubKey(REG_USER_SET);
            subKey.SetValue(key, value);
        }

        /// <summary>
        /// Hides the base Run so that calls made through a P4 reference always log the command with
        /// its arguments, each followed by a space.
        /// </summary>
        public new P4RecordSet Run(String command, params String[] args)
        {
            System.Text.StringBuilder cmdBuilder = new System.Text.StringBuilder();
            foreach (String arg in args)
                cmdBuilder.AppendFormat("{0} ", arg);
            Log.Message("P4 run: {0}, args: {1}.", command, cmdBuilder.ToString());

            return (base.Run(command, args));
        }

        /// <summary>
        /// Same as the overload above, but logging is optional; Changelist passes false for its
        /// describe calls.
        /// </summary>
        public P4RecordSet Run(String command, bool log, params String[] args)
        {
            System.Text.StringBuilder cmdBuilder = new System.Text.StringBuilder();
            foreach (String arg in args)
                cmdBuilder.AppendFormat("{0} ", arg);

            if (log)
                Log.Message("P4 run: {0}, args: {1}.", command, cmdBuilder.ToString());

            return (base.Run(command, args));
        }

        public void LogP4RecordSetMessages(P4RecordSet p4Set)
        {
            LogP4RecordSetMessages(P4.Log, p4Set);
        }

        public void LogP4RecordSetMessages(IUniversalLog log, P4RecordSet p4Set)
        {
            // Errors are written first, then warnings, then plain messages.
            foreach (string error in p4Set.Errors)
                log.Error(error);
            foreach (string err in p4Set.Warnings)
                log.Warning(err);
            foreach (string mle in p4Set.Messages)
                log.Message(mle);
        }

        public void LogP4RecordSetMessages(P4UnParsedRecordSet p4Set)
        {
            LogP4RecordSetMessages(P4.Log, p4Set);
        }

        public void LogP4RecordSetMessages(IUniversalLog log, P4UnParsedRecordSet p4Set)
        {
            foreach (string error in p4Set.Errors)
                log.Error(error);
            foreach (string warning in p4Set.Warnings)
                log.Warning(warning);
            foreach (string message in p4Set.Messages)
                log.Message(message);
        }

        /// <summary>
        /// Get the changelist number from an unparsed recordset and return it, otherwise return -1 if it can't find one.
        /// </summary>
        public int GetSubmittedChangelistNumber(P4UnParsedRecordSet set)
        {
            // The first message that matches the submit pattern decides the result; -1 is returned
            // when none match or every match fails to parse.
            foreach (string message in set.Messages)
            {
                Match match = REGEX_SUBMITTED_CHANGELIST.Match(message);
                if (match.Success)
                {
                    int newNumber;
                    if (int.TryParse(match.Groups[1].Value, out newNumber))
                    {
                        return newNumber;
                    }
                    else
                    {
                        Log.Warning("Expected changlist number in unparsedrecordset string {0}", message);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Parse the specified P4 record set for the key depotFile, log messages, and return an enumerable
        /// of the depot filenames that have been retrieved from the record set.
        /// </summary>
        public IEnumerable<String> ParseAndLogRecordSetForDepotFilename(String command, P4RecordSet recordSet, bool verbose = true)
        {
            // A set, so a depot file that appears in several records is counted and returned once.
            ISet<String> depotFilenames = new HashSet<String>();
            foreach (P4Record record in recordSet)
            {
                String depotFilename = RecordParser.GetStringField(record, "depotFile", "");
                // Records without a depotFile field produce an empty string and are skipped.
                if (!String.IsNullOrEmpty(depotFilename))
                {
                    depotFilenames.Add(depotFilename);
                }
            }

            Log.Message("{0} {1} files.", command, depotFilenames.Count);
            if (verbose)
            {
                foreach (String depotFilename in depotFilenames)
                    Log.Message("{0} : {1} ", command, depotFilename);
            }
            return (depotFilenames);
        }


        /// <summary>
        /// Checks Perforce to see if the given file exists on the server
        /// </summary>
        public bool Exists(string file)
        {
            // A single fstat can return several records, for example for a wildcard path.
            P4RecordSet rs = Run("fstat", file);
            foreach (P4Record r in rs.Records)
            {
                // Any record with no head action, or whose head action is a delete, makes the
                // whole answer false. If one of two matched files is deleted at head, the result
                // is false.
                if (!r.Fields.ContainsKey("headAction") || r.Fields["headAction"].Equals("delete"))
                {
                    return false;
                }
            }

            // An empty result means the server knows no such file.
            return rs.Records.Length > 0;
        }
        #endregion // Methods
    } // P4
} // LORVIVIO.SourceControl.Perforce
