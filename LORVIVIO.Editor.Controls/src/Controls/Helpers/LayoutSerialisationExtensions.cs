using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Controls.AttachedDependencyProperties;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides layout serialisation methods for certain framework level controls.
    /// </summary>
    public static class LayoutSerialisationExtensions
    {
        #region Methods

        /// <summary>
        /// Attempts to deserialise this object from the specified reader taking into account
        /// the type of object this method was invoked on.
        /// </summary>
        /// <param name="obj">
        /// The object that this method was invoked on (the object to deserialise into).
        /// </param>
        /// <param name="reader">
        /// The xml reader that contains the object data.
        /// </param>
        /// <param name="provider">
        /// The format provider that should be used during serialisation.
        /// </param>
        public static void DeserialiseLayout(this DependencyObject obj, XmlReader reader, IFormatProvider provider)
        {
            // Only DataGrid, Expander and RsWindow are handled. Any other object is left
            // untouched, and the reader is not advanced.
            var dataGrid = obj as DataGrid;
            if (dataGrid != null)
            {
                // This resolves to the private DataGrid overload below, which reads sibling column
                // elements from the reader's current position.
                dataGrid.DeserialiseLayout(reader, provider);
                return;
            }

            var expander = obj as Expander;
            if (expander != null)
            {
                expander.DeserialiseLayout(reader, provider);
                return;
            }

            var windowP = obj as RsWindow;
            if (windowP != null)
            {
                windowP.DeserialiseLayout(reader, provider);
                return;
            }
        }

        /// <summary>
        /// Attempts to serialise this object into the specified writer taking into account
        /// the type of object this method was invoked on.
        /// </summary>
        /// <param name="obj">
        /// The object that this method was invoked on (the object to serialise).
        /// </param>
        /// <param name="writer">
        /// The xml writer to serialise the object data to.
        /// </param>
        /// <param name="provider">
        /// The format provider that should be used during serialisation.
        /// </param>
        public static void SerialiseLayout(this DependencyObject obj, XmlWriter writer, IFormatProvider provider)
        {
            // This mirrors DeserialiseLayout: an unsupported type writes nothing.
            var dataGrid = obj as DataGrid;
            if (dataGrid != null)
            {
                // This resolves to the private three-argument overload, which always writes
                // visibility and writes the stored width while the grid is hidden.
                dataGrid.SerialiseLayout(writer, provider);
                return;
            }

            var expander = obj as Expander;
            if (expander != null)
            {
                expander.SerialiseLayout(writer, provider);
                return;
            }

            var windowP = obj as RsWindow;
            if (windowP != null)
            {
                windowP.SerialiseLayout(writer, provider);
                return;
            }
        }

        /// <summary>
        /// Serialises this object into the specified writer.
        /// </summary>
        /// <param name="expander">
        /// The expander to serialise.
        /// </param>
        /// <param name="writer">
        /// The xml writer to serialise the object data to.
        /// </param>
        /// <param name="provider">
        /// The format provider that should be used during serialisation.
        /// </param>
        public static void SerialiseLayout(this Expander expander, XmlWriter writer, IFormatProvider provider)
        {
            // The writer must be inside an open start tag, since only an attribute is written. The
            // value is True or False, which bool.Parse reads back.
            writer.WriteAttributeString("isexpanded", expander.IsExpanded.ToString());
        }

        /// <summary>
        /// Serialises this object into the specified writer.
        /// </summary>
        /// <param name="dataGrid">
        /// The data grid to serialise.
        /// </param>
        /// <param name="writer">
        /// The xml writer to serialise the object data to.
        /// </param>
        /// <param name="provider">
        /// The format provider that should be used during serialisation.
        /// </param>
        /// <param name="includeVisibility">
        /// A value indicating whether the columns visibility should also be included within the
        /// serialised object.
        /// </param>
        public static void SerialiseLayout(
            this DataGrid dataGrid, XmlWriter writer, IFormatProvider provider, bool includeVisibility)
        {
            // Writes one empty element per column, named by GetUidFromColumn, as children of the
            // writer's current element. Visibility is included only when includeVisibility is
            // true.
            HashSet<string> writtenElementNames = new HashSet<string>();
            DataGridLengthConverter converter = new DataGridLengthConverter();
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                string elementName = GetUidFromColumn(dataGrid, column);
                bool serialiseWidth = SerialisationProperties.GetSerialiseWidth(column);

                writtenElementNames.Add(elementName);
                writer.WriteStartElement(elementName);
                writer.WriteAttributeString("display", column.DisplayIndex.ToString(provider));
                if (serialiseWidth)
                {
                    if (column.Width.IsAbsolute)
                    {
                        // Pixel widths are saved as the laid-out ActualWidth, not the requested
                        // value.
                        writer.WriteAttributeString("width", column.ActualWidth.ToString(provider));
                    }
                    else
                    {
                        // Auto, star and other non-pixel widths keep their unit through the
                        // converter's string form, for example 2*.
                        writer.WriteAttributeString("width", converter.ConvertToString(column.Width));
                    }
                }

                if (includeVisibility)
                {
                    writer.WriteAttributeString("visibility", column.Visibility.ToString("G"));
                }

                // A column with no sort direction writes a value that Enum.TryParse rejects on
                // reading, so it comes back as null.
                writer.WriteAttributeString("sorted", column.SortDirection.ToString());
                writer.WriteEndElement();
            }
        }

        private static void DeserialiseLayout(this DataGrid dataGrid, XmlReader reader, IFormatProvider provider)
        {
            // Record each column's current display index, so that columns with no saved element
            // can be put back after the saved ones have moved them.
            Dictionary<string, int> columnPositions = new Dictionary<string, int>();
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                string elementName = GetUidFromColumn(dataGrid, column);
                if (elementName != null)
                {
                    columnPositions[elementName] = column.DisplayIndex;
                }
            }

            DataGridLengthConverter converter = new DataGridLengthConverter();
            // Consumes consecutive sibling elements and stops at the first non-element content,
            // such as the parent's end tag. Saved elements have no children, so one Read moves to
            // the next.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // Columns are matched by the same name they were written under. Elements that name
                // no such column are skipped.
                columnPositions.Remove(reader.Name);
                DataGridColumn column = dataGrid.GetColumnFromUid(reader.Name);

                if (column == null)
                {
                    reader.Read();
                    continue;
                }

                string displayAttr = reader.GetAttribute("display");
                int display = 0;
                if (int.TryParse(displayAttr, out display))
                {
                    // Clamps to 0..Count-1. With five columns, a saved 9 becomes 4 and -2 becomes
                    // 0.
                    if (display > dataGrid.Columns.Count)
                    {
                        display = dataGrid.Columns.Count - 1;
                    }

                    if (display < 0)
                    {
                        display = 0;
                    }

                    if (display >= dataGrid.Columns.Count)
                    {
                        display = dataGrid.Columns.Count - 1;
                    }

                    // A rejected index is ignored, and the column keeps its current position.
                    try
                    {
                        column.DisplayIndex = display;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                }

                string widthAttr = reader.GetAttribute("width");
                if (widthAttr != null)
                {
                    // Plain pixel values are read with the provider; anything else with the
                    // invariant culture. Only a DataGridLength result is applied.
                    double pixelWidth;
                    if (double.TryParse(widthAttr, NumberStyles.Float, provider, out pixelWidth))
                    {
                        column.Width = new DataGridLength(pixelWidth);
                    }
                    else
                    {
                        object converted = converter.ConvertFromInvariantString(widthAttr);
                        if (converted is DataGridLength)
                        {
                            column.Width = (DataGridLength)converted;
                        }
                    }
                }

                string visibilityAttr = reader.GetAttribute("visibility");
                if (visibilityAttr != null)
                {
                    Visibility visibility = Visibility.Visible;
                    // Anything that doesn't parse as a Visibility leaves the column's visibility
                    // as it is.
                    if (Enum.TryParse(visibilityAttr, out visibility))
                    {
                        column.Visibility = visibility;
                    }
                }

                string sortedAttr = reader.GetAttribute("sorted");
                ListSortDirection direction = ListSortDirection.Ascending;
                // Every matched column has its sort direction replaced. A missing or unparseable
                // attribute clears it.
                if (Enum.TryParse(sortedAttr, out direction))
                {
                    column.SortDirection = direction;
                }
                else
                {
                    column.SortDirection = null;
                }

                reader.Read();
            }

            // Columns absent from the saved layout get their earlier display index back, clamped
            // the same way.
            foreach (KeyValuePair<string, int> pair in columnPositions)
            {
                DataGridColumn column = dataGrid.GetColumnFromUid(pair.Key);
                if (column != null)
                {
                    int display = pair.Value;
                    if (display > dataGrid.Columns.Count)
                    {
                        display = dataGrid.Columns.Count - 1;
                    }

                    if (display < 0)
                    {
                        display = 0;
                    }

                    if (display >= dataGrid.Columns.Count)
                    {
                        display = dataGrid.Columns.Count - 1;
                    }

                    try
                    {
                        column.DisplayIndex = display;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }

                    // A pixel column whose laid-out width differs from its Width is assigned a new
                    // length of the same value.
                    if (column.Width.UnitType == DataGridLengthUnitType.Pixel)
                    {
                        if (column.ActualWidth != column.Width.Value)
                        {
                            column.Width = new DataGridLength(column.Width.Value);
                        }
                    }
                }
            }
        }

        private static DataGridColumn GetColumnFromUid(this DataGrid dataGrid, string uid)
        {
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                string colId = GetUidFromColumn(dataGrid, column);
                if (string.CompareOrdinal(uid, colId) == 0)
                {
                    return column;
                }
            }

            return null;
        }

        private static string GetUidFromColumn(DataGrid dataGrid, DataGridColumn column)
        {
            string elementName = SerialisationProperties.GetSerialiseUid(column);
            if (elementName == null)
            {
                if (dataGrid.AutoGenerateColumns)
                {
                    elementName = column.Header as string;
                }

                if (elementName == null)
                {
                    elementName = dataGrid.Columns.IndexOf(column).ToStringInvariant();
                }
            }

            return elementName;
        }

        private static void SerialiseLayout(this DataGrid dataGrid, XmlWriter writer, IFormatProvider provider)
        {
            // Same as the public overload, except that visibility is always written.
            HashSet<string> writtenElementNames = new HashSet<string>();
            DataGridLengthConverter converter = new DataGridLengthConverter();
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                string elementName = GetUidFromColumn(dataGrid, column);
                bool serialiseWidth = SerialisationProperties.GetSerialiseWidth(column);

                writtenElementNames.Add(elementName);
                writer.WriteStartElement(elementName);
                writer.WriteAttributeString("display", column.DisplayIndex.ToString(provider));
                if (serialiseWidth)
                {
                    if (column.Width.IsAbsolute)
                    {
                        double width = 0;
                        // While the grid isn't visible, the stored pixel width is written, since
                        // ActualWidth reflects the last layout pass.
                        if (dataGrid.IsVisible)
                        {
                            width = column.ActualWidth;
                        }
                        else
                        {
                            width = column.Width.Value;
                        }

                        writer.WriteAttributeString("width", width.ToString(provider));
                    }
                    else
                    {
                        writer.WriteAttributeString("width", converter.ConvertToString(column.Width));
                    }
                }

                writer.WriteAttributeString("visibility", column.Visibility.ToString("G"));
                writer.WriteAttributeString("sorted", column.SortDirection.ToString());
                writer.WriteEndElement();
            }
        }

        private static void DeserialiseLayout(this Expander expander, XmlReader reader, IFormatProvider provider)
        {
            // The attribute is required: bool.Parse throws when it is missing or is not True or
            // False, ignoring case.
            expander.IsExpanded = bool.Parse(reader.GetAttribute("isexpanded"));
        }

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Helpers.LayoutSerialisationExtensions {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}
