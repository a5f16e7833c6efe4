/*
 * Refuses every import into the external transformer datasheet: the import hook throws before base
 * import handling is reached, so no incoming rows are checked or stored.
 */
using System.Data;

namespace PelbeRex.Core
{
    //------------------------------------------------------------------------------------
    // Datasheet class for external transformers.
    //------------------------------------------------------------------------------------
    internal class TransformerDataSheet : DataSheet
    {
        #region Protected Methods

        /// <summary>
        /// Any import is rejected, even one with an empty table.
        /// </summary>
        protected internal override void BeforeImportData(DataTable proposedData, string importFileName)
        {
            CoreShared.ThrowInvalidOperationException("This datasheet does not support data import.");
        }

        #endregion Protected Methods
    }
}
