/*
 * Turns a plain message string into TextBlock inlines: plain words become Runs and web-style links
 * become clickable Hyperlinks. The TextBlockInlines attached property holds the string, and every
 * change calls OnInlinesChanged, which clears the TextBlock and rebuilds its inlines from scratch.
 * It splits the text on spaces and collects plain words in a StringBuilder, flushing them as one
 * Run before each link and at the end. A link starting with a quote may span several words and
 * closes on a component ending in a quote or at the last word.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LORVIVIO.UniversalLog.Controls
{
    public class TextBlockExtension
    {
        /// <summary>
        /// Attached string property, default null. WPF calls OnInlinesChanged only when the stored
        /// value actually changes, so setting the same string again does not rebuild the inlines.
        /// </summary>
        public static DependencyProperty TextBlockInlinesProperty =
            DependencyProperty.RegisterAttached("TextBlockInlines",
            typeof(string), typeof(TextBlockExtension), new PropertyMetadata(null, OnInlinesChanged));

        public static void SetTextBlockInlines(DependencyObject element, String value)
        {
            element.SetValue(TextBlockInlinesProperty, value);
        }

        public static string GetTextBlockInlines(DependencyObject element)
        {
            return (string)element.GetValue(TextBlockInlinesProperty);
        }

        private static void OnInlinesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null)
                return;

            textBlock.Inlines.Clear();
            // Null, non-string or empty values leave the TextBlock with no inlines.
            if (!(args.NewValue is string) || (args.NewValue as string).Length == 0)
                return;

            string messageText = args.NewValue as string;
            Brush brush = textBlock.Foreground;
            // Splits on the space character only, so runs of spaces collapse and are rejoined with
            // single spaces, while tabs and newlines stay inside a component.
            string[] components = messageText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder builder = new StringBuilder(messageText.Length);
            // inQuotedLink marks an open quoted link, index is the position of the current
            // component, and count is the number of segments emitted so far; once count is above
            // zero, each new segment is preceded by one space.
            bool inQuotedLink = false;
            int index = 0;
            int count = 0;
            foreach (string component in components)
            {
                // A leading quote before the scheme marks a link whose words are gathered until
                // the closing quote.
                if (component.StartsWith("http://") ||
                    component.StartsWith("\"http://") ||
                    component.StartsWith("https://") ||
                    component.StartsWith("\"https://") ||
                    component.StartsWith("htp://") ||
                    component.StartsWith("\"htp://"))
                {
                    // Process the string we have built so far;
                    // append to the last inline if possible.
                    if (builder.Length > 0)
                    {
                        Run run = new Run();
                        if (count > 0)
                        {
                            run.Text = String.Format(" {0}", builder.ToString());
                        }
                        else
                        {
                            run.Text = String.Format("{0}", builder.ToString());
                        }
                        run.Foreground = brush;
                        textBlock.Inlines.Add(run);
                        count++;
                        builder.Clear();
                    }
                    // Quoted links are not emitted yet; the builder collects their words until the
                    // check below closes them.
                    if (component[0] == '"')
                    {
                        inQuotedLink = true;
                        builder.Append(component);
                    }
                    else
                    {
                        Hyperlink hyperlink = new Hyperlink();
                        if (count > 0)
                            textBlock.Inlines.Add(new Run(" "));

                        hyperlink.Inlines.Add(new Run(component));
                        // If new Uri throws UriFormatException, the word is shown as a plain Run
                        // instead, after the space Run already added.
                        try
                        {
                            hyperlink.NavigateUri = new Uri(component);
                            hyperlink.RequestNavigate += (s, e) =>
                            {
                                // Starts a process for the link's absolute URI and marks the event
                                // handled so it does not route further.
                                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                                e.Handled = true;
                            };
                            textBlock.Inlines.Add(hyperlink);
                        }
                        catch (UriFormatException)
                        {
                            Run run = new Run();
                            run.Text = String.Format("{0}", component);
                            run.Foreground = brush;
                            textBlock.Inlines.Add(run);
                        }
                        count++;
                    }
                    

                    // URL
                }
                else
                {
                    // Not a URL
                    if (builder.Length == 0)
                    {
                        builder.Append(component);
                    }
                    else
                    {
                        builder.Append(" " + component);
                    }

                    // Nothing after the last word will flush the builder, so the pending plain
                    // text is emitted here.
                    if (index == components.Length - 1)
                    {
                        Run run = new Run();
                        if (count > 0)
                        {
                            run.Text = String.Format(" {0}", builder.ToString());
                        }
                        else
                        {
                            run.Text = String.Format("{0}", builder.ToString());
                        }
                        run.Foreground = brush;
                        textBlock.Inlines.Add(run);
                        count++;
                        builder.Clear();
                    }
                }

                if ((inQuotedLink && component.EndsWith("\"")) || (inQuotedLink && index == components.Length - 1))
                {
                    inQuotedLink = false;

                    Hyperlink hyperlink = new Hyperlink();
                    // The displayed text and the URI are the same string, with quotes removed and
                    // spaces encoded as %20.
                    hyperlink.Inlines.Add(new Run(builder.ToString().Replace("\"", String.Empty).Replace(" ", "%20")));

                    try
                    {
                        string uri = builder.ToString().Replace("\"", String.Empty).Replace(" ", "%20");
                        hyperlink.NavigateUri = new Uri(uri);
                        hyperlink.RequestNavigate += (s, e) =>
                        {
                            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                            e.Handled = true;
                        };
                        if (count > 0)
                            textBlock.Inlines.Add(new Run(" "));

                        textBlock.Inlines.Add(hyperlink);
                    }
                    catch (UriFormatException)
                    {
                        // The fallback Run keeps the raw builder text, quotes and spaces included.
                        Run run = new Run();
                        if (count > 0)
                        {
                            run.Text = String.Format(" {0}", builder.ToString());
                        }
                        else
                        {
                            run.Text = String.Format("{0}", builder.ToString());
                        }
                        run.Foreground = brush;
                        textBlock.Inlines.Add(run);
                    }

                    count++;
                    builder.Clear();
                }
                index++;
            }
        }
    }

}
