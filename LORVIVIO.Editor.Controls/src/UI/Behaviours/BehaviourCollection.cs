using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// Defines a collection of <see cref="LORVIVIO.Editor.UI.Behaviours.Behaviour"/> objects that
    /// are treated as one.
    /// </summary>
    public class BehaviourCollection : FreezableCollection<Behaviour>
    {
        /// <summary>
        /// Remembers the members the collection had; Reset carries no old items, so this is the
        /// only record of what must be detached.
        /// </summary>
        private readonly List<Behaviour> _snapshot;
        private WeakReference<FrameworkElement> _weakTarget;

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.BehaviourCollection"/> class.
        /// </summary>
        public BehaviourCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
            _snapshot = new List<Behaviour>();
        }

        /// <summary>
        /// Gets a value indicating whether the behaviours in this collection have
        /// been attached.
        /// </summary>
        public bool IsAttached { get; private set; }

        /// <summary>
        /// Attaches all the behaviours in this collection to the specified target element.
        /// </summary>
        /// <param name="target">
        /// The <see cref="System.Windows.UIElement"/> object that the behaviours will be
        /// attached to.
        /// </param>
        public void Attach(FrameworkElement target)
        {
            FrameworkElement old = GetTarget();
            if (target != old)
            {
                if (old != null)
                {
                    throw new InvalidOperationException();
                }

                // Set even for a null target, which makes Behaviours reject reusing this
                // collection.
                IsAttached = true;
                WritePreamble();
                _weakTarget = new WeakReference<FrameworkElement>(target);
                WritePostscript();
                AttachAllBehaviours(target);
            }
        }

        /// <summary>
        /// Detaches the behaviour from its target object.
        /// </summary>
        public void Detach()
        {
            FrameworkElement target = GetTarget();
            if (target != null)
            {
                IsAttached = false;
                WritePreamble();
                _weakTarget = null;
                WritePostscript();
                // Behaviours leave their element, but the snapshot and the members stay.
                DetachAllBehaviours();
            }
        }

        /// <summary>
        /// When implemented in a derived class, creates a new instance of the
        /// <see cref="System.Windows.Freezable"/> class.
        /// </summary>
        /// <returns>
        /// The new instance.
        /// </returns>
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviourCollection();
        }

        /// <summary>
        /// Attaches all the behaviours in this collection to the specified target element.
        /// </summary>
        /// <param name="target">
        /// The <see cref="System.Windows.UIElement"/> object that the behaviours will be
        /// attached to.
        /// </param>
        private void AttachAllBehaviours(FrameworkElement target)
        {
            foreach (Behaviour behaviour in this)
            {
                behaviour.Attach(target);
            }
        }

        /// <summary>
        /// Detaches all the behaviours in this collection from their target element.
        /// </summary>
        private void DetachAllBehaviours()
        {
            foreach (Behaviour behaviour in this)
            {
                behaviour.Detach();
            }
        }

        /// <summary>
        /// Gets the target object the the behaviour have been attached to.
        /// </summary>
        /// <returns>
        /// The <see cref="System.Windows.UIElement"/> that the behaviour has been attached
        /// to.
        /// </returns>
        private FrameworkElement GetTarget()
        {
            ReadPreamble();
            if (_weakTarget == null)
            {
                return null;
            }

            FrameworkElement output;
            _weakTarget.TryGetTarget(out output);
            return output;
        }

        /// <summary>
        /// Called when a new <see cref="LORVIVIO.Editor.UI.Behaviours.Behaviour"/> object has
        /// been added to the collection.
        /// </summary>
        /// <param name="behaviour">
        /// The newly added behaviour.
        /// </param>
        /// <param name="target">
        /// The object that the behaviour is attached to.
        /// </param>
        private void OnBehaviourAdded(Behaviour behaviour, FrameworkElement target)
        {
            // Throws before anything changes when the same instance is added twice.
            VerifyBehaviourIsUnique(behaviour);
            _snapshot.Add(behaviour);
            // Attach with a null target is allowed and only records the member; the behaviour
            // attaches on a later Attach of the collection.
            behaviour.Attach(target);
        }

        /// <summary>
        /// Called when a <see cref="LORVIVIO.Editor.UI.Behaviours.Behaviour"/> object has
        /// been removed from the collection.
        /// </summary>
        /// <param name="behaviour">
        /// The removed behaviour.
        /// </param>
        private void OnBehaviourRemoved(Behaviour behaviour)
        {
            _snapshot.Remove(behaviour);
            behaviour.Detach();
        }

        /// <summary>
        /// Called when this collection has changed in some way.
        /// </summary>
        /// <param name="sender">
        /// The object that has sent this event.
        /// </param>
        /// <param name="e">
        /// The arguments for the event.
        /// </param>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Members added while the collection is attached are attached at once to its current
            // target.
            FrameworkElement old = GetTarget();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnItemsAddedToCollection(e.NewItems, old);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnItemsRemovedFromCollection(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    OnCollectionReset(old);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    OnItemsRemovedFromCollection(e.OldItems);
                    OnItemsAddedToCollection(e.NewItems, old);
                    break;
            }
        }

        /// <summary>
        /// Called when the this items collection has been reset.
        /// </summary>
        /// <param name="target">
        /// The object that the new items in the collection have been attached to.
        /// </param>
        private void OnCollectionReset(FrameworkElement target)
        {
            // Every previous member is detached first, then every current member is added and
            // attached again.
            foreach (Behaviour item in _snapshot.ToArray())
            {
                OnBehaviourRemoved(item);
            }

            _snapshot.Clear();
            // Capacity is sized to the current count so rebuilding the snapshot does not grow it
            // step by step.
            _snapshot.Capacity = Count;
            foreach (Behaviour item in this)
            {
                OnBehaviourAdded(item, target);
            }
        }

        /// <summary>
        /// Called when one or more items have been added to this collection.
        /// </summary>
        /// <param name="items">
        /// The newly added items.
        /// </param>
        /// <param name="target">
        /// The object that the new items in the collection have been attached to.
        /// </param>
        private void OnItemsAddedToCollection(IList items, FrameworkElement target)
        {
            foreach (Behaviour behaviour in items)
            {
                OnBehaviourAdded(behaviour, target);
            }
        }

        /// <summary>
        /// Called when one or more items have been removed from this collection.
        /// </summary>
        /// <param name="items">
        /// The newly added items.
        /// </param>
        private void OnItemsRemovedFromCollection(IList items)
        {
            foreach (Behaviour behaviour in items)
            {
                OnBehaviourRemoved(behaviour);
            }
        }

        /// <summary>
        /// Verifies that the specified behaviour hasn't been added twice to this collection.
        /// </summary>
        /// <param name="behaviour">
        /// The behaviour object to verify.
        /// </param>
        private void VerifyBehaviourIsUnique(Behaviour behaviour)
        {
            if (_snapshot.Contains(behaviour))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
