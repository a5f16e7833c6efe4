namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Implements the CommandUpdateHandler delegate
    /// delegate for command status update events.
    /// </summary>
    /// <param name="command">
    /// Command that is updating status.
    /// </param>
    public delegate void CommandUpdateHandler(Command command);
}
