/*
 * Sort and filter state for one named column. The column name is fixed at construction, and every
 * other field can be changed afterwards through its property.
 */
namespace PelbeRex.Core.Forms
{
    internal class MRVSortFilterData
    {
        private readonly string m_columnName;
        private bool m_sortAscending;
        private bool m_userExplicitSort;
        private string m_rowFilter;
        private string m_rowFilterUserSpecified;
        private bool m_includeInSort;
        /// <summary>
        /// Starts true and is not set by the constructor, so every new instance reports FirstTime
        /// until a caller clears it.
        /// </summary>
        private bool m_firstTime = true;

        public string ColumnName
        {
            get { return m_columnName; }
        }
        public bool SortAscending
        {
            get { return m_sortAscending; }
            set { m_sortAscending = value; }
        }
        public bool UserExplicitSort
        {
            get { return m_userExplicitSort; }
            set { m_userExplicitSort = value; }
        }
        public string RowFilter
        {
            get { return m_rowFilter; }
            set { m_rowFilter = value; }
        }
        public string RowFilterUserSpecified
        {
            get { return m_rowFilterUserSpecified; }
            set { m_rowFilterUserSpecified = value; }
        }
        public bool IncludeInSort
        {
            get { return m_includeInSort; }
            set { m_includeInSort = value; }
        }
        public bool FirstTime
        {
            get { return m_firstTime; }
            set { m_firstTime = value; }
        }
 	    
        /// <summary>
        /// IncludeInSort is not a parameter, so it starts false; the four given values are set
        /// through their properties.
        /// </summary>
        public MRVSortFilterData(string columnName, bool sortAscending, bool userExplicitSort, string rowFilter, string rowFilterUserSpecified)
        {
            m_columnName = columnName;
            this.SortAscending = sortAscending;
            this.UserExplicitSort = userExplicitSort;
            this.RowFilter = rowFilter;
            this.RowFilterUserSpecified = rowFilterUserSpecified;
        }
    }
}
