namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Enumerates the types of command buttons 
    /// </summary>
    public enum CommandButtonType
    {
        /// <summary>
        /// Button
        /// </summary>
        Button,

        /// <summary>
        /// Drop-down button
        /// </summary>
        DropDownButton
    }





    /// <summary>
    /// Implements the CommandExecuteHandler delegate
    /// delegate for command execution events.
    /// </summary>
    /// <param name="command">
    /// Command that is executing.
    /// </param>
    public delegate void CommandExecuteHandler(Command command);
}
