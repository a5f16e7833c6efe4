/*
 * Keeps each map row's serialized Criteria column in step with the in-memory criteria choices for
 * that map, and checks map timesteps on import. On save, PersistVisualization first loads stored
 * criteria into choices that have no pending changes. UpdateState then writes changed choices back
 * into the rows and rolls back edits to read-only rows, and only after that does the base save
 * run. The same loading step runs on the sheet's current data when a package is removed. Imported
 * rows have their Timesteps text checked and rewritten in a normalized form.
 */
using System;
using System.Data;
using System.Globalization;
using System.Collections.Generic;

namespace PelbeRex.Core
{
    //------------------------------------------------------------------------------------
    // Datasheet class for maps, map variables, and color schemes.
    //------------------------------------------------------------------------------------
    internal class MapDataSheet : VizDataSheetBase
    {
        #region Protected Methods

        protected override void PackageRemoved()
        {
            PersistVisualization(GetData());
        }

        protected internal override void Save(DataStore store)
        {
            // Order matters here: choices are loaded from the rows before UpdateState serializes
            // any changed choices back into those same rows.
            PersistVisualization(GetData(store));
            UpdateState(store);
            base.Save(store);
        }

        protected internal override void BeforeImportData(DataTable proposedData, string importFileName)
        {
            // Base import handling runs first, then each proposed row's timesteps are checked; one
            // bad row aborts the whole import.
            base.BeforeImportData(proposedData, importFileName);

            foreach (DataRow dr in proposedData.Rows)
            {
                SanitizeTimesteps(dr);
            }
        }

        #endregion Protected Methods

        #region Private Methods

        private void UpdateState(DataStore store)
        {
            foreach (DataRow dr in GetData(store).Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    // The primary key value is the map id used to fetch that map's criteria
                    // choices from the project.
                    int fileVizId = Convert.ToInt32(dr[PrimaryKeyColumn.Name], CultureInfo.InvariantCulture);
                    bool isReadOnly = CoreShared.GetDataBool(dr, "IsReadOnly");

                    FileVizCriteria fileVizCriteria = FileVizCriteriaCollection.GetChoices(fileVizId, Project);

                    if (fileVizCriteria.HasChanges)
                    {
                        dr["Criteria"] = fileVizCriteria.Serialize();
                    }

                    // Only rows in the Modified state get past this test, so newly added rows are
                    // never rolled back.
                    if ((dr.RowState != DataRowState.Added) && (dr.RowState == DataRowState.Modified))
                    {
                        if (isReadOnly)
                        {
                            // Don't allow modifications to read-only records

                            dr.RejectChanges();
                            // The flag was read before the rollback, from the edited values, and
                            // is written back afterwards, so a row marked read-only keeps that
                            // mark.
                            dr["IsReadOnly"] = Booleans.BoolToInt(isReadOnly);
                        }
                    }
                }
            }
        }

        private void SanitizeTimesteps(DataRow row)
        {
            string timesteps = GetTimestepText(row, "Timesteps");
            // Rows whose timestep text comes back null are left unchanged.
            if (timesteps == null) return;

            List<int> timestepList = new List<int>();
            // Input such as '3' or '1 - 5' parses into integers; anything else throws a data
            // exception that quotes the offending text.
            if (!CoreShared.GetTimestepsListAsInteger_ColChart(timesteps, 0, timestepList))
            {
                CoreShared.ThrowDataException("The map timesteps must be in the format 'T' or 'T1 - T2' (or a combination of these formats): {0}", new string[] { timesteps });
            }

            // The stored text is replaced by the normalized form built from the same input.
            row["Timesteps"] = CoreShared.FormatTimestepsFreeFormAsInteger(timesteps);
        }

        private void PersistVisualization(DataTable dt)
        {
            // NOTES:
            // (1) Do not persist changes if the row is marked read-only.

            foreach (DataRow dr in dt.Rows)
            {
                // Deleted rows are skipped because their current values cannot be read. Read-only
                // rows are skipped so their stored criteria are never reloaded or purged.
                if (dr.RowState != DataRowState.Deleted && CoreShared.GetDataBool(dr, "IsReadOnly") == false)
                {
                    int fileVizId = Convert.ToInt32(dr[MapColumn.MapId.ToString()]);
                    FileVizCriteria fileVizCriteria = FileVizCriteriaCollection.GetChoices(fileVizId, Project);

                    // Choices already changed in memory take precedence over the stored text; only
                    // unchanged choices are reloaded from the row.
                    if (!fileVizCriteria.HasChanges)
                    {
                        fileVizCriteria.Deserialize(dr["Criteria"]);
                    }

                    // The purge runs on every eligible row, whether its choices were just reloaded
                    // or already held changes.
                    CoreShared.PurgeUnreferencedCriteria(Library, fileVizCriteria);

                    if (fileVizCriteria.HasChanges)
                    {
                        VizSettingsHelper settingsHelper = new VizSettingsHelper("core_Map", fileVizId, Project);
                        // When the choices carry changes, this map's visualization settings are
                        // flagged as unmodified.
                        settingsHelper.SetModified(false);
                    }
                }
            }
        }

        #endregion Private Methods
    }
}
