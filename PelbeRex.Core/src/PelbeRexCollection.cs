using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelbeRex.Core
{
	/// <summary>
	/// Provides a base type for managing collections of <typeparamref name="T"/>.
	/// </summary>
	/// <typeparam name="T">The type parameter.</typeparam>

	public abstract class PelbeRexCollection<T> : Collection<T>
	{
		/// <summary>
		/// Returns or sets a value indicating whether the items in this collection are sorted.
		/// </summary>
		/// <value>A <see cref="System.Boolean"/> indicating whether the items in this collection 
		/// are sorted.</value>

		public bool IsSorted { get; set; } = false;

		/// <summary>
		/// Returns or sets a value indicating whether changes to the collection 
		/// are kept from raising the CollectionChanged event.
		/// </summary>
		/// <value>A <see cref="System.Boolean"/> indicating whether changes to the collection will not raise events.</value>

		public bool SuspendEvents { get; set; } = false;

		/// <summary>
		/// Occurs when the collection is changed.
		/// </summary>

		public event EventHandler<EventArgs> CollectionChanged;

		/// <summary>
		/// Returns the item comparer.
		/// </summary>
		/// <returns>An <see cref="System.Collections.Generic.IComparer{T}"/> that is used to sort the collection.</returns>

		protected virtual IComparer<T> ItemComparer()
		{
			return Comparer<T>.Default;
		}

		/// <summary>
		/// Inserts an item at the specified position.
		/// </summary>
		/// <param name="index">The index where the item will be inserted.</param>
		/// <param name="item">The item to be inserted.</param>

		protected override void InsertItem(int index, T item)
		{
			// When the collection is sorted, the caller's index is ignored, and if no larger item
			// is found the item keeps this index. Add passes Count, so it goes at the end.
			int insertIndex = index;

			if (this.IsSorted)
			{
				int count = this.Count;

				// Linear scan for the first item that compares greater than the new one. Equal
				// items go after existing ones, so insertion order is kept among ties. Example:
				// adding 5 to [3, 5, 7] stops at 7 and inserts at index 2.
				for (int i = 0; i < count; i++)
				{
					T tempItem = this.ElementAt(i);

					if (this.ItemComparer().Compare(item, tempItem) < 0)
					{
						insertIndex = i;
						break;
					}
				}
			}

			base.InsertItem(insertIndex, item);

			if (!this.SuspendEvents)
			{
				this.CollectionChanged?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// Removes the item at the specified position.
		/// </summary>
		/// <param name="index">The index of the item to remove.</param>

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);

			if (!this.SuspendEvents)
			{
				this.CollectionChanged?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>

		protected override void ClearItems()
		{
			base.ClearItems();

			if (!this.SuspendEvents)
			{
				this.CollectionChanged?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// Replaces the item at the specified index.
		/// </summary>
		/// <param name="index">The index of the item to be replaced.</param>
		/// <param name="item">The new item.</param>

		protected override void SetItem(int index, T item)
		{
			base.SetItem(index, item);

			if (!this.SuspendEvents)
			{
				this.CollectionChanged?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// Re-sorts the item.
		/// </summary>
		/// <param name="item">The item to re-sort</param>

		internal void ResortItem(T item)
		{
			// Remove then Add re-runs the sorted placement in InsertItem, so an item whose sort
			// key changed moves to its new position. Each step also raises CollectionChanged
			// unless events are suspended, so listeners see two notices.
			base.Remove(item);
			base.Add(item);
		}

		/// <summary>
		/// Raises collection changed event.
		/// </summary>

		internal void RaiseCollectionChanged()
		{
			// This raises the event even while SuspendEvents is true, so callers can send one
			// notice after a batch of suppressed changes.
			this.CollectionChanged?.Invoke(this, new EventArgs());
		}
	}
}
