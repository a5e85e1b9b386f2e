using System;
using System.Linq;
using System.Text.RegularExpressions;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
    public static class P4Web
    {
        #region Constants
        private const uint WEB_PORT = 8080;         // Perforce default web port.
        private const string CHANGELIST_PREFIX = "CL:"; // Default Changelist prefix.
        #endregion

        #region Perforce Web Methods

        /// <summary>
        /// Returns changelist hyperlink string (Outlook just the changelist number).
        /// </summary>
        public static String ChangelistHyperLink(IPerforceConnection p4, UInt32 changelist)
        {
            return (ChangelistHyperlink(p4.Port, changelist, WEB_PORT));
        }

        /// <summary>
        /// Returns changelist hyperlink string (Outlook just the changelist number).
        /// </summary>
        public static String ChangelistHyperlink(IPerforceConnection p4, UInt32 changelist, UInt32 web_port)
        {
            return (ChangelistHyperlink(p4.Port, changelist, web_port));
        }

        /// <summary>
        /// Returns changelist hyperlink string (Outlook just the changelist number).
        /// </summary>
        public static String ChangelistHyperlink(ServerAddress serverAddress, UInt32 changelist, UInt32 web_port)
        {
            System.Diagnostics.Debug.Assert(serverAddress != null, "Invalid Perforce ServerAddress object.");
            if (null == serverAddress)
                throw (new ArgumentNullException("serverAddress"));

            // Keeps only the text before the last colon, so "perforce:1666" or "ssl:perforce:1666"
            // gives "perforce". An empty Uri gives no host, and the plain number is returned.
            String[] portParts = serverAddress.Uri.Split(new [] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            String hostname = portParts.Length > 2 ? portParts[portParts.Length - 2] : portParts.FirstOrDefault();
            if (!String.IsNullOrEmpty(hostname))
            {
                // Argument 0 is the changelist, 1 the host and 2 the port. The '&' is written as
                // &amp; so the link stays valid HTML.
                return (String.Format("<a title='p4Web' href='http://{1}:{2}/@md=d&amp;cd=@/{0}?ac=10'>{0}</a>", changelist, hostname,
                 web_port));
            }
            return (changelist.ToString());
        }

        /// <summary>
        /// Finds 'CL:(changelist)' signatures and converts to perforce web view.
        /// </summary>
        public static String ChangelistHyperLinks(IPerforceConnection p4, String sourceString, String ClPrefix = CHANGELIST_PREFIX)
        {
            // ClPrefix goes into the pattern unescaped, so any regex metacharacters in it act as
            // pattern syntax. '.' also matches a newline, so the text on other lines is kept.
            Regex clRegex = new Regex(String.Format("(.*){0}([\\d]+)(.*)", ClPrefix), RegexOptions.Singleline);

            while (true)
            {
                // The greedy first group makes each pass match the last remaining tag, so tags are
                // replaced from right to left, one per pass. The loop ends when no prefix followed
                // by digits remains.
                Match m = clRegex.Match(sourceString);
                if (m.Success && m.Groups.Count == 4)
                {
                    String preText = m.Groups[1].Value;
                    // Digits beyond the UInt32 range make Parse throw an OverflowException.
                    String tag = ChangelistHyperLink(p4, UInt32.Parse(m.Groups[2].Value));
                    String postText = m.Groups[3].Value;

                    sourceString = String.Format("{0}{1}{2}", preText, tag, postText);
                }
                else
                {
                    break;
                }
            }

            return (sourceString);
        }
        #endregion
    }
}
