/*
 * Shows read-only name and value rows on a white panel. A top-docked, auto-sizing two-column table
 * holds a label for each name and a read-only text box for each value. Each subclass's Initialize
 * clears the table and then adds its rows in a fixed order, so calling it again replaces the rows
 * instead of appending to them. The library summary shows the name, connection string and
 * read-only flag. The project and scenario summaries add ID, owner, description and last-modified
 * time, and the scenario summary also shows its result flag.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The base of the summary panels of the general tab: a two-column table of read-only
    /// property names and values.
    /// </summary>
    internal class PropertiesPanel : UserControl
    {
        private readonly TableLayoutPanel m_Table;

        public PropertiesPanel()
        {
            m_Table = new TableLayoutPanel();
            m_Table.Dock = DockStyle.Top;
            m_Table.AutoSize = true;
            m_Table.ColumnCount = 2;
            // The first column is a fixed 120 pixels for names, and the second takes all remaining
            // width for values.
            m_Table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
            m_Table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_Table.Padding = new Padding(8);

            this.BackColor = Color.White;
            this.Controls.Add(m_Table);
        }

        /// <summary>
        /// Removes the properties shown.
        /// </summary>
        protected void ClearProperties()
        {
            m_Table.Controls.Clear();
            // Resetting RowCount to zero makes AddProperty count rows from the top again; clearing
            // the controls alone would leave the old row count in place.
            m_Table.RowCount = 0;
        }

        /// <summary>
        /// Adds a property row.
        /// </summary>
        protected void AddProperty(string name, string value)
        {
            Label label = new Label();
            label.Text = name + ":";
            label.AutoSize = true;
            label.Margin = new Padding(3, 6, 3, 3);

            TextBox text = new TextBox();
            // A null value shows as an empty box.
            text.Text = value ?? string.Empty;
            text.ReadOnly = true;
            text.BorderStyle = BorderStyle.FixedSingle;
            text.BackColor = Color.White;
            text.Dock = DockStyle.Fill;

            // Adds one row and places the label and text box in it. After two properties RowCount
            // is 2, so the third property goes into row index 2.
            m_Table.RowCount += 1;
            m_Table.Controls.Add(label, 0, m_Table.RowCount - 1);
            m_Table.Controls.Add(text, 1, m_Table.RowCount - 1);
        }
    }

    /// <summary>
    /// The summary of a library: its name, file, owner, description, last change and whether it is read only.
    /// </summary>
    internal class LibraryPropertiesControl : PropertiesPanel
    {
        public void Initialize(Library library)
        {
            this.ClearProperties();
            this.AddProperty("Name", library.Name);
            this.AddProperty("File", library.Connection.ConnectionString);
            this.AddProperty("Read only", library.IsReadOnly ? "Yes" : "No");
        }
    }

    /// <summary>
    /// The summary of a project.
    /// </summary>
    internal class ProjectPropertiesControl : PropertiesPanel
    {
        public void Initialize(Project project, IDataFeedExplorer explorer)
        {
            this.ClearProperties();
            this.AddProperty("Name", project.Name);
            // IDs and timestamps use the current culture, so their text follows the user's
            // regional settings.
            this.AddProperty("ID", project.Id.ToString(System.Globalization.CultureInfo.CurrentCulture));
            this.AddProperty("Owner", project.Owner);
            this.AddProperty("Description", project.Description);
            this.AddProperty("Last modified", project.LastModified.ToString(System.Globalization.CultureInfo.CurrentCulture));
            this.AddProperty("Read only", project.IsReadOnly ? "Yes" : "No");
        }
    }

    /// <summary>
    /// The summary of a scenario.
    /// </summary>
    internal class ScenarioPropertiesControl : PropertiesPanel
    {
        public void Initialize(Scenario scenario, IDataFeedExplorer explorer)
        {
            this.ClearProperties();
            this.AddProperty("Name", scenario.Name);
            this.AddProperty("ID", scenario.Id.ToString(System.Globalization.CultureInfo.CurrentCulture));
            this.AddProperty("Owner", scenario.Owner);
            this.AddProperty("Description", scenario.Description);
            this.AddProperty("Last modified", scenario.LastModified.ToString(System.Globalization.CultureInfo.CurrentCulture));
            this.AddProperty("Result", scenario.IsResult ? "Yes" : "No");
            this.AddProperty("Read only", scenario.IsReadOnly ? "Yes" : "No");
        }
    }
}
