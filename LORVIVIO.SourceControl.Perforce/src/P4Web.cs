/*
 * Turns changelist numbers into HTML anchors for a p4Web server on port 8080 of the host taken
 * from p4's Port string. ChangelistHyperLinks rewrites each prefixed number in a text by calling
 * ChangelistHyperLink for it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LORVIVIO.SourceControl.Perforce
{
    public static class P4Web
    {
        private static readonly UInt32 WEB_PORT = 8080;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="cl"></param>
        /// <returns></returns>
        public static String ChangelistHyperLink(P4 p4, UInt32 cl)
        {
            if (null != p4)
            {
                String p4Server = p4.Port.Split(':').FirstOrDefault();
                if (null != p4Server)
                    return (String.Format("<a title='p4Web' href='http://{1}:{2}/@md=d&amp;cd=@/{0}?ac=10'>{0}</a>",
                        cl, p4Server, WEB_PORT));
            }
            return (cl.ToString());
        }

        public static readonly String CHANGELIST_PREFIX = "CL:";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="p4"></param>
        /// <param name="sourceString"></param>
        /// <returns></returns>
        public static String ChangelistHyperLinks(P4 p4, String sourceString, String ClPrefix = null)
        {
            if (null == ClPrefix)
                ClPrefix = CHANGELIST_PREFIX;

            // The greedy first group makes each match take the last prefix in the text, e.g. in
            // "CL:12, CL:34" 34 is replaced first, then 12; Singleline lets matches span newlines.
            Regex clRe = new Regex(String.Format("(.*){0}([\\d]+)(.*)", ClPrefix), RegexOptions.Singleline);
            while (true)
            {
                Match m = clRe.Match(sourceString);
                if (m.Success && (4 == m.Groups.Count))
                {
                    String pre = m.Groups[1].Value;
                    // Digit runs beyond UInt32 range make Parse throw OverflowException.
                    String link = P4Web.ChangelistHyperLink(p4, UInt32.Parse(m.Groups[2].Value));
                    String suf = m.Groups[3].Value;
                    sourceString = String.Format("{0}{1}{2}", pre, link, suf);
                }
                else
                    break;
            }
            return (sourceString);
        }
    }

} // LORVIVIO.SourceControl.Perforce namespace
