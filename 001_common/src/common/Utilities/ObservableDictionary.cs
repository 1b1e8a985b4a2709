/*
 * Keeps key-value pairs in a list in insertion order and finds keys by a linear search with the
 * default equality comparer. Each change to the list raises one CollectionChanged event with the
 * action, item and index. Then PropertyChanged is raised for Count, the indexer, Keys and Values,
 * so WPF controls bound to the dictionary or its properties refresh.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace common.Utilities
{
    /// <summary>
    /// A dictionary that keeps the order its keys were added in and tells bound views about every change.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly List<KeyValuePair<TKey, TValue>> _items = new List<KeyValuePair<TKey, TValue>>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get
            {
                var ix = IndexOf(key);
                if (ix < 0)
                {
                    throw new KeyNotFoundException($"Key '{key}' not found");
                }
                return _items[ix].Value;
            }
            set
            {
                var ix = IndexOf(key);
                if (ix < 0)
                {
                    // Setting a missing key adds it at the end and raises an Add event, not a
                    // Replace.
                    Add(key, value);
                    return;
                }
                var old = _items[ix];
                // The pair is replaced in place, so the key keeps its position in the order.
                _items[ix] = new KeyValuePair<TKey, TValue>(key, value);
                OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, _items[ix], old, ix));
            }
        }

        /// <summary>
        /// Keys and Values build new lists on each call: they don't follow later changes, and
        /// changing them doesn't change the dictionary.
        /// </summary>
        public ICollection<TKey> Keys => _items.Select(i => i.Key).ToList();
        public ICollection<TValue> Values => _items.Select(i => i.Value).ToList();
        public int Count => _items.Count;
        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            if (IndexOf(key) >= 0)
            {
                throw new System.ArgumentException($"An item with the key '{key}' has already been added");
            }
            var item = new KeyValuePair<TKey, TValue>(key, value);
            _items.Add(item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, _items.Count - 1));
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            var ix = IndexOf(key);
            if (ix < 0)
            {
                return false;
            }
            var item = _items[ix];
            _items.RemoveAt(ix);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, ix));
            return true;
        }

        /// <summary>
        /// Removes the pair only when both its key and its value match a stored pair.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            _items.Clear();
            // Reset is raised even when the dictionary was already empty.
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool ContainsKey(TKey key) => IndexOf(key) >= 0;

        public bool Contains(KeyValuePair<TKey, TValue> item) => _items.Contains(item);

        public bool TryGetValue(TKey key, out TValue value)
        {
            var ix = IndexOf(key);
            // A missing key gives default(TValue) and false.
            value = ix < 0 ? default(TValue) : _items[ix].Value;
            return ix >= 0;
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        /// <summary>
        /// Changing the dictionary while enumerating makes the list enumerator throw on its next
        /// step.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The default comparer also accepts a null key, so null can be stored as a key here.
        /// </summary>
        private int IndexOf(TKey key) => _items.FindIndex(i => EqualityComparer<TKey>.Default.Equals(i.Key, key));

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            // "Item[]" is the property name that WPF bindings to an indexer listen for.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Keys)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Values)));
        }
    }
}
