using System.Windows;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// Represents the base class that all behaviours should derive from.
    /// </summary>
    /// <typeparam name="T">
    /// The type of object that this behaviour supports being attached to.
    /// </typeparam>
    public abstract class Behaviour<T> : Behaviour
        where T : FrameworkElement
    {
        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.Behaviour{T}"/> class.
        /// </summary>
        protected Behaviour()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// Performs the cleanup of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being detached from.
        /// </param>
        protected sealed override void Cleanup(FrameworkElement target)
        {
            CleanupOverride((T)target);
        }

        /// <summary>
        /// Performs the cleanup of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being detached from.
        /// </param>
        protected abstract void CleanupOverride(T target);

        /// <summary>
        /// Performs the initialisation of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being attached to.
        /// </param>
        protected sealed override void Initialise(FrameworkElement target)
        {
            InitialiseOverride((T)target);
        }

        /// <summary>
        /// Performs the initialisation of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being attached to.
        /// </param>
        protected abstract void InitialiseOverride(T target);
    }
}
