using System;
using System.IO;
using System.Linq;
using Perforce.P4;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Format Perforce client factory class.
    /// </summary>
    public static class PerforceClientFactory
    {
        /// <summary>
        /// Return whether the Perforce client exists.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="clientName"></param>
        /// <returns></returns>
        public static bool ClientExists(P4 p4, String clientName)
        {
            // Only a missing client counts as false; any other failure of the lookup is wrapped
            // and rethrown, so callers never read a connection fault as absence.
            try
            {
                // Output mode reads the spec without saving it, so the lookup leaves the server
                // unchanged.
                p4.Repository.GetClient(clientName, new ClientCmdOptions(ClientCmdFlags.Output, clientName, String.Empty, 0));
                return true;
            }
            catch (global::Perforce.P4.P4Exception ex)
            {
                // The server reports an unknown client with this error code; it is the single code
                // treated as "does not exist".
                if (ex.ErrorCode == global::Perforce.P4.P4ClientError.MsgDm_NoSuchDomain2)
                {
                    return false;
                }
                else
                {
                    throw new PerforceException("Failed to determine if client '" + clientName + "' exists.", ex);
                }
            }
        }

        /// <summary>
        /// Creates a new perforce client from a template specification.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="templateSpec"></param>
        /// <param name="environment"></param>
        /// <returns></returns>
        public static global::Perforce.P4.Client CreateFromTemplateSpec(P4 p4, String templateSpec,
            IEnvironment environment)
        {
            try
            {
                // Environment variables are substituted before parsing, so the template can name
                // per-machine roots and hosts.
                String substTemplateSpec = environment.Subst(templateSpec);
                global::Perforce.P4.Client template = new global::Perforce.P4.Client();
                // Parsing needs the server's time info so that any date fields in the spec match
                // the server's time zone.
                template.Parse(substTemplateSpec, p4.Repository.Server.Metadata.ServerTimeInfo);
                return p4.Repository.CreateClient(template);
            }
            catch (global::Perforce.P4.P4Exception ex)
            {
                // Only library errors are wrapped here; a failure inside Subst or the parse that
                // is not a P4Exception passes through unchanged.
                throw new PerforceException("Failed to create Perforce Client from template specification: \"" + templateSpec + "\"", ex);
            }
        }

        /// <summary>
        /// Creates a new perforce client from a template file on disk.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="templateFilename"></param>
        /// <param name="environment"></param>
        /// <returns></returns>
        public static global::Perforce.P4.Client CreateFromTemplateFile(P4 p4, String templateFilename,
            IEnvironment environment)
        {
            // The file is read whole into memory; a missing file throws FileNotFoundException
            // rather than a PerforceException.
            using (FileStream fs = new FileStream(templateFilename, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    String templateSpecText = sr.ReadToEnd();
                    // Substitution is applied here and again inside CreateFromTemplateSpec, so
                    // text that expands into further variables is expanded twice.
                    String substTemplateSpec = environment.Subst(templateSpecText);
                    return (CreateFromTemplateSpec(p4, substTemplateSpec, environment));
                }
            }
        }

        /// <summary>
        /// Return if the Perforce client is loaded.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="clientName"></param>
        /// <returns></returns>
        public static bool IsClientLoaded(P4 p4, String clientName)
        {
            // The Unloaded flag lists only unloaded clients, so an empty result is read as loaded;
            // a client that does not exist at all is therefore also reported as loaded.
            ClientsCmdFlags flags = (ClientsCmdFlags.IgnoreCase |
                ClientsCmdFlags.Unloaded);
            // Max of 1 is enough, since only whether any match exists matters; the match ignores
            // case.
            ClientsCmdOptions options = new ClientsCmdOptions(flags, null, clientName, 1, null);
            System.Collections.Generic.IList<global::Perforce.P4.Client> clientData = p4.Repository.GetClients(options);
            return (clientData == null || clientData.None());
        }

        /// <summary>
        /// Return if the Perforce client is unloaded.
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="clientName"></param>
        /// <returns></returns>
        /// <remarks>
        /// This will return false if the client doesn't exist.
        /// </remarks>
        public static bool IsClientUnloaded(P4 p4, String clientName)
        {
            ClientsCmdFlags flags = (ClientsCmdFlags.IgnoreCase |
                ClientsCmdFlags.Unloaded);
            ClientsCmdOptions options = new ClientsCmdOptions(flags, null, clientName, 1, null);
            System.Collections.Generic.IList<global::Perforce.P4.Client> clientData = p4.Repository.GetClients(options);
            // This runs the same query as IsClientLoaded and gives the opposite result, so exactly
            // one of the two holds for any name.
            return (clientData != null && clientData.Any());
        }
    }
} // LORVIVIO.Interop.Perforce namespace
