/*
 * A ChangeRecord subtype that passes its source and text to the base unchanged.
 */
namespace PelbeRex.Core
{
    internal class ReadOnlyChangeRecord : ChangeRecord
    {
        public ReadOnlyChangeRecord(object source, string text) : base(source, text) { }
    }
}
