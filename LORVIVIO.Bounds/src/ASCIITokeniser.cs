/*
 * Splits a text stream into an ordered list of name/value pairs, one for each non-blank line, and
 * wraps them in a TokenCollection that the parse methods then read in order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LORVIVIO.Bounds
{
    static class ASCIITokeniser
    {
        /// <summary>
        /// Tokenizes a bvh in ascii format
        /// </summary>
        /// <param name="stream"></param>
        internal static TokenCollection Tokenize(Stream stream)
        {
            List<KeyValuePair<string, string>> tokens = new List<KeyValuePair<string, string>>();
            // Disposing the StreamReader also closes the stream it was given.
            using (StreamReader reader = new StreamReader(stream))
            {
                while (!reader.EndOfStream)
                {
                    string text = reader.ReadLine();
                    if (!String.IsNullOrWhiteSpace(text))
                    {
                        // Only the first space splits the line. For example, "v 1 2 3" gives ("v",
                        // "1 2 3"), "shrunk:" gives ("shrunk:", ""), and a line that starts with a
                        // space gives an empty name.
                        int spaceIndex = text.IndexOf(' ');
                        if (spaceIndex != -1)
                        {
                            tokens.Add(new KeyValuePair<string, string>(text.Substring(0, spaceIndex), text.Substring(spaceIndex + 1)));
                        }
                        else
                        {
                            tokens.Add(new KeyValuePair<string, string>(text, ""));
                        }
                    }
                }
            }

            return new TokenCollection(tokens);
        }
    }
}
