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
    /// This logical children enumerator is suitable when the element has a single child that is fixed for the
    /// lifetime of the enumerator.
    /// </para>
    /// </remarks>
    public class FixedSingleLogicalChildEnumerator : IEnumerator
    {
        /// <summary>
        /// Stores the logical child.
        /// </summary>
        private readonly object _child;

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
        /// Initialises a new instance of the <see cref="FixedSingleLogicalChildEnumerator"/> object.
        /// </summary>
        public FixedSingleLogicalChildEnumerator(object child)
        {
            // The child is held as given and never checked again, unlike the dynamic variant. A
            // null child is enumerated as null.
            _child = child;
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
                // Only index 0 is valid. -1 is before the start and 1 is past the end.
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
            // The index moves from -1 to 0 (true), then to 1 (false), and stays at 1 on further
            // calls.
            if (_index < 1)
            {
                _index++;
                if (_index == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the enumeration to just before the first entry.
        /// </summary>
        void IEnumerator.Reset()
        {
            // No check is made on Reset, because the child is fixed.
            _index = -1;
        }
    }
}
