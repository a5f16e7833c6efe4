/*
 * Builds a chart filter from a data sheet column: it finds the column tied to a filter source,
 * takes a display name from either the column or the data sheet the column validates against, and
 * turns each row of the column's validation table into an id and name item. JsonChartFilterItem
 * holds one such pair and cannot be changed after construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace PelbeRex.Core
{
    /// <summary>
    /// Class for JSON viz filters
    /// </summary>
    internal class JsonChartFilter
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get { return this.m_name; } }

        private readonly string m_name;

        /// <summary>
        /// List of JsonChartFilterItems
        /// </summary>
        public List<JsonChartFilterItem> Items { get { return this.m_items; } }

        private readonly List<JsonChartFilterItem> m_items = new List<JsonChartFilterItem>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="project"></param>
        /// <param name="descriptor"></param>
        /// <param name="filterSource"></param>
        public JsonChartFilter(Project project, ChartDescriptor descriptor, string filterSource)
        {
            // Only the first matching column is used, and First throws InvalidOperationException
            // if none match.
            DataSheetColumn col = CoreShared.GetColumnsWithFilterSourceReference(descriptor, filterSource, project).First();

            ValidationTable vt = col.ValidationTable;
            // For a data sheet validation, Formula1 is the key passed to GetDataSheet, and the
            // filter takes that sheet's name instead of the column's.
            if (col.ValidationType == ColumnValidationType.IsDataSheet)
            {
                DataSheet ds = project.GetDataSheet(col.Formula1);
                this.m_name = ds.DisplayName;
            }
            else
            {
                this.m_name = col.DisplayName;
            }

            // Items keep the order of SortedView; each row's ValueMember becomes the integer id
            // and its DisplayMember becomes the label.
            foreach (System.Data.DataRowView drv in vt.SortedView)
            {
                this.Items.Add(new JsonChartFilterItem(System.Convert.ToInt32(drv.Row[vt.ValueMember]), System.Convert.ToString(drv.Row[vt.DisplayMember])));
            }

            // The "(Blank)" item is added only for columns that allow nulls, and it always comes
            // after the sorted items.
            if (col.AllowDBNull == true)
            {
                this.Items.Add(new JsonChartFilterItem(CoreConstants.CHART_INCLUDE_DATA_NULL_ID, "(Blank)"));
            }
        }
    }

    /// <summary>
    /// Class for JSON viz filter items
    /// </summary>
    internal class JsonChartFilterItem
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get { return this.m_Id; } }

        private readonly int m_Id;

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get { return this.m_name; } }

        private readonly string m_name;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public JsonChartFilterItem(int id, string name)
        {
            this.m_Id = id;
            this.m_name = name;
        }
    }
}
