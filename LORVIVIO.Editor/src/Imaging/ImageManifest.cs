/*
 * Collects what one manifest file yields: named symbols, the image packs built from it, and every
 * error found while reading it. Symbols must be added before any text that refers to them is
 * resolved. ResolveSymbols replaces each $(name) in a string with the stored value of that symbol
 * and throws if the name is unknown. AddUserSymbol resolves string values against the symbols
 * already stored, so a symbol may use only those defined before it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Schema;

namespace LORVIVIO.Editor.Imaging
{
    public class ImageManifest
    {
        #region Fields
        private readonly List<Exception> _exceptions;

        private readonly String _filename;

        private readonly ImageSourcePackCollection _imagePacks;

        /// <summary>
        /// A read-only wrapper over _exceptions, so Exceptions also shows errors added after the
        /// wrapper was created.
        /// </summary>
        private readonly ReadOnlyCollection<Exception> _readonlyException;

        /// <summary>
        /// Symbol values are stored as objects: a resolved string, or whatever other value the
        /// caller passes in, such as a Guid.
        /// </summary>
        private readonly Dictionary<String, Object> _symbols;

        /// <summary>
        /// Group 1 is the whole "$(name)" token and group 2 is the bare name; a name must start
        /// with a letter or underscore, so "$(9x)" is left unchanged.
        /// </summary>
        private Regex _regex = new Regex(@"(\$\(([a-zA-Z_]{1}[0-9a-zA-Z_]*)\))");
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageManifest"/> class.
        /// </summary>
        public ImageManifest(String filename)
        {
            _exceptions = new List<Exception>();
            _readonlyException = _exceptions.AsReadOnly();

            _filename = filename;

            _symbols = new Dictionary<String, Object>();
            _imagePacks = new ImageSourcePackCollection();
        }
        #endregion

        #region Properties
        public IReadOnlyList<Exception> Exceptions
        {
            get { return _readonlyException; }
        }

        public String Filename
        {
            get { return _filename; }
        }

        public ImageSourcePackCollection Images
        {
            get { return _imagePacks; }
        }
        #endregion

        #region Method(s)
        public void AddException(Exception ex)
        {
            _exceptions.Add(ex);
        }

        public void AddImagePacks(List<ImageSourcePack> packs)
        {
            // Whatever AddRange returns is treated as packs that were already defined; each one
            // becomes a recorded parse error instead of being thrown, so the remaining packs are
            // still kept.
            IEnumerable<ImageSourcePack> duplicates = _imagePacks.AddRange(packs);

            foreach (ImageSourcePack pack in duplicates)
            {
                ImageManifestParseException ex =
                    new ImageManifestParseException(String.Format("Image {0} is already defined.", pack.Moniker));
                AddException(ex);
            }
        }

        public void AddUserSymbol(String symbol, Object value)
        {
            // A duplicate name is rejected before the value is checked, so redefining a symbol
            // with null reports the duplicate rather than the null value.
            if (_symbols.ContainsKey(symbol))
            {
                throw new ImageManifestParseException(String.
                    Format("The symbol '{0}' has already been defined for the manifest.", symbol));
            }

            if (value == null)
            {
                throw new ImageManifestParseException(String.Format("Undefined value for symbol '{0}'.", symbol));
            }

            // Only string values are resolved, once, when they are stored; for example, with Root
            // = "img", adding Icons = "$(Root)/icons" stores "img/icons".
            String s = value as String;
            if (s != null)
            {
                value = ResolveSymbols(s);
            }

            _symbols.Add(symbol, value);
        }

        /// <summary>
        /// Resolves any symbols that have been used inside the specified string by the value they
        /// have.
        /// </summary>
        public String ResolveSymbols(String input)
        {
            // Null, empty and whitespace-only input is returned unchanged, without checking for
            // symbols.
            if (String.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            Match match = _regex.Match(input);
            if (match.Success == false)
            {
                return input;
            }

            StringBuilder sb = new StringBuilder();
            int previousIndex = 0;
            while (match.Success)
            {
                Group group = match.Groups[1];
                Capture symbolNameCapture = match.Groups[2];
                // Copies the literal text between the end of the previous token and the start of
                // this one.
                sb.Append(input, previousIndex, group.Index - previousIndex);

                // Get the value for the symbol, this must be specified in the dictionary
                String symbol = symbolNameCapture.Value;
                Object symbolValue;
                // An unknown symbol aborts the whole string with a parse exception; nothing
                // partial is returned.
                if (_symbols.TryGetValue(symbol, out symbolValue) == false)
                {
                    throw new ImageManifestParseException(String.
                        Format("Symbol '{0}' is not defined.", symbol));
                }
                sb.Append(symbolValue.ToString());

                // Worked trace: with Root = "img", the input "$(Root)/a.png" matches at index 0
                // with length 7, so "img" is appended, previousIndex becomes 7, and the tail
                // "/a.png" is added after the loop, giving "img/a.png".
                previousIndex = group.Index + group.Length;
                match = match.NextMatch();
            }

            sb.Append(input, previousIndex, input.Length - previousIndex);
            return sb.ToString();
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.ImageManifest
}
