/*
 * Wraps a Dictionary and notifies subscribers: itemChanged fires after a value is stored by
 * AddItem or the indexer setter, and itemRemoving fires with the old value before an entry is
 * overwritten, removed or cleared. Handler registration is serialized by locking on the instance,
 * while reads and enumeration go straight to the underlying dictionary.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Geometry
{
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private ItemChangedHandler itemChanged;
        private ItemRemovingHandler itemRemoving;
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddItemChangedHandler(ItemChangedHandler handler)
        {
            itemChanged += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveItemChangedHandler(ItemChangedHandler handler)
        {
            itemChanged -= handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddItemRemovingHandler(ItemRemovingHandler handler)
        {
            itemRemoving += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveItemRemovingHandler(ItemRemovingHandler handler)
        {
            itemRemoving -= handler;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => items.GetEnumerator();

        public IEnumerable<TKey> GetKeys() => items.Keys;

        public IEnumerable<TValue> GetValues()
        {
            return items.Values;
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key. Setting an existing key raises
        /// itemRemoving with the old value and then itemChanged with the new one; a new key raises
        /// only itemChanged.
        /// </summary>
        public virtual TValue this[TKey key]
        {
            get { return items[key]; }
            set
            {
                TValue previous;
                if (itemRemoving != null && TryGetItem(key, out previous))
                    itemRemoving(key, previous);
                items[key] = value;
                itemChanged?.Invoke(key, value);
            }
        }

        public void AddItem(TKey key, TValue value)
        {
            // A duplicate key makes Dictionary.Add throw before itemChanged is raised, so
            // subscribers never see a rejected add.
            items.Add(key, value);
            itemChanged?.Invoke(key, value);
        }

        public void ClearAll()
        {
            // Handlers run while the dictionary is being enumerated, so a handler that modifies
            // this dictionary causes an InvalidOperationException; clearing does not raise
            // itemChanged.
            if (itemRemoving != null)
                foreach (var pair in items)
                    itemRemoving(pair.Key, pair.Value);

            items.Clear();
        }

        public int GetCount() => items.Count;

        public void RemoveItem(TKey key)
        {
            TValue value;
            // A missing key raises no event, and the Remove that follows does nothing.
            if (itemRemoving != null && items.TryGetValue(key, out value))
                itemRemoving(key, value);
            items.Remove(key);
        }

        public bool HasKey(TKey key) => items.ContainsKey(key);

        public bool TryGetItem(TKey key, out TValue value) => items.TryGetValue(key, out value);

        public delegate void ItemChangedHandler(TKey key, TValue value);

        public delegate void ItemRemovingHandler(TKey key, TValue value);
    }
}
