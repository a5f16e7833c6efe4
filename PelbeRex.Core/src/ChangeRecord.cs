namespace PelbeRex.Core
{
    /// <summary>
    /// Stores a single package change record.
    /// </summary>
    public class ChangeRecord
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source"></param>
        /// <param name="text"></param>
        public ChangeRecord(object source, string text)
        {
            // Source is kept as a plain object, so any kind of item can report a change; null is
            // not rejected.
            Source = source;
            Text = text;
        }

        /// <summary>
        /// Source object
        /// </summary>
        public object Source { get; }

        /// <summary>
        /// Message that identifies the change.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Converts to text.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ToString returns only the message, so lists of change records show the text alone.
            return Text;
        }
    }
}
