using System;
using System.Diagnostics;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Defines an aggregate list of input gestures.
    /// </summary>
    public class InputGestures
    {
        /// <summary>
        /// Defines a readonly input gestures instance that contains an empty collection.
        /// </summary>
        public static readonly InputGestures Empty;

        /// <summary>
        /// Defines the input gestures converter used for the Parse, ParseGesture and
        /// ParseGestures static utility methods.
        /// </summary>
        private static KeyGestureConverter Converter;

        /// <summary>
        /// Initializes static members of the <see cref="InputGestures"/> class.
        /// </summary>
        static InputGestures()
        {
            // Empty is built before Converter is assigned; this works only because an empty array
            // returns before any parsing touches the converter.
            Empty = new InputGestures(Array.Empty<String>());
            Converter = new KeyGestureConverter();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputGestures"/> class.
        /// </summary>
        /// <param name="gestures">
        /// List of string tokens that point to input gestures.
        /// </param>
        public InputGestures(params String[] gestures)
        {
            // Null or empty input gives an empty collection instead of throwing.
            if (gestures == null || gestures.Length == 0)
            {
                Collection = new InputGestureCollection();
                return;
            }

            Collection = ParseGestures(gestures);
        }

        /// <summary>
        /// Gets the collection of input gestures.
        /// </summary>
        public InputGestureCollection Collection { get; }

        /// <summary>
        /// Parses the supplied token to retrieve the corresponding instance of an
        /// input gesture. If the token is not recognized the method then returns
        /// a null value.
        /// </summary>
        /// <param name="token">
        /// The string token to be parsed.
        /// </param>
        /// <returns>
        /// The instance of an input gesture constructed from the token. If the token is not
        /// recognized the method then returns a null value.
        /// </returns>
        private static KeyGesture ParseGesture(String token)
        {
            try
            {
                // Parsing uses the invariant culture, so modifier names read the same under any UI
                // culture; a result that is not a KeyGesture becomes null.
                return Converter.ConvertFromInvariantString(token) as KeyGesture;
            }
            catch (Exception ex)
            {
                // A token the converter rejects is only written to debug output; the caller drops
                // it and goes on with the next token.
                Debug.WriteLine(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Parses the tokens in the supplied list to retrieve corresponding instances of
        /// input gestures.
        /// </summary>
        /// <param name="keyGestures">
        /// A list of string tokens that point to input gestures.
        /// </param>
        /// <returns>
        /// A input gestures collection consisting of the key gestures built from the supplied
        /// tokens.
        /// </returns>
        private static InputGestureCollection ParseGestures(string[] keyGestures)
        {
            InputGestureCollection targetCollection = new InputGestureCollection();

            // Split supplied tokens at semicolons
            foreach (String gestures in keyGestures)
            {
                String remainingGestures = gestures;
                // Null or empty strings are skipped, and a trailing ';' ends the loop without
                // producing an extra token.
                while (!String.IsNullOrEmpty(remainingGestures))
                {
                    // Each string may hold several gestures separated by ';', e.g. "Ctrl+S;F1"
                    // yields two gestures.
                    int idx = remainingGestures.IndexOf(";", StringComparison.Ordinal);

                    string token;
                    if (idx >= 0)
                    {
                        token = remainingGestures.Substring(0, idx);
                        remainingGestures = remainingGestures.Substring(idx + 1);
                    }
                    else
                    {
                        token = remainingGestures;
                        remainingGestures = String.Empty;
                    }

                    try
                    {
                        KeyGesture gesture = ParseGesture(token);
                        // Unrecognised tokens are left out, so the collection can be shorter than
                        // the token count or even empty.
                        if (gesture != null)
                        {
                            targetCollection.Add(gesture);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }
            }

            return targetCollection;
        }
    }
}
