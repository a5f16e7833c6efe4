using System.Collections.ObjectModel;

namespace PelbeRex.Process
{
    /// <summary>
    /// Processor groups, keyed by group number.
    /// </summary>
    public class ProcessorGroupCollection : KeyedCollection<int, ProcessorGroup>
    {
        protected override int GetKeyForItem(ProcessorGroup item)
        {
            return item.Group;
        }
    }
}
