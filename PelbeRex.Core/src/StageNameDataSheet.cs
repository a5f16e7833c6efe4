/*
 * Protects automatic stage name rows, which are rows whose IsAuto column holds the integer for
 * true. Deletion silently drops such rows from the request, and import rejects any incoming row
 * marked automatic before base import handling runs. Rows with a null IsAuto count as not
 * automatic.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace PelbeRex.Core
{
    //------------------------------------------------------------------------------------
    // Datasheet class for stage names.
    //------------------------------------------------------------------------------------
    internal class StageNameDataSheet : DataSheet
    {
        #region Public Methods

        public override void DeleteRows(IEnumerable<DataRow> rows)
        {
            List<DataRow> rowsList = new List<DataRow>();

            foreach (DataRow dr in rows)
            {
                if (!DataRowIsAutomatic(dr))
                {
                    rowsList.Add(dr);
                }
            }

            // If every requested row is automatic, the base delete is never called.
            if (rowsList.Count > 0)
            {
                base.DeleteRows(rowsList);
            }
        }

        #endregion Public Methods

        #region Protected Methods
        
        protected internal override void BeforeImportData(DataTable proposedData, string importFileName)
        {
            foreach (DataRow dr in proposedData.Rows)
            {
                // IsAuto=1 is not allowed at import!

                if (DataRowIsAutomatic(dr))
                {
                    CoreShared.ThrowDataException("A stage name is incorrectly marked as 'IsAuto'.");
                }
            }

            // The check runs before the base hook, so a single automatic row aborts the import
            // before base handling begins.
            base.BeforeImportData(proposedData, importFileName);
        }

        #endregion Protected Methods

        #region Private Methods

        private static bool DataRowIsAutomatic(DataRow dr)
        {
            if (dr[CoreConstants.DATASHEET_STAGENAME_ISAUTO_COLUMN_NAME] == DBNull.Value)
            {
                return false;
            }

            // The value is unboxed as a long, so the column must hold a 64-bit integer, which is
            // then compared with the integer for true.
            if ((int)(long)dr[CoreConstants.DATASHEET_STAGENAME_ISAUTO_COLUMN_NAME] != Booleans.BoolToInt(true))
            {
                return false;
            }

            return true;
        }

        #endregion Private Methods
    }
}
