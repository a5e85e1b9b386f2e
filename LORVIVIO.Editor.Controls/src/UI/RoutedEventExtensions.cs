/*
 * Fills a routed event declaration in place, registering it with EventManager under the owner type
 * with the chosen routing strategy. The struct is taken by ref because it is readonly and has no
 * settable members, so setting its Event means replacing the whole value.
 */
namespace LORVIVIO.Editor.UI
{
    using System;
    using System.Windows;

    /// <summary>
    /// Provides extension methods used to initialise routed event declarations.
    /// </summary>
    public static class RoutedEventExtensions
    {
        public static void InitialiseBubbleEvent<TOwner, T>(this ref RoutedEvent<TOwner, T> routedEvent, string name)
            where TOwner : UIElement
            where T : UIRoutedEventArgs
        {
            // Bubble events travel from the source up through its ancestors; false marks the
            // declaration as not deprecated.
            routedEvent = new RoutedEvent<TOwner, T>(name, RoutingStrategy.Bubble, false);
        }

        public static void InitialiseBubbleEvent<TOwner>(this ref RoutedEvent<TOwner> routedEvent, string name)
            where TOwner : UIElement
        {
            routedEvent = new RoutedEvent<TOwner>(name, RoutingStrategy.Bubble);
        }

        public static void InitialiseDeprecatedEvent<TOwner, T>(this ref RoutedEvent<TOwner, T> routedEvent, string name)
            where TOwner : UIElement
            where T : UIRoutedEventArgs
        {
            // Deprecated events are registered as tunnelling events and flagged true, then given a
            // class handler on the owner type whose body does nothing.
            routedEvent = new RoutedEvent<TOwner, T>(name, RoutingStrategy.Tunnel, true);
            Delegate handler = new RoutedEventHandler((s, e) => { });
            EventManager.RegisterClassHandler(typeof(TOwner), routedEvent.Event, handler);
        }

        public static void InitialiseDirectEvent<TOwner, T>(this ref RoutedEvent<TOwner, T> routedEvent, string name)
            where TOwner : UIElement
            where T : UIRoutedEventArgs
        {
            routedEvent = new RoutedEvent<TOwner, T>(name, RoutingStrategy.Direct, false);
        }

        public static void InitialiseTunnelEvent<TOwner, T>(this ref RoutedEvent<TOwner, T> routedEvent, string name)
            where TOwner : UIElement
            where T : UIRoutedEventArgs
        {
            routedEvent = new RoutedEvent<TOwner, T>(name, RoutingStrategy.Tunnel, false);
        }
    }
}
