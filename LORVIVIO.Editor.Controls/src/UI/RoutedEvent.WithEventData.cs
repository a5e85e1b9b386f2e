namespace LORVIVIO.Editor.UI
{
    using System.Windows;

    /// <summary>
    /// Represents a routed event declaration owned by the specified element type with typed event data.
    /// </summary>
    /// <typeparam name="TOwner">The type of the class to register as the event owner.</typeparam>
    /// <typeparam name="T">The type of the event data.</typeparam>
    public readonly struct RoutedEvent<TOwner, T>
        where TOwner : UIElement
        where T : UIRoutedEventArgs
    {
        /// <summary>
        /// Set only through the constructor; the flag is kept alongside the registration.
        /// </summary>
        private readonly bool _deprecated;

        internal RoutedEvent(string name, RoutingStrategy routingStrategy, bool deprecated)
        {
            _deprecated = deprecated;
            // Each name can be registered only once per owner type, so every declaration must be
            // initialised a single time.
            Event = EventManager.RegisterRoutedEvent(name, routingStrategy, typeof(UIEventHandler<TOwner, T>), typeof(TOwner));
        }

        public RoutedEvent Event { get; }

        public void Add(TOwner owner, UIEventHandler<TOwner, T> handler)
        {
            owner.AddHandler(Event, handler);
        }

        public void Raise(TOwner owner, T e)
        {
            // The event routed is e.RoutedEvent, not Event, so e must be constructed with this
            // declaration's Event.
            owner.RaiseEvent(e);
        }

        public void Remove(TOwner owner, UIEventHandler<TOwner, T> handler)
        {
            owner.RemoveHandler(Event, handler);
        }
    }
}
