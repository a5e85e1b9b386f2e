/*
 * Lets an event handler be subscribed without keeping its target object alive, because the target
 * is held only through a WeakReference. Handler rebuilds the delegate on each call and does
 * nothing once the target has been collected. Static methods have no target and always run.
 */
using System;
using System.Reflection;

namespace LORVIVIO.TechArt
{

    public class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly WeakReference _targetReference;
        private readonly MethodInfo _method;
        public WeakEventHandler(EventHandler<TEventArgs> callback)
        {
            _method = callback.Method;
            _targetReference = new WeakReference(callback.Target, true);
        }
        public void Handler(object sender, TEventArgs e)
        {
            object target = _targetReference.Target;
            if ((target == null) && !_method.IsStatic)
            {
                return;
            }
            Action<object, TEventArgs> callback = (Action<object, TEventArgs>)Delegate.CreateDelegate(typeof(Action<object, TEventArgs>), target, _method, true);
            callback?.Invoke(sender, e);
        }
    }

} // LORVIVIO.TechArt namespace
