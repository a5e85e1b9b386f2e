using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace LORVIVIO.Editor.Collections
{
	/// <summary>
	/// Represents a last-in, first-out collection of objects. Raises property and collection change notifications
	/// when necessary.
	/// </summary>
	public class ObservableStack<T> : Stack<T>, INotifyPropertyChanged, INotifyPropertyChanging, INotifyCollectionChanged,
		INotifyCollectionChanging
	{
		#region Event Declarations
		/// <summary>
		/// Occurs when an item is added or removed from the stack.
		/// </summary>
		event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
		{
			// The explicit interface events forward to the class events, so subscribing through
			// the interface or directly adds to one shared invocation list.
			add { CollectionChanged += value; }
			remove { CollectionChanged -= value; }
		}

		/// <summary>
		/// Occurs when an item is added or removed from the stack.
		/// </summary>
		public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Occurs when an item is about to be added to or removed from the stack, or when the stack is about
		/// to be cleared of items.
		/// </summary>
		event NotifyCollectionChangingEventHandler INotifyCollectionChanging.CollectionChanging
		{
			add { CollectionChanging += value; }
			remove { CollectionChanging -= value; }
		}

		/// <summary>
		/// Occurs when an item is about to be added to or removed from the stack, or when the stack is about
		/// to be cleared of items.
		/// </summary>
		public virtual event NotifyCollectionChangingEventHandler CollectionChanging;

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
		{
			// PropertyChanged is protected, so outside code can subscribe only through
			// INotifyPropertyChanged.
			add { PropertyChanged += value; }
			remove { PropertyChanged -= value; }
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		protected virtual event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Occurs when a property value is changing.
		/// </summary>
		event PropertyChangingEventHandler INotifyPropertyChanging.PropertyChanging
		{
			add { PropertyChanging += value; }
			remove { PropertyChanging -= value; }
		}

		/// <summary>
		/// Occurs when a property value is changing.
		/// </summary>
		protected virtual event PropertyChangingEventHandler PropertyChanging;
		#endregion

		#region Methods
		/// <summary>
		/// Removes and returns the object at the top of the stack.
		/// </summary>
		/// <returns>
		/// The object removed from the top of the stack.
		/// </returns>
		public new T Pop()
		{
			// Peek throws on an empty stack before any event fires, so a failed Pop raises no
			// notifications. It also hands listeners the item that base.Pop is about to remove.
			this.OnEntryBeingRemoved(this.Peek());
			T item = base.Pop();
			this.OnEntryRemoved(item);
			return item;
		}

		/// <summary>
		/// Inserts an object at the top of the stack.
		/// </summary>
		public new void Push(T item)
		{
			// The changing events fire before base.Push, so handlers still see the old Count. The
			// changed events fire after it, so they see the new Count.
			this.OnEntryBeingAdded(item);
			base.Push(item);
			this.OnEntryAdded(item);
		}

		/// <summary>
		/// Removes all objects from the stack.
		/// </summary>
		public new void Clear()
		{
			this.OnStackBeingCleared();
			base.Clear();
			this.OnStackCleared();
		}

		/// <summary>
		/// Fires the required notification so that any interested parties are aware of the fact an item is to be
		/// added to the stack.
		/// </summary>
		private void OnEntryBeingAdded(T item)
		{
			// Each step raises the property event before the matching collection event. Pop and
			// Clear keep the same order.
			this.FirePropertyChangingNotifications();
			this.FireEntryBeingAddedNotifications(item);
		}

		/// <summary>
		/// Fires the required notification so that any interested parties are aware of the fact an item has been
		/// added to the stack.
		/// </summary>
		private void OnEntryAdded(T item)
		{
			this.FirePropertyChangedNotifications();
			this.FireEntryAddedNotifications(item);
		}

		/// <summary>
		/// Fires the required notification so that any interested parties are aware of the fact an item is to be
		/// removed from the stack.
		/// </summary>
		private void OnEntryBeingRemoved(T item)
		{
			this.FirePropertyChangingNotifications();
			this.FireEntryBeingRemovedNotifications(item);
		}

		/// <summary>
		/// Fires the required notification so that any interested parties are aware of the fact an item has been
		/// removed from the stack.
		/// </summary>
		private void OnEntryRemoved(T item)
		{
			this.FirePropertyChangedNotifications();
			this.FireEntryRemovedNotifications(item);
		}

		/// <summary>
		/// Fires the required notification so that any interested parties are aware of the fact the entire stack
		/// is to be cleared.
		/// </summary>
		private void OnStackBeingCleared()
		{
			// The items are copied before base.Clear runs, because they can no longer be
			// enumerated afterwards. Stack enumeration runs from the top down, so the list is in
			// pop order. An empty stack gives an empty list, and both the clearing and cleared
			// notifications still fire.
			List<object> beingClearedItems = new List<object>();
			foreach (object item in this)
			{
				beingClearedItems.Add(item);
			}

			this.FirePropertyChangingNotifications();
			this.FireBeingClearedNotifications(beingClearedItems);
		}

		/// <summary>
		/// Fires the required notification so that any interested parties are aware of the fact the entire stack
		/// has been cleared.
		/// </summary>
		private void OnStackCleared()
		{
			this.FirePropertyChangedNotifications();
			this.FireClearedNorifications();
		}

		/// <summary>
		/// Raises the System.ComponentModel.INotifyPropertyChanged.PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">
		/// The name of the property that has changed.
		/// </param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local means a handler detached after the null check cannot
			// make the call throw.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Raises the System.ComponentModel.INotifyPropertyChanging.PropertyChanging event.
		/// </summary>
		/// <param name="propertyName">
		/// The name of the property that is changing.
		/// </param>
		protected virtual void OnPropertyChanging(string propertyName)
		{
			PropertyChangingEventHandler handler = this.PropertyChanging;
			if (handler != null)
			{
				handler(this, new PropertyChangingEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Fires the System.ComponentModel.INotifyPropertyChanged.PropertyChanged event for the Count property.
		/// </summary>
		private void FirePropertyChangedNotifications()
		{
			// The string must match the Count property name, or bindings on Count will not
			// refresh.
			this.OnPropertyChanged("Count");
		}

		/// <summary>
		/// Fires the System.ComponentModel.INotifyPropertyChanging.PropertyChanging event for the Count property.
		/// </summary>
		private void FirePropertyChangingNotifications()
		{
			this.OnPropertyChanging("Count");
		}

		/// <summary>
		/// Raises the ObservableStack.CollectionChanged event.
		/// </summary>
		/// <param name="args">
		/// The event data to report to the changed event handler.
		/// </param>
		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			// Handlers run synchronously on the thread that changed the stack, and the stack has
			// already been updated.
			NotifyCollectionChangedEventHandler handler = this.CollectionChanged;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		/// <summary>
		/// Raises the ObservableStack.CollectionChanging event.
		/// </summary>
		protected virtual void OnCollectionChanging(NotifyCollectionChangingEventArgs args)
		{
			// Handlers run before the stack is modified. An exception thrown here stops the Push,
			// Pop or Clear from happening.
			NotifyCollectionChangingEventHandler handler = this.CollectionChanging;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		/// <summary>
		/// Fires the ObservableStack.CollectionChanging event to tell any listeners than an item is going to
		/// be added to the collection.
		/// </summary>
		private void FireEntryBeingAddedNotifications(T item)
		{
			this.OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Add, item));
		}

		/// <summary>
		/// Fires the ObservableStack.CollectionChanged event to tell any listeners than an item has been
		/// added to the collection.
		/// </summary>
		private void FireEntryAddedNotifications(T item)
		{
			NotifyCollectionChangedEventArgs args =
				new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item);
			this.OnCollectionChanged(args);
		}

		/// <summary>
		/// Fires the ObservableStack.CollectionChanging event to tell any listeners than an item is going to
		/// be removed from the collection.
		/// </summary>
		private void FireEntryBeingRemovedNotifications(T item)
		{
			this.OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Remove, item));
		}

		/// <summary>
		/// Fires the ObservableStack.CollectionChanged event to tell any listeners than an item has been
		/// removed from the collection.
		/// </summary>
		private void FireEntryRemovedNotifications(T item)
		{
			NotifyCollectionChangedEventArgs args =
				new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item);
			this.OnCollectionChanged(args);
		}

		/// <summary>
		/// Fires the ObservableStack.CollectionChanging event to tell any listeners than the items are going
		/// to be cleared from the collection.
		/// </summary>
		private void FireBeingClearedNotifications(List<object> items)
		{
			this.OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Reset, (IList<object>)items));
		}

		/// <summary>
		/// Fires the ObservableStack.CollectionChanged event to tell any listeners than the entire collection
		/// has been cleared.
		/// </summary>
		private void FireClearedNorifications()
		{
			// A Reset carries no items, so a listener that needs the removed entries has to take
			// them from the earlier CollectionChanging event.
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
		#endregion
	} // LORVIVIO.Editor.Collections.ObservableStack {T}
}
