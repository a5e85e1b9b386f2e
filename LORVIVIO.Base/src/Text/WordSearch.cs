/*
 * Finds the words in a text that are keys of a StringTrie built from the given items, and reports
 * each hit with a 1-based line and column. FindItems reads the text line by line and hands each
 * line to FindWordsInLine, carrying the open block-comment flag from one line to the next.
 * FindWordsInLine can skip comments and double-quoted strings and collects runs of word
 * characters. ProcessWord then looks each run up in the trie.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.Text
{
    public class WordSearch<T>
    {
        #region Private Data

        private const string IdentifierCommentStart = "//";

        private const string IdentifierMultilineCommentStart = "/*";

        private const string IdentifierMultilineCommentEnd = "*/";

        private const string IdentifierEscape = "\\";

        #endregion

        /// <summary>
        /// Called when a word is recognized as a valid item in the trie.
        /// </summary>
        /// <param name="item">String trie item.</param>
        /// <param name="lineNumber">Line number; 1-indexed.</param>
        /// <param name="column">Column; 1-indexed.</param>
        public delegate void OnItemFound(T item, int lineNumber, int column);

        #region Private Data

        private StringTrie<T> _trie;
        private bool _ignoreComments;
        private bool _ignoreStrings;
        #endregion

        /// <summary>
        /// All items are inserted up front, and keys that repeat follow the trie's rules for
        /// duplicates. The two flags decide whether FindWordsInLine skips comments and strings.
        /// </summary>
        public WordSearch(IEnumerable<T> items, StringTrie<T>.GetStringValueDelegate getString, bool ignoreComments = false, bool ignoreStrings = false)
        {
            this._ignoreComments = ignoreComments;
            this._ignoreStrings = ignoreStrings;
            this._trie = new StringTrie<T>(getString);

            foreach (T item in items)
            {
                this._trie.Add(item);
            }
        }

        public void FindItems(TextReader reader, OnItemFound itemFoundDelegate)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (itemFoundDelegate == null)
            {
                throw new ArgumentNullException("itemFoundDelegate");
            }

            // Line numbers are zero-based here, and ProcessWord adds one before calling the
            // delegate.
            int lineNumber = 0;
            // This flag is kept outside the per-line call and passed by ref, so a block comment
            // opened on one line hides text on later lines until its closing marker.
            bool inMultiLineComment = false;

            while (true)
            {
                string line = reader.ReadLine();

                if (line == null)
                {
                    break;
                }

                FindWordsInLine(lineNumber, line, itemFoundDelegate, ref inMultiLineComment);

                ++lineNumber;
            }
        }

        /// <summary>
        /// Default implementation based on system's definition of letter or digit.
        /// </summary>
        /// <param name="character">Character to test.</param>
        /// <returns>true if character is a valid word character.</returns>
        protected virtual bool IsValidWordChar(char character)
        {
            // Derived classes can override this to change what counts as a word; by default
            // "foo_bar1" is one word.
            return char.IsLetterOrDigit(character) || character == '_';
        }

        #region Private Implementation

        private void FindWordsInLine(int lineNumber, string line, OnItemFound itemFoundDelegate, ref bool inMultiLineComment)
        {
            int charNumber = 0;
            int wordStart = -1;
            // String state is local to one line, so an unclosed quote does not carry over to the
            // next line.
            bool inString = false;

            while (charNumber < line.Length)
            {
                // Comment markers are checked before quotes at each position.
                if(this._ignoreComments)
                { 
                    if(inMultiLineComment)
                    {
                        if(line.StartsWithAtIndex(IdentifierMultilineCommentEnd, charNumber))
                        {
                            inMultiLineComment = false;
                            charNumber += IdentifierMultilineCommentEnd.Length;
                            continue;
                        }

                        // Everything else inside a block comment is skipped.
                        charNumber++;
                        continue;
                    }
                    else if(line.StartsWithAtIndex(IdentifierMultilineCommentStart, charNumber))
                    {
                        inMultiLineComment = true;
                        charNumber += IdentifierMultilineCommentStart.Length;
                        continue;
                    }

                    // Outside block comments, "//" drops the rest of the line.
                    if(line.StartsWithAtIndex(IdentifierCommentStart, charNumber))
                    {
                        // skip the rest of the line
                        break;
                    }
                }

                if(this._ignoreStrings)
                {
                    if(inString && line.StartsWithAtIndex(IdentifierEscape, charNumber))
                    {
                        // Skips the backslash and the character after it, so an escaped quote does
                        // not close the string. A backslash as the last character pushes
                        // charNumber one past the line's length.
                        charNumber += IdentifierEscape.Length + 1;
                        continue;
                    }

                    // Outside a string a quote opens one, and inside a string it closes it.
                    if(line[charNumber] == '"')
                    {
                        inString = !inString;
                        charNumber++;
                        continue;
                    }

                    if(inString)
                    {
                        charNumber++;
                        continue;
                    }
                }

                if (wordStart < 0)
                {
                    //not in word; track word start
                    if (this.IsValidWordChar(line[charNumber]))
                    {
                        wordStart = charNumber;
                    }

                    // The character that starts a word is consumed here, so the next pass takes
                    // the in-word branch.
                    ++charNumber;
                }
                else
                {
                    //in word; process end
                    if (this.IsValidWordChar(line[charNumber]))
                    {
                        charNumber++;
                    }
                    else
                    {
                        // charNumber is not advanced, so the character that ended the word is
                        // examined again in the not-in-word branch.
                        ProcessWord(lineNumber, line, wordStart, charNumber, itemFoundDelegate);
                        wordStart = -1;
                    }
                }
            }

            // A word that runs to the end of the line, or is cut off by a "//" comment, is still
            // looked up, ending where the scan stopped.
            if (wordStart >= 0)
            {
                ProcessWord(lineNumber, line, wordStart, charNumber, itemFoundDelegate);
            }
        }

        private void ProcessWord(int lineNumber, string line, int startColumn, int endColumn, OnItemFound itemFoundDelegate)
        {
            // The escape jump can leave endColumn past the line's end, and Substring would reject
            // that range.
            endColumn = System.Math.Min(endColumn, line.Length);
            int wordLen = endColumn - startColumn;

            // The word is uppercased to match how the trie stores its keys.
            string word = line.Substring(startColumn, wordLen).ToUpper();
            T item;
            if (this._trie.TryGetValue(word, out item))
            {
                itemFoundDelegate(item, lineNumber + 1, startColumn + 1);
            }
        }

        #endregion
    }
}
