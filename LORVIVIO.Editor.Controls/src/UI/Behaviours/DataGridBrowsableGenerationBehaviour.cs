/*
 * Stops a DataGrid from auto-generating columns for properties that are not browsable. While
 * attached, it handles AutoGeneratingColumn and cancels any column whose property is marked
 * [Browsable(false)]. Mode decides what happens to properties with no Browsable attribute.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Behaviours
{
    public class DataGridBrowsableGenerationBehaviour : Behaviour<DataGrid>
    {
        public DataGridBrowsableGenerationBehaviour()
        {
        }

        /// <summary>
        /// Subtractive keeps unmarked properties and hides only those marked false. Additive shows
        /// only properties marked [Browsable(true)].
        /// </summary>
        public enum BrowsableMode
        {
            Subtractive,
            Additive
        }

        public BrowsableMode Mode { get; set; }

        protected override void CleanupOverride(DataGrid datagrid)
        {
            datagrid.AutoGeneratingColumn -= OnAutoGeneratingColumn;
        }

        protected override void InitialiseOverride(DataGrid datagrid)
        {
            datagrid.AutoGeneratingColumn += OnAutoGeneratingColumn;
        }

        private bool IsBrowsable(DataGridAutoGeneratingColumnEventArgs e)
        {
            // Any descriptor that is not a PropertyDescriptor skips the attribute scan and falls
            // to the Mode default.
            PropertyDescriptor propertyDescriptor = e.PropertyDescriptor as PropertyDescriptor;
            if (propertyDescriptor != null)
            {
                // The first BrowsableAttribute found decides the result, whatever the Mode, so
                // [Browsable(false)] hides the column in both modes.
                foreach (Attribute attribute in propertyDescriptor.Attributes)
                {
                    BrowsableAttribute browsable = attribute as BrowsableAttribute;
                    if (browsable != null)
                    {
                        return browsable.Browsable;
                    }
                }
            }

            return Mode == BrowsableMode.Subtractive;
        }

        private void OnAutoGeneratingColumn(
            object sender, System.Windows.Controls.DataGridAutoGeneratingColumnEventArgs e)
        {
            // A column already cancelled by an earlier handler stays cancelled; this handler never
            // re-enables it.
            if (e.Cancel)
            {
                return;
            }

            e.Cancel = !IsBrowsable(e);
        }
    }
}
