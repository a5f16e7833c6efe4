/*
 * Keeps items under two nullable integer keys, with a second-level table per first key that
 * AddItem creates on first use. GetItem tries the first-level candidates best first and, inside
 * each, the second-level candidates best first, returning the first item found. Each level holds
 * its keyed items in a SortedList plus one item for the null key.
 */
using System;
using System.Collections.Generic;

namespace PelbeRex.Apex
{
    /// <summary>
    /// A map with two sorted integer key levels (for example iteration, then timestep). A null key
    /// at a level stands for every key at that level. GetItem searches each level by the map's
    /// search mode and falls back to the null key; GetItemExact matches both keys as given.
    /// </summary>
    public class SortedKeyMap2<T> where T : class
    {
        private readonly SearchMode m_SearchMode;
        private readonly Level<Level<T>> m_Root;

        public SortedKeyMap2(SearchMode searchMode)
        {
            m_SearchMode = searchMode;
            m_Root = new Level<Level<T>>(searchMode);
        }

        public void AddItem(int? key1, int? key2, T item)
        {
            // GetExact is used, not Find, so a null key1 reuses the wildcard level instead of
            // creating another.
            Level<T> level2 = m_Root.GetExact(key1);

            if (level2 == null)
            {
                level2 = new Level<T>(m_SearchMode);
                m_Root.Add(key1, level2);
            }

            // Checked here because Level.Add overwrites a null-key item without error, while a
            // duplicate integer key would make SortedList.Add throw.
            if (level2.GetExact(key2) != null)
            {
                throw new ArgumentException("An item with the same keys already exists in the map.");
            }

            level2.Add(key2, item);
        }

        public T GetItemExact(int? key1, int? key2)
        {
            Level<T> level2 = m_Root.GetExact(key1);
            return level2?.GetExact(key2);
        }

        public T GetItem(int? key1, int? key2)
        {
            // Fallback crosses levels: with A at (1,5) and B at (null,null) in Backward mode,
            // GetItem(1,3) finds level 1. That level has no key at or below 3 and no null item, so
            // the outer loop moves on to the null level and returns B.
            foreach (Level<T> level2 in m_Root.Find(key1))
            {
                foreach (T item in level2.Find(key2))
                {
                    return item;
                }
            }

            return null;
        }

        private class Level<TItem> where TItem : class
        {
            private readonly SearchMode m_Mode;
            private readonly SortedList<int, TItem> m_Items = new SortedList<int, TItem>();
            private TItem m_NullItem;

            public Level(SearchMode mode)
            {
                m_Mode = mode;
            }

            public void Add(int? key, TItem item)
            {
                if (key.HasValue)
                {
                    m_Items.Add(key.Value, item);
                }
                else
                {
                    m_NullItem = item;
                }
            }

            public TItem GetExact(int? key)
            {
                if (!key.HasValue)
                {
                    return m_NullItem;
                }

                TItem item;
                m_Items.TryGetValue(key.Value, out item);
                return item;
            }

            // The candidates for a key, best first: the matching key by the search mode, then the
            // null key.
            public IEnumerable<TItem> Find(int? key)
            {
                // A null key skips the search and yields only the level's null-key item.
                TItem match = key.HasValue ? Match(key.Value) : null;

                if (match != null)
                {
                    yield return match;
                }

                if (m_NullItem != null)
                {
                    yield return m_NullItem;
                }
            }

            private TItem Match(int key)
            {
                TItem item;

                if (m_Items.TryGetValue(key, out item))
                {
                    return item;
                }

                // Any mode other than Backward matches exact keys only.
                if (m_Mode != SearchMode.Backward)
                {
                    return null;
                }

                // The greatest key below the key.
                IList<int> keys = m_Items.Keys;
                // Example: keys [2,5,9] and key 7. The first step (mid 1, 5<7) sets found to 1 and
                // lo to 2. The second step (mid 2, 9 is not below 7) sets hi to 1, which ends the
                // loop with the item at 5.
                int lo = 0, hi = keys.Count - 1, found = -1;

                while (lo <= hi)
                {
                    int mid = lo + (hi - lo) / 2;

                    if (keys[mid] < key)
                    {
                        found = mid;
                        lo = mid + 1;
                    }
                    else
                    {
                        hi = mid - 1;
                    }
                }

                // No key below the key, for example 1 with keys [2,5,9], leaves found at -1 and
                // gives null.
                return found < 0 ? null : m_Items.Values[found];
            }
        }
    }
}
