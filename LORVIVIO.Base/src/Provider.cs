/*
 * Keeps one instance per type, made on first request, in a static dictionary that both Get
 * overloads share under one lock, so either overload returns the same object for a type; each
 * closed Provider<TBase> has its own dictionary.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.Base
{
    /// <summary>
    /// Class that keeps track of anything that needs to be a singleton. Singletons are created the first time
    /// Get() is called
    /// </summary>
    public static class Provider<TBase>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        public static T Get<T>() where T :  TBase, new()
        {
            lock (Singletons)
            {
                if (Singletons.TryGetValue(typeof (T), out var singleton))
                {
                    return (T)singleton;
                }

                // Creating the instance inside the lock means concurrent first calls make only one
                // instance.
                var newValue = new T();
                Singletons.Add(typeof (T), newValue);
                return newValue;
            }
        }
        
        public static TBase Get(Type singletonType)
        {
            // Checked before locking; the TBase cast at creation depends on it.
            if (!typeof(TBase).IsAssignableFrom(singletonType))
            {
                throw new NotImplementedException("Type " + singletonType.Name + " is not a valid " + typeof(TBase).Name);
            }

            lock (Singletons)
            {
                if (Singletons.TryGetValue(singletonType, out var singleton))
                {
                    return (TBase)singleton;
                }

                // Needs a public parameterless constructor, which the generic overload gets from
                // its new() constraint.
                var newValue = (TBase)Activator.CreateInstance(singletonType);
                Singletons.Add(singletonType, newValue);
                return newValue;
            }
        }

        private static readonly IDictionary<Type, TBase> Singletons = new Dictionary<Type, TBase>();
    }
}
