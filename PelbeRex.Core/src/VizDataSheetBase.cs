/*
 * Base class for visualization datasheets, whose rows can't be created, seeded or deleted through
 * ordinary data operations. It subscribes to the library's PackageRemoved event on Initialize,
 * unsubscribes on Dispose, and forwards the event to each subclass's abstract PackageRemoved hook.
 * Imports may only touch rows whose Name already exists, compared case-insensitively. Shared
 * helpers read timestep text and parse single timestep values.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace PelbeRex.Core
{
    internal abstract class VizDataSheetBase : DataSheet
    {
        protected abstract void PackageRemoved();

        protected internal override void Initialize(DataStore store)
        {
            // This subscription has to be removed in Dispose, otherwise the library keeps the
            // sheet reachable and keeps calling it after disposal.
            Library.PackageRemoved += OnLibraryPackageRemoved;

            base.Initialize(store);
        }

        private void OnLibraryPackageRemoved(object _, EventArgs __)
        {
            this.PackageRemoved();
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is only detached on the first dispose.
            if (!this.IsDisposed)
            {
                Library.PackageRemoved -= OnLibraryPackageRemoved;
            }

            base.Dispose(disposing);
        }

        protected internal override void AddDefaultRecords(DataStore store)
        {
            // Default records declared in metadata are an error, not silently ignored; with none
            // declared, this does nothing.
            if (MetaData.DefaultRecordMetaData.Count > 0)
            {
                CoreShared.ThrowInvalidOperationException("Visualization objects do not support default records.");
            }
        }

        public override void DeleteRows(IEnumerable<DataRow> rows)
        {
            CoreShared.ThrowInvalidOperationException("Visualization objects must be deleted using the viz console or GUI.");
        }

        protected internal override void BeforeImportData(DataTable proposedData, string importFileName)
        {
            base.BeforeImportData(proposedData, importFileName);

            foreach (DataRow dr in proposedData.Rows)
            {
                string name = Convert.ToString(dr["Name"]);

                // Example: with an existing row named Map A, an imported row named map a passes,
                // while Map B throws.
                if (!this.IsExistingName(name))
                {
                    CoreShared.ThrowInvalidOperationException("New visualization objects must be created using the visualization console or the GUI: {0}", name);
                }
            }
        }

        /// <summary>
        /// Returns null for DBNull or empty text, and the trimmed text otherwise. The empty check
        /// runs before trimming, so whitespace-only text comes back as "".
        /// </summary>
        protected string GetTimestepText(DataRow dr, string columnName)
        {
            if (dr[columnName] == DBNull.Value)
            {
                return null;
            }

            string text = Convert.ToString(dr[columnName]);

            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            return text.Trim();
        }

        /// <summary>
        /// After trimming, exactly "NULL" gives null. Example: " 12 " gives 12, while "-1" or "abc"
        /// throw, and 0 is accepted.
        /// </summary>
        protected int? GetTimestepValue(string text)
        {
            text = text.Trim();

            if (text == "NULL")
            {
                return null;
            }

            if (!int.TryParse(text, out int value))
            {
                CoreShared.ThrowDataException("A line chart timestep must be a positive integer or 'NULL': {0}", text);
            }

            if (value < 0)
            {
                CoreShared.ThrowDataException("A line chart timestep must be a positive integer or 'NULL': {0}", text);
            }

            return value;
        }

        /// <summary>
        /// Linear, case-insensitive scan over the rows that are not deleted.
        /// </summary>
        private bool IsExistingName(string name)
        {
            foreach (DataRow dr in GetData().Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    string testName = Convert.ToString(dr["Name"]);

                    if (string.Compare(name, testName, true) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
