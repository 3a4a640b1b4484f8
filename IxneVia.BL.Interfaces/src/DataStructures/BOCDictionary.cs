using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace IxneVia.BL.Interfaces.DataStructures
{
    /// <summary>
    /// Observable list plus a map from each item's Key to the item, kept in step through
    /// OnCollectionChanged. Keys must be unique and castable to TKey.
    /// </summary>
    public class BOCDictionary<TKey, TItem> : BindObservCollection<TItem> where TItem : IUniqueObject
    {
        [NonSerialized]
        private Dictionary<TKey, TItem> m_Dictionary = new Dictionary<TKey, TItem>();

        public BOCDictionary()
            : base()
        {

        }

        /// <summary>
        /// The base constructor copies the items without raising events, so the map is filled here.
        /// A duplicate key throws ArgumentException, and i_Items is enumerated twice.
        /// </summary>
        public BOCDictionary(IEnumerable<TItem> i_Items)
            :
            base(i_Items)
        {
            foreach (TItem item in i_Items)
            {
                m_Dictionary.Add((TKey)item.Key, item);
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            m_Dictionary.Clear();
        }

        /// <summary>
        /// Updates the map managed by this dictionary.
        /// </summary>
        /// <param name="e">Notify Collection Changed Event Arguments</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Subscribers are notified before the map is updated. A handler that looks up a
            // just-added key through ContainsKey or the indexer will not find it yet.
            base.OnCollectionChanged(e);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TItem item in e.NewItems)
                    {
                        // Null items stay in the list but are never put in the map.
                        if (item != null)
                        {
                            m_Dictionary.Add((TKey)item.Key, item);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (TItem item in e.OldItems)
                    {
                        m_Dictionary.Remove((TKey)item.Key);
                    }
                    break;
                // Move leaves the map untouched.
                case NotifyCollectionChangedAction.Replace:
                    foreach (TItem item in e.OldItems)
                    {
                        if (item != null)
                        {
                            m_Dictionary.Remove((TKey)item.Key);
                        }
                    }
                    foreach (TItem item in e.NewItems)
                    {
                        if (item != null)
                        {
                            m_Dictionary.Add((TKey)item.Key, item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    {
                        m_Dictionary.Clear();
                        break;
                    }
            }
        }

        /// <summary>
        /// Determines whether the collection contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the collection.</param>
        /// <returns>true if item is found in the collection; otherwise, false.</returns>
        public bool ContainsItem(TItem item)
        {
            return ContainsKey((TKey)item.Key);
        }

        /// <summary>
        /// Determines whether the collection contains a specific value.
        /// </summary>
        /// <param name="key">The key value to locate in the collection.</param>
        /// <returns>true if item is found in the collection; otherwise, false.</returns>
        public bool ContainsKey(TKey key)
        {
            return m_Dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Keys and Values are live views of the map, not of the list. Their order is not the list
        /// order, and null items are absent.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                return m_Dictionary.Keys;
            }
        }

        /// <summary>
        /// Tries to get value of the given key.
        /// </summary>
        /// <param name="key">Key for the value.</param>
        /// <param name="value">Include the value.</param>
        /// <returns>True, if has key; otherwise, false.</returns>
        public bool TryGetValue(TKey key, out TItem value)
        {
            value = default(TItem);
            return m_Dictionary.TryGetValue(key, out value);
        }

        public ICollection<TItem> Values
        {
            get
            {
                return m_Dictionary.Values;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="TItem"/> with the specified key.
        /// </summary>
        public TItem this[TKey key]
        {
            // A missing key gives default(TItem) instead of throwing.
            get
            {
                TItem value = default(TItem);
                m_Dictionary.TryGetValue(key, out value);
                return value;
            }
            // Writes through the list, so the map and subscribers follow the change.
            set
            {
                TItem old;
                if (m_Dictionary.TryGetValue(key, out old))
                {
                    base[IndexOf(old)] = value;
                }
                else
                {
                    Add(value);
                }
            }
        }

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        /// <param name="i_Idx">Index to get</param>
        /// <returns>TItem instance.</returns>
        internal TItem GetAt(int i_Idx)
        {
            return base[i_Idx];
        }
    }
    /// <summary>
    /// String-keyed shorthand, so every item's Key must be a string.
    /// </summary>
    public class BOCDictionary<TItem> : BOCDictionary<string, TItem> where TItem : IUniqueObject
    {
        public BOCDictionary()
            : base()
        {

        }

        public BOCDictionary(IEnumerable<TItem> i_Items)
            :
            base(i_Items)
        {
        }
    }
}
