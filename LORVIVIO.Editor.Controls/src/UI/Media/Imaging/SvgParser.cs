using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Turns a small subset of SVG into WPF shapes on a canvas inside a viewbox. Only path, rect,
    /// circle and ellipse inside groups, and hex fills or none, are handled.
    /// </summary>
    public static class SvgParser
    {
        /// <summary>
        ///   Parses the specified xml document and creates a shape from it.
        /// </summary>
        /// <param name="document">
        ///   The document to parse.
        /// </param>
        /// <returns>
        ///   A <see cref="Viewbox" /> that represents this svg documents shape.
        /// </returns>
        public static Viewbox Parse(XDocument document)
        {
            // The svg prefix must be registered to select elements in the SVG namespace; without
            // it the group query finds nothing in a namespaced document.
            XmlNamespaceManager resolver = new XmlNamespaceManager(document.CreateReader().NameTable);
            resolver.AddNamespace("svg", "http://www.w3.org/2000/svg");

            // Parsing starts at the root element, which is expected to carry the viewBox.
            return Parse(document.Root, resolver);
        }

        /// <summary>
        ///   Creates a circle based on the passed in element.
        /// </summary>
        /// <param name="element">
        ///   The element to create a circle from.
        /// </param>
        /// <returns>
        ///   A circle based on the passed in element.
        /// </returns>
        private static Ellipse CreateCirle(XElement element)
        {
            // Create the ellipse geometry based on the render information
            double r = double.Parse(element.Attribute("r")?.Value ?? string.Empty, CultureInfo.InvariantCulture);
            // Attributes are read with a dot for decimals, as SVG writes them, whatever the
            // culture; a missing attribute parses an empty string, which throws.
            double cx = double.Parse(element.Attribute("cx")?.Value ?? string.Empty, CultureInfo.InvariantCulture);
            double cy = double.Parse(element.Attribute("cy")?.Value ?? string.Empty, CultureInfo.InvariantCulture);

            // Parse the style information
            SvgParser.Style style = new SvgParser.Style(element);
            Brush fill = GetFill(style);

            // WPF ellipses are sized by their bounding box, so the radius is doubled. For example,
            // r=4 gives an 8 by 8 shape.
            Ellipse el = new Ellipse
            {
                Fill = fill,
                Width = r * 2,
                Height = r * 2
            };
            // SVG places a circle by its centre and the canvas by its top-left corner. For
            // example, cx=10 and r=4 gives a left of 6.
            Canvas.SetLeft(el, cx - r);
            Canvas.SetTop(el, cy - r);

            return el;
        }

        /// <summary>
        ///   Creates an ellipse based on the passed in element.
        /// </summary>
        /// <param name="element">
        ///   The element to create a ellipse from.
        /// </param>
        /// <returns>
        ///   A ellipse based on the passed in element.
        /// </returns>
        private static Ellipse CreateEllipse(XElement element)
        {
            // Create the ellipse geometry based on the render information
            double rx = double.Parse(element.Attribute("rx")?.Value ?? string.Empty, CultureInfo.InvariantCulture);
            double ry = double.Parse(element.Attribute("ry")?.Value ?? string.Empty, CultureInfo.InvariantCulture);
            double cx = double.Parse(element.Attribute("cx")?.Value ?? string.Empty, CultureInfo.InvariantCulture);
            double cy = double.Parse(element.Attribute("cy")?.Value ?? string.Empty, CultureInfo.InvariantCulture);

            // Parse the style information
            SvgParser.Style style = new SvgParser.Style(element);
            Brush fill = GetFill(style);

            // Each radius is doubled on its own axis. For example, rx=6 and ry=3 give a 12 by 6
            // shape.
            Ellipse el = new Ellipse
            {
                Fill = fill,
                Width = rx * 2,
                Height = ry * 2
            };
            // The offset is taken per axis. For example, cx=10 and rx=6 give a left of 4.
            Canvas.SetLeft(el, cx - rx);
            Canvas.SetTop(el, cy - ry);

            return el;
        }

        /// <summary>
        ///   Creates the layer UIElements based on the passed in element.
        /// </summary>
        /// <param name="element">
        ///   The element to create a the layers UIElements from.
        /// </param>
        /// <returns>
        ///   A the layers UIElements based on the passed in element.
        /// </returns>
        private static UIElement[] CreateLayerElements(XElement element)
        {
            // The children are copied to a list so the result array can be sized and indexed
            // alongside them.
            List<XElement> childElements = new List<XElement>(element.Elements());
            UIElement[] elements = new UIElement[childElements.Count];

            for (int i = 0; i < childElements.Count; i++)
            {
                XElement childElement = childElements[i];
                // Tags are compared by local name, ignoring case and namespace.
                if (string.Equals(childElement.Name.LocalName, "path", StringComparison.OrdinalIgnoreCase))
                {
                    elements[i] = CreatePath(childElement);
                }
                else if (string.Equals(childElement.Name.LocalName, "rect", StringComparison.OrdinalIgnoreCase))
                {
                    elements[i] = CreateRectangle(childElement);
                }
                else if (string.Equals(childElement.Name.LocalName, "circle", StringComparison.OrdinalIgnoreCase))
                {
                    elements[i] = CreateCirle(childElement);
                }
                else if (string.Equals(childElement.Name.LocalName, "ellipse", StringComparison.OrdinalIgnoreCase))
                {
                    elements[i] = CreateEllipse(childElement);
                }
                else
                {
                    // Any other child element, including nested groups, stops the whole parse with
                    // an exception.
                    throw new NotImplementedException();
                }
            }

            return elements;
        }

        /// <summary>
        ///   Creates a path based on the passed in element.
        /// </summary>
        /// <param name="element">
        ///   The element to create a path from.
        /// </param>
        /// <returns>
        ///   A path based on the passed in element.
        /// </returns>
        private static Path CreatePath(XElement element)
        {
            // Create the line geometry based on the d attribute
            string line = element.Attribute("d")?.Value ?? string.Empty;
            // SVG path data is read with the WPF path markup parser, so only syntax the two
            // formats share is accepted.
            PathFigureCollection lineFigures = PathFigureCollection.Parse(line);
            PathGeometry lineGeometry = new PathGeometry(lineFigures);

            // Parse the style information
            SvgParser.Style style = new SvgParser.Style(element);
            Brush fill = GetFill(style);

            // Create the actual element
            return new Path
            {
                Data = lineGeometry,
                Fill = fill
            };
        }

        /// <summary>
        ///   Creates a rectangle based on the passed in element.
        /// </summary>
        /// <param name="element">
        ///   The element to create a rectangle from.
        /// </param>
        /// <returns>
        ///   A rectangle based on the passed in element.
        /// </returns>
        private static Rectangle CreateRectangle(XElement element)
        {
            // Create the rectangle geometry based on the render information
            double x = double.Parse(element.Attribute("x")?.Value ?? string.Empty, CultureInfo.InvariantCulture);
            // The rectangle is placed by its top-left corner on the canvas, as in SVG.
            double y = double.Parse(element.Attribute("y")?.Value ?? string.Empty, CultureInfo.InvariantCulture);
            double w = double.Parse(element.Attribute("width")?.Value ?? string.Empty, CultureInfo.InvariantCulture);
            double h = double.Parse(element.Attribute("height")?.Value ?? string.Empty, CultureInfo.InvariantCulture);

            // Parse the style information
            SvgParser.Style style = new SvgParser.Style(element);
            Brush fill = GetFill(style);

            Rectangle el = new Rectangle
            {
                Fill = fill,
                Width = w,
                Height = h
            };
            Canvas.SetLeft(el, x);
            Canvas.SetTop(el, y);

            return el;
        }

        /// <summary>
        ///   Creates a viewbox based on the passed in element.
        /// </summary>
        /// <param name="element">
        ///   The element to create a viewbox from.
        /// </param>
        /// <returns>
        ///   A viewbox based on the passed in element.
        /// </returns>
        private static Viewbox CreateViewBox(XElement element)
        {
            // Create the Viewbox element based on the viewBox attribute
            string viewBox = element.Attribute("viewBox")?.Value ?? string.Empty;
            // The four viewBox numbers are read as a thickness (left, top, right, bottom). Only
            // the last two, the width and height, are used. For example, "0 0 24 24" gives a 24 by
            // 24 viewbox.
            var thickness = (Thickness) new ThicknessConverter().ConvertFromInvariantString(viewBox);
            return new Viewbox
            {
                Width = thickness.Right,
                Height = thickness.Bottom
            };
        }

        /// <summary>
        ///   Gets the fill brush specified by the style information.
        /// </summary>
        /// <param name="style">
        ///   The style object containing the style information for the certain element.
        /// </param>
        /// <returns>
        ///   A brush created from the styles specified fill color and our current opacity.
        /// </returns>
        private static Brush GetFill(SvgParser.Style style)
        {
            // Deal with the opacity
            double opacity = GetOpacity(style);

            // Deal with the fill color
            string fillColor;
            // Only the style attribute is read; a separate fill attribute on the element is not
            // consulted.
            bool fillSpecified = style.GetStyleValue("fill", out fillColor);

            // We only support solid color fills at the moment
            if (fillSpecified)
            {
                // Colors can be in the form of either:
                // 1) Hex;    #ffffff, #fff
                // 3) Rgb;    rgb(255, 255, 255)
                // 2) Rgba;   rgba(255, 255, 255, 0)
                // 3) Colour; Red, Yellow, etc from the Drawing.Colour enum
                if (fillColor[0] == '#')
                {
                    // Both the long and short hex forms are handled by the WPF colour converter.
                    Color result = (Color)ColorConverter.ConvertFromString(fillColor);
                    // Any alpha in the colour is replaced by the combined opacity. For example, an
                    // opacity of 0.5 gives an alpha of 127.
                    result.A = (byte)(255 * opacity);
                    return new SolidColorBrush(result);
                }
                else if (fillColor == "none")
                {
                    // No paint: the shape is left unfilled.
                    return null;
                }
                else
                {
                    // Any other fill not starting with '#' throws, so named and rgb colours stop
                    // the parse.
                    throw new NotImplementedException();
                }
            }
            else
            {
                // SVG's default fill is black, with the opacity above still applied
                return new SolidColorBrush(Color.FromArgb((byte)(255 * opacity), 0, 0, 0));
            }
        }

        /// <summary>
        ///   Gets the opacity value specified by the passed in <see cref="Style" /> object.
        /// </summary>
        /// <param name="style">
        ///   The style object containing the style information for the certain element.
        /// </param>
        /// <returns>
        ///   A double representing the opacity.
        /// </returns>
        private static double GetOpacity(SvgParser.Style style)
        {
            // The fill opacity and the element opacity multiply. For example, 0.5 and 0.5 give
            // 0.25.
            double opacity = 1.0;
            string opacityString;
            if (style.GetStyleValue("fill-opacity", out opacityString))
            {
                // The value is read with a dot for decimals, whatever the culture, and is expected
                // to lie from 0 to 1; outside that range the alpha cast loses its meaning.
                opacity *= double.Parse(opacityString, CultureInfo.InvariantCulture);
            }

            if (style.GetStyleValue("opacity", out opacityString))
            {
                opacity *= double.Parse(opacityString, CultureInfo.InvariantCulture);
            }

            return opacity;
        }

        /// <summary>
        ///   Parses the specified element and creates a shape from it.
        /// </summary>
        /// <param name="element">
        ///   The element to parse.
        /// </param>
        /// <param name="resolver">
        ///   The namespace manager to use when parsing the element.
        /// </param>
        /// <returns>
        ///   A <see cref="Viewbox" /> that represents this elements shape.
        /// </returns>
        private static Viewbox Parse(XElement element, XmlNamespaceManager resolver)
        {
            // All shapes share one canvas and are drawn in the order they appear.
            Canvas layerGroup = new Canvas();

            // Go through and create any groups at the root level
            foreach (XElement groupElement in element.XPathSelectElements(".//svg:g", resolver))
            {
                UIElement[] groupElements = CreateLayerElements(groupElement);
                for (int j = 0; j < groupElements.Length; j++)
                {
                    layerGroup.Children.Add(groupElements[j]);
                }
            }

            // Create the element based on the passed in element
            Viewbox viewBox = CreateViewBox(element);
            layerGroup.Width = viewBox.Width;
            layerGroup.Height = viewBox.Height;
            viewBox.Child = layerGroup;

            return viewBox;
        }

        #region Style Class

        /// <summary>
        ///   Represents a style parser. This class cannot be inherited.
        /// </summary>
        private class Style
        {
            /// <summary>
            ///   The regular expression used to parse the style attribute.
            /// </summary>
            private static readonly Regex Regex =
                new Regex("(((?<name>[\\w-]+):(?<value>[^;]+)))");

            /// <summary>
            ///   The dictionary of style found for the element.
            /// </summary>
            private readonly Dictionary<string, string> _styles;

            /// <summary>
            ///   Initialises a new instance of the <see cref="Style" /> class.
            /// </summary>
            /// <param name="element">
            ///   The element whose style information is to be managed by this object.
            /// </param>
            public Style(XElement element)
            {
                // Style names are looked up without regard to case.
                this._styles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string styleString = element.Attribute("style")?.Value ?? string.Empty;
                MatchCollection matches = Regex.Matches(styleString);
                for (int i = 0; i < matches.Count; i++)
                {
                    Match match = matches[i];
                    string name = match.Groups["name"].Value;
                    string value = match.Groups["value"].Value.Trim();
                    // The space allowed around a value ("fill: #fff") is trimmed. A name that
                    // occurs more than once keeps its last value.
                    this._styles[name] = value;
                }
            }

            /// <summary>
            ///   Gets the style value for the specified style name.
            /// </summary>
            /// <param name="styleName">
            ///   The name of the style whose value is to be returned.
            /// </param>
            /// <param name="value">
            ///   If the style is defined; the value of the style; otherwise, null.
            /// </param>
            /// <returns>
            ///   True if the style name is defined; otherwise, false.
            /// </returns>
            public bool GetStyleValue(string styleName, out string value)
            {
                var result = this._styles.TryGetValue(styleName, out string bufferValue);
                // The out value is never null; a missing style gives an empty string with a false
                // result.
                value = (bufferValue ?? string.Empty);
                return result;
            }
        }

        #endregion
    }
}
