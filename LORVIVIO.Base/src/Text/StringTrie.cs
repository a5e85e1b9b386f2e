/*
 * Maps strings to items with case-insensitive lookup. Add takes each item's key from the delegate
 * given to the constructor, uppercases it and stores it in a tree of nodes keyed by one character
 * each. A node without children keeps the whole unmatched rest of a key as its Tail, so branches
 * are only built where two keys differ. TryGetValue walks the same path one character at a time
 * and matches when a node's Tail equals what remains of the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Text
{
    public class StringTrie<T>
    {
        #region Private Implementation

        private class TrieNode
        {
            public TrieNode()
            {
            }

            private TrieNode(T item, string str)
            {
                this.Item = item;
                this.Tail = str;
            }

            /// <summary>
            /// Rest of the key stored at this node: null means no item is held here, and empty
            /// means a key ends exactly at this node.
            /// </summary>
            public string Tail { get; private set; }

            public T Item { get; private set; }

            /// <summary>
            /// Stays null until a second key passes through this node; its keys are uppercased
            /// characters.
            /// </summary>
            public IDictionary<char, TrieNode> Children { get; private set; }

            public bool TryGetValue(string str, out T item)
            {
                item = default(T);

                // The tail is compared ignoring case, so callers need not uppercase the query; a
                // node can match through its tail before its children are tried.
                if (this.Tail != null && this.Tail.Equals(str, StringComparison.OrdinalIgnoreCase))
                {
                    item = this.Item;
                    return true;
                }

                if (string.IsNullOrEmpty(str))
                {
                    return false;
                }

                if (this.Children == null)
                {
                    return false;
                }

                TrieNode n;
                if (!this.Children.TryGetValue(char.ToUpper(str[0]), out n))
                {
                    return false;
                }

                return n.TryGetValue(str.Substring(1), out item);
            }

            /// <summary>
            /// index counts the key characters already consumed by this node's ancestors. Example:
            /// adding "cat" and then "car" to an empty root first stores Tail "CAT" on the root.
            /// The second add pushes that tail down to child 'C' as "AT", then under 'A' as "T".
            /// Node 'A' ends with child 'T' (Tail "") for cat and child 'R' (Tail "") for car.
            /// </summary>
            public void Add(T item, int index, StringTrie<T>.GetStringValueDelegate getString)
            {
                string str = getString(item).ToUpper();

                // end of value -> leaf
                if (index >= str.Length)
                {
                    // A key ending here replaces any item already held by this node, even when the
                    // node also has children.
                    this.Tail = string.Empty;
                    this.Item = item;
                    return;
                }

                // already a leaf: need to split if this is first time insert
                if (this.Children == null)
                {
                    if (this.Tail != null)
                    {
                        // if the value and this tails are the same thing, no need to insert anything
                        if (this.Tail == str.Substring(index))
                        {
                            // The remaining key equals the stored tail, so the first item is kept
                            // and the new one is not stored.
                            return;
                        }

                        this.Children = new Dictionary<char, TrieNode>();
                        // An empty tail stays on this node, so the shorter key still ends here
                        // while the children hold the longer ones.
                        if (this.Tail.Any())
                        {
                            this.Children[this.Tail[0]] = new TrieNode(this.Item, this.Tail.Substring(1));
                            this.Tail = null;
                            this.Item = default(T);
                        }
                    }
                    else
                    {
                        // For a fresh node such as the empty root, the whole rest of the key is
                        // kept here instead of building one node per character.
                        this.Tail = str.Substring(index);
                        this.Item = item;
                        return;
                    }
                }

                TrieNode child;
                if (!this.Children.TryGetValue(str[index], out child))
                {
                    child = new TrieNode(item, str.Substring(index + 1));
                    this.Children.Add(str[index], child);
                    return;
                }

                child.Add(item, index + 1, getString);
            }
        }

        #endregion

        public delegate string GetStringValueDelegate(T obj);

        private TrieNode _root;
        private GetStringValueDelegate _getString;

        public StringTrie(GetStringValueDelegate getString)
        {
            if (getString == null)
            {
                throw new ArgumentNullException("getString");
            }

            this._root = new TrieNode();
            this._getString = getString;
        }

        public void Add(T item)
        {
            this._root.Add(item, 0, this._getString);
        }

        public bool TryGetValue(string str, out T item)
        {
            return this._root.TryGetValue(str, out item);
        }

        public bool Contains(string str)
        {
            T item;
            return TryGetValue(str, out item);
        }
    }
}
