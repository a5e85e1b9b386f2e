// Stand-in for the view mapping of the Perforce server, used by the P4.Net stand-in (P4API): maps paths through
// the lines of a client, label or branch view ("//depot/... //ws/...", "-" lines exclude, later lines win).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace P4API
{
    internal class ViewMap
    {
        private class Line
        {
            public bool Exclude;
            public String[] Patterns;
            public Regex[] Regexes;
        }

        private readonly List<Line> m_lines = new List<Line>();

        public ViewMap(IEnumerable<String> lines)
        {
            foreach (String text in lines.Where(l => !String.IsNullOrWhiteSpace(l)))
            {
                String line = text.Trim();
                bool exclude = line.StartsWith("-") || line.StartsWith("\"-");
                line = line.Replace("\"-", "\"").TrimStart('-', '+');
                String[] sides = line.StartsWith("\"")
                    ? line.Split(new[] { '"' }, StringSplitOptions.RemoveEmptyEntries).Where(s => s.Trim().Length > 0).ToArray()
                    : line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (1 == sides.Length)
                    sides = new[] { sides[0], sides[0] };
                m_lines.Add(new Line { Exclude = exclude, Patterns = sides, Regexes = sides.Select(ToRegex).ToArray() });
            }
        }

        /// <summary>
        /// Left-hand (depot) patterns of the included lines.
        /// </summary>
        public IEnumerable<String> LeftPatterns
        {
            get { return m_lines.Where(l => !l.Exclude).Select(l => l.Patterns[0]); }
        }

        /// <summary>
        /// Maps a path from one side of the view to the other (from 0 = left, 1 = right); null when the view
        /// does not map it. excluded is set when a "-" line is the one that matched.
        /// </summary>
        public String Translate(String path, int from, out bool excluded)
        {
            excluded = false;
            for (int n = m_lines.Count - 1; n >= 0; n--)
            {
                Match match = m_lines[n].Regexes[from].Match(path);
                if (!match.Success)
                    continue;
                excluded = m_lines[n].Exclude;
                return Substitute(m_lines[n].Patterns[1 - from], match);
            }
            return null;
        }

        public String Translate(String path, int from)
        {
            bool excluded;
            String result = Translate(path, from, out excluded);
            return excluded ? null : result;
        }

        /// <summary>
        /// Regular expression for a path with the wildcards "..." (any text) and "*" (within one folder).
        /// </summary>
        public static Regex ToRegex(String pattern)
        {
            StringBuilder sb = new StringBuilder("^");
            for (int n = 0; n < pattern.Length; n++)
            {
                if (String.CompareOrdinal(pattern, n, "...", 0, 3) == 0)
                {
                    sb.Append("(.*)");
                    n += 2;
                }
                else if ('*' == pattern[n])
                    sb.Append("([^/]*)");
                else
                    sb.Append(Regex.Escape(pattern[n].ToString()));
            }
            return new Regex(sb.Append("$").ToString());
        }

        public static bool HasWildcard(String path)
        {
            return path.Contains("...") || path.Contains("*");
        }

        private static String Substitute(String pattern, Match match)
        {
            StringBuilder sb = new StringBuilder();
            int group = 1;
            for (int n = 0; n < pattern.Length; n++)
            {
                if (String.CompareOrdinal(pattern, n, "...", 0, 3) == 0 || '*' == pattern[n])
                {
                    sb.Append(group < match.Groups.Count ? match.Groups[group++].Value : "");
                    n += ('*' == pattern[n]) ? 0 : 2;
                }
                else
                    sb.Append(pattern[n]);
            }
            return sb.ToString();
        }
    }
}
