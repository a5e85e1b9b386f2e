using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LORVIVIO.Base.Text
{
    /// <summary>
    /// Represents a split in a string.
    /// </summary>
    public class SplitString : IEnumerable<SplitString.SplitPart>
    {
        /// <summary>
        /// Represets a split part of a string.
        /// </summary>
        public struct SplitPart
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SplitPart"/> struct.
            /// </summary>
            public SplitPart(string value, string delimiter)
                : this()
            {
                Value = value;
                Delimiter = delimiter;
            }

            /// <summary>
            /// Gets the part of the string this struct represents.
            /// </summary>
            public string Value { get; }

            /// <summary>
            /// Gets the delimiters associated with this split part.
            /// </summary>
            public string Delimiter { get; }
        }

        /// <summary>
        /// Implementation of <see cref="IEnumerator{T}"/> interface. Wraps an inner array iterator to provide type safety.
        /// </summary>
        public class Enumerator : IEnumerator<SplitPart>
        {
            /// <summary>
            /// Current enumerator.
            /// </summary>
            private readonly IEnumerator _current;

            /// <summary>
            /// Initializes a new instance of the <see cref="Enumerator"/> class.
            /// </summary>
            /// <param name="enumerator">The enumerator to be wrapped.</param>
            public Enumerator(IEnumerator enumerator)
            {
                _current = enumerator;
            }

            /// <summary>
            /// Gets the current element in the collection.
            /// </summary>
            public SplitPart Current
            {
                get { return (SplitPart)_current.Current; }
            }

            /// <summary>
            /// Gets the current element in the collection.
            /// </summary>
            object IEnumerator.Current
            {
                get { return Current; }
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// Advances the enumerator to the next element of the collection.
            /// </summary>
            public bool MoveNext()
            {
                return _current.MoveNext();
            }

            public void Reset()
            {
                _current.Reset();
            }
        }

        /// <summary>
        /// Builds a regex pattern with named groups "delim" and "value" for SplitNameWithPattern
        /// from characters grouped by how many times in a row they must occur.
        /// </summary>
        public class CharacterSplitter
        {
            private readonly SortedDictionary<int, CharacterSplitterDescriptor> _splitters = new SortedDictionary<int, CharacterSplitterDescriptor>();

            /// <summary>
            /// sequentialOccurence 1 splits on any single listed character; a larger n splits only
            /// on runs of exactly n of the character set.
            /// </summary>
            public void AddCharacter(char character, int sequentialOccurence = 1)
            {
                CharacterSplitterDescriptor descriptor;
                if (!_splitters.TryGetValue(sequentialOccurence, out descriptor))
                {
                    descriptor = new CharacterSplitterDescriptor();
                    _splitters[sequentialOccurence] = descriptor;
                }
                descriptor.Characters.Add(character);
            }

            public void AddRangeCharacter(char[] character, int sequentialOccurence = 1)
            {
                CharacterSplitterDescriptor descriptor;
                if (!_splitters.TryGetValue(sequentialOccurence, out descriptor))
                {
                    descriptor = new CharacterSplitterDescriptor();
                    _splitters[sequentialOccurence] = descriptor;
                }
                descriptor.Characters.AddRange(character);
            }

            private string GetEscapedCharacter(char c)
            {
                // Escapes characters that are special to regex; '{' is doubled later because the
                // result goes through string.Format.
                return string.Format("\\^$.|?*+-()[{".Contains(c) ? "\\{0}" : "{0}", c);
            }

            /// <summary>
            /// Builds a character class: "[._]" when delimiter is true, "[^._]" when it is false.
            /// </summary>
            private string GetUniqueCharactersFormat(IEnumerable<char> characters, bool delimiter)
            {
                StringBuilder characterBuilder = new StringBuilder();
                foreach (char c in characters)
                {
                    characterBuilder.Append(this.GetEscapedCharacter(c));
                }

                // [^_\.]
                string format = "[{0}" + characterBuilder.ToString().Replace("{", "{{").Replace("}", "}}") + "]";
                if (!delimiter)
                {
                    return string.Format(format, '^');
                }
                else
                {
                    return string.Format(format, string.Empty);
                }
            }

            private string GetMultipleCharactersFormat(IEnumerable<char> characters, int number, bool delimiter)
            {
                StringBuilder characterBuilder = new StringBuilder();
                foreach (char c in characters)
                {
                    characterBuilder.Append(this.GetEscapedCharacter(c));
                }

                if (delimiter == true)
                {
                    // Example: characters "_", number 2 give "[_]{2}".
                    return string.Format("[{0}]{{{1}}}", characterBuilder, number);
                }
                else
                {
                    // Negative lookahead, so a value does not match where a delimiter run of this
                    // length begins.
                    return string.Format("(?![{0}]{{{1}}})", characterBuilder, number);
                }
            }

            public override string ToString()
            {
                StringBuilder delimitersFormat = new StringBuilder();
                StringBuilder valuesFormat = new StringBuilder();

                bool isFirst = false;
                // Walks the splitters from the largest count down, so longer delimiter runs are
                // tried before single characters in the alternation.
                foreach (var splitter in _splitters.Reverse())
                {
                    if (isFirst)
                    {
                        delimitersFormat.Append('|');
                    }
                    isFirst = true;
                    if (splitter.Key == 1)
                    {
                        delimitersFormat.Append(this.GetUniqueCharactersFormat(splitter.Value.Characters, true));
                        valuesFormat.Append(this.GetUniqueCharactersFormat(splitter.Value.Characters, false));
                    }
                    else
                    {
                        delimitersFormat.Append(this.GetMultipleCharactersFormat(splitter.Value.Characters, splitter.Key, true));
                        valuesFormat.Append(this.GetMultipleCharactersFormat(splitter.Value.Characters, splitter.Key, false));
                    }
                }

                if (!_splitters.ContainsKey(1))
                {
                    valuesFormat.Append(@"[\s\S]");
                }

                // Example: single splitter '.' gives "(?<delim>[\.])|(?<value>([^\.])+)".
                return string.Format("(?<delim>{0})|(?<value>({1})+)", delimitersFormat, valuesFormat);
            }
        }
        internal class CharacterSplitterDescriptor
        {
            internal List<char> Characters { get; } = new List<char>();
        }

        /// <summary>
        /// The array being wrapped in this class.
        /// </summary>
        private readonly SplitPart[] _splitParts;

        /// <summary>
        /// Construct a new instance of this split string class from an
        /// enumerable of split parts.
        /// </summary>
        public SplitString(IEnumerable<SplitPart> splittedParts)
        {
            _splitParts = splittedParts.ToArray();
        }

        /// <summary>
        /// Gets a string that can be turned into a pascal case property from this instance.
        /// </summary>
        public string ToPascalCase()
        {
            StringBuilder sb = new StringBuilder();
            foreach (SplitPart part in _splitParts)
            {
                if (!string.IsNullOrEmpty(part.Value))
                {
                    // Each part is lowercased and then title cased, so "XML" becomes "Xml".
                    sb.Append(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(part.Value.ToLowerInvariant()));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets a string that can be turned into a title case enum value from this instance.
        /// </summary>
        public string ToTitleCase()
        {
            // Throws NullReferenceException if a part's Value is null, which SplitNone(null) can
            // produce.
            return string.Join("_", this._splitParts.Select(x => x.Value.ToUpperInvariant()));
        }

        /// <summary>
        /// Returns the string representation of this object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (SplitPart part in _splitParts)
            {
                if (part.Value != null)
                {
                    sb.Append(part.Value);
                    if (!string.IsNullOrEmpty(part.Delimiter))
                    {
                        sb.Append(part.Delimiter);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the string representation of this object without the delimiter.
        /// </summary>
        public string ToStringWithoutDelimiters()
        {
            return string.Join(string.Empty, this._splitParts.Select(x => x.Value));
        }

        /// <summary>
        /// Splits the specified string on capitalisation.
        /// </summary>
        public static SplitString SplitCapital(string content)
        {
            // Split the content into a series of uppercase words and number
            return SplitNameWithPattern(content, @"(?<value>\p{Lu}+[\p{Ll}\p{P}]+|\p{Lu}+[\p{Pc}]+|\p{N}+|[\p{P}]+|\p{Lu}+|\p{Ll}+)");
        }

        /// <summary>
        /// Splits the specified string on underscores.
        /// </summary>
        public static SplitString SplitUnderscore(string content)
        {
            // Split the content into a series of words using the underscore as a delimiter
            return SplitNameWithPattern(content, @"(?<delim>(?<!_)_)|(?<value>((?=_)_+)?[^_]+|(?=_)_+)");
        }

        /// <summary>
        /// Splits the specified string on underscores and capitalisation.
        /// </summary>
        public static SplitString SplitUnderscoreAndCapital(string content)
        {
            // Split the content into a series of words using the underscore as a delimiter
            return SplitNameWithPattern(content, @"(?<delim>(?<!_)_)|(?<value>((?=_)_+)?" +
                                                 @"(\p{Lu}+[\p{Ll}\p{P}-[_]]+)|(\p{L}+|\p{N}+)|[\p{P}-[\p{Pc}]]+|(?=_)_+)");
        }

        /// <summary>
        /// Splits the specified string using the given regular expression pattern.
        /// </summary>
        public static SplitString SplitRegex(string content, string pattern)
        {
            return SplitNameWithPattern(content, pattern);
        }

        /// <summary>
        /// Splits the specified string on any of the given characters.
        /// </summary>
        public static SplitString SplitSingleCharacters(string content, params char[] pattern)
        {
            CharacterSplitter splitter = new CharacterSplitter();
            splitter.AddRangeCharacter(pattern, 1);
            return SplitNameWithPattern(content, splitter.ToString());
        }

        /// <summary>
        /// Splits the specified string using the given character splitter.
        /// </summary>
        public static SplitString SplitWithSplitDescriptor(string content, CharacterSplitter characterSplitter)
        {
            return SplitNameWithPattern(content, characterSplitter.ToString());
        }

        public static SplitString SplitNone(string content)
        {
            // The whole input becomes one part with an empty delimiter; no regex is run.
            return new SplitString(new List<SplitPart>() { new SplitPart(content, string.Empty) });
        }

        /// <summary>
        /// Converts the splitted parts to an array.
        /// </summary>
        public SplitPart[] ToArray()
        {
            return _splitParts.ToArray();
        }

        /// <summary>
        /// Converts the splitted parts to an list.
        /// </summary>
        public List<SplitPart> ToList()
        {
            return _splitParts.ToList();
        }

        #region Private Helper Methods

        /// <summary>
        /// Splits the specified string using the given pattern.
        /// </summary>
        private static SplitString SplitNameWithPattern(string content, string pattern)
        {
            Regex delimRx = new Regex(pattern);
            MatchCollection matches = delimRx.Matches(content);
            List<SplitPart> splitParts = new List<SplitPart>();
            string current = string.Empty;
            foreach (Match match in matches)
            {
                Group valueGroup = match.Groups["value"];
                Group delimGroup = match.Groups["delim"];

                if (delimGroup.Success)
                {
                    splitParts.Add(new SplitPart(current, delimGroup.Value));
                    current = string.Empty;
                }
                else if (valueGroup.Success)
                {
                    // Two value matches in a row with no delimiter between them become separate
                    // parts with empty delimiters.
                    if (current != string.Empty)
                    {
                        splitParts.Add(new SplitPart(current, string.Empty));
                    }
                    current = valueGroup.Value;
                }
            }

            if (current != string.Empty)
            {
                splitParts.Add(new SplitPart(current, string.Empty));
            }
            return new SplitString(splitParts);
        }

        #endregion // Private Helper Methods

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<SplitPart> GetEnumerator()
        {
            return new Enumerator(_splitParts.GetEnumerator());
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    } // SplitString
} // LORVIVIO.Base.Text
