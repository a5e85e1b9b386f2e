using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides a base class for the definition of a command: how it is shown (button, toggle,
    /// combo, filter, search, dynamic menu) and the state it keeps between sessions. One
    /// definition is registered per command with <see cref="SolvitraCommandManager"/>.
    /// </summary>
    public abstract class CommandDefinition : NotifyPropertyChangedBase
    {
        #region Fields
        private bool _isEnabled = true;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the name of the category the command is listed under.
        /// </summary>
        public string CategoryName
        {
            get { return this.Command?.Category; }
        }

        /// <summary>
        /// Gets the command this definition is for.
        /// </summary>
        public abstract SolvitraRoutedCommand Command { get; }

        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public virtual string Description
        {
            get { return this.Command?.Description; }
        }

        /// <summary>
        /// Gets the icon of the command.
        /// </summary>
        public virtual BitmapSource Icon
        {
            get { return this.Command?.Icon; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the next execution of the command is to be
        /// skipped (set when a control raises the command only to show a state change).
        /// </summary>
        public bool IgnoreNextExecution { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the command's items are enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { this.SetProperty(ref _isEnabled, value, "IsEnabled"); }
        }

        /// <summary>
        /// Gets the first key gesture of the command, or null.
        /// </summary>
        public KeyGesture KeyGesture
        {
            get
            {
                InputGestureCollection gestures = this.Command?.InputGestures;
                return gestures?.OfType<KeyGesture>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets all the key gestures of the command.
        /// </summary>
        public IEnumerable<KeyGesture> KeyGestures
        {
            get
            {
                InputGestureCollection gestures = this.Command?.InputGestures;
                return gestures == null ? Enumerable.Empty<KeyGesture>() : gestures.OfType<KeyGesture>().ToList();
            }
        }

        /// <summary>
        /// Gets the name of the command.
        /// </summary>
        public string Name
        {
            get { return this.Command?.Name; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the state saved by <see cref="SerialiseState"/>.
        /// </summary>
        /// <returns>True if the state changed; otherwise false.</returns>
        public virtual bool DeserialiseState(XmlReader reader, IFormatProvider provider)
        {
            return false;
        }

        /// <summary>
        /// Writes the state of the definition as attributes of the current element.
        /// </summary>
        public virtual void SerialiseState(XmlWriter writer, IFormatProvider provider)
        {
        }
        #endregion
    } // LORVIVIO.Editor.CommandDefinition {Class}

    /// <summary>
    /// Provides a base class for definitions of commands that offer a list of items, such as
    /// combos and filters.
    /// </summary>
    public abstract class MultiCommand : CommandDefinition
    {
        #region Fields
        private ObservableCollection<IMultiCommandItem> _items = new ObservableCollection<IMultiCommandItem>();
        private IMultiCommandItem _selectedItem;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether items are selected (true) or run (false).
        /// </summary>
        public virtual bool CanItemsBeSelected
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        public ObservableCollection<IMultiCommandItem> Items
        {
            get { return _items; }
            set { this.SetProperty(ref _items, value ?? new ObservableCollection<IMultiCommandItem>(), "Items"); }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public IMultiCommandItem SelectedItem
        {
            get { return _selectedItem; }
            set { this.SetProperty(ref _selectedItem, value, "SelectedItem"); }
        }

        /// <summary>
        /// Gets how many items can be selected at a time.
        /// </summary>
        public virtual MultiCommandSelectionMode SelectionMode
        {
            get { return MultiCommandSelectionMode.Multiple; }
        }
        #endregion
    } // LORVIVIO.Editor.MultiCommand {Class}

    /// <summary>
    /// A definition for a command shown as a filter: a drop-down of items toggled on and off.
    /// </summary>
    public abstract class FilterCommand : MultiCommand
    {
        #region Properties
        public override bool CanItemsBeSelected
        {
            get { return true; }
        }
        #endregion
    } // LORVIVIO.Editor.FilterCommand {Class}

    /// <summary>
    /// A definition for a command shown as a menu whose entries are made at run time.
    /// </summary>
    public abstract class DynamicMenuCommand : CommandDefinition
    {
        #region Fields
        private readonly ObservableCollection<IDynamicMenuItem> _items = new ObservableCollection<IDynamicMenuItem>();
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the sub menu is shown even with no entries.
        /// </summary>
        public virtual bool AlwaysShowSubMenu
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the entries of the menu.
        /// </summary>
        public ObservableCollection<IDynamicMenuItem> Items
        {
            get { return _items; }
        }
        #endregion
    } // LORVIVIO.Editor.DynamicMenuCommand {Class}

    /// <summary>
    /// When implemented represents an item of a <see cref="MultiCommand"/>.
    /// </summary>
    public interface IMultiCommandItem
    {
        /// <summary>Gets the description of the item.</summary>
        string Description { get; }

        /// <summary>Gets the icon of the item, or null.</summary>
        BitmapSource Icon { get; }

        /// <summary>Gets or sets a value indicating whether the item is on.</summary>
        bool IsToggled { get; set; }

        /// <summary>Gets the key gesture that runs the item, or null.</summary>
        KeyGesture KeyGesture { get; }

        /// <summary>Gets the definition the item belongs to.</summary>
        MultiCommand ParentDefinition { get; }

        /// <summary>Gets the text of the item.</summary>
        string Text { get; }

        /// <summary>Gets the parameter the command runs with for this item.</summary>
        object GetCommandParameter();
    } // LORVIVIO.Editor.IMultiCommandItem {Interface}

    /// <summary>
    /// When implemented represents an entry of a <see cref="DynamicMenuCommand"/>.
    /// </summary>
    public interface IDynamicMenuItem
    {
        /// <summary>Gets the parameter the command runs with for this entry.</summary>
        object CommandParameter { get; }

        /// <summary>Gets the definition the entry belongs to.</summary>
        DynamicMenuCommand ParentDefinition { get; }

        /// <summary>Gets the text of the entry.</summary>
        string Text { get; }
    } // LORVIVIO.Editor.IDynamicMenuItem {Interface}

    /// <summary>
    /// When implemented represents the parameter of a multi command item that is toggled.
    /// </summary>
    public interface IMultiCommandParameter
    {
        /// <summary>Gets or sets a value indicating whether the item is on.</summary>
        bool IsToggled { get; set; }
    } // LORVIVIO.Editor.IMultiCommandParameter {Interface}

    /// <summary>
    /// The parameter a multi command runs with: the value of the item chosen and whether it is
    /// on.
    /// </summary>
    /// <typeparam name="T">The type of the item values.</typeparam>
    public class MultiCommandParameter<T> : IMultiCommandParameter
    {
        #region Constructors
        /// <summary>
        /// Initialises a new parameter for the specified item value.
        /// </summary>
        public MultiCommandParameter(T itemParameter)
        {
            this.ItemParameter = itemParameter;
        }
        #endregion

        #region Properties
        /// <summary>Gets or sets a value indicating whether the item is on.</summary>
        public bool IsToggled { get; set; }

        /// <summary>Gets the value of the item chosen.</summary>
        public T ItemParameter { get; }
        #endregion
    } // LORVIVIO.Editor.MultiCommandParameter{T} {Class}

    /// <summary>
    /// Defines how many items of a multi command can be selected at a time.
    /// </summary>
    public enum MultiCommandSelectionMode
    {
        /// <summary>One item.</summary>
        Single,

        /// <summary>Any number of items.</summary>
        Multiple,
    } // LORVIVIO.Editor.MultiCommandSelectionMode {Enum}

    /// <summary>
    /// Defines how a command instance is drawn.
    /// </summary>
    public enum CommandItemDisplayStyle
    {
        /// <summary>Image in toolbars, image and text in menus.</summary>
        Default,

        /// <summary>Text only.</summary>
        TextOnly,

        /// <summary>Image and text.</summary>
        ImageAndText,
    } // LORVIVIO.Editor.CommandItemDisplayStyle {Enum}

    /// <summary>
    /// Defines the kinds of control a command bar item is shown as.
    /// </summary>
    public enum CommandItemDisplayType
    {
        Separator,
        Button,
        Toggle,
        Combo,
        FilterCombo,
        Search,
        DynamicMenu,
        Menu,
        ToolBar,
    } // LORVIVIO.Editor.CommandItemDisplayType {Enum}

    /// <summary>
    /// Defines the fields of a command bar item the user can change; each is saved under the
    /// XML attribute its <see cref="XmlAttributeNameAttribute"/> names.
    /// </summary>
    public enum ModificationField
    {
        [XmlAttributeName("areMultiItemsShown")]
        AreMultiItemsShown,

        [XmlAttributeName("displayStyle")]
        DisplayStyle,

        [XmlAttributeName("eachItemStartsGroup")]
        EachItemStartsGroup,

        [XmlAttributeName("priority")]
        Priority,

        [XmlAttributeName("showFilterCount")]
        ShowFilterCount,

        [XmlAttributeName("startsGroup")]
        StartsGroup,

        [XmlAttributeName("text")]
        Text,

        [XmlAttributeName("visibility")]
        Visibility,

        [XmlAttributeName("width")]
        Width,
    } // LORVIVIO.Editor.ModificationField {Enum}

    /// <summary>
    /// Names the XML attribute an enum field is written to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class XmlAttributeNameAttribute : Attribute
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="XmlAttributeNameAttribute"/> class.
        /// </summary>
        public XmlAttributeNameAttribute(string xmlAttributeName)
        {
            this.XmlAttributeName = xmlAttributeName;
        }

        /// <summary>Gets the name of the XML attribute.</summary>
        public string XmlAttributeName { get; }
    } // LORVIVIO.Editor.XmlAttributeNameAttribute {Class}

    /// <summary>
    /// Compares key gestures by key and modifiers.
    /// </summary>
    internal sealed class KeyGestureComparer : IEqualityComparer<KeyGesture>
    {
        public bool Equals(KeyGesture x, KeyGesture y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.Key == y.Key && x.Modifiers == y.Modifiers;
        }

        public int GetHashCode(KeyGesture obj)
        {
            return obj == null ? 0 : ((int)obj.Key << 4) ^ (int)obj.Modifiers;
        }
    } // LORVIVIO.Editor.KeyGestureComparer {Class}
} // LORVIVIO.Editor {Namespace}
