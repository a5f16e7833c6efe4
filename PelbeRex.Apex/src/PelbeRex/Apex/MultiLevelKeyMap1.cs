using System;
using System.Collections.Generic;

namespace PelbeRex.Apex
{
    /// <summary>
    /// A map with one integer key level. A null key stands for every key: GetItem falls back to it
    /// when the key itself has no item, GetItemExact does not.
    /// </summary>
    public class MultiLevelKeyMap1<T> where T : class
    {
        private readonly Dictionary<int, T> m_Items = new Dictionary<int, T>();
        private T m_NullItem;

        public void AddItem(int? key, T item)
        {
            if (GetItemExact(key) != null)
            {
                throw new ArgumentException("An item with the same key already exists in the map.");
            }

            if (key.HasValue)
            {
                m_Items.Add(key.Value, item);
            }
            else
            {
                m_NullItem = item;
            }
        }

        public T GetItemExact(int? key)
        {
            if (!key.HasValue)
            {
                return m_NullItem;
            }

            T item;
            m_Items.TryGetValue(key.Value, out item);
            return item;
        }

        public T GetItem(int? key)
        {
            return GetItemExact(key) ?? m_NullItem;
        }
    }
}
