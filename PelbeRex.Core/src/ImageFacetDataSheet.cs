/*
 * Handles pasting image facet data at project scope, where each image must own exactly three facet
 * rows with distinct Variable values. Incoming rows are converted from display values and then
 * validated: every ImageId must name an existing image, and
 * CoreShared.CanImportFacetRecordsForFileViz must accept the rows. Next, the existing facet rows
 * of each incoming image are deleted between BeginDeleteRows and EndDeleteRows. The incoming rows
 * are then merged, so a paste replaces an image's facets instead of adding to them. Deleting rows
 * directly is refused.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace PelbeRex.Core
{
    internal class ImageFacetDataSheet : DataSheet
    {
        internal override void PasteProjectScopedData(DataTable incomingData, DataTransferMethod transferMethod)
        {
            // Display values are converted before validation, so the checks below read stored
            // values such as the integer Variable.
            this.TransformFromDisplayValues(incomingData);
            this.ValidateIncomingData(incomingData);

            Dictionary<int, bool> lookup = CoreShared.CreateFileVizIdLookupForFacetData(incomingData, "ImageId");

            try
            {
                this.BeginDeleteRows();

                foreach (int id in lookup.Keys)
                {
                    DataRow[] rows = CoreShared.GetFileVizFacetRecordRows(id, this.Project, "core_ImageFacet", "ImageId");

                    foreach (DataRow dr in rows)
                    {
                        CoreShared.DeleteTableRow(dr.Table, dr);
                    }
                }
            }
            finally
            {
                // Running in finally keeps EndDeleteRows paired with BeginDeleteRows even when a
                // delete throws.
                this.EndDeleteRows();
            }

            this.Merge(incomingData, null, null);
        }

        public override void DeleteRows(IEnumerable<DataRow> rows)
        {
            CoreShared.ThrowInvalidOperationException("You cannot explicitly delete Image facet data. Please delete the parent Image instead.");
        }

        private void ValidateIncomingData(DataTable incomingData)
        {
            Dictionary<int, bool> lookup = CoreShared.CreateFileVizIdLookupForExistingVisualizations(this.Project, "core_Image");
            Dictionary<int, bool> idLookup = CoreShared.CreateFileVizIdLookupForFacetData(incomingData, "ImageId");

            foreach (int id in idLookup.Keys)
            {
                if (!lookup.ContainsKey(id))
                {
                    CoreShared.ThrowDataException("Attempted to import facet data for non-existent Image Id={0}", id);
                }
            }

            foreach (int id in idLookup.Keys)
            {
                // Selects this image's incoming rows with a filter such as ImageId='7'.
                DataRow[] drs = incomingData.Select(string.Format("ImageId='{0}'", id));

                // Example: two or four rows for image 7 fail here, before the Variable values are
                // checked for uniqueness.
                if (drs.Length != 3)
                {
                    CoreShared.ThrowDataException("Expecting three facet data records for Image Id={0}", id);
                }

                Dictionary<int, bool> vidLookup = new Dictionary<int, bool>();

                foreach (DataRow dr in drs)
                {
                    int vid = Convert.ToInt32(dr["Variable"]);

                    // Example: rows with Variable 4, 4 and 9 fail on the second 4.
                    if (vidLookup.ContainsKey(vid))
                    {
                        CoreShared.ThrowDataException("The facet data Variables must be unique for Image Id={0}", id);
                    }

                    vidLookup.Add(vid, true);
                }

                if (!CoreShared.CanImportFacetRecordsForFileViz(id, this.Project, drs, "core_Image"))
                {
                    // The image row is looked up only so the error can show the image's name.
                    DataRow viz = this.GetImageRow(id);
                    string name = Convert.ToString(viz["Name"]);
                    CoreShared.ThrowDataException(PelbeRex.Core.Properties.Resources.CORE_ERROR_NESTING_CANNOT_IMPORT_FACET_DATA, name);
                }
            }
        }

        /// <summary>
        /// Scans the live rows of core_Image for a matching primary key. Deleted rows are skipped
        /// because reading their current values throws.
        /// </summary>
        private DataRow GetImageRow(int id)
        {
            DataSheet imageSheet = this.Project.GetDataSheet("core_Image");

            foreach (DataRow dr in imageSheet.GetData().Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    if (Convert.ToInt32(dr[imageSheet.PrimaryKeyColumn.Name]) == id)
                    {
                        return dr;
                    }
                }
            }

            CoreShared.ThrowInvalidOperationException("Cannot find image row!");

            return null;
        }
    }
}
