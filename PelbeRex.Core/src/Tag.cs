/*
 * Holds an immutable name and value pair. The constructor rejects a null, empty or whitespace name
 * through CoreShared.ThrowArgumentException, and stores the value exactly as given, including
 * null.
 */
namespace PelbeRex.Core
{
    public class Tag
    {
        private readonly string m_name;
        private readonly object m_value;

        public string Name
        {
            get { return this.m_name; }
        }
        
        public object Value
        {
            get { return this.m_value; }
        }

        public Tag(string name, object value)
        {
            if(string.IsNullOrWhiteSpace(name))
            {
                CoreShared.ThrowArgumentException("The tag name is not valid.");
            }
            
            this.m_name = name;
            this.m_value = value;
        }   
    }
}
