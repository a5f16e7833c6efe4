namespace PelbeRex.Process
{
    /// <summary>
    /// A processor group: its number, how many processors it offers and, when a scheduler hands
    /// it out, the processor within it that the job was given.
    /// </summary>
    public class ProcessorGroup
    {
        public ProcessorGroup(ushort group, int maxProcessors)
        {
            this.Group = group;
            this.MaxProcessors = maxProcessors;
        }

        public ushort Group { get; }

        public int MaxProcessors { get; }

        public int CurrentProcessor { get; internal set; }
    }
}
