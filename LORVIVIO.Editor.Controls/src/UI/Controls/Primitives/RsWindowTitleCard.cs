using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// A control that displays the text for the window title card.
    /// </summary>
    public class RsWindowTitleCard : Control
    {
        #region Properties
        /// <summary>
        /// Identifies the <see cref="RsWindowTitleCard.DisplayText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayTextProperty;

        /// <summary>
        /// Identifies the <see cref="RsWindowTitleCard.Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// Identifies the <see cref="RsWindowTitleCard.TruncatedEllipses"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TruncatedEllipsesProperty;
        /// <summary>
        /// Typed wrappers backing the public property identifiers assigned in the static
        /// constructor.
        /// </summary>
        private static readonly DependencyProperty<RsWindowTitleCard, String> _displayText;
        private static readonly DependencyProperty<RsWindowTitleCard, String> _text;
        private static readonly DependencyProperty<RsWindowTitleCard, String> _truncatedEllipses;
        #endregion

        #region Fields
        /// <summary>
        /// The cache of truncated text strings and there rendered out widths used to determine the DisplayText
        /// to actually display.
        /// </summary>
        private readonly IList<TruncatedTextCacheItem> _truncatedTextCache;

        /// <summary>
        /// The text block control inside this card.
        /// </summary>
        private TextBlock _textBlock;
        #endregion

        static RsWindowTitleCard()
        {
            DependencyPropertyInitialiseExtensions.Initialise<RsWindowTitleCard, String>(
                ref _text,
                nameof(Text),
                new PropertyChangedDelegate<String>(OnTextPropertyChanged));
            TextProperty = _text.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsWindowTitleCard, String>(
                ref _displayText,
                nameof(DisplayText),
                PropertyOptions.ReadOnly);
            DisplayTextProperty = _displayText.Property;
            // The ellipsis string shares the Text change handler, so changing it rebuilds the
            // cache of candidates.
            DependencyPropertyInitialiseExtensions.Initialise<RsWindowTitleCard, String>(
                ref _truncatedEllipses,
                nameof(TruncatedEllipses),
                "...",
                new PropertyChangedDelegate<String>(OnTextPropertyChanged));
            TruncatedEllipsesProperty = _truncatedEllipses.Property;
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsWindowTitleCard>(
                FrameworkElement.DefaultStyleKeyProperty);
        }

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsWindowTitleCard"/> class.
        /// </summary>
        public RsWindowTitleCard()
        {
            this._truncatedTextCache = new List<TruncatedTextCacheItem>();
            // The cache does not depend on width, so a resize only reselects from it without
            // remeasuring.
            this.SizeChanged += (a, b) =>
                {
                    this.UpdateDisplayText();
                };
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the interpreted string value that should be displayed given the current width of the control as the
        /// display text.
        /// </summary>
        public String DisplayText
        {
            get { return _displayText.GetValue(this); }
            private set { _displayText.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the text to display in the window title card.
        /// </summary>
        public String Text
        {
            get { return _text.GetValue(this); }
            set { _text.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the string that is in the middle of the truncated text.
        /// </summary>
        public String TruncatedEllipses
        {
            get { return _truncatedEllipses.GetValue(this); }
            set { _truncatedEllipses.SetValue(this, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a
        /// rebuilding layout pass) call <see cref="M:Control.ApplyTemplate"/>. In simplest terms, this means the
        /// method is called just before a UI element displays in an application. For more information, see
        /// Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this._textBlock = this.GetTemplateChild("PART_TextBlock") as TextBlock;
            this.UpdateTruncatedTextCache();
            this.UpdateDisplayText();
        }

        /// <summary>
        /// Called when the <see cref="RsWindowTitleCard.Text"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The object on which the property value is being changed.
        /// </param>
        /// <param name="oldvalue">
        /// The original value of the <see cref="RsWindowTitleCard.Text"/> property.
        /// </param>
        /// <param name="newvalue">
        /// The new value of the <see cref="RsWindowTitleCard.Text"/> property.
        /// </param>
        private static void OnTextPropertyChanged(DependencyObject source, string oldvalue, string newvalue)
        {
            RsWindowTitleCard titleCard = (RsWindowTitleCard)source;
            titleCard.UpdateTruncatedTextCache();
            titleCard.UpdateDisplayText();
        }

        /// <summary>
        /// Updates the <see cref="RsWindowTitleCard.DisplayText"/> property to the option that fits better than
        /// all cached entries.
        /// </summary>
        private void UpdateDisplayText()
        {
            string text = String.Empty;
            // With no cache, from null or empty Text or no template part, an empty string is
            // shown.
            if (this._truncatedTextCache.Any())
            {
                double availableWidth = this.ActualWidth - this.Padding.Left - this.Padding.Right;
                // When not even the shortest candidate fits, only the ellipsis string is shown.
                text = this.TruncatedEllipses;
                // The cache is ordered from widest to narrowest candidate, so the first entry that
                // fits is the longest text that fits.
                foreach (TruncatedTextCacheItem item in this._truncatedTextCache)
                {
                    if (item.Width <= availableWidth)
                    {
                        text = item.Text;
                        break;
                    }
                }
            }

            this.DisplayText = text;
        }

        /// <summary>
        /// Updates the <see cref="RsWindowTitleCard._truncatedTextCache"/> collection so that it is up to date
        /// with the menu title string.
        /// </summary>
        private void UpdateTruncatedTextCache()
        {
            this._truncatedTextCache.Clear();
            if (this._textBlock == null || String.IsNullOrEmpty(this.Text))
            {
                return;
            }

            Typeface typeface = new Typeface(
                this._textBlock.FontFamily,
                this._textBlock.FontStyle,
                this._textBlock.FontWeight,
                this._textBlock.FontStretch);
            TruncatedTextCacheItem completeItem = TruncatedTextCacheItem.FromText(
                this.Text,
                this._textBlock,
                typeface);
            this._truncatedTextCache.Add(completeItem);
            // The text block is sized one unit wider than the full text, which keeps the full text
            // from wrapping or clipping through rounding.
            this._textBlock.Width = completeItem.Width + 1;

            int charCount = this.Text.Length;
            int oddOffset = charCount % 2;
            // For "abcdefg" (7 characters) the first candidate keeps "abc" and resumes at index 4,
            // giving "abc...efg".
            int startLength = (int)(charCount * 0.5d);
            int endStartPos = (int)(charCount * 0.5d) + 1;
            int iteration = 0;
            // Each pass drops one character from the start or the end side alternately until both
            // halves are empty.
            while (startLength > 0 || endStartPos < charCount)
            {
                TruncatedTextCacheItem item = TruncatedTextCacheItem.FromText(
                    this.Text.Substring(0, startLength) + this.TruncatedEllipses + this.Text.Substring(endStartPos),
                    this._textBlock,
                    typeface);
                // Candidates no narrower than the full text are skipped, as they could never be
                // chosen over it.
                if (item.Width < completeItem.Width)
                {
                    this._truncatedTextCache.Add(item);
                }

                int remainder = iteration % 2;
                // When one side is exhausted the other is always moved, so the loop keeps
                // shortening and ends.
                bool moveStart = remainder == oddOffset || endStartPos >= charCount;
                bool moveEnd = remainder != oddOffset || startLength <= 0;
                if (moveStart)
                {
                    startLength = Math.Max(startLength - 1, 0);
                }
                else if (moveEnd)
                {
                    endStartPos = Math.Min(endStartPos + 1, charCount);
                }

                ++iteration;
            }
        }
        #endregion

        /// <summary>
        /// A helper class that represents an individual item in the cache of truncated strings.
        /// </summary>
        private class TruncatedTextCacheItem
        {
            private TruncatedTextCacheItem(String text, double width)
            {
                this.Text = text;
                this.Width = width;
            }

            /// <summary>
            /// Gets the truncated version of the original text.
            /// </summary>
            public string Text { get; }

            /// <summary>
            /// Gets the measured with required for the original text.
            /// </summary>
            public double Width { get; }

            /// <summary>
            /// Gets an instance of a <see cref="TruncatedTextCacheItem"/> that represents the specified text and
            /// calculates the width of that text with the given text block.
            /// </summary>
            /// <param name="text">
            /// The text that is being encapsulated.
            /// </param>
            /// <param name="textBlock">
            /// The text block that the text will be rendered in.
            /// </param>
            /// <param name="typeface">
            /// The typeface that the text will be rendered in.
            /// </param>
            /// <returns>
            /// A new <see cref="TruncatedTextCacheItem"/> instance.
            /// </returns>
            public static TruncatedTextCacheItem FromText(String text, TextBlock textBlock, Typeface typeface)
            {
                FormattedText formattedText = new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    textBlock.FlowDirection,
                    typeface,
                    textBlock.FontSize,
                    textBlock.Foreground,
                    new NumberSubstitution(),
                    textBlock.GetDpiScale());
                // Trailing whitespace is counted so a candidate ending in a space is not measured
                // narrower than it renders.
                return new TruncatedTextCacheItem(text, formattedText.WidthIncludingTrailingWhitespace);
            }
        } // TruncatedTextCacheItem {Class}
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsWindowTitleCard {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
