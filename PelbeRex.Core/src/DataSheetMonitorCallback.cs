/*
 * Delegate for callbacks that take one DataSheetMonitorEventArgs and return nothing.
 */
namespace PelbeRex.Core
{
    public delegate void DataSheetMonitorCallback(DataSheetMonitorEventArgs e);
}
