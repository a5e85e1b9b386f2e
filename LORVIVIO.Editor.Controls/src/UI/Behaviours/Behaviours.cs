using System;
using System.Windows;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// Represents a attached dependency property for adding a
    /// <see cref="LORVIVIO.Editor.UI.Behaviours.BehaviourCollection"/> to a
    /// targeted component.
    /// </summary>
    public class Behaviours
    {
        /// <summary>
        /// Identifies the Collection attached dependency property.
        /// </summary>
        public static readonly DependencyProperty CollectionProperty;

        private static readonly
            DependencyProperty<Behaviours, BehaviourCollection> _collection;

        /// <summary>
        /// Initialises the static properties and field of the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.Behaviours"/> class.
        /// </summary>
        static Behaviours()
        {
            // Registered under the name CollectionProxy while exposed as Collection; GetCollection
            // creates a collection on first read, so markup can add to it directly.
            _collection.Initialise("CollectionProxy", OnCollectionChanged, PropertyOptions.Attached);
            CollectionProperty = _collection.Property;
        }

        /// <summary>
        /// Gets the <see cref="LORVIVIO.Editor.UI.Behaviours.BehaviourCollection"/>
        /// that represents the specified object.
        /// </summary>
        /// <param name="element">
        /// The object that this attached property belongs to.
        /// </param>
        /// <returns>
        /// The <see cref="LORVIVIO.Editor.UI.Behaviours.BehaviourCollection"/> that
        /// represents the specified object.
        /// </returns>
        public static BehaviourCollection GetCollection(FrameworkElement element)
        {
            BehaviourCollection collection = _collection.GetValue(element);
            if (collection == null)
            {
                collection = new BehaviourCollection();
                _collection.SetValue(element, collection);
            }

            return collection;
        }

        private static void OnCollectionChanged(
            DependencyObject source,
            BehaviourCollection oldCollection,
            BehaviourCollection newCollection)
        {
            if (oldCollection != newCollection)
            {
                // Replacing the collection detaches every behaviour of the old one from this
                // element.
                oldCollection?.Detach();
                if (newCollection != null)
                {
                    FrameworkElement target = source as FrameworkElement;
                    // A collection already attached to some element cannot be shared; each element
                    // needs its own instance.
                    if (target == null || newCollection.IsAttached)
                    {
                        throw new InvalidOperationException();
                    }

                    newCollection.Attach(target);
                }
            }
        }
    }
}
