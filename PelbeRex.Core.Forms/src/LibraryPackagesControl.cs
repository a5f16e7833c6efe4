/*
 * Shows a library's packages in a borderless, full-row-select details list that fills the control.
 * The constructor builds the four columns, and Initialize fills one row per package.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Lists the packages the library uses, with their versions and status.
    /// </summary>
    internal class LibraryPackagesControl : UserControl
    {
        private readonly ListView m_List;

        public LibraryPackagesControl()
        {
            m_List = new ListView();
            m_List.Dock = DockStyle.Fill;
            m_List.View = View.Details;
            m_List.FullRowSelect = true;
            m_List.BorderStyle = BorderStyle.None;
            m_List.Columns.Add("Name", 200);
            m_List.Columns.Add("Description", 250);
            m_List.Columns.Add("Version", 100);
            m_List.Columns.Add("Status", 150);

            this.BackColor = Color.White;
            this.Controls.Add(m_List);
        }

        /// <summary>
        /// All rows are cleared first, so calling this again shows the current packages without
        /// duplicates. BeginUpdate and EndUpdate hold repainting until every row is in; each row's
        /// cells follow the column order, with the display name under Description and the status as
        /// text.
        /// </summary>
        public void Initialize(Library library, IDataFeedExplorer explorer)
        {
            m_List.BeginUpdate();
            m_List.Items.Clear();

            foreach (Package p in library.Packages)
            {
                m_List.Items.Add(new ListViewItem(new string[] { p.Name, p.DisplayName, p.Version, p.GeneralStatus.ToString() }));
            }

            m_List.EndUpdate();
        }
    }
}
