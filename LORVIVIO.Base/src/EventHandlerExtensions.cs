/*
 * Lets events be raised through extension methods that skip the call when no handler is
 * subscribed. SimpleEventArgs wraps a single typed value, so such events need no EventArgs class
 * of their own.
 */
using System;
using System.Diagnostics;

namespace LORVIVIO.Base
{
    public class SimpleEventArgs<T> : EventArgs
    {
        public SimpleEventArgs(T payload)
        {
            this.Payload = payload;
        }

        public T Payload
        {
            get;
            // Only the constructor or a derived class can set the payload, so other code, handlers
            // included, can only read it.
            protected set;
        }
    }

} // LORVIVIO.Base namespace

namespace LORVIVIO.Base.Extensions
{
    public static class EventHandlerExtensions
    {
        [DebuggerHidden]
        public static void Raise<T>(this EventHandler<T> handler, Object sender, T e) 
            where T : EventArgs
        {
            if (null != handler)
                handler(sender, e);
        }

        [DebuggerHidden]
        public static void Raise<T>(this EventHandler<SimpleEventArgs<T>> handler, Object sender, T payload)
        {
            if (null != handler)
            {
                handler(sender, new SimpleEventArgs<T>(payload));
            }
        }

        [DebuggerHidden]
        public static void Raise(this EventHandler<EventArgs> handler, Object sender)
        {
            if (null != handler)
            {
                handler(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The args are created even with no subscribers, and the same instance the handlers saw is
        /// returned, so the caller can inspect it afterwards.
        /// </summary>
        public static SimpleEventArgs<T> RaiseAndReturn<T>(this EventHandler<SimpleEventArgs<T>> evt, object sender, T payload)
        {
            SimpleEventArgs<T> args = new SimpleEventArgs<T>(payload);
            if (evt != null)
            {
                evt(sender, args);
            }
            return (args);
        }
    }

} // LORVIVIO.Base.Extensions namespace
