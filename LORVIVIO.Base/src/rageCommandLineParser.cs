/*
 * Parses command-line arguments against definitions registered with AddItem: named items match
 * arguments written as -name or -name=value, and at most one unnamed item takes bare values. Parse
 * walks args in order and hands each matched item to GetValue, which consumes following values
 * according to the item's NumExpectedValues and sets its Value; Parse then checks required items.
 * Problems are appended to m_error, which Parse resets on each call and Error exposes; on failure
 * the usage table from GetUsage is appended as well. GetUsage lays items out in four padded
 * columns fitted to 78 characters.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LORVIVIO.Base
{
    /// <summary>
    /// Obsolete: LORVIVIO.Base.OS.Getopt replaces this parser.
    /// </summary>
    [Obsolete("Use LORVIVIO.Base.OS.Getopt instead.")]
    public class rageCommandLineParser
    {
        #region Member Data
        /// <summary>
        /// Keyed by item name without the leading dash; lookups are case-sensitive.
        /// </summary>
        private Dictionary<string, rageCommandLineItem> m_items = new Dictionary<string, rageCommandLineItem>();
        /// <summary>
        /// Item registered with an empty name; it receives arguments that do not start with '-'.
        /// </summary>
        private rageCommandLineItem m_noNameItem = null;
        /// <summary>
        /// Null until the first Parse, so Error falls back to an empty string before then.
        /// </summary>
        private StringBuilder m_error = null;
        #endregion // Memeber Data

        #region Properties
        public string Error
        {
            get { return (m_error == null ? string.Empty : m_error.ToString()); }
        }

        public string Usage
        {
            get { return GetUsage(); }
        }
        #endregion // Properties

        #region Contructor(s)
        public rageCommandLineParser()
        {
        }
        #endregion // Contructor(s)

        #region Public Methods
        /// <summary>
        /// An empty name makes the item the unnamed one, replacing any earlier unnamed item. A name
        /// that is already registered is ignored, and the first item keeps it. The item is returned
        /// so the caller can hold it and read its Value after Parse.
        /// </summary>
        public rageCommandLineItem AddItem(rageCommandLineItem item)
        {
            if (String.Empty == item.Name)
            {
                m_noNameItem = item;
            }
            else
            {
                if (!m_items.ContainsKey(item.Name))
                {
                    m_items.Add(item.Name, item);
                }
            }

            return (item);
        }

        /// <summary>
        /// Returns false when an argument is unknown, has the wrong number of values, a required
        /// item is unset, or an exception occurs. A value-count failure stops the loop at that
        /// point, while an unknown argument only skips its values and parsing goes on. Bare
        /// arguments are ignored when no unnamed item is registered.
        /// </summary>
        public bool Parse(string[] args)
        {
            bool result = true;
            m_error = new StringBuilder();
            try
            {
                for (int argIndex = 0; argIndex < args.Length; ++argIndex)
                {
                    rageCommandLineItem currentItem = null;

                    string arg = args[argIndex].Trim();
                    if (arg[0] == '-')
                    {
                        // The exact name is tried first, then the part before '=', so -out=a.txt
                        // finds item out, and GetValue later reads a.txt from the original
                        // argument.
                        arg = arg.Substring(1);

                        if (!m_items.ContainsKey(arg))
                        {
                            int index = arg.IndexOf("=");
                            if (index > -1)
                            {
                                arg = arg.Substring(0, index);
                            }
                        }

                        // check to see if an argument is what is being parsed
                        if (m_items.TryGetValue(arg, out currentItem))
                        {
                            if (!GetValue(currentItem, args, ref argIndex))
                            {
                                result = false;
                                FindNextArgument(args, ref argIndex);
                                break;
                            }
                        }
                        else
                        {
                            m_error.Append("Unrecognized command '");
                            m_error.Append(arg);
                            m_error.Append("'.\n");
                            result = false;
                            // Skips the unknown argument's values so they are not taken as values
                            // for the unnamed item.
                            FindNextArgument(args, ref argIndex);
                        }
                    }
                    else if (m_noNameItem != null)
                    {
                        // GetValue starts reading at startIndex + 1, so stepping back one lets it
                        // take this bare argument as the first value; for args "a" "b", argIndex 0
                        // becomes -1 and reading starts at 0.
                        --argIndex;
                        if (!GetValue(m_noNameItem, args, ref argIndex))
                        {
                            result = false;
                            FindNextArgument(args, ref argIndex);
                            break;
                        }
                    }
                }

                // Required checks run even after an early break, so a stopped parse still reports
                // every required item left unset.
                foreach (KeyValuePair<string, rageCommandLineItem> pair in m_items)
                {
                    if (pair.Value.Required && !pair.Value.WasSet)
                    {
                        m_error.Append("Missing required argument '");
                        m_error.Append(pair.Value.Name);
                        m_error.Append("'.\n");
                        result = false;
                    }
                }

                if (m_noNameItem != null && m_noNameItem.Required && !m_noNameItem.WasSet)
                {
                    m_error.Append("Missing the required unnamed argument.\n");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                m_error.Append("Exception: ");
                m_error.Append(ex.Message);
                m_error.Append("\n");
                result = false;
            }

            if (!result)
            {
                m_error.Append(GetUsage());
            }

            return (result);
        }
        #endregion // Public Functions

        #region Private Functions
        /// <summary>
        /// Consumes values for item from startIndex + 1 and leaves startIndex on the last argument
        /// used, so the caller's ++ lands on the next unread one. A positive NumExpectedValues
        /// needs exactly that many values; zero or less is read as a NumValues mode. In the '='
        /// form the text after '=' is the only value taken, and the unnamed item never uses '='.
        /// </summary>
        private bool GetValue(rageCommandLineItem item, string[] args, ref int startIndex)
        {
            List<string> values = new List<string>();
            int index = -1;
            // Example with NumExpectedValues 2, args -in a b -v and startIndex 0: i = 1 and 2 are
            // taken (i - startIndex is 1, then 2), i = 3 stops on the count, startIndex becomes 2,
            // and Value is {"a","b"}. A value starting with '-' stops collection, so a negative
            // number needs the '=' form.
            if (item.NumExpectedValues > 0)
            {
                if (startIndex > -1 && item != m_noNameItem)
                {
                    index = args[startIndex].IndexOf("=");
                }
                // Only one value is read in this form, so an item expecting two or more fails the
                // count check below.
                if (index > -1)
                {
                    values.Add(args[startIndex].Substring(index + 1).Trim());
                }
                else
                {
                    int i = startIndex + 1;
                    while (i < args.Length && i - startIndex <= item.NumExpectedValues && args[i][0] != '-')
                    {
                        values.Add(args[i].Trim());
                        ++i;
                    }
                    startIndex = i - 1;
                }

                if (item.NumExpectedValues == values.Count)
                {
                    // Value holds a single string when one value is expected and a string array
                    // otherwise.
                    if (item.NumExpectedValues == 1)
                    {
                        item.Value = values[0];
                    }
                    else
                    {
                        item.Value = values.ToArray();
                    }
                }
                else
                {
                    m_error.Append("Incorrect number of arguments for '");
                    m_error.Append(item.Name);
                    m_error.Append("'.  Have ");
                    m_error.Append(values.Count);
                    m_error.Append(" but needed ");
                    m_error.Append(item.NumExpectedValues);
                    m_error.Append(".\n");
                    return (false);
                }
            }
            else
            {
                switch ((rageCommandLineItem.NumValues)item.NumExpectedValues)
                {
                    // A flag item: Value becomes the empty string and no arguments are consumed.
                    case rageCommandLineItem.NumValues.None:
                        {
                            item.Value = String.Empty;
                        }
                        break;
                    // Takes every following argument up to the next one starting with '-'; none
                    // gives an empty string, and one or more gives an array, even for a single
                    // value.
                    case rageCommandLineItem.NumValues.NoneOrMore:
                        {
                            if (startIndex > -1 && item != m_noNameItem)
                            {
                                index = args[startIndex].IndexOf("=");
                            }

                            if (index > -1)
                            {
                                values.Add(args[startIndex].Substring(index + 1).Trim());
                            }
                            else
                            {
                                int i = startIndex + 1;
                                while (i < args.Length && args[i][0] != '-')
                                {
                                    values.Add(args[i].Trim());
                                    ++i;
                                }
                                startIndex = i - 1;
                            }

                            if (values.Count == 0)
                            {
                                item.Value = String.Empty;
                            }
                            else
                            {
                                item.Value = values.ToArray();
                            }
                        }
                        break;
                    // Takes at most one following argument; Value is a string either way, empty
                    // when none was there.
                    case rageCommandLineItem.NumValues.NoneOrOne:
                        {
                            string value = String.Empty;

                            if (startIndex > -1 && item != m_noNameItem)
                            {
                                index = args[startIndex].IndexOf("=");
                            }
                            
                            if (index > -1)
                            {
                                value = args[startIndex].Substring(index + 1).Trim();
                            }
                            else
                            {
                                int i = startIndex + 1;
                                if (i < args.Length && args[i][0] != '-')
                                {
                                    value = args[i].Trim();
                                    ++i;
                                }
                                startIndex = i - 1;
                            }
                            item.Value = value;
                        }
                        break;
                    // Collects values the same way as NoneOrMore, but zero values is an error.
                    case rageCommandLineItem.NumValues.OneOrMore:
                        {
                            if (startIndex > -1 && item != m_noNameItem)
                            {
                                index = args[startIndex].IndexOf("=");
                            }
                            
                            if (index > -1)
                            {
                                values.Add(args[startIndex].Substring(index + 1).Trim());
                            }
                            else
                            {
                                int i = startIndex + 1;
                                while (i < args.Length && args[i][0] != '-')
                                {
                                    values.Add(args[i].Trim());
                                    ++i;
                                }
                                startIndex = i - 1;
                            }

                            if (values.Count > 0)
                            {
                                item.Value = values.ToArray();
                            }
                            else
                            {
                                m_error.Append("One or more arguments required for '");
                                m_error.Append(item.Name);
                                m_error.Append("'.\n");
                                return (false);
                            }
                        }
                        break;
                }
            }

            return (true);
        }

        /// <summary>
        /// Moves startIndex to the last argument before the next one starting with '-', or to the
        /// end of args, so the caller's ++ resumes at the next option.
        /// </summary>
        private void FindNextArgument(string[] args, ref int startIndex)
        {
            int i = startIndex + 1;
            while (i < args.Length && args[i][0] != '-')
            {
                ++i;
            }
            startIndex = i - 1;
        }

        /// <summary>
        /// Column widths start at 4, 9 and 6 and grow to fit: a longer name sets the argument
        /// column to its length plus 2, leaving room for the dash and a space, and a longer value
        /// description sets its length plus 1. The unnamed branch always widens the argument column
        /// to 11, fitting "(unnamed)". The description column gets what is left of 78: with widths
        /// 11, 9 and 6 that is 52.
        /// </summary>
        private string GetUsage()
        {
            int maxArgWidth = 4;
            int maxValWidth = 9;
            int maxReqWidth = 6;
            int maxDescWidth = 0;
            
            if (m_noNameItem != null)
            {
                if (9 > maxArgWidth)
                {
                    maxArgWidth = 9 + 2;
                }
                if (m_noNameItem.ValueDescription.Length > maxValWidth)
                {
                    maxValWidth = m_noNameItem.ValueDescription.Length + 1;
                }
            }
            
            foreach (KeyValuePair<string, rageCommandLineItem> pair in m_items)
            {
                if (pair.Value.Name.Length > maxArgWidth)
                {
                    maxArgWidth = pair.Value.Name.Length + 2;
                }
                if (pair.Value.ValueDescription.Length > maxValWidth)
                {
                    maxValWidth = pair.Value.ValueDescription.Length + 1;
                }
            }

            maxDescWidth = 78 - maxArgWidth - maxValWidth - maxReqWidth;
            
            StringBuilder usageInfo = new StringBuilder("Usage:\n");
            usageInfo.Append(GetUsageLine("ARG", "PARAM(S)", "REQ.D", "DESCRIPTION", maxArgWidth, maxValWidth, maxReqWidth, maxDescWidth));
            usageInfo.Append(GetUsageLine("---", "--------", "-----", "-----------", maxArgWidth, maxValWidth, maxReqWidth, maxDescWidth));

            if (m_noNameItem != null)
            {
                usageInfo.Append(GetUsageLine("(unnamed)", m_noNameItem.ValueDescription, 
                    m_noNameItem.Required ? "Y" : "N", m_noNameItem.Description, 
                    maxArgWidth, maxValWidth, maxReqWidth, maxDescWidth));
            }

            foreach (KeyValuePair<string, rageCommandLineItem> pair in m_items)
            {
                usageInfo.Append(GetUsageLine("-" + pair.Value.Name, pair.Value.ValueDescription, 
                    pair.Value.Required ? "Y" : "N", pair.Value.Description, 
                    maxArgWidth, maxValWidth, maxReqWidth, maxDescWidth));
            }
            return (usageInfo.ToString());
        }

        /// <summary>
        /// Pads each of the first three columns with spaces up to its width; a value as wide as its
        /// column or wider gets no padding. A description shorter than descWidth stays on one line,
        /// and a longer one is cut into word-wrapped pieces, with each continuation indented by the
        /// three widths combined.
        /// </summary>
        private string GetUsageLine(string arg, string val, string required, string description, int argWidth, int valWidth, int reqWidth, int descWidth)
        {
            int i;
            StringBuilder result = new StringBuilder();

            result.Append(arg);
            i = argWidth;
            while (i > arg.Length)
            {
                result.Append(" ");
                --i;
            }

            result.Append(val);
            i = valWidth;
            while (i > val.Length)
            {
                result.Append(" ");
                --i;
            }

            result.Append(required);
            i = reqWidth;
            while (i > required.Length)
            {
                result.Append(" ");
                --i;
            }

            if (description.Length < descWidth)
            {
                result.Append(description + "\n");
            }
            else
            {
                string wrappedStr = GetWrappedLine(description, descWidth);
                result.Append(wrappedStr + "\n");

                // The +1 steps past the space at which the previous piece broke. Example with
                // descWidth 20 and "alpha beta gamma delta epsilon": the first piece is "alpha
                // beta gamma" and index becomes 17. The rest, "delta epsilon", fits on one line,
                // and index ends at 31, past the length of 30.
                int index = wrappedStr.Length + 1;
                while (index < description.Length)
                {
                    i = argWidth + valWidth + reqWidth;
                    while (i > 0)
                    {
                        result.Append(" ");
                        --i;
                    }

                    wrappedStr = GetWrappedLine(description.Substring(index), descWidth);
                    result.Append(wrappedStr + "\n");
                    index += wrappedStr.Length + 1;

                }
            }
            return (result.ToString());
        }

        /// <summary>
        /// A line no longer than maxLength is returned unchanged. Otherwise, words split on single
        /// spaces are joined while the total stays below maxLength, so the result is shorter than
        /// maxLength unless the first word alone is at least that long, in which case that word is
        /// returned whole.
        /// </summary>
        private string GetWrappedLine(string line, int maxLength)
        {
            if (line.Length > maxLength)
            {
                string[] elems = line.Trim().Split(new char[] { ' ' });
                if (elems.Length > 0)
                {
                    line = elems[0];
                    for (int i = 1; i < elems.Length; ++i)
                    {
                        if (line.Length + elems[i].Length + 1 < maxLength)
                        {
                            line = line + " " + elems[i];

                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            return line;
        }
        #endregion // Private Functions
    } // LORVIVIO.Base.rageCommandLineParser
}
