using System.Data;

namespace PelbeRex.Core
{
    /// <summary>
    /// Provides custom data retrieval for chart variable data.
    /// Override the methods below to implement custom retrieval logic.
    /// </summary>
    public class ChartProvider
    {
        public virtual void RefreshCriteria(DataStore store, Layout layout, Project project)
        {
        }
        
        /// <summary>
        /// Return null to defer to later packages or the built-in query. A non-null table is used
        /// as it is and is not cached.
        /// </summary>
        public virtual DataTable GetData(DataStore store, ChartDescriptor descriptor, DataSheet datasheet)
        {
            return null;
        }

        /// <summary>
        /// Returns a custom validation table for chart criteria
        /// </summary>
        /// <param name="store">Data store for SQL queries</param>
        /// <param name="dataSheetName">Name of the data sheet</param>
        /// <param name="columnName">Name of the column</param>
        /// <param name="project">Project containing scenario configuration</param>
        /// <returns>A validation table, or null to use the default</returns>
        public virtual ValidationTable GetCustomValidationTable(DataStore store, string dataSheetName, string columnName, Project project)
        {
            return null;
        }

        /// <summary>
        /// Return null to defer to other providers. A non-null tag is passed to the chart cache
        /// along with the query.
        /// </summary>
        public virtual string GetCacheTag(ChartDescriptor descriptor)
        {
            return null;
        }
    }
}
