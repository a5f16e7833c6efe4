/*
 * Keeps each image row's serialized viz criteria in step with the criteria objects the project
 * holds for each image. When a package is removed, and again on save, every editable row's
 * criteria object is passed to CoreShared.PurgeUnreferencedCriteria with the library. Save then
 * writes any changed criteria back into the rows' Criteria column and finishes with the base save.
 * Imports check each row's Timesteps text as single timesteps or ranges, and rewrite it in a
 * normalized form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace PelbeRex.Core
{
    internal class ImageDataSheet : VizDataSheetBase
    {
        protected override void PackageRemoved()
        {
            this.PurgeUnusedCriteria(GetData());
        }

        protected internal override void Save(DataStore store)
        {
            // Purging runs before extraction, so the purged criteria are what get serialized into
            // the rows.
            this.PurgeUnusedCriteria(GetData(store));

            this.ExtractCriteria(store);

            base.Save(store);
        }

        protected internal override void BeforeImportData(DataTable proposedData, string importFileName)
        {
            base.BeforeImportData(proposedData, importFileName);

            foreach (DataRow dr in proposedData.Rows)
            {
                this.ValidateTimesteps(dr);
            }
        }

        /// <summary>
        /// Each live row gets the project's criteria object for its key, and that object is
        /// serialized into the Criteria column only when it reports pending changes.
        /// </summary>
        private void ExtractCriteria(DataStore store)
        {
            DataTable dt = GetData(store);

            foreach (DataRow dr in dt.Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    int id = Convert.ToInt32(dr[this.PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);
                    // The flag is captured before any revert, so it can be written back after
                    // RejectChanges.
                    bool isReadOnly = CoreShared.GetDataBool(dr, "IsReadOnly");

                    FileVizCriteria c = FileVizCriteriaCollection.GetChoices(id, this.Project);

                    if (c.HasChanges)
                    {
                        dr["Criteria"] = c.Serialize();
                    }

                    // Only rows that existed before and were edited qualify. For a read-only row,
                    // RejectChanges restores the original values and so also discards the Criteria
                    // written just above. Writing IsReadOnly back afterwards leaves the row
                    // Modified again.
                    if (dr.RowState != DataRowState.Added && dr.RowState == DataRowState.Modified)
                    {
                        if (isReadOnly)
                        {
                            // Revert changes
                            dr.RejectChanges();
                            dr["IsReadOnly"] = Booleans.BoolToInt(isReadOnly);
                        }
                    }
                }
            }
        }

        private void ValidateTimesteps(DataRow dr)
        {
            // A null result (DBNull or empty text) means the row has no timesteps, and validation
            // is skipped.
            string text = this.GetTimestepText(dr, "Timesteps");

            if (text == null)
            {
                return;
            }

            List<int> list = new List<int>();

            if (!CoreShared.GetTimestepsListAsInteger_ColChart(text, 0, list))
            {
                CoreShared.ThrowDataException("The image timesteps must be in the format 'T' or 'T1 - T2' (or a combination of these formats): {0}", text);
            }

            // The column is overwritten with the formatted form only after parsing has succeeded.
            dr["Timesteps"] = CoreShared.FormatTimestepsFreeFormAsInteger(text);
        }

        /// <summary>
        /// This only handles rows that are neither deleted nor read-only. A criteria object with no
        /// pending changes is first loaded from the row's Criteria column, so the purge works on
        /// the saved state. If it reports changes afterwards, the image's viz settings are marked
        /// not modified.
        /// </summary>
        private void PurgeUnusedCriteria(DataTable dataTable)
        {
            foreach (DataRow dr in dataTable.Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    if (!CoreShared.GetDataBool(dr, "IsReadOnly"))
                    {
                        int imageId = Convert.ToInt32(dr["ImageId"]);
                        FileVizCriteria c = FileVizCriteriaCollection.GetChoices(imageId, this.Project);

                        if (!c.HasChanges)
                        {
                            c.Deserialize(dr["Criteria"]);
                        }

                        CoreShared.PurgeUnreferencedCriteria(this.Library, c);

                        if (c.HasChanges)
                        {
                            VizSettingsHelper helper = new VizSettingsHelper("core_Image", imageId, this.Project);
                            helper.SetModified(false);
                        }
                    }
                }
            }
        }
    }
}
