/*
 * Displays each cell of a DataGrid column through a DataTemplate found by TemplateName. The
 * column's binding path is rebuilt against the row's data item, and the result is shown in a
 * ContentControl. Editing cells get the same element as display cells.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace LORVIVIO.MaxUtils
{
    public class CustomBoundColumn : DataGridBoundColumn
    {
        public string TemplateName { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, Object dataItem)
        {
            // The cast assumes the column's Binding is a plain Binding. Only its path is reused;
            // the source is replaced by the row item.
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding(((System.Windows.Data.Binding)this.Binding).Path.Path);
            binding.Source = dataItem;

            ContentControl c = new ContentControl();
            // FindResource searches upward from the cell and throws if TemplateName matches no
            // resource.
            c.ContentTemplate = (DataTemplate)cell.FindResource(TemplateName);
            c.SetBinding(ContentControl.ContentProperty, binding);
            return c;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, Object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}
