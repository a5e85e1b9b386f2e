namespace LORVIVIO.Editor.UI
{
    using System;
    using System.Collections;

    /// <summary>
    /// Represents a logical tree enumerator for an element with a single child.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A logical children enumerator enables the developer to determine which components (or "children") make up a 
    /// particular control and to provide a set of child objects for the WPF framework to use to build a logical
    /// tree. The logical tree is used mostly for property inheritance and event routing purposes.
    /// </para><para>
    /// This logical children enumerator is suitable when the element has a single child that is retrieved
    /// through a delegate. The delegate is queried again on <see cref="IEnumerator.MoveNext()"/> and
    /// <see cref="IEnumerator.Reset"/> to detect whether the logical tree has changed.
    /// </para>
    /// </remarks>
    public class DynamicSingleLogicalChildEnumerator : IEnumerator
    {
        /// <summary>
        /// Stores the logical child.
        /// </summary>
        private readonly object _child;

        /// <summary>
        /// Invoked once in the constructor and again on every MoveNext and Reset check.
        /// </summary>
        private readonly Func<object> _retriver;

        /// <summary>
        /// An index used to return a logical child in the
        /// <see cref="IEnumerator.Current"/> property.
        /// </summary>
        /// <remarks>
        /// An index used to return a logical child in 
        /// the <see cref="IEnumerator.Current"/> property.
        /// This index must be set to '-1' after construction of the logical
        /// children enumerator, as the first call into <see cref="IEnumerator.MoveNext()"/> must
        /// increment the index causing the first logical child to be available
        /// via <see cref="IEnumerator.Current"/>.
        /// </remarks>
        private int _index;

        /// <summary>
        /// Initialises a new instance of the <see cref="DynamicSingleLogicalChildEnumerator"/> object.
        /// </summary>
        public DynamicSingleLogicalChildEnumerator(Func<object> retriever)
        {
            _retriver = retriever;
            // The child is captured once here. It is never refreshed, only compared with later
            // results of the retriever.
            _child = retriever.Invoke();
            _index = -1;
        }

        /// <summary>
        /// Gets the current element in the enumeration.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if the developer attempts to read the Current
        /// property before MoveNext has been called or after the enumeration
        /// has moved past the child.
        /// </remarks>
        object IEnumerator.Current
        {
            get
            {
                // Only index 0 is valid. -1 means before the start and 1 means past the end.
                if (_index == 0)
                {
                    return _child;
                }

                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Sets the enumerator to the next logical child in the sequence.
        /// </summary>
        /// <returns>
        /// Returns true if successful and a new logical child is available via 
        /// <see cref="IEnumerator.Current"/>, and returns false otherwise.
        /// </returns>
        bool IEnumerator.MoveNext()
        {
            // The index moves from -1 to 0 (true), then from 0 to 1 (false), then stays at 1. It
            // can never run past 1.
            if (_index < 1)
            {
                _index++;
                if (_index == 0)
                {
                    // The change check happens only when the child is first reached. Moving past
                    // the end does not invoke the retriever.
                    VerifyUnchanged();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the enumeration to just before the first entry.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// <see cref="IEnumerator.Reset"/> must throw an exception if the underlying
        /// children collection has changed.
        /// </exception>
        void IEnumerator.Reset()
        {
            // This throws if the retriever now returns a different reference, and the index is
            // left unchanged.
            VerifyUnchanged();
            _index = -1;
        }

        /// <summary>
        /// Will check to make sure that the logical tree has not changed since the
        /// logical children enumeration was created.
        /// </summary>
        /// <remarks>
        /// If the logical tree has changed then the child may have changed as well,
        /// so this logical children enumeration is considered to be invalid.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">
        /// Either the <see cref="_child"/> or logical tree have changed since the 
        /// construction of this enumerator.
        /// </exception>
        private void VerifyUnchanged()
        {
            // Reference comparison, so returning a new but equal object is treated as a changed
            // tree.
            if (_child != _retriver.Invoke())
            {
                throw new InvalidOperationException();
            }
        }
    }
}
