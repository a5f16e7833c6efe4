/*
 * Shows a scenario's pipeline data in a multi-row grid that fills the view. InitializeView creates
 * the grid, so it must run before LoadDataFeed, EnableView or RefreshControls, which all forward
 * to the grid. Loading also copies the grid's commands into this view's own commands.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The view of a scenario's pipeline (core_Pipeline): the stages to run, in a multi-row grid.
    /// </summary>
    [ToolboxItem(false)]
    public class PipelineDataFeedView : DataFeedView
    {
        private MultiRowDataFeedView m_Grid;

        protected internal override void InitializeView()
        {
            base.InitializeView();

            m_Grid = this.Session.CreateMultiRowDataFeedView(this.Scenario, this.ControllingScenario);
            m_Grid.Dock = DockStyle.Fill;
            this.Controls.Add(m_Grid);
        }

        public override void LoadDataFeed(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);
            m_Grid.LoadDataFeed(dataFeed);

            foreach (Command c in m_Grid.Commands)
            {
                this.Commands.Add(c);
            }
        }

        public override void EnableView(bool enable)
        {
            // Enables the grid only when the caller asks for it and the view's own
            // ShouldEnableView check also allows it.
            m_Grid.EnableView(enable && this.ShouldEnableView());
        }

        public override void RefreshControls()
        {
            m_Grid.RefreshControls();
        }
    }
}
