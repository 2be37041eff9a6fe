 /*
  * Keeps entries in a lazily grown tree whose branching is decided by a pluggable ILevelStrategy,
  * so each entry sits at the node that the strategy picks for the entry's container value. Add
  * places an entry by walking down from the root. Replace moves an existing entry by starting at
  * its recorded node and climbing or descending from there. Remove drops the entry from its
  * recorded node. Nodes left with no entries and no children detach themselves from their parents,
  * up to the root. The public operations share scratch fields that each sets before calling
  * TryLocate and clears afterwards.
  */
 using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Geometry
{
    public class MultiLevelIndex<TRoot, T1, T2, T3>
    {
        /// <summary>
        /// TryFind returning false means climb to the parent. A true result with slot 0 stores the
        /// entry at this node, and a slot k above 0 descends into child k-1. ChildCount sizes each
        /// children array.
        /// </summary>
        public interface ILevelStrategy
        {
            int ChildCount { get; }
            bool TryFind(Node node, T1 container, out int slot);
            Node CreateChild(Node parent, int index);
        }
        /// <summary>
        /// The container value drives placement. Add and Replace ignore the bool this returns.
        /// </summary>
        public delegate bool ContainerResolver(T3 entry, out T1 container);
        /// <summary>
        /// The key identifies an entry both in node dictionaries and in refs, so it must be unique
        /// and stable across Replace.
        /// </summary>
        public delegate T2 KeySelector(T3 entry);
        /// <summary>
        /// Walks every descendant of start depth-first in pre-order, excluding start itself, by
        /// tracking a slot position within current's children and climbing through parent links.
        /// </summary>
        public sealed class NodeEnumerator : IEnumerator<Node>, System.Collections.IEnumerator, System.IDisposable
        {
            public NodeEnumerator(Node start)
            {
                this.start = start;
                Reset();
            }
            public void Dispose()
            {
                start = null;
                current = null;
                GC.SuppressFinalize(this);
            }
            public Node Current
            {
                get
                {
                    return current;
                }
            }
            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return current;
                }
            }
            public bool MoveNext()
            {
                // Example: start has children [A, null, B] and A has none. The first call moves
                // position from -1 to 0 and yields A. The next finds A exhausted, sets position to
                // A.index+1 = 1 and returns to start, skips the null slot and yields B.
                position++;
                while (current != null)
                {
                    if (current.children == null || position >= current.children.Length)
                    {
                        // Stopping here keeps the walk from climbing above start even when start
                        // has a parent.
                        if (current == start)
                            break;
                        position = current.index + 1;
                        current = current.parent;
                        continue;
                    }
                    else
                    {
                        Node node = current.children[position];
                        if (node != null)
                        {
                            current = node;
                            position = -1;
                            return true;
                        }
                        position++;
                    }
                }
                return false;
            }
            public void Reset()
            {
                position = -1;
                current = start;
            }
            private Node start;
            private Node current;
            private int position;
        }
        public sealed class Node : IEnumerable<Node>, System.Collections.IEnumerable
        {
            public Node(Node parent, int index, TRoot rootKey)
            {
                this.parent = parent;
                this.index = index;
                RootKey = rootKey;
            }
            /// <summary>
            /// Returns the raw array, which may be null and may contain null slots.
            /// </summary>
            public IEnumerable<Node> Children
            {
                get
                {
                    return children;
                }
            }
            public IEnumerable<T3> Values
            {
                get
                {
                    return entries.Values;
                }
            }
            /// <summary>
            /// When the last child goes, the array is dropped unless this is the root. If there are
            /// also no entries, this node removes itself from its parent, which can cascade upward.
            /// The root is never pruned.
            /// </summary>
            private void RemoveChild(Node child)
            {
                children[child.index] = null;
                childCount--;
                if (childCount == 0 && parent != null)
                {
                    children = null;
                    if (entries.Count == 0)
                    {
                        parent.RemoveChild(this);
                        parent = null;
                    }
                }
            }
            /// <summary>
            /// A missing key is ignored. An emptied non-root node with no children prunes itself.
            /// </summary>
            public void RemoveEntry(T2 key)
            {
                entries.Remove(key);
                if (childCount == 0 && parent != null && entries.Count == 0)
                {
                    parent.RemoveChild(this);
                    parent = null;
                }
            }
            IEnumerator<Node> IEnumerable<Node>.GetEnumerator()
            {
                return new NodeEnumerator(this);
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return new NodeEnumerator(this);
            }
            internal Node parent;
            /// <summary>
            /// Slot of this node in its parent's children array, which NodeEnumerator uses to
            /// resume after climbing.
            /// </summary>
            internal int index;
            internal Node[] children;
            internal System.Collections.Generic.Dictionary<T2, T3> entries = new System.Collections.Generic.Dictionary<T2, T3>();
            public readonly TRoot RootKey;
            internal int childCount;
        }
        /// <summary>
        /// Remembers which node currently holds an entry, so Replace and Remove start there instead
        /// of searching from the root.
        /// </summary>
        private sealed class EntryRef
        {
            public EntryRef(T3 entry, Node leaf)
            {
                this.entry = entry;
                this.leaf = leaf;
            }
            public T3 GetEntry()
            {
                return entry;
            }
            public Node GetLeaf()
            {
                return leaf;
            }
            public void SetLeaf(Node node)
            {
                leaf = node;
            }
            private T3 entry;
            private Node leaf;
        }
        private ILevelStrategy strategy;
        private MultiLevelIndex<TRoot, T1, T2, T3>.Node root;
        private MultiLevelIndex<TRoot, T1, T2, T3>.ContainerResolver containerResolver;
        private MultiLevelIndex<TRoot, T1, T2, T3>.KeySelector keySelector;
        /// <summary>
        /// Scratch state for the operation in progress, read by TryLocate.
        /// </summary>
        private T1 container;
        private T3 entry;
        private T2 key;
        /// <summary>
        /// The node the entry is leaving during Replace. It is null during Add.
        /// </summary>
        private MultiLevelIndex<TRoot, T1, T2, T3>.Node previous;
        private MultiLevelIndex<TRoot, T1, T2, T3>.Node located;
        private System.Collections.Generic.Dictionary<T2, MultiLevelIndex<TRoot, T1, T2, T3>.EntryRef> refs = new System.Collections.Generic.Dictionary<T2, MultiLevelIndex<TRoot, T1, T2, T3>.EntryRef>();
        public MultiLevelIndex(ILevelStrategy cellPartition, TRoot rootKey, ContainerResolver entryContainerDelegate, KeySelector keyDelegate)
        {
            strategy = cellPartition;
            containerResolver = entryContainerDelegate;
            keySelector = keyDelegate;
            root = new Node(null, 0, rootKey);
        }
        public Node Root
        {
            get
            {
                return root;
            }
        }
        private void ClearCurrent()
        {
            this.entry = default(T3);
            this.container = default(T1);
            this.key = default(T2);
            this.previous = null;
            this.located = null;
        }
        /// <summary>
        /// Returns false only when called with null. A root whose strategy declines still receives
        /// the entry. Children are created on first descent.
        /// </summary>
        public bool TryLocate(Node node)
        {
            while (node != null)
            {
                int slot;
                if (!strategy.TryFind(node, this.container, out slot))
                {
                    if (node.parent != null)
                    {
                        node = node.parent;
                        continue;
                    }
                }
                else if (slot > 0)
                {
                    slot--;
                    if (node.children == null)
                        node.children = new Node[strategy.ChildCount];
                    if (node.children[slot] == null)
                    {
                        node.childCount++;
                        node.children[slot] = strategy.CreateChild(node, slot);
                    }
                    node = node.children[slot];
                    continue;
                }
                // The entry did not move, so nothing changes.
                if (previous != null && object.Equals(previous, node))
                {
                    this.located = node;
                    return true;
                }
                // Adding before removing from previous keeps the destination non-empty, so a
                // pruning cascade starting at previous cannot detach it.
                node.entries.Add(this.key, this.entry);
                this.located = node;
                if (previous != null)
                    previous.RemoveEntry(this.key);
                return true;
            }
            return false;
        }
        public void Add(T3 item)
        {
            this.entry = item;
            containerResolver(item, out this.container);
            this.key = keySelector(item);
            this.previous = null;
            this.located = null;
            if (!TryLocate(root))
            {
                throw new Exception();
            }
            // The entry is recorded only after placement succeeds.
            refs.Add(key, new MultiLevelIndex<TRoot, T1, T2, T3>.EntryRef(item, located));
            ClearCurrent();
        }
        public void Replace(T3 item)
        {
            this.entry = item;
            containerResolver(item, out this.container);
            this.key = keySelector(item);
            this.located = null;
            MultiLevelIndex<TRoot, T1, T2, T3>.EntryRef entryRef;
            if (!refs.TryGetValue(key, out entryRef))
            {
                throw new Exception();
            }
            // Starting from the old node lets small moves resolve with a few steps up or down.
            this.previous = entryRef.GetLeaf();
            if (!TryLocate(entryRef.GetLeaf()))
            {
                throw new Exception();
            }
            // Keeps the ref pointing at the new holder for later Replace or Remove calls.
            entryRef.SetLeaf(this.located);
            ClearCurrent();
        }
        public void Remove(T3 item)
        {
            T2 itemKey = keySelector(item);
            MultiLevelIndex<TRoot, T1, T2, T3>.EntryRef entryRef;
            if (!refs.TryGetValue(itemKey, out entryRef))
            {
                throw new Exception();
            }
            // Does not touch the scratch fields. The holder and any emptied ancestors are pruned
            // by RemoveEntry.
            refs.Remove(itemKey);
            entryRef.GetLeaf().RemoveEntry(itemKey);
        }
    }
}
