namespace LORVIVIO.Editor.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a logical tree enumerator for an element with multiple distinct children properties of differing type.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A logical children enumerator enables the developer to determine which components (or "children") make up a 
    /// particular control and to provide a set of child objects for the WPF framework to use to build a logical
    /// tree. The logical tree is used mostly for property inheritance and event routing purposes.
    /// </para><para>
    /// This logical children enumerator is suitable when the element has multiple distinct children properties of
    /// differing type. One example is having separate top and bottom child properties of an element.
    /// </para><para>
    /// The children are retrieved once on construction and the retrievers are queried again on
    /// <see cref="IEnumerator.MoveNext()"/> and <see cref="IEnumerator.Reset"/> to detect whether the
    /// logical tree has changed.
    /// </para>
    /// </remarks>
    public class DynamicLogicalChildrenEnumerator : IEnumerator
    {
        /// <summary>
        /// Stores all of the children.
        /// </summary>
        private readonly object[] _children;
        /// <summary>
        /// One delegate per child slot, queried again on MoveNext and Reset so a replaced child can
        /// be detected. Its order matches the order of _children.
        /// </summary>
        private readonly IReadOnlyList<Func<object>> _retrievers;

        /// <summary>
        /// An index into the <see cref="_children"/> array used to return
        /// a logical child in the <see cref="IEnumerator.Current"/> property.
        /// </summary>
        /// <remarks>
        /// An index into the <see cref="_children"/> array used to return
        /// a logical child in the <see cref="IEnumerator.Current"/> property.
        /// This index must be set to '-1' after construction of the logical
        /// children enumerator, as the first call into <see cref="IEnumerator.MoveNext()"/> must
        /// increment the index causing the first logical child to be available
        /// via <see cref="IEnumerator.Current"/>.
        /// </remarks>
        private int _index;

        /// <summary>
        /// Initialises a new instance of the <see cref="DynamicLogicalChildrenEnumerator"/> object.
        /// </summary>
        private DynamicLogicalChildrenEnumerator(IReadOnlyList<Func<object>> retrievers)
        {
            // The list is kept, not copied. VerifyUnchanged later invokes the same delegates by
            // index, so the list must keep the same count and order for this enumerator's
            // lifetime.
            _retrievers = retrievers;
            _index = -1;
            // One slot per retriever, even if a retriever returns null. A null child is still
            // enumerated and returned from Current.
            _children = new object[retrievers.Count];

            for (int i = 0; i < retrievers.Count; i++)
            {
                // This snapshot is what Current returns. Later calls never refresh it; they only
                // compare against it.
                _children[i] = retrievers[i].Invoke();
            }
        }

        /// <summary>
        /// Gets the current element in the enumeration.
        /// </summary>
        /// <remarks>
        /// An exception is thrown if the developer attempts to read the Current
        /// property before MoveNext has been called or after the enumeration
        /// has moved past the last child.
        /// </remarks>
        object IEnumerator.Current
        {
            get
            {
                // Valid indexes run from 0 to Length - 1. Both -1 (before the first MoveNext) and
                // Length (after the end) throw.
                if (_index >= 0 && _index < _children.Length)
                {
                    return _children[_index];
                }

                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Factory that picks the cheapest enumerator for the number of retrievers. For example, 0
        /// or null gives the shared empty instance, 1 gives the single-child enumerator, and 2 or
        /// more gives this class.
        /// </summary>
        public static IEnumerator Create(IReadOnlyList<Func<object>> retrievers)
        {
            // A null list is treated the same as an empty one, so callers may pass null when an
            // element has no children.
            if (retrievers == null || retrievers.Count == 0)
            {
                return EmptyLogicalEnumerator.Instance;
            }
            else if (retrievers.Count == 1)
            {
                // The constructor is private, so every multi-child instance comes through here
                // with at least two retrievers.
                return new DynamicSingleLogicalChildEnumerator(retrievers[0]);
            }

            return new DynamicLogicalChildrenEnumerator(retrievers);
        }

        /// <summary>
        /// Sets the enumerator to the next logical child in the sequence.
        /// </summary>
        /// <returns>
        /// Returns true if successful and a new logical child is available via 
        /// <see cref="IEnumerator.Current"/>, and returns false otherwise.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// <see cref="IEnumerator.MoveNext()"/> must throw an exception if the underlying
        /// children collection has changed.
        /// </exception>
        bool IEnumerator.MoveNext()
        {
            // Check to see if there are still children to retrieve from
            // our enumeration.
            if (_index < _children.Length - 1)
            {
                // The index is advanced before the check. If the tree has changed, MoveNext throws
                // and the index stays advanced.
                _index++;
                // This invokes every retriever on every step, so one pass over n children costs n
                // * n retriever calls.
                VerifyUnchanged();

                return true;
            }
            else if (_index == (_children.Length - 1))
            {
                // Make sure that continous calls into MoveNext don't underflow
                // or overflow the index, which would be bad.
                _index++;

                // This parks the index at Length, one past the end, so Current throws. Later calls
                // take the final branch and stay false.
                return false;
            }
            else
            {
                return false;
            }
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
            // The check runs before the rewind. If it throws, the index is left where it was.
            VerifyUnchanged();
            _index = -1;
        }

        /// <summary>
        /// Will check to make sure that the logical tree has not changed since the
        /// logical children enumeration was created.
        /// </summary>
        /// <remarks>
        /// If the logical tree has changed then the children may have changed as well,
        /// so this logical children enumeration is considered to be invalid.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">
        /// If the <see cref="_children"/> that return the actual children have changed
        /// since this enumerator was created..
        /// </exception>
        private void VerifyUnchanged()
        {
            for (int i = 0; i < _retrievers.Count; i++)
            {
                // Reference comparison (object !=), so a retriever that returns an equal but
                // different instance counts as a change.
                if (_children[i] != _retrievers[i].Invoke())
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
