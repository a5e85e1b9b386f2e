/*
 * A stack that drops pushes of items it already holds, keeping a HashSet in step with the base
 * Stack. Push, Pop and Clear hide the base members, so calls made through a Stack<T> reference
 * skip the set.
 */
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Collections
{
    public class UniqueStack<T> : Stack<T>
    {
        private readonly HashSet<T> _hashSet = new HashSet<T>();



        public UniqueStack()
        {
        }

        public UniqueStack(IEnumerable<T> collection)
        {
            AddRange(collection);
        }



        public void AddRange(IEnumerable<T> collection)
        {
            foreach (T item in collection)
            {
                Push(item);
            }
        }

        public new void Clear()
        {
            base.Clear();
            _hashSet.Clear();
        }

        public new T Peek()
        {
            return base.Peek();
        }

        public new T Pop()
        {
            T item = base.Pop();
            // The popped item leaves the set, so it can be pushed again later.
            _hashSet.Remove(item);

            return item;
        }

        public new void Push(T item)
        {
            // HashSet.Add returns false for a duplicate, so pushing A, B, A leaves B on top of A.
            if (_hashSet.Add(item))
            {
                base.Push(item);
            }
        }
    }
}
