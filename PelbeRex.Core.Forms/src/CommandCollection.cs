using System.Collections.ObjectModel;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A collection of commands.
    /// </summary>
    public class CommandCollection : Collection<Command>
    {
    }
}
