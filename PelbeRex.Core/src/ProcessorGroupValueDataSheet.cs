/*
 * Records, for each processor group on this computer, how many processors are available and how
 * many are enabled. Default records are built from the live processor groups, and only when the
 * platform supports groups. Table validation first rejects Mono and platforms without group
 * support. Then, as single-row validation also does, it checks each row against the current
 * groups: the group must exist, and both counts must lie between zero and that group's processor
 * count.
 */
using System;
using System.Data;
using System.Globalization;

using PelbeRex.Process;

namespace PelbeRex.Core
{
    //------------------------------------------------------------------------------------
    // Datasheet class for processor affinity values.
    //------------------------------------------------------------------------------------
    internal class ProcessorGroupValueDataSheet : DataSheet
    {
        #region Protected Methods

        protected internal override void AddDefaultRecords(DataStore store)
        {
            // On systems without group support the table is left untouched and no change is
            // recorded.
            if (Processor.ProcessorGroupsSupported())
            {
                CreateDefaultData(GetData(store));
                // The change is logged whenever groups are supported, even if CreateDefaultData
                // caught an error and added no rows.
                Changes.Add(new ChangeRecord(this, "Add Default Records"));
            }
        }

        #endregion Protected Methods

        #region Public Methods

        public override void Validate(DataRow proposedRow, DataTransferMethod transferMethod)
        {
            base.Validate(proposedRow, transferMethod);

            // Single-row validation goes straight to the processor checks and does not repeat the
            // Mono and support checks that table validation makes.
            ProcessorGroupCollection processorGroups = Processor.GetProcessorGroups();

            ValidateFromProcessorInfo(proposedRow, processorGroups);
        }

        public override void Validate(DataTable proposedData, DataTransferMethod transferMethod)
        {
            if (CoreShared.IsRunningOnMono)
            {
                CoreShared.ThrowInvalidOperationException("Processor groups are not supported when running under Mono.");
            }

            if (!Processor.ProcessorGroupsSupported())
            {
                CoreShared.ThrowInvalidOperationException("Processor groups require Windows version 7 or greater.");
            }

            base.Validate(proposedData, transferMethod);

            // Groups are read once and shared by every row in the table.
            ProcessorGroupCollection processorGroups = Processor.GetProcessorGroups();

            foreach (DataRow dr in proposedData.Rows)
            {
                ValidateFromProcessorInfo(dr, processorGroups);
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void ValidateFromProcessorInfo(DataRow dr, ProcessorGroupCollection processorGroupCollection)
        {
            int processorGroup = Convert.ToInt32(dr["ProcessorGroup"], CultureInfo.InvariantCulture);
            int processorsAvailable = Convert.ToInt32(dr["ProcessorsAvailable"], CultureInfo.InvariantCulture);
            int processorsEnabled = Convert.ToInt32(dr["ProcessorsEnabled"], CultureInfo.InvariantCulture);

            // The group is checked first, so its processor count is only requested for a group
            // known to exist.
            if (processorGroupCollection.Contains(processorGroup) == false)
            {
                CoreShared.ThrowDataException("The processor group '{0}' does not exist on this computer.", new string[] { processorGroup.ToString() });
            }

            // For example, a group of 64 processors accepts counts from 0 to 64; 65 or -1 throws.
            int maxNumberOfProcessors = Processor.GetProcessorCount((ushort)processorGroup);

            if (processorsAvailable < 0 || processorsAvailable > maxNumberOfProcessors)
            {
                // The error message shows the column's display name rather than its internal name.
                DataSheetColumn column = Columns["ProcessorsAvailable"];
                CoreShared.ThrowDataException("The value for '{0}' is not valid for processor group '{1}'.", 
                    new string[] { column.DisplayName, processorGroup.ToString() });
            }

            if (processorsEnabled < 0 || processorsEnabled > maxNumberOfProcessors)
            {
                DataSheetColumn column = Columns["ProcessorsEnabled"];
                CoreShared.ThrowDataException("The value for '{0}' is not valid for processor group '{1}'.",
                    new string[] { column.DisplayName, processorGroup.ToString() });
            }
        }

        private static void CreateDefaultData(DataTable dt)
        {
            // Any exception, whether from reading groups or from adding rows, is swallowed, and
            // the table keeps whatever rows it has at that point.
            try
            {
                ProcessorGroupCollection processorGroups = Processor.GetProcessorGroups();
                // Rows are cleared only after the groups have been read, so a failure while
                // reading them leaves the existing rows in place.
                CoreShared.DeleteAllTableRows(dt);

                foreach (ProcessorGroup processorGroup in processorGroups)
                {
                    DataRow dr = dt.NewRow();
                    dr["ProcessorGroup"] = processorGroup.Group;
                    // Both counts start at the group's maximum, meaning every processor is
                    // available and enabled.
                    dr["ProcessorsAvailable"] = processorGroup.MaxProcessors;
                    dr["ProcessorsEnabled"] = processorGroup.MaxProcessors;

                    dt.Rows.Add(dr);
                }
            }
            catch (Exception)
            {
                // Processor Affinity not available. There's nothing we can do, so ignore.
            }
        }

        #endregion Private Methods
    }
}
