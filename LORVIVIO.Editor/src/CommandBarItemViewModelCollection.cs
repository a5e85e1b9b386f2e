using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using LORVIVIO.Editor.View;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// The view models of the children of one menu or toolbar, in priority order, with a
    /// separator view model before each child that starts a group. The collection is sealed
    /// (read-only) except while <see cref="CommandBarItemViewModel"/> updates it.
    /// </summary>
    public sealed class CommandBarItemViewModelCollection : ObservableCollection<CommandBarItemViewModel>
    {
        #region Fields
        private readonly Guid _id;
        private bool _isSealed;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new collection holding the children of the specified item.
        /// </summary>
        internal CommandBarItemViewModelCollection(Guid id)
        {
            _id = id;
            this.ResetItems(true, false);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the id of the menu or toolbar whose children this collection holds.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Inserts a separator at the specified index.
        /// </summary>
        internal void AddSeparator(int index)
        {
            this.Insert(index, new CommandBarItemViewModel((CommandBarItem)null));
        }

        /// <summary>
        /// Gets the index just after the view model of the specified item (and so after any
        /// separator that follows it).
        /// </summary>
        internal int GetIndexAfter(CommandBarItem item)
        {
            int index = this.IndexOf(item);
            return index == -1 ? this.Count : index + 1;
        }

        /// <summary>
        /// Gets the index of the view model of the specified item.
        /// </summary>
        internal int IndexOf(CommandBarItem item)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i] != null && ReferenceEquals(this[i].CommandBarItem, item))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Inserts a view model for the item at the specified index, with a separator before it
        /// when it starts a group.
        /// </summary>
        internal void Insert(int index, CommandBarItem item)
        {
            this.Insert(index, new CommandBarItemViewModel(item));
            if (item.StartsGroup && index > 0)
            {
                this.AddSeparator(index);
            }
        }

        /// <summary>
        /// Removes the view model of the item, and the separator before it when it started a
        /// group.
        /// </summary>
        internal void Remove(CommandBarItem item)
        {
            int index = this.IndexOf(item);
            if (index == -1)
            {
                return;
            }

            this.RemoveAt(index);
            if (index > 0 && this[index - 1].CommandBarItem == null)
            {
                this.RemoveAt(index - 1);
            }
        }

        /// <summary>
        /// Removes the separator at the specified index.
        /// </summary>
        internal void RemoveSeparator(int index)
        {
            if (index >= 0 && index < this.Count && this[index].CommandBarItem == null)
            {
                this.RemoveAt(index);
            }
        }

        /// <summary>
        /// Rebuilds the view models from the items registered under <see cref="Id"/>.
        /// </summary>
        /// <param name="includeSeparators">Whether separators are added for items starting a group.</param>
        /// <param name="notify">Whether a reset is reported to listeners.</param>
        internal void ResetItems(bool includeSeparators, bool notify)
        {
            this.CheckReentrancy();
            this.CheckSealed();
            this.Items.Clear();
            foreach (CommandBarItem item in SolvitraCommandManager.GetCommands(_id).ToList())
            {
                if (includeSeparators && item.StartsGroup && this.Items.Count > 0)
                {
                    this.Items.Add(new CommandBarItemViewModel((CommandBarItem)null));
                }

                this.Items.Add(new CommandBarItemViewModel(item));
            }

            if (notify)
            {
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
                this.OnCollectionChanged(
                    new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                        System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Makes the collection read-only.
        /// </summary>
        internal void Seal()
        {
            _isSealed = true;
        }

        /// <summary>
        /// Makes the collection writable.
        /// </summary>
        internal void Unseal()
        {
            _isSealed = false;
        }

        protected override void ClearItems()
        {
            this.CheckSealed();
            base.ClearItems();
        }

        protected override void InsertItem(int index, CommandBarItemViewModel item)
        {
            this.CheckSealed();
            base.InsertItem(index, item);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            this.CheckSealed();
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(int index)
        {
            this.CheckSealed();
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, CommandBarItemViewModel item)
        {
            this.CheckSealed();
            base.SetItem(index, item);
        }

        private void CheckSealed()
        {
            if (_isSealed)
            {
                throw new NotSupportedException("The command bar item collection is read-only.");
            }
        }
        #endregion
    } // LORVIVIO.Editor.CommandBarItemViewModelCollection {Class}

    /// <summary>
    /// The view models of the items of a multi command, shown in its combo box.
    /// </summary>
    public sealed class ComboItemsCollection : CollectionConverter<IMultiCommandItem, MultiCommandItemViewModel>
    {
        #region Fields
        private CommandBarItemViewModel _owner;
        #endregion

        #region Constructors
        internal ComboItemsCollection(ObservableCollection<IMultiCommandItem> items, CommandBarItemViewModel owner)
            : base(items, null)
        {
            _owner = owner;
        }
        #endregion

        #region Methods
        protected override MultiCommandItemViewModel ConvertItem(IMultiCommandItem item)
        {
            return new MultiCommandItemViewModel(item);
        }
        #endregion
    } // LORVIVIO.Editor.ComboItemsCollection {Class}

    /// <summary>
    /// The view model of one item of a multi command.
    /// </summary>
    public sealed class MultiCommandItemViewModel : NotifyPropertyChangedBase, IMultiCommandItem
    {
        #region Fields
        private readonly IMultiCommandItem _model;
        #endregion

        #region Constructors
        internal MultiCommandItemViewModel(IMultiCommandItem model)
        {
            _model = model;
        }
        #endregion

        #region Properties
        public string Description
        {
            get { return _model.Description; }
        }

        public BitmapSource Icon
        {
            get { return _model.Icon; }
        }

        public bool IsToggled
        {
            get
            {
                return _model.IsToggled;
            }

            set
            {
                if (_model.IsToggled != value)
                {
                    _model.IsToggled = value;
                    this.NotifyPropertyChanged("IsToggled");
                }
            }
        }

        public KeyGesture KeyGesture
        {
            get { return _model.KeyGesture; }
        }

        /// <summary>
        /// Gets the item this view model shows.
        /// </summary>
        public IMultiCommandItem Model
        {
            get { return _model; }
        }

        public MultiCommand ParentDefinition
        {
            get { return _model.ParentDefinition; }
        }

        public string Text
        {
            get { return _model.Text; }
        }
        #endregion

        #region Methods
        public object GetCommandParameter()
        {
            return _model.GetCommandParameter();
        }
        #endregion
    } // LORVIVIO.Editor.MultiCommandItemViewModel {Class}
} // LORVIVIO.Editor {Namespace}
