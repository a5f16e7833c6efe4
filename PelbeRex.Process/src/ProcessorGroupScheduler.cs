using System.Collections.Generic;

namespace PelbeRex.Process
{
    /// <summary>
    /// Hands out processor groups to jobs in turn, one processor at a time: the first processor of
    /// each group, then the second of each group that has one, and so on, starting over when all
    /// processors have been handed out. Each group thus gets jobs in proportion to its processors.
    /// </summary>
    public class ProcessorGroupScheduler
    {
        private readonly object m_Lock = new object();
        private readonly List<KeyValuePair<ProcessorGroup, int>> m_Slots = new List<KeyValuePair<ProcessorGroup, int>>();
        private int m_NextSlot;

        public ProcessorGroupScheduler(ProcessorGroupCollection groups)
        {
            this.Groups = groups;

            int maxProcessors = 0;

            foreach (ProcessorGroup g in groups)
            {
                if (g.MaxProcessors > maxProcessors)
                {
                    maxProcessors = g.MaxProcessors;
                }
            }

            for (int p = 0; p < maxProcessors; p++)
            {
                foreach (ProcessorGroup g in groups)
                {
                    if (p < g.MaxProcessors)
                    {
                        m_Slots.Add(new KeyValuePair<ProcessorGroup, int>(g, p));
                    }
                }
            }
        }

        public ProcessorGroupCollection Groups { get; }

        /// <summary>
        /// The group for the next job; its CurrentProcessor is set to the processor given to that job.
        /// </summary>
        public ProcessorGroup GetNextGroup()
        {
            lock (m_Lock)
            {
                KeyValuePair<ProcessorGroup, int> slot = m_Slots[m_NextSlot];
                m_NextSlot = (m_NextSlot + 1) % m_Slots.Count;

                slot.Key.CurrentProcessor = slot.Value;
                return slot.Key;
            }
        }
    }
}
