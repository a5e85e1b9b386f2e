/*
 * A WPF list box of colour palette items that remembers a requested colour even when no matching
 * item container exists yet. SelectColour stores the colour and selects a matching container that
 * is already generated. PrepareContainerForItemOverride then selects a matching container
 * generated later, as long as nothing is selected. DeselectAll clears both the stored colour and
 * the selection.
 */
using LORVIVIO.Editor.UI.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    public class RsColourListBox : ListBox
    {
        static RsColourListBox()
        {
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsColourListBox>(FrameworkElement.DefaultStyleKeyProperty);
        }

        public RsColourListBox()
        {
        }

        public void DeselectAll()
        {
            _selectedColour = null;
            this.SelectedItem = null;
        }

        public bool IsColourSelected(Color colour)
        {
            // Returns false when nothing is selected or the selection is not a palette item.
            RsColourPaletteItem item = (this.SelectedItem as RsColourPaletteItem);
            if (item != null)
                return item.Colour.Equals(colour);

            return false;
        }

        public void SelectColour(Color colour)
        {
            // The colour is stored before the lookup so that a container generated later can still
            // pick up the selection.
            _selectedColour = colour;
            RsColourPaletteItem item = this.FindItemByColour(colour);
            // With no match the selection is cleared, but the stored colour is kept for containers
            // generated later.
            if (item == null)
                this.SelectedItem = null;
            else if (!item.IsSelected)
                this.SelectedItem = item;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RsColourPaletteItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is RsColourPaletteItem);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // This runs only while nothing is selected, so once one matching container is
            // selected, later matches are left unselected.
            if (_selectedColour.HasValue && this.SelectedItem == null)
            {
                RsColourPaletteItem newItem = element as RsColourPaletteItem;
                if (newItem != null)
                {
                    if (newItem.Colour.Equals(_selectedColour.Value))
                        newItem.IsSelected = true;
                }
            }
        }

        private RsColourPaletteItem FindItemByColour(Color colour)
        {
            ItemContainerGenerator generator = this.ItemContainerGenerator;

            int itemCount = this.Items.Count;
            for (int i = 0; i < itemCount; i++)
            {
                // ContainerFromIndex returns null for items whose containers have not been
                // generated, so those items are skipped here.
                RsColourPaletteItem item = (generator.ContainerFromIndex(i) as RsColourPaletteItem);
                if ((item != null) && item.Colour.Equals(colour))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// This is null after DeselectAll; otherwise it holds the last colour passed to
        /// SelectColour.
        /// </summary>
        private Color? _selectedColour;
    }
} // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
