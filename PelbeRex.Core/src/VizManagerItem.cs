/*
 * Holds an integer id, a name and two flags as a mutable record that is visible only inside this
 * assembly.
 */
namespace PelbeRex.Core
{
    internal class VizManagerItem
    {
        private int m_id;
        private string m_name;
        private bool m_isPublish;
        private bool m_isReadOnly;
        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public bool IsPublish
        {
            get { return m_isPublish; }
            set { m_isPublish = value; }
        }
        public bool IsReadOnly
        {
            get { return m_isReadOnly; }
            set { m_isReadOnly = value; }
        }
        /// <summary>
        /// Each argument is stored through its property setter without any check, so a null name or
        /// a negative id is kept as given, and all four values can be changed later.
        /// </summary>
        public VizManagerItem(int id, string name, bool isPublish, bool isReadOnly)
        {
            this.Id = id;
            this.Name = name;
            this.IsPublish = isPublish;
            this.IsReadOnly = isReadOnly;
        }
    }
}
