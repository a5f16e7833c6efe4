/*
 * Shows a read-only details list with one row per data sheet across the given data feeds: the feed
 * and sheet display names, the sheet name and whether the sheet holds data. Each load replaces the
 * earlier rows.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Lists the data sheets of the data feeds shown, and whether each holds data.
    /// </summary>
    internal class DataSourcesControl : UserControl
    {
        private readonly ListView m_List;

        public DataSourcesControl()
        {
            m_List = new ListView();
            m_List.Dock = DockStyle.Fill;
            m_List.View = View.Details;
            m_List.FullRowSelect = true;
            m_List.BorderStyle = BorderStyle.None;
            m_List.Columns.Add("Data Feed", 200);
            m_List.Columns.Add("Datasheet", 200);
            m_List.Columns.Add("Name", 200);
            m_List.Columns.Add("Has Data", 80);

            this.BackColor = Color.White;
            this.Controls.Add(m_List);
        }

        public void Initialize(Library library, IDataFeedExplorer explorer)
        {
            // Only empties the list; rows come from LoadDataFeeds.
            m_List.Items.Clear();
        }

        /// <summary>
        /// Lists the data sheets of the data feeds.
        /// </summary>
        public void LoadDataFeeds(DataFeedCollection dataFeeds)
        {
            // Redrawing is held off while rows are added and resumes at EndUpdate.
            m_List.BeginUpdate();
            m_List.Items.Clear();

            foreach (DataFeed df in dataFeeds)
            {
                foreach (DataSheet ds in df.DataSheets)
                {
                    // Cell values follow the column order set in the constructor; HasData is asked
                    // once per sheet at load time, so the Yes or No shown does not follow later
                    // changes.
                    m_List.Items.Add(new ListViewItem(new string[] { df.DisplayName, ds.DisplayName, ds.Name, ds.HasData() ? "Yes" : "No" }));
                }
            }

            m_List.EndUpdate();
        }
    }
}
