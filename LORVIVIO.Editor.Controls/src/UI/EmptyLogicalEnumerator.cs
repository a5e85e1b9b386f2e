namespace LORVIVIO.Editor.UI
{
    using System;
    using System.Collections;

    /// <summary>
    /// Represents an empty logical tree enumerator.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A logical children enumerator enables the developer to determine which components (or "children") make up a 
    /// particular control and to provide a set of child objects for the WPF framework to use to build a logical
    /// tree. The logical tree is used mostly for property inheritance and event routing purposes.
    /// </para><para>
    /// This logical children enumerator is suitable when the element does not have children.
    /// </para>
    /// </remarks>
    public class EmptyLogicalEnumerator : IEnumerator
    {
        /// <summary>
        /// Shared by every caller through Instance. The class has no state, so one object serves
        /// every element without children.
        /// </summary>
        private static IEnumerator _instance;

        /// <summary>
        /// Private so that Instance is the only way to get one.
        /// </summary>
        private EmptyLogicalEnumerator()
        {

        }

        public static IEnumerator Instance
        {
            get
            {
                // Lazy creation without a lock. Concurrent first calls could each create an
                // instance, which is harmless here because the class holds no state.
                if (_instance == null)
                {
                    _instance = new EmptyLogicalEnumerator();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets the current element in the enumeration.
        /// </summary>
        /// <remarks>
        /// Since there are no logical children this is always an exception.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown at all times since there are no children.
        /// </exception>
        object IEnumerator.Current
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Sets the enumerator to the next logical child in the sequence.
        /// </summary>
        /// <returns>
        /// Always false since there are no children.
        /// </returns>
        bool IEnumerator.MoveNext()
        {
            // MoveNext never advances, so the Current getter, which always throws, is never valid.
            return false;
        }

        /// <summary>
        /// Resets the enumeration to just before the first entry.
        /// </summary>
        void IEnumerator.Reset()
        {
            // Do nothing since there are no children.
        }
    }
}
