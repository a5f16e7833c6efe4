/*
 * Raises the library's pipeline-changed notification after any import, paste, row addition,
 * deletion or modification on this sheet. Each override calls the base implementation first, so
 * listeners see the sheet after the base handling has finished.
 */
using System.Data;

namespace PelbeRex.Core
{
    /// <summary>
    /// PipelineDataSheet.
    /// </summary>
    internal class PipelineDataSheet : DataSheet
    {
        protected internal override void AfterImportData(DataTable proposedData, string importFileName)
        {
            base.AfterImportData(proposedData, importFileName);
            this.Library.RaisePipelineDataChanged(this);
        }

        protected internal override void AfterPasteData(DataTable proposedData)
        {
            base.AfterPasteData(proposedData);
            this.Library.RaisePipelineDataChanged(this);
        }

        protected override void OnRowsAdded(object sender, DataSheetRowEventArgs e)
        {
            base.OnRowsAdded(sender, e);
            this.Library.RaisePipelineDataChanged(this);
        }

        protected override void OnRowsDeleted(object sender, DataSheetRowEventArgs e)
        {
            base.OnRowsDeleted(sender, e);
            this.Library.RaisePipelineDataChanged(this);
        }

        protected override void OnRowsModified(object sender, DataSheetRowEventArgs e)
        {
            base.OnRowsModified(sender, e);
            this.Library.RaisePipelineDataChanged(this);
        }
    }
}
