/*
 * Turns plain text into TextBlock inlines in which each link-like match becomes a clickable
 * Hyperlink. Setting UriInlines on a TextBlock runs the change callback. It either assigns the
 * text directly when there is nothing to link, or clears Inlines and fills them from
 * GenerateInlines, which walks the regex matches in order and alternates plain Runs with links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    /// <summary>
    /// Adds support to the <see cref="TextBlock"/> for recognising URLs an inlining them.
    /// </summary>
    public static class TextBlockProperties
    {
        #region Fields
        /// <summary>
        /// Matches one of the listed scheme names plus a colon, then everything up to the next
        /// whitespace or closing parenthesis, so a link wrapped in parentheses does not swallow the
        /// closing one.
        /// </summary>
        public static readonly Regex _uriRegex = new Regex(@"(http|https|ftp|url)\:[^\s\)]*");

        public static readonly DependencyProperty UriInlinesProperty =
            DependencyProperty.RegisterAttached(
                "UriInlines",
                typeof(string),
                typeof(TextBlockProperties),
                new PropertyMetadata(
                    null,
                    UriInlinesPropertyChanged));
        #endregion

        #region Methods
        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static string GetUriInlines(DependencyObject element)
        {
            return (string)element.GetValue(UriInlinesProperty);
        }

        public static void SetUriInlines(DependencyObject element, string value)
        {
            element.SetValue(UriInlinesProperty, value);
        }
        #endregion

        private static void UriInlinesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = d as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            // A null value, like text with no matches, goes straight to Text, which replaces any
            // inlines built from an earlier value.
            string value = e.NewValue as string;
            if (value == null)
            {
                textBlock.Text = value;
                return;
            }

            MatchCollection matches = _uriRegex.Matches(value);
            if (matches.Count == 0)
            {
                textBlock.Text = value;
                return;
            }

            textBlock.Inlines.Clear();
            foreach (Inline inline in GenerateInlines(value, matches))
            {
                textBlock.Inlines.Add(inline);
            }
        }

        /// <summary>
        /// Lazily yields inlines in text order while tracking where the last match ended. For a
        /// 20-character text with one match at index 6 of length 8, it yields a Run of characters 0
        /// to 5, the link, then a Run of characters 14 to 19.
        /// </summary>
        private static IEnumerable<Inline> GenerateInlines(string text, MatchCollection matches)
        {
            int previousEnd = 0;
            foreach (Match match in matches)
            {
                if (match.Index != 0)
                {
                    yield return new Run { Text = text.Substring(previousEnd, match.Index - previousEnd) };
                }

                Inline inline;
                // new Uri throws UriFormatException for text it cannot parse as an absolute URI;
                // such a match stays visible as plain text.
                try
                {
                    var uri = new Uri(match.Value);
                    var hyperlink = new Hyperlink { Inlines = { new Run(match.Value) }, NavigateUri = uri };
                    hyperlink.RequestNavigate +=
                        (s, e) =>
                            {
                                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                                // Marking the event handled keeps it from routing further to any
                                // navigation host once the process has been started.
                                e.Handled = true;
                            };
                    inline = hyperlink;
                }
                catch (UriFormatException)
                {
                    // Not a valid Uri, just make a run of it.
                    inline = new Run(match.Value);
                }

                yield return inline;
                previousEnd = match.Index + match.Length;
            }

            if (previousEnd < text.Length)
            {
                yield return new Run { Text = text.Substring(previousEnd) };
            }
        }
    }
}
