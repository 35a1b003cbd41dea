using System;
using System.Collections.Generic;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// Lazy list is a list that lazy instantiate its elements.
    /// Hence, we can split very big list into instantiate and uninstantiate several items
    /// while rolling the list.
    /// </summary>
    public class LazyList
    {
        #region Delegates

        /// <summary>
        /// Gets the entry's current index. Returning null counts as failure and stores nothing, so
        /// a later InstantiateAt calls this again.
        /// </summary>
        public delegate IItem InstantiateItemDelegate(int index, object entry);
        /// <summary>
        /// Returning false keeps the item registered in items. DestroyAll ignores the result and
        /// drops every item anyway.
        /// </summary>
        public delegate bool DestroyItemDelegate(IItem item);

        #endregion



        #region Interfaces

        public interface IItem
        {
            // Since lazy list may wraps first element to last index or last element to first index,
            // we want to notify IItem that which index it really is currently.
            // IMPORTANT, just update UI nothing else.
            void IndexChanged(int index);
        }

        #endregion



        #region Properties

        public List<object> entries
        {
            get; private set;
        }

        /// <summary>
        /// Gets total count of the entries.
        /// </summary>
        public int count
        {
            get
            {
                return entries != null ? entries.Count : 0;
            }
        }

        // LazyList holds the same size array of entries to store IItems that instantiated from entry.
        // Items instantiated if and only if we instantiate the index and allows this class to store IItem.
        // LazyList assumes that every entry is unique. That means, Entries cannot duplicate.
        public Dictionary<object, IItem> items
        {
            get; private set;
        }

        #endregion



        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyList"/> class,
        /// it is content an empty list and destroyed items.
        /// </summary>
        /// <param name="instantiateItem">Instantiate item callback (must not null). User must handle exception if anything goes wrong.</param>
        /// <param name="destroyItem">Destroy item callback (must not null). If destroy process success and anything goes right, return true otherwise return false.</param>
        public LazyList(InstantiateItemDelegate instantiateItem, DestroyItemDelegate destroyItem)
        {
            // Neither callback is checked. A null one throws NullReferenceException the first time
            // it is invoked.
            this.instantiateItem = instantiateItem;
            this.destroyItem = destroyItem;

            entries = new List<object>();
            // Items are keyed by entry through its Equals and GetHashCode. Two equal entries at
            // different indices would share one item, and destroying it for one would destroy it
            // for both.
            items = new Dictionary<object, IItem>();
        }

        private readonly InstantiateItemDelegate instantiateItem;
        private readonly DestroyItemDelegate destroyItem;

        #endregion



        #region Functions

        public bool IsIndexValid(int index)
        {
            return index >= 0 && index < count;
        }

        public object Get(int index)
        {
            // Throws ArgumentOutOfRangeException outside 0..count-1; check with IsIndexValid
            // first.
            return entries[index];
        }

        /// <summary>
        /// Add the specified entry. It is not instantiate the item instantly.
        /// </summary>
        /// <param name="entry">Entry must not null and can not duplicate each other.</param>
        public void Add(object entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            // Duplicates are not rejected here.
            entries.Add(entry);
        }

        /// <summary>
        /// Add range of entries. It is not instantiate the items instantly.
        /// </summary>
        /// <param name="entries">Entries must not null and entires can not contain null and cannot contain entry that duplicted.</param>
        public void AddRange(IEnumerable<object> entries)
        {
            if (entries == null)
            {
                throw new ArgumentNullException("entries");
            }

            // Every entry is checked before any is added, so one null leaves the list unchanged.
            // The sequence is enumerated twice, so it must yield the same items both times.
            foreach (var entry in entries)
            {
                if (entry == null)
                {
                    throw new ArgumentNullException("Entries within entries cannot be null", "entries");
                }
            }

            this.entries.AddRange(entries);
        }

        /// <summary>
        /// Insert the specified entry at index. It is not instantiate the item instantly.
        /// </summary>
        /// <param name="index">Index is 0 based. Index must not out of range.</param>
        /// <param name="entry">Entry must not be null and cannot be duplicated each other.</param>
        public void Insert(int index, object entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            // Later entries shift up by one. Their items stay attached because they are keyed by
            // entry, not by index.
            entries.Insert(index, entry);
        }

        /// <summary>
        /// Remove at index. It is destroy the item if item is instantiated.
        /// </summary>
        /// <param name="index">Index is 0 based. Index must not out of range.</param>
        /// <returns>True is succeed, false is not exists or failed.</returns>
        public bool RemoveAt(int index)
        {
            // The entry is removed only once its item is destroyed or if it never had one. If the
            // destroy fails, both entry and item stay and the method returns false.
            var destroyed = DestroyAt(index);
            if (destroyed)
            {
                entries.RemoveAt(index);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clear entries and its instantiated items.
        /// </summary>
        public void Clear()
        {
            // DestroyAll ignores destroy results, so Clear always empties both collections.
            DestroyAll();
            entries.Clear();
        }

        /// <summary>
        /// Gets the instantiated.
        /// </summary>
        /// <returns>The instantiated.</returns>
        /// <param name="index">Index is 0 based. Index must not out of range.</param>
        /// <param name="shouldInstantiate">If the item is not instantiated, instantiate it and return.</param>
        public object GetInstantiated(int index, bool shouldInstantiate = false)
        {
            var entry = entries[index];
            if (shouldInstantiate)
            {
                // The result is ignored. If instantiation fails, the lookup below returns null.
                InstantiateAt(index);
            }
            IItem item = null;
            // Returns the IItem typed as object, or null when the entry has no item.
            return items.TryGetValue(entry, out item) ? item : null;
        }

        /// <summary>
        /// Determines whether the item at index is instantiated.
        /// </summary>
        /// <returns><c>true</c> if is instantiated at the specified index; otherwise, <c>false</c>.</returns>
        /// <param name="index">Index is 0 based. Index must not out of range.</param>
        public bool IsInstantiated(int index)
        {
            var entry = entries[index];
            return items.ContainsKey(entry);
        }

        /// <summary>
        /// Instantiate the item at index.
        /// </summary>
        /// <returns>True if instantiated, false if failed.</returns>
        /// <param name="index">Index is 0 based. Index must not out of range.</param>
        public bool InstantiateAt(int index)
        {
            bool instantiated = true;
            var entry = entries[index];
            // An entry that already has an item counts as success, and the callback is not called
            // again.
            if (!items.ContainsKey(entry))
            {
                var item = instantiateItem(index, entry);
                if (item != null)
                {
                    items.Add(entry, item);
                }
                else
                {
                    instantiated = false;
                }
            }
            return instantiated;
        }

        /// <summary>
        /// Instantiate the range of items.
        /// </summary>
        /// <returns>True if instantiated, false if failed.</returns>
        /// <param name="headIndex">Head index is 0 based and must not out of range. This index is the start index of the range.</param>
        /// <param name="count">Count is the range size and must not out of range of entries size.</param>
        /// <param name="wrapAround">If set to <c>true</c> wrap around.</param>
        public bool InstantiateRange(int headIndex, int count, bool wrapAround = false)
        {
            // Clamping keeps a wrapped range from visiting any index twice. With 10 entries, head
            // 8 and count 5, wrapping visits 8, 9, 0, 1, 2; without wrapping it stops after 9. An
            // empty list clamps count to 0, so the loop never runs and the modulo never divides by
            // zero.
            if (count > this.count)
            {
                count = this.count;
            }

            for (int itemIndex = 0; itemIndex < count; ++itemIndex)
            {
                var idx = headIndex + itemIndex;
                if (idx >= this.count)
                {
                    if (wrapAround)
                    {
                        // For a head index inside the list, idx is below twice the count, so one
                        // modulo is enough.
                        idx %= this.count;
                    }
                    else
                    {
                        break;
                    }
                }

                // Stops at the first failure. Items created earlier in the range stay
                // instantiated.
                if (!InstantiateAt(idx))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Destroy the instantiated item at index.
        /// </summary>
        /// <returns>True if destroyed or item not exists, false if destroy is failed.</returns>
        /// <param name="index">Index is 0 based. Index must not out of range.</param>
        public bool DestroyAt(int index)
        {
            bool destroyed = true;
            var entry = entries[index];
            IItem item;
            if (items.TryGetValue(entry, out item))
            {
                if (destroyItem(item))
                {
                    items.Remove(entry);
                }
                else
                {
                    destroyed = false;
                }
            }
            return destroyed;
        }

        /// <summary>
        /// Destroy all instantiated items.
        /// </summary>
        public void DestroyAll()
        {
            foreach (var kv in items)
            {
                // The return value is ignored. Items whose destroy failed are still dropped from
                // items.
                destroyItem(kv.Value);
            }
            items.Clear();
        }

        #endregion
    }
}
