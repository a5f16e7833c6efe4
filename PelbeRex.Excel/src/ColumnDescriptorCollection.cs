using System;
using System.Collections.ObjectModel;

namespace PelbeRex.Excel
{
    /// <summary>
    /// A collection of ColumnDescriptor objects
    /// </summary>
    internal sealed class ColumnDescriptorCollection : KeyedCollection<string, ColumnDescriptor>
    {
        /// <summary>
        /// Constructor for ColumnDescriptorCollection
        /// </summary>
        internal ColumnDescriptorCollection() :
            base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Gets the key for the item passed
        /// </summary>
        /// <param name="item">A ColumnDescriptor object</param>
        protected override string GetKeyForItem(ColumnDescriptor item)
        {
            // Keys are compared case-insensitively, so "Name" and "NAME" count as duplicates, and
            // adding both throws.
            return item.ColumnName;
        }

        /// <summary>
        /// Inserts a column descriptor at the specified index
        /// </summary>
        /// <param name="index">An zero-based index referencing the insertion point</param>
        /// <param name="item">The ColumnDescriptor being inserted</param>
        /// <remarks>We override this method so that we can test for a null column descriptor</remarks>
        protected override void InsertItem(int index, ColumnDescriptor item)
        {
            // Make sure that this is not a null column descriptor
            Utilities.VALIDATE_NOT_NULL(item, Constants.XLTRANSFER_COLUMN_DESCRIPTOR_NOT_VALID);

            // Insert the column descriptor
            base.InsertItem(index, item);
        }
    }
}
