// Stand-in for PresentationControls' CheckBoxComboBox, CheckBoxComboBoxItem, CheckBoxComboBoxItemList and
// CheckBoxProperties: a combo box whose items each carry a check state. Choosing an item in the drop-down toggles it;
// the box's text lists the checked items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PresentationControls
{
    /// <summary>
    /// Look of the item check boxes.
    /// </summary>
    public class CheckBoxProperties
    {
        public System.Drawing.ContentAlignment CheckAlign { get; set; } = System.Drawing.ContentAlignment.MiddleLeft;
    }

    /// <summary>
    /// The check box of one combo box item.
    /// </summary>
    public class CheckBoxComboBoxItem : CheckBox
    {
        /// <summary>
        /// The combo box item this check box stands for.
        /// </summary>
        public object ComboBoxItem { get; private set; }

        public CheckBoxComboBoxItem(CheckBoxComboBox owner, object comboBoxItem)
        {
            this.ComboBoxItem = comboBoxItem;
            this.Text = Convert.ToString(comboBoxItem);
            this.CheckedChanged += (sender, e) => owner.OnCheckBoxCheckedChanged(this, e);
        }
    }

    /// <summary>
    /// The check boxes of a combo box's items, in item order, also found by item text.
    /// </summary>
    public class CheckBoxComboBoxItemList : List<CheckBoxComboBoxItem>
    {
        public CheckBoxComboBoxItem this[string text]
        {
            get { return this.First(item => item.Text == text); }
        }
    }

    /// <summary>
    /// Combo box whose items carry check boxes.
    /// </summary>
    public class CheckBoxComboBox : ComboBox
    {
        private readonly CheckBoxComboBoxItemList m_checkBoxItems = new CheckBoxComboBoxItemList();

        /// <summary>
        /// Raised when an item's check state changes; the sender is the item's check box.
        /// </summary>
        public event EventHandler CheckBoxCheckedChanged;

        public CheckBoxProperties CheckBoxProperties { get; set; } = new CheckBoxProperties();

        /// <summary>
        /// The check box of every item in <see cref="ComboBox.Items"/>, kept in step with it.
        /// </summary>
        public CheckBoxComboBoxItemList CheckBoxItems
        {
            get
            {
                List<CheckBoxComboBoxItem> known = new List<CheckBoxComboBoxItem>(m_checkBoxItems);
                m_checkBoxItems.Clear();
                foreach (object item in this.Items)
                {
                    CheckBoxComboBoxItem checkBox = known.FirstOrDefault(cb => Equals(cb.ComboBoxItem, item));
                    if (checkBox != null)
                        known.Remove(checkBox);
                    m_checkBoxItems.Add(checkBox ?? new CheckBoxComboBoxItem(this, item));
                }
                return m_checkBoxItems;
            }
        }

        public CheckBoxComboBox()
        {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// Choosing an item toggles its check box.
        /// </summary>
        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            if (this.SelectedIndex >= 0)
            {
                CheckBoxComboBoxItem checkBox = this.CheckBoxItems[this.SelectedIndex];
                checkBox.Checked = !checkBox.Checked;
            }
        }

        internal void OnCheckBoxCheckedChanged(CheckBoxComboBoxItem sender, EventArgs e)
        {
            this.CheckBoxCheckedChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// The checked items' texts, comma separated.
        /// </summary>
        public string CheckedText
        {
            get { return String.Join(", ", this.CheckBoxItems.Where(cb => cb.Checked).Select(cb => cb.Text)); }
        }
    }
}
