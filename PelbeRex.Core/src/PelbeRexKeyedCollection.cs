/*
 * Serves as a keyed collection base that can keep its items in the order given by ItemComparer and
 * raises CollectionChanged after every insert, remove, clear or replace unless SuspendEvents is
 * set. Ordering is applied only when an item is inserted. ResortItem places an item again after
 * its sort position may have changed by removing and re-adding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelbeRex.Core
{
	public abstract class PelbeRexKeyedCollection<TKey, TItem> : System.Collections.ObjectModel.KeyedCollection<TKey, TItem>
    {
        public bool IsSorted { get; set; }      
        public bool SuspendEvents { get; set; }
        public event EventHandler<EventArgs> CollectionChanged;

        protected virtual IComparer<TItem> ItemComparer()
        {
            return Comparer<TItem>.Default;
        }
        protected override void InsertItem(int index, TItem item) 
        {
            int idx = index;
            
            if (IsSorted)
            {   
                // A linear scan places the new item before the first existing item that compares
                // greater, so equal items go after existing equals. Inserting 4 into [1,3,5] gives
                // index 2 and [1,3,4,5]. If nothing compares greater, the caller's index is kept,
                // which for Add is the end.
                for (int i = 0; i < this.Count; i++)
                {
                    TItem comparisonItem = this.ElementAt(i);
                    
                    // Subclasses override ItemComparer to set the order; the default comparer
                    // needs TItem to be comparable.
                    if (ItemComparer().Compare(item, comparisonItem) < 0)
                    {
                        idx = i;
                        break;
                    }
                }
            }
            
            base.InsertItem(idx, item);
            
            // The event fires only after the base collection has changed, so handlers see the new
            // contents.
            if (this.SuspendEvents != true)
            {
                CollectionChanged?.Invoke(this, new EventArgs());
            }
        }
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            
            if (this.SuspendEvents != true)
            {
                CollectionChanged?.Invoke(this, new EventArgs());
            }
        }
        protected override void ClearItems()
        {
            base.ClearItems();
            
            if (this.SuspendEvents != true)
            {
                CollectionChanged?.Invoke(this, new EventArgs());
            }
        }
        protected override void SetItem(int index, TItem item)
        {
            base.SetItem(index, item);
            
            if (this.SuspendEvents != true)
            {
                CollectionChanged?.Invoke(this, new EventArgs());
            }
        }
        internal void ResortItem(TItem item)
        {
            // Remove and re-add item since index may have been changed in place
            this.Remove(item);
            // Add goes through InsertItem, so the sorted position is recomputed; the removal and
            // the add each raise CollectionChanged unless events are suspended.
            this.Add(item);
        }
    }
}
