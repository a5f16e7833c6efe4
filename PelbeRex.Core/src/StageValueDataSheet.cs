using System;
using System.Data;
using System.Collections.Generic;

namespace PelbeRex.Core
{
    //------------------------------------------------------------------------------------
    // Datasheet class for stage values.
    //------------------------------------------------------------------------------------
    internal class StageValueDataSheet : DataSheet
    {
        #region Public Methods

        /// <summary>
        /// Automatic stage values are silently kept. The base delete is skipped when every
        /// requested row is automatic.
        /// </summary>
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

            if (rowsList.Count > 0)
            {
                base.DeleteRows(rowsList);
            }
        }
        
        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// One row with IsAuto=1 rejects the entire import before the base class sees it.
        /// </summary>
        protected internal override void BeforeImportData(DataTable proposedData, string importFileName)
        {
            foreach (DataRow dr in proposedData.Rows)
            {
                // IsAuto=1 is not allowed at import!

                if (DataRowIsAutomatic(dr))
                {
                    CoreShared.ThrowDataException("A stage value is incorrectly marked as 'IsAuto'.");
                }
            }

            base.BeforeImportData(proposedData, importFileName);
        }

        protected internal override void AfterImportData(DataTable proposedData, string importFileName)
        {
            // Stage values become pipeline runtime data so
            // we raise a pipeline data changed event here.

            base.AfterImportData(proposedData, importFileName);
            // The event is raised after the base handler so listeners see the completed import.
            Library.RaisePipelineDataChanged(this);
        }

        protected internal override void AfterPasteData(DataTable proposedData)
        {
            // Stage values become pipeline runtime data so
            // we raise a pipeline data changed event here.

            base.AfterPasteData(proposedData);
            Library.RaisePipelineDataChanged(this);
        }

        protected override void OnRowsAdded(object sender, DataSheetRowEventArgs e)
        {
            // Stage values become pipeline runtime data so we raise
            // a pipeline data changed event when rows are added, deleted,
            // or modified.

            base.OnRowsAdded(sender, e);
            Library.RaisePipelineDataChanged(this);
        }

        protected override void OnRowsDeleted(object sender, DataSheetRowEventArgs e)
        {
            base.OnRowsDeleted(sender, e);
            Library.RaisePipelineDataChanged(this);
        }

        protected override void OnRowsModified(object sender, DataSheetRowEventArgs e)
        {
            base.OnRowsModified(sender, e);
            Library.RaisePipelineDataChanged(this);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Null means not automatic. The column value must be a boxed long for the (int)(long)
        /// unbox to succeed.
        /// </summary>
        private static bool DataRowIsAutomatic(DataRow dr)
        {
            if (dr[CoreConstants.DATASHEET_STAGEVALUE_ISAUTO_COLUMN_NAME] == DBNull.Value)
            {
                return false;
            }

            if ((int)(long)dr[CoreConstants.DATASHEET_STAGEVALUE_ISAUTO_COLUMN_NAME] != Booleans.BoolToInt(true))
            {
                return false;
            }

            return true;
        }

        #endregion Private Methods
    }
}
