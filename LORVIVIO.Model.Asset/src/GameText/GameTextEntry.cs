/*
 * Holds one game text entry: a label, its text and an optional platform, set once in the
 * constructor and only read afterwards.
 */
using LORVIVIO.Model.Common.GameText;

namespace LORVIVIO.Model.Asset.GameText
{
    using Platform = LORVIVIO.Platform.Platform;

    /// <summary>
    /// GameText entry class.
    /// </summary>
    public class GameTextEntry : IGameTextEntry
    {
        private string _label;
        private string _text;
        private Platform? _platform;

        /// <summary>
        /// Passes a null platform to the full constructor, so the entry is not tied to any
        /// platform.
        /// </summary>
        public GameTextEntry(string label, string text) : 
            this(label, null, text)
        {

        }

        public GameTextEntry(string label, Platform? platform, string text)
        {
            _label = label;
            _platform = platform;
            _text = text;
        }

        public string Label
        {
            get { return _label; }
        }

        public string Text
        {
            get { return _text; }
        }

        public Platform? Platform
        {
            get { return _platform; }
        }

        /// <summary>
        /// Returns the text rather than the label, so the entry displays as its content.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
