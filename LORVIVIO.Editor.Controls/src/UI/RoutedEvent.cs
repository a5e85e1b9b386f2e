namespace LORVIVIO.Editor.UI
{
    using System.Windows;

    /// <summary>
    /// Represents a routed event declaration owned by the specified element type.
    /// </summary>
    /// <typeparam name="TOwner">The type of the class to register as the event owner.</typeparam>
    public readonly struct RoutedEvent<TOwner>
        where TOwner : UIElement
    {
        internal RoutedEvent(string name, RoutingStrategy routingStrategy)
        {
            // RegisterRoutedEvent throws if the same name is registered twice for one owner type.
            // Each instance must therefore be created exactly once, usually in a static field
            // initialiser.
            Event = EventManager.RegisterRoutedEvent(name, routingStrategy, typeof(UIEventHandler<TOwner>), typeof(TOwner));
        }

        public RoutedEvent Event { get; }

        public void Add(TOwner owner, UIEventHandler<TOwner> handler)
        {
            owner.AddHandler(Event, handler);
        }

        /// <summary>
        /// The event raised is the one stored in e.RoutedEvent. The args must be built with this
        /// declaration's Event for its handlers to run.
        /// </summary>
        public void Raise(TOwner owner, UIRoutedEventArgs e)
        {
            owner.RaiseEvent(e);
        }

        public void Remove(TOwner owner, UIEventHandler<TOwner> handler)
        {
            owner.RemoveHandler(Event, handler);
        }
    }
}
