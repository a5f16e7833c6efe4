/*
 * Shows a monitor view for model runs, with one grid row per pipeline, a grid of the parallel
 * tasks of the running pipeline, an optional run log text box and a resource monitor panel.
 * InitializeRunMonitor must be called once after construction: it stores the session that almost
 * every other method reads, lays out the panels, fills the pipeline grid, starts a one-second
 * timer and hooks the session's run-started and run-completed events. Each timer tick refreshes
 * pipeline statuses, rebuilds or updates the job grid, appends new run log text and repaints. When
 * a run ends, resource statistics are written to each result scenario that asks for them, and the
 * log is polled once more.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PelbeRex.Core.Forms.Properties;
using PelbeRex.Process;
using PelbeRex.Process.Auth;
using PelbeRex.Apex.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// Used for viewing the status of running, queued, and completed scenarios.
    /// </summary>
    internal class RunMonitor : PelbeRexView
    {
        /// <summary>
        /// Designer container; its components are disposed in Dispose after the monitor's own
        /// cleanup.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        internal SplitContainer SplitContainerMain;
        internal SplitContainer SplitContainerLog;
        internal BasePanel PanelRunLog;
        internal ResourceMonitorPanel PanelResourceMonitor;
        internal TextBox TextBoxRunLog;
        internal Panel PanelResourceFooter;
        internal Button ButtonToggleRunLog;
        internal BasePanel PanelTasksGrid;
        internal BaseDataGridView DataGridViewPipeline;
        private DataGridViewTextBoxColumn ScenarioColumn;
        private DataGridViewTextBoxColumn ResultScenarioColumn;
        private DataGridViewTextBoxColumn StatusTextColumn;
        private DataGridViewImageColumn StatusImageColumn;
        private DataGridViewLinkColumn RunLogColumn;
        internal BasePanel PanelJobsGrid;
        internal BaseDataGridView DataGridViewJob;
        private DataGridViewTextBoxColumn JobScenarioIdColumn;
        private DataGridViewTextBoxColumn JobResultScenarioIdColumn;
        private DataGridViewTextBoxColumn JobNameColumn;
        private DataGridViewTextBoxColumn JobTransformerColumn;
        private DataGridViewTextBoxColumn JobProgressColumn;
        private DataGridViewTextBoxColumn JobStatusColumn;

        /// <summary>
        /// Windows Forms timer, so HandleTimerTick runs on the UI thread and can touch the grids
        /// directly; started in InitializeRunMonitor and stopped in Dispose.
        /// </summary>
        private readonly Timer m_Timer = new Timer();
        /// <summary>
        /// Per result scenario, the number of log characters already appended to TextBoxRunLog, so
        /// each poll fetches only the new tail; cleared with the text box in UpdateLogReadability.
        /// </summary>
        private readonly Dictionary<Scenario, int> m_RunLogOffsets = new Dictionary<Scenario, int>();
        /// <summary>
        /// Null until InitializeRunMonitor runs; the grid, timer and cancel methods dereference it
        /// without a check.
        /// </summary>
        private WinFormSession m_Session;
        /// <summary>
        /// Fill colour for the job progress bars; the painting handler skips its work while this is
        /// null, which is before initialization and after disposal.
        /// </summary>
        private System.Drawing.SolidBrush m_ProgressBrush;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public RunMonitor()
        {
            // Must run before the handlers below are attached, because it creates the grids and
            // the button they hook.
            InitializeComponent();

            // Add event handlers.
            DataGridViewPipeline.CellPainting += HandleDataGridPipelineCellPainting;
            DataGridViewPipeline.CellClick += HandleDataGridPipelineCellClick;
            DataGridViewPipeline.CellContentClick += HandleDataGridPipelineCellContentClick;
            DataGridViewPipeline.ColumnHeaderMouseClick += HandleDataGridPipelineColumnHeaderMouseClick;
            DataGridViewPipeline.CellMouseEnter += HandleDataGridPipelineCellMouseEnter;
            DataGridViewJob.CellPainting += HandleDataGridJobCellPainting;

            // Add commands.
            this.Commands.Add(new Command(
                "ssim_cancel_run",
                "Cancel",
                new CommandExecuteHandler(HandleCommandCancel),
                new CommandUpdateHandler(HandleCommandCancelUpdate)));

            // General settings
            SplitContainerMain.SplitterWidth = 4;
            // Icon shown for this view; the cancel command's enabled state comes from
            // HandleCommandCancelUpdate.
            this.Image16x16 = Resources.TaskMonitor16x16;
            this.ButtonToggleRunLog.Click += HandleButtonToggleRunLogClick;
            // The resource monitor panel receives the same button whose Click toggles the run log
            // here.
            this.PanelResourceMonitor.SetToggleButton(this.ButtonToggleRunLog);
        }

        /// <summary>
        /// Initializes the run monitor.
        /// </summary>
        /// <param name="session">Session object.</param>
        public void InitializeRunMonitor(WinFormSession session)
        {
            // Stored first, because RefreshSplitContainerVisibility and the grid updates below
            // read the session's PipelineRunner.
            m_Session = session;

            // General settings
            DataGridViewPipeline.ApplyFocusColors = false;
            // Selection colours are set to white so selected rows look the same as unselected
            // ones.
            DataGridViewPipeline.DefaultCellStyle.SelectionBackColor = Color.White;
            DataGridViewPipeline.RowsDefaultCellStyle.SelectionBackColor = Color.White;
            DataGridViewPipeline.BackgroundColor = CoreFormsConstants.COLOR_CHILD_WINDOW_BACKGROUND;
            DataGridViewPipeline.RowHeadersVisible = false;
            DataGridViewPipeline.GridColor = Color.LightGray;

            DataGridViewJob.ApplyFocusColors = false;
            DataGridViewJob.DefaultCellStyle.SelectionBackColor = Color.White;
            DataGridViewJob.RowsDefaultCellStyle.SelectionBackColor = Color.White;
            DataGridViewJob.BackgroundColor = CoreFormsConstants.COLOR_CHILD_WINDOW_BACKGROUND;
            DataGridViewJob.RowHeadersVisible = false;
            DataGridViewJob.GridColor = Color.LightGray;

            // Must precede UpdateLogReadability, which reads SplitContainerMain.Panel2Collapsed to
            // decide which log pane to show.
            RefreshSplitContainerVisibility();
            // Lays out the run log pane and resets any text and offsets held from an earlier run.
            UpdateLogReadability();

            // Ini members
            m_ProgressBrush = new SolidBrush(CoreFormsConstants.COLOR_RUN_MONITOR_PROGRESS);

            // Update user interface elements
            UpdatePipelineGrid();
            // Rows must exist before UpdateController, which walks them and fills status cells
            // from each row's Tag.
            UpdateController();

            // Start the timer and update events
            m_Timer.Tick += HandleTimerTick;
            // Run start and end arrive as session events; the timer handles the polling between
            // them.
            m_Session.ModelRunStarted += HandleModelRunStarted;
            m_Session.ModelRunCompleted += HandleModelRunCompleted;
            // One tick per second; the interval is in milliseconds.
            m_Timer.Interval = 1 * 1000;
            m_Timer.Start();

            // Samples resource use of this application's own process by its process id.
            PanelResourceMonitor.StartSampling(
                System.Diagnostics.Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Release unmanaged resources and optionally cleanup managed resources.
        /// </summary>
        /// <param name="disposing">Whether to cleanup managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Guards against a second Dispose call unhooking handlers and disposing the brush
                // twice.
                if (!this.IsDisposed)
                {
                    m_Timer.Stop();
                    m_Timer.Tick -= HandleTimerTick;
                    // Unhooks what InitializeRunMonitor hooked, so the session no longer holds a
                    // reference back to this view.
                    m_Session.ModelRunStarted -= HandleModelRunStarted;
                    m_Session.ModelRunCompleted -= HandleModelRunCompleted;
                    PanelResourceMonitor.StopSampling();

                    // Dispose of members
                    if (m_ProgressBrush != null)
                    {
                        m_ProgressBrush.Dispose();
                        // Setting the brush to null also stops HandleDataGridJobCellPainting from
                        // using it after disposal.
                        m_ProgressBrush = null;
                    }
                }
            }

            // The finally block makes base.Dispose run even if disposing the designer components
            // throws.
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region Command Methods

        /// <summary>
        /// Cancel runs.
        /// </summary>
        /// <param name="c">Command object.</param>
        private void HandleCommandCancel(Command c)
        {
            this.CancelAll();
        }

        /// <summary>
        /// Update the cancel command.
        /// </summary>
        /// <param name="c">Command object.</param>
        private void HandleCommandCancelUpdate(Command c)
        {
            // Cancel is enabled only while at least one pipeline row is queued (None) or Running.
            c.IsEnabled = this.AnyActiveScenarios();
        }
        #endregion

        #region Overridden Methods
      
        /// <summary>
        /// Non UI event to create a context menu item.
        /// </summary>
        /// <returns>A ContextMenuStrip.</returns>
        protected override ContextMenuStrip CreateContextMenuStrip()
        {
            // Returns no menu strip, so this view supplies no context menu of its own.
            return null;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Show / hide the second panel of the split container depending on the
        /// type of scenarios running (i.e. based on whether Multiprocessing is
        /// enabled). In the latter case, hides the split container by collapsing
        /// the second pane.
        /// </summary>
        private void RefreshSplitContainerVisibility()
        {
            // Collapsed by default; it opens only when a runner exists and runs in multiprocessing
            // mode, so a missing runner leaves the job and log area hidden.
            SplitContainerMain.Panel2Collapsed = true;
            if ((m_Session.PipelineRunner != null) && 
                (m_Session.PipelineRunner.IsMultiProcessing))
            {
                SplitContainerMain.Panel2Collapsed = false;
            }
        }

        /// <summary>
        /// Called when the session starts a run; it rebuilds the view for the new runner's
        /// pipelines.
        /// </summary>
        private void HandleModelRunStarted(object sender, EventArgs e)
        {
            // Statistics are reset so the figures recorded at completion cover only this run.
            PanelResourceMonitor.ResetStats();
            UpdatePipelineGrid();
            UpdateController();
            // Visibility is refreshed before UpdateLogReadability, which depends on the main split
            // container's state.
            RefreshSplitContainerVisibility();
            UpdateLogReadability();

            foreach (Pipeline pipeline in m_Session.PipelineRunner.Pipelines)
            {
                // Each pipeline's transformer completion triggers a job grid refresh; the handlers
                // are removed again in HandleModelRunCompleted.
                pipeline.CompleteTransformer += HandlePipelineCompleteTransformer;
            }
        }

        /// <summary>
        /// Runs when the session reports that the run has ended; it walks the same Pipelines
        /// collection to unhook the handlers added at start.
        /// </summary>
        private void HandleModelRunCompleted(object sender, EventArgs e)
        {
            foreach (Pipeline pipeline in m_Session.PipelineRunner.Pipelines)
            {
                pipeline.CompleteTransformer -= HandlePipelineCompleteTransformer;
            }

            // Written to scenarios before the final log poll and grid refresh.
            RecordResourceStats();

            // When the run completes, poll once more to capture any
            // remaining log text from the file
            AppendRunLogText();

            // Update pipeline grid to reflect any failures
            UpdateController();
            UpdateJobGrid();
            this.Invalidate(true);
        }

        /// <summary>
        /// Builds one statistics text block and records it as an Information status on every result
        /// scenario that has IncludeRunPerformanceStatistics set; nothing is written when the
        /// runner is missing or no scenario asks for it.
        /// </summary>
        private void RecordResourceStats()
        {
            PipelineRunner runner = m_Session?.PipelineRunner;
            if (runner == null)
            {
                return;
            }

            // Collect scenarios that have performance statistics enabled
            var scenariosWithStats = new List<Scenario>();
            foreach (Pipeline pipeline in runner.Pipelines)
            {
                if (pipeline.ResultScenario != null &&
                    pipeline.ResultScenario.IncludeRunPerformanceStatistics())
                {
                    scenariosWithStats.Add(pipeline.ResultScenario);
                }
            }

            if (scenariosWithStats.Count == 0)
            {
                return;
            }

            // Find the longest elapsed run time across all pipelines
            TimeSpan elapsed = TimeSpan.Zero;
            // Total time is the longest pipeline timer, not their sum: pipelines that ran for
            // 00:02:10 and 00:05:03 report 00:05:03.
            foreach (Pipeline pipeline in runner.Pipelines)
            {
                if (pipeline.Timer.Elapsed > elapsed)
                {
                    elapsed = pipeline.Timer.Elapsed;
                }
            }

            ResourceMonitorPanel.ResourceStats stats = PanelResourceMonitor.GetStats();

            var message = new System.Text.StringBuilder();
            message.AppendLine();
            message.AppendLine("─────────────────────────────────────");
            message.AppendLine("  Run Statistics");
            // The escaped colons give an hh:mm:ss layout, so 1 hour 2 minutes 3 seconds prints as
            // 01:02:03.
            message.AppendLine($"  Total Time  :  {elapsed:hh\\:mm\\:ss}");
            // CPU and memory lines appear only when the resource monitor took at least one sample;
            // otherwise the block holds only the total time.
            if (stats.SampleCount > 0)
            {
                int jobCount = GetJobCount();
                // The job count suffix is left out when GetJobCount returns zero, for example when
                // there are no pipelines.
                string jobLabel = jobCount > 0 ? $"  ({jobCount} jobs)" : string.Empty;
                message.AppendLine($"  Mean CPU    :  {stats.MeanCpu:F1}%{jobLabel}");
                message.AppendLine($"  Max CPU     :  {stats.MaxCpu:F1}%{jobLabel}");
                // Memory is sampled in megabytes and shown in gigabytes: a mean of 3072 MB prints
                // as 3.00 GB.
                message.AppendLine($"  Mean Memory :  {(stats.MeanRamMb / 1024.0):F2} GB");
                message.AppendLine($"  Max Memory  :  {(stats.MaxRamMb / 1024.0):F2} GB");
            }
            message.AppendLine("─────────────────────────────────────");

            // The text is built once and the same string is recorded on each selected scenario.
            string statsMessage = message.ToString();
            foreach (Scenario scenario in scenariosWithStats)
            {
                scenario.RecordStatus(
                    StatusType.Information,
                    statsMessage);
            }
        }

        /// <summary>
        /// Returns the number of parallel jobs launched by the run.
        /// Derived from the maximum number configured when each pipeline was created.
        /// </summary>
        private int GetJobCount()
        {
            PipelineRunner runner = m_Session?.PipelineRunner;
            if (runner == null)
            {
                return 0;
            }

            if (runner.Pipelines.Count == 0)
            {
                return 0;
            }

            // Reads MaxJobs from the first pipeline only; with no runner or no pipelines the
            // result is 0.
            return runner.Pipelines[0].MaxJobs;
        }

        /// <summary>
        /// Shows / hides the log viewer panels depending on whether the run log
        /// is enabled and the user's license.
        /// </summary>
        private void UpdateLogReadability()
        {
            // Without the advanced run log licence option, the log pane stays collapsed, the
            // toggle button is hidden, and the resource monitor stays in the footer.
            if (!AuthState.GetLicenseShowAdvancedRunlogOptions())
            {
                EnsureSideBySideResourceMonitor();
                SplitContainerLog.Panel2Collapsed = true;
                ButtonToggleRunLog.Visible = false;
            }
            else
            {
                ButtonToggleRunLog.Visible = true;

                // Default: run log hidden, only jobs grid visible
                SplitContainerLog.Panel2Collapsed = true;

                // If the first pane is collapsed, the second pane must
                // also not be collapsed as well.
                if (this.SplitContainerMain.Panel2Collapsed)
                {
                    this.SplitContainerMain.Panel2Collapsed = false;
                    SplitContainerLog.Panel1Collapsed = true;
                }
                else
                {
                    SplitContainerLog.Panel1Collapsed = false;
                }

                // Reset button text
                ButtonToggleRunLog.Text = "▼ Run Log";

                // Clear any residual log text from a previous run
                this.TextBoxRunLog.Clear();
                // Offsets must be cleared with the text, otherwise the next poll would skip log
                // text that the new run's scenarios write from position zero.
                m_RunLogOffsets.Clear();
                SplitContainerLog.Panel2Collapsed = false;
                // With the log pane visible, the resource monitor moves into the run log panel and
                // the footer is removed.
                EnsureStackedResourceMonitor();
            }
        }

        /// <summary>
        /// Restacks <see cref="PanelResourceMonitor"/> inside
        /// <see cref="PanelRunLog"/> and removes it from the lower footer
        /// panel. No-op if already stacked.
        /// </summary>
        private void EnsureStackedResourceMonitor()
        {
            // Membership in PanelRunLog marks the stacked state, so repeated calls leave the
            // controls unchanged.
            if (PanelRunLog.Controls.Contains(PanelResourceMonitor))
            {
                return;
            }
            PanelResourceFooter.Controls.Remove(PanelResourceMonitor);
            this.Controls.Remove(PanelResourceFooter);
            // Docked to the top edge of the run log panel instead of filling the footer.
            PanelResourceMonitor.Dock = DockStyle.Top;
            PanelRunLog.Controls.Add(PanelResourceMonitor);
        }

        /// <summary>
        /// Removes <see cref="PanelResourceMonitor"/> from
        /// <see cref="PanelRunLog"/> and restores it to the full-width footer
        /// panel at the bottom of the page. No-op if already side-by-side.
        /// </summary>
        private void EnsureSideBySideResourceMonitor()
        {
            // Membership in the footer marks the side-by-side state; this and
            // EnsureStackedResourceMonitor move the same control between the two parents.
            if (PanelResourceFooter.Controls.Contains(PanelResourceMonitor))
            {
                return;
            }
            PanelRunLog.Controls.Remove(PanelResourceMonitor);
            PanelResourceMonitor.Dock = DockStyle.Fill;
            PanelResourceFooter.Controls.Add(PanelResourceMonitor);
            // The footer is added back to this view's controls, since EnsureStackedResourceMonitor
            // removed it.
            this.Controls.Add(PanelResourceFooter);
        }

        private void HandleButtonToggleRunLogClick(object sender, EventArgs e)
        {
            ToggleRunLog();
        }

        /// <summary>
        /// Switches the run log pane between shown and hidden, keeping the main split container and
        /// the resource monitor's place consistent with it.
        /// </summary>
        private void ToggleRunLog()
        {
            if (SplitContainerLog.Panel2Collapsed)
            {
                // Expand: show the run log
                if (SplitContainerMain.Panel2Collapsed)
                {
                    // Expand log container and hide grid container if it is not already expanded
                    SplitContainerMain.Panel2Collapsed = false;
                    // When the whole lower area was collapsed, only the log pane is opened,
                    // leaving the job grid pane collapsed.
                    SplitContainerLog.Panel1Collapsed = true;
                }
                SplitContainerLog.Panel2Collapsed = false;
                // The resource monitor moves into the run log panel whenever the log is shown.
                EnsureStackedResourceMonitor();
                ButtonToggleRunLog.Text = "▼ Run Log";
            }
            else
            {
                // Collapse: hide the run log, keep jobs grid visible
                EnsureSideBySideResourceMonitor();
                // The monitor is moved to the footer before the log pane collapses, so it stays
                // visible.
                SplitContainerLog.Panel2Collapsed = true;

                if (SplitContainerLog.Panel1Collapsed)
                {
                    // Both panels are now collapsed so collapse the grid container too
                    SplitContainerMain.Panel2Collapsed = true;
                }
                // The up arrow marks the hidden state; the down arrow marks the shown state.
                ButtonToggleRunLog.Text = "▲ Run Log";
            }
        }

        /// <summary>
        /// Polls each result scenario's run log for text past the stored offset and appends it,
        /// only when the licence option allows the run log view.
        /// </summary>
        private void AppendRunLogText()
        {
            if (!AuthState.GetLicenseShowAdvancedRunlogOptions())
            {
                return;
            }

            PipelineRunner runner = m_Session?.PipelineRunner;
            if (runner == null)
            {
                return;
            }

            foreach (Pipeline pipeline in runner.Pipelines)
            {
                Scenario scenario = pipeline.ResultScenario;
                // A pipeline without a result scenario has no log to read and gets no offset
                // entry.
                if (scenario == null) continue;

                // A scenario seen for the first time starts at offset 0; after a 120-character
                // tail the stored offset becomes 120, and the next poll asks for text from there.
                int offset = m_RunLogOffsets.TryGetValue(scenario, out int o) ? o : 0;
                string text = scenario.GetRunLogTail(offset);
                // An empty tail leaves the offset unchanged.
                if (text.Length == 0) continue;

                AppendTextToRunLogViewer(text);
                m_RunLogOffsets[scenario] = offset + text.Length;
            }
        }

        // Appends text to the run log viewer
        private void AppendTextToRunLogViewer(string text)
        {
            // Returns early once the view or text box is disposed, since the final poll can come
            // late in a run's completion.
            if (this.IsDisposed || this.TextBoxRunLog.IsDisposed)
            {
                return;
            }

            // Trim the log when it gets too large (keep the last 200,000 characters) to prevent performance issues
            const int MaxChars = 1000000;
            // Once the box holds more than 1,000,000 characters, only its last 200,000 are kept
            // before appending, and the caret is moved to the end.
            if (this.TextBoxRunLog.TextLength > MaxChars)
            {
                string current = this.TextBoxRunLog.Text;
                this.TextBoxRunLog.Text = current.Substring(current.Length - 200000);
                this.TextBoxRunLog.SelectionStart = this.TextBoxRunLog.TextLength;
            }

            // AppendText adds at the end and scrolls there, so the newest log lines stay in view.
            this.TextBoxRunLog.AppendText(text);
        }

        private void HandlePipelineCompleteTransformer(object sender, TransformerEventArgs e)
        {
            // BeginInvoke queues UpdateJobGrid on the main form's UI thread, whichever thread
            // raises the transformer event, and returns without waiting.
            m_Session.MainForm.BeginInvoke(
                new CoreFormsShared.DelegateNoArgs(UpdateJobGrid));
        }

        /// <summary>
        /// Refresh order per tick: pipeline statuses first, then the job grid that depends on which
        /// pipeline is running, then log text and resource labels, then a full repaint.
        /// </summary>
        private void HandleTimerTick(object sender, EventArgs e)
        {
            UpdateController();
            UpdateJobGrid();
            AppendRunLogText();
            PanelResourceMonitor.RefreshLabels();
            this.Invalidate(true);
        }

        private void UpdatePipelineGrid()
        {
            // Rows are always cleared first, so with no runner the grid ends up empty.
            DataGridViewPipeline.Rows.Clear();

            if (m_Session.PipelineRunner == null)
            {
                return;
            }

            foreach (Pipeline pipeline in m_Session.PipelineRunner.Pipelines)
            {
                // Values follow the column order: scenario name, result id (null when no result
                // scenario yet), an empty status text, the stop icon and the link text.
                int rIndex = DataGridViewPipeline.Rows.Add(new object[] { 
                    pipeline.Scenario.Name, 
                    pipeline.ResultScenario?.Id.ToString(),
                    DBNull.Value,
                    Resources.Stop16x16,
                    "Run Log"});

                // The Tag holds the pipeline; every grid handler and UpdateController casts Tag
                // back to Pipeline.
                DataGridViewPipeline.Rows[rIndex].Tag = pipeline;
            }

            // The result id column is shown only when the run has more than one pipeline.
            ResultScenarioColumn.Visible = m_Session.PipelineRunner.Pipelines.Count > 1;
        }

        /// <summary>
        /// Refreshes each existing row from its pipeline: result id, status text, status icon and
        /// link colour; rows are not added or removed here.
        /// </summary>
        private void UpdateController()
        {
            if (m_Session.PipelineRunner == null)
            {
                return;
            }

            foreach (DataGridViewRow row in DataGridViewPipeline.Rows)
            {
                Pipeline pipeline = (Pipeline)row.Tag;
                row.Cells[ResultScenarioColumn.Name].Value = pipeline.ResultScenario?.Id.ToString();
                row.Cells[StatusTextColumn.Name].Value = GetStatusText(pipeline.Status);
                row.Cells[StatusImageColumn.Name].Value = GetStatusImage(pipeline.Status);

                DataGridViewLinkCell linkCell = (DataGridViewLinkCell)row.Cells[RunLogColumn.Name];

                // The link is blue once the pipeline reached Success, Failure, Warning or
                // Information, and gray while queued, running or canceled.
                if (HasScenarioRun(pipeline.Status))
                {
                    linkCell.LinkColor = System.Drawing.Color.Blue;
                    linkCell.ActiveLinkColor = System.Drawing.Color.Blue;
                    linkCell.VisitedLinkColor = System.Drawing.Color.Blue;
                }
                else
                {
                    linkCell.LinkColor = System.Drawing.Color.Gray;
                    linkCell.ActiveLinkColor = System.Drawing.Color.Gray;
                    linkCell.VisitedLinkColor = System.Drawing.Color.Gray;
                }
            }
        }

        /// <summary>
        /// Clears the job grid unless a pipeline is running and the runner reports jobs; rebuilds
        /// rows only when their count differs from the runner's job count, then refreshes each
        /// row's status text.
        /// </summary>
        private void UpdateJobGrid()
        {
            Pipeline activePipeline = GetActivePipeline();

            if (activePipeline == null)
            {
                DataGridViewJob.Rows.Clear();
                return;
            }

            // Job count comes from the runner, while the rows are built from each pipeline's
            // current transformer tasks.
            int pipelineJobCount = m_Session.PipelineRunner.GetJobCount();

            if (pipelineJobCount == 0)
            {
                DataGridViewJob.Rows.Clear();
                return;
            }

            // A changed count, such as a new transformer with a different number of tasks, forces
            // a full rebuild; with an equal count the existing rows and their Tags are reused.
            if (DataGridViewJob.Rows.Count != pipelineJobCount)
            {
                DataGridViewJob.Rows.Clear();

                foreach (DataGridViewRow gridRow in DataGridViewPipeline.Rows)
                {
                    Pipeline pipeline = (Pipeline)gridRow.Tag;

                    // Stage, transformer and task list are read under the runner's lock so they
                    // are seen together while the run moves on.
                    lock (m_Session.PipelineRunner.LockObject)
                    {
                        if (pipeline.CurrentStage == null)
                        {
                            continue;
                        }

                        if (pipeline.CurrentStage.CurrentTransformer == null)
                        {
                            continue;
                        }

                        foreach (ParallelTask task in pipeline.CurrentStage.CurrentTransformer.Tasks)
                        {
                            int rIndex = DataGridViewJob.Rows.Add(new object[] {
                            pipeline.Scenario.Id,
                            pipeline.ResultScenario?.Id.ToString(),
                            task.ShortName,
                            pipeline.CurrentStage.CurrentTransformer.DisplayName,
                            null,
                            task.StatusMessage});

                            // The Tag holds the task, read back by the status refresh below and by
                            // the progress painter.
                            DataGridViewJob.Rows[rIndex].Tag = task;
                        }
                    }
                }
            }

            foreach (DataGridViewRow gridJobRow in DataGridViewJob.Rows)
            {
                ParallelTask task = (ParallelTask)gridJobRow.Tag;

                DataGridViewTextBoxCell statusCell = (DataGridViewTextBoxCell)
                    gridJobRow.Cells[JobStatusColumn.Name];

                // Failed tasks get red status text; the message itself is refreshed on every call.
                if (task.Status == TaskStatus.Failure)
                {
                    statusCell.Style.ForeColor = System.Drawing.Color.Red;
                    statusCell.Style.SelectionForeColor = System.Drawing.Color.Red;
                }

                statusCell.Value = task.StatusMessage;
            }
        }

        /// <summary>
        /// Returns the first pipeline row whose status is Running, in grid order, or null when none
        /// is running.
        /// </summary>
        private Pipeline GetActivePipeline()
        {
            foreach (DataGridViewRow row in DataGridViewPipeline.Rows)
            {
                Pipeline pipeline = (Pipeline)row.Tag;
                if (pipeline.Status == TaskStatus.Running)
                {
                    return pipeline;
                }
            }
            return null;
        }

        private void CancelScenario(Pipeline pipeline)
        {
            // Asks for confirmation using the scenario's display name; any answer other than Yes
            // leaves the run untouched.
            if (CoreFormsShared.ApplicationMessageBox(
                Resources.CORE_FORMS_CONFIRM_CANCEL_SINGLE_SCENARIO,
                MessageBoxButtons.YesNo,
                pipeline.Scenario.DisplayName) != DialogResult.Yes)
            {
                return;
            }

            if (m_Session.PipelineRunner == null)
            {
                return;
            }

            // The HourGlass object is disposed when the using block ends, even if Cancel throws.
            using (new HourGlass())
            {   
                m_Session.PipelineRunner.Cancel(pipeline);
            }            
        }

        /// <summary>
        /// One confirmation covers every row; after Yes, only queued (None) and Running pipelines
        /// are passed to Cancel.
        /// </summary>
        private void CancelAll()
        {
            if (CoreFormsShared.ApplicationMessageBox(
                Resources.CORE_FORMS_CONFIRM_CANCEL_ALL_SCENARIOS,
                MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            if (m_Session.PipelineRunner == null)
            {
                return;
            }

            using (new HourGlass())
            {
                foreach (DataGridViewRow row in DataGridViewPipeline.Rows)
                {
                    Pipeline pipeline = (Pipeline)row.Tag;

                    if ((pipeline.Status == TaskStatus.None) || (pipeline.Status == TaskStatus.Running))
                    {
                        m_Session.PipelineRunner.Cancel(pipeline);
                    }
                }
            }
        }

        /// <summary>
        /// Determines if there are any active scenarios.
        /// </summary>
        /// <returns>True if there are any active scenarios, false otherwise.</returns>
        private bool AnyActiveScenarios()
        {
            // Queued (None) and Running count as active; all other statuses do not.
            foreach (DataGridViewRow row in DataGridViewPipeline.Rows)
            {
                Pipeline pipeline = (Pipeline)row.Tag;
                if ((pipeline.Status == TaskStatus.None) || (pipeline.Status == TaskStatus.Running))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Pipeline Grid Events

        private void HandleDataGridPipelineCellPainting(
            object sender, 
            DataGridViewCellPaintingEventArgs e)
        {
            // The status image column header is painted by hand: the normal header first, then a
            // stop icon that is greyed out when nothing can be cancelled.
            if (e.RowIndex == -1 && e.ColumnIndex == StatusImageColumn.Index)
            {
                e.Paint(e.CellBounds, DataGridViewPaintParts.All);

                int w = e.CellBounds.Width / 2;
                int h = e.CellBounds.Height / 2;

                var img = Resources.Stop16x16;
                if (!this.AnyActiveScenarios())
                {
                    img = Resources.StopDisabled16x16;
                }

                // Centres the icon by its 9-pixel half-size offset: a 28-pixel-wide header has w =
                // 14, so the icon starts 5 pixels from the left edge.
                e.Graphics.DrawImage(img, e.CellBounds.Left + w - 9, e.CellBounds.Top + h - 9);

                // Handled stops the grid from painting the header again over the icon.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clicking a row's status icon offers to cancel that pipeline when it is queued or
        /// running; header clicks are handled by HandleDataGridPipelineColumnHeaderMouseClick.
        /// </summary>
        private void HandleDataGridPipelineCellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != StatusImageColumn.Index)
            {
                return;
            }
            
            Pipeline pipeline = (Pipeline)DataGridViewPipeline.Rows[e.RowIndex].Tag;

            // Prompt to cancel a scenario that is running or queued
            if (pipeline.Status == TaskStatus.Running || pipeline.Status == TaskStatus.None)
            {
                CancelScenario(pipeline);
            }            
        }

        private void HandleDataGridPipelineColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Clicking the status icon header cancels all active pipelines after one confirmation.
            if (e.ColumnIndex == StatusImageColumn.Index && this.AnyActiveScenarios())
            {
                this.CancelAll();
            }
        }

        /// <summary>
        /// Opens a log viewer dialog when the Run Log link of a row is clicked.
        /// </summary>
        private void HandleDataGridPipelineCellContentClick(
            object sender, 
            DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != RunLogColumn.Index)
            {
                return;
            }
            
            Pipeline pipeline = (Pipeline)DataGridViewPipeline.Rows[e.RowIndex].Tag;

            // Show the result scenario error if there is one
            if (pipeline.ResultScenario == null)
            {
                if (!String.IsNullOrWhiteSpace(pipeline.ResultScenarioError))
                {
                    RunLogViewerForm log = new RunLogViewerForm();
                    log.SetLogText(pipeline.ResultScenarioError);
                    log.ShowDialog(this);
                }
                return;
            }

            // Prompt for log if scenario is normal or has a failure, warning, information
            if (pipeline.Status == TaskStatus.Failure || pipeline.Status == TaskStatus.Information ||
                pipeline.Status == TaskStatus.Warning || pipeline.Status == TaskStatus.Success)
            {
                // A deleted result scenario opens no dialog.
                if (pipeline.ResultScenario.IsDeleted)
                {
                    return;
                }

                RunLogViewerForm log = new RunLogViewerForm();
                log.SetLogText(pipeline.ResultScenario.RunLog);
                log.ShowDialog(this);
            }
        }

        /// <summary>
        /// Shows the hand cursor only over status icon cells that act on a click: the header while
        /// anything is active, or a row whose pipeline is queued or running.
        /// </summary>
        private void HandleDataGridPipelineCellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // The cursor is reset first so leaving a clickable cell for any other cell restores
            // the default.
            this.DataGridViewPipeline.Cursor = Cursors.Default;
            
            if (e.ColumnIndex != StatusImageColumn.Index)
            {
                return;
            }

            if (e.RowIndex == -1)
            {
                if (this.AnyActiveScenarios())
                {
                    this.DataGridViewPipeline.Cursor = Cursors.Hand;
                }
                else
                {
                    this.DataGridViewPipeline.Cursor = Cursors.Default;
                }

                return;
            }
            
            Pipeline pipeline = (Pipeline)DataGridViewPipeline.Rows[e.RowIndex].Tag;

            if (pipeline.Status == TaskStatus.Running || pipeline.Status == TaskStatus.None)
            {
                this.DataGridViewPipeline.Cursor = Cursors.Hand;
            }
            else
            {
                this.DataGridViewPipeline.Cursor = Cursors.Default;
            }
        }

        private void HandleDataGridPipelineCellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            this.DataGridViewPipeline.Cursor = Cursors.Default;
        }
        #endregion

        #region Job Grid Events        
        /// <summary>
        /// Draws a progress bar in the Progress column for tasks that report a step count; other
        /// cells and tasks without progress get default painting.
        /// </summary>
        private void HandleDataGridJobCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (m_ProgressBrush == null)
            {
                return;
            }

            // Zero-width cells, such as hidden ones, are skipped.
            if (e.CellBounds.Width == 0)
            {
                return;
            }

            if (e.RowIndex < 0 || e.ColumnIndex != JobProgressColumn.Index)
            {
                return;
            }

            ParallelTask task = (ParallelTask)DataGridViewJob.Rows[e.RowIndex].Tag;

            if (task.HasProgress && (task.TotalSteps > 0))
            {
                // The white fill clears the cell before the bar; with CurrentStep at 0 only the
                // white cell and its border are drawn.
                e.Graphics.FillRectangle(Brushes.White, e.CellBounds);

                if (task.CurrentStep > 0)
                {
                    // The bar is inset by 2 pixels on the top and left: a 125-by-22 cell gives a
                    // 120-by-17 bar area.
                    Rectangle rct = new Rectangle(
                        e.CellBounds.Left + 2, 
                        e.CellBounds.Top + 2, 
                        e.CellBounds.Width - 5, 
                        e.CellBounds.Height - 5);

                    // The bar is scaled only while unfinished: 3 of 10 steps in a 120-pixel area
                    // gives 36 pixels, and a step count at or beyond the total fills the full
                    // width.
                    if (task.CurrentStep < task.TotalSteps)
                    {
                        double pct = task.CurrentStep;
                        double total = task.TotalSteps;
                        double width = rct.Width;
                        rct.Width = Convert.ToInt32((pct / total) * width);
                    }

                    // A cell small enough to give a bar of zero or negative size draws no bar.
                    if ((rct.Width > 0) && (rct.Height > 0))
                    {
                        e.Graphics.FillRectangle(m_ProgressBrush, rct);
                    }
                }

                // The border is painted after the bar, and Handled stops default painting from
                // covering it.
                e.Paint(e.CellBounds, DataGridViewPaintParts.Border);
                e.Handled = true;
            }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// True for the four finished statuses; Canceled, None and Running return false.
        /// </summary>
        private static bool HasScenarioRun(TaskStatus status)
        {
            return 
                (status == TaskStatus.Success) || 
                (status == TaskStatus.Failure) || 
                (status == TaskStatus.Warning) || 
                (status == TaskStatus.Information);
        }

        /// <summary>
        /// Finished statuses get their own icons and Canceled the greyed stop icon; None, Running
        /// and any other status get the active stop icon that marks a cancellable row.
        /// </summary>
        private static Image GetStatusImage(TaskStatus status)
        {
            if (status == TaskStatus.Success)
            {
                return Resources.OK16x16;
            }

            if (status == TaskStatus.Warning)
            {
                return Resources.Warning16x16;
            }

            if (status == TaskStatus.Information)
            {
                return Resources.Info16x16;
            }

            if (status == TaskStatus.Failure)
            {
                return Resources.ScenarioFailure16x16;
            }

            if (status == TaskStatus.Canceled)
            {
                return Resources.StopDisabled16x16;
            }

            return Resources.Stop16x16;
        }

        /// <summary>
        /// The four finished statuses all read Done; None reads Queued; any status not listed gives
        /// null, leaving the cell empty.
        /// </summary>
        private static string GetStatusText(TaskStatus status)
        {
            if (status == TaskStatus.Failure || status == TaskStatus.Information ||
                status == TaskStatus.Warning || status == TaskStatus.Success)
            {
                return "Done";
            }

            if (status == TaskStatus.None)
            {
                return "Queued";
            }

            if (status == TaskStatus.Running)
            {
                return "Running";
            }

            if (status == TaskStatus.Canceled)
            {
                return "Canceled";
            }

            return null;
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Builds the control tree: the main split container holds the pipeline grid above and the
        /// log split container below, whose panes hold the job grid and the run log panel, while
        /// the resource monitor starts in the footer panel docked to the bottom of this view.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunMonitor));
            DataGridViewCellStyle dataGridViewCellStyle8 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle9 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle10 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle11 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle12 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle13 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle14 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle15 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle16 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle17 = new DataGridViewCellStyle();
            this.SplitContainerMain = new SplitContainer();
            this.PanelTasksGrid = new BasePanel();
            this.DataGridViewPipeline = new BaseDataGridView();
            this.ScenarioColumn = new DataGridViewTextBoxColumn();
            this.ResultScenarioColumn = new DataGridViewTextBoxColumn();
            this.StatusTextColumn = new DataGridViewTextBoxColumn();
            this.StatusImageColumn = new DataGridViewImageColumn();
            this.RunLogColumn = new DataGridViewLinkColumn();
            this.SplitContainerLog = new SplitContainer();
            this.PanelJobsGrid = new BasePanel();
            this.DataGridViewJob = new BaseDataGridView();
            this.JobScenarioIdColumn = new DataGridViewTextBoxColumn();
            this.JobResultScenarioIdColumn = new DataGridViewTextBoxColumn();
            this.JobNameColumn = new DataGridViewTextBoxColumn();
            this.JobTransformerColumn = new DataGridViewTextBoxColumn();
            this.JobProgressColumn = new DataGridViewTextBoxColumn();
            this.JobStatusColumn = new DataGridViewTextBoxColumn();
            this.PanelRunLog = new BasePanel();
            this.TextBoxRunLog = new TextBox();
            this.PanelResourceMonitor = new ResourceMonitorPanel();
            this.PanelResourceFooter = new Panel();
            this.ButtonToggleRunLog = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainerMain)).BeginInit();
            this.SplitContainerMain.Panel1.SuspendLayout();
            this.SplitContainerMain.Panel2.SuspendLayout();
            this.SplitContainerMain.SuspendLayout();
            this.PanelTasksGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewPipeline)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainerLog)).BeginInit();
            this.SplitContainerLog.Panel1.SuspendLayout();
            this.SplitContainerLog.Panel2.SuspendLayout();
            this.SplitContainerLog.SuspendLayout();
            this.PanelJobsGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewJob)).BeginInit();
            this.PanelRunLog.SuspendLayout();
            this.PanelResourceFooter.SuspendLayout();
            this.SuspendLayout();
            // 
            // SplitContainerMain
            // 
            this.SplitContainerMain.Dock = DockStyle.Fill;
            this.SplitContainerMain.Location = new Point(0, 0);
            this.SplitContainerMain.Margin = new Padding(4, 4, 4, 4);
            this.SplitContainerMain.Name = "SplitContainerMain";
            this.SplitContainerMain.Orientation = Orientation.Horizontal;
            this.SplitContainerMain.Panel1.Controls.Add(this.PanelTasksGrid);
            this.SplitContainerMain.Panel2.Controls.Add(this.SplitContainerLog);
            this.SplitContainerMain.Size = new Size(767, 465);
            this.SplitContainerMain.SplitterDistance = 131;
            this.SplitContainerMain.TabIndex = 1;
            // 
            // PanelTasksGrid
            // 
            this.PanelTasksGrid.BorderColor = Color.LightGray;
            this.PanelTasksGrid.Controls.Add(this.DataGridViewPipeline);
            this.PanelTasksGrid.Dock = DockStyle.Fill;
            this.PanelTasksGrid.Location = new Point(0, 0);
            this.PanelTasksGrid.Margin = new Padding(4, 4, 4, 4);
            this.PanelTasksGrid.Name = "PanelTasksGrid";
            this.PanelTasksGrid.PaintBottomBorder = false;
            this.PanelTasksGrid.PaintLeftBorder = false;
            this.PanelTasksGrid.PaintRightBorder = false;
            this.PanelTasksGrid.PaintTopBorder = false;
            this.PanelTasksGrid.Size = new Size(767, 131);
            this.PanelTasksGrid.TabIndex = 3;
            // 
            // DataGridViewPipeline
            // 
            this.DataGridViewPipeline.AllowUserToAddRows = false;
            this.DataGridViewPipeline.AllowUserToDeleteRows = false;
            this.DataGridViewPipeline.AllowUserToResizeColumns = false;
            this.DataGridViewPipeline.AllowUserToResizeRows = false;
            this.DataGridViewPipeline.ApplyFocusColors = true;
            this.DataGridViewPipeline.BackgroundColor = Color.FromArgb(240, 240, 240);
            this.DataGridViewPipeline.BorderStyle = BorderStyle.None;
            this.DataGridViewPipeline.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
            this.DataGridViewPipeline.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.DataGridViewPipeline.ColumnHeadersHeight = 22;
            this.DataGridViewPipeline.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.DataGridViewPipeline.Columns.AddRange(new DataGridViewColumn[] {
            this.ScenarioColumn,
            this.ResultScenarioColumn,
            this.StatusTextColumn,
            this.StatusImageColumn,
            this.RunLogColumn});
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = Color.White;
            dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = Color.Black;
            dataGridViewCellStyle2.SelectionBackColor = Color.FromArgb(196, 213, 255);
            dataGridViewCellStyle2.SelectionForeColor = Color.Black;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            this.DataGridViewPipeline.DefaultCellStyle = dataGridViewCellStyle2;
            this.DataGridViewPipeline.Dock = DockStyle.Fill;
            this.DataGridViewPipeline.EditMode = DataGridViewEditMode.EditOnEnter;
            this.DataGridViewPipeline.GridColor = Color.FromArgb(208, 215, 229);
            this.DataGridViewPipeline.IsReadOnly = false;
            this.DataGridViewPipeline.Location = new Point(0, 0);
            this.DataGridViewPipeline.Margin = new Padding(4, 4, 4, 4);
            this.DataGridViewPipeline.MultiSelect = false;
            this.DataGridViewPipeline.Name = "DataGridViewPipeline";
            this.DataGridViewPipeline.RowHeadersVisible = false;
            this.DataGridViewPipeline.RowHeadersWidth = 40;
            dataGridViewCellStyle3.BackColor = Color.White;
            dataGridViewCellStyle3.ForeColor = Color.Black;
            dataGridViewCellStyle3.SelectionBackColor = Color.FromArgb(196, 213, 255);
            dataGridViewCellStyle3.SelectionForeColor = Color.Black;
            this.DataGridViewPipeline.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.DataGridViewPipeline.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewPipeline.Size = new Size(767, 131);
            this.DataGridViewPipeline.TabIndex = 0;
            // 
            // ScenarioColumn
            // 
            this.ScenarioColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.ForeColor = Color.Black;
            dataGridViewCellStyle4.Padding = new Padding(5, 0, 0, 0);
            dataGridViewCellStyle4.SelectionForeColor = Color.Black;
            this.ScenarioColumn.DefaultCellStyle = dataGridViewCellStyle4;
            this.ScenarioColumn.HeaderText = "Scenario";
            this.ScenarioColumn.MinimumWidth = 6;
            this.ScenarioColumn.Name = "ScenarioColumn";
            this.ScenarioColumn.ReadOnly = true;
            this.ScenarioColumn.Resizable = DataGridViewTriState.False;
            // 
            // ResultScenarioColumn
            // 
            this.ResultScenarioColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle5.ForeColor = Color.Black;
            dataGridViewCellStyle5.Padding = new Padding(5, 0, 0, 0);
            dataGridViewCellStyle5.SelectionForeColor = Color.Black;
            this.ResultScenarioColumn.DefaultCellStyle = dataGridViewCellStyle5;
            this.ResultScenarioColumn.HeaderText = "Result Id";
            this.ResultScenarioColumn.MinimumWidth = 80;
            this.ResultScenarioColumn.Name = "ResultScenarioColumn";
            this.ResultScenarioColumn.ReadOnly = true;
            this.ResultScenarioColumn.Width = 80;
            // 
            // StatusTextColumn
            // 
            this.StatusTextColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle6.ForeColor = Color.Black;
            dataGridViewCellStyle6.Padding = new Padding(5, 0, 0, 0);
            dataGridViewCellStyle6.SelectionForeColor = Color.Black;
            this.StatusTextColumn.DefaultCellStyle = dataGridViewCellStyle6;
            this.StatusTextColumn.FillWeight = 15F;
            this.StatusTextColumn.HeaderText = "Status";
            this.StatusTextColumn.MinimumWidth = 80;
            this.StatusTextColumn.Name = "StatusTextColumn";
            this.StatusTextColumn.ReadOnly = true;
            this.StatusTextColumn.Width = 80;
            // 
            // StatusImageColumn
            // 
            this.StatusImageColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle7.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle7.ForeColor = Color.Black;
            dataGridViewCellStyle7.NullValue = resources.GetObject("dataGridViewCellStyle5.NullValue");
            dataGridViewCellStyle7.SelectionForeColor = Color.Black;
            this.StatusImageColumn.DefaultCellStyle = dataGridViewCellStyle7;
            this.StatusImageColumn.FillWeight = 8F;
            this.StatusImageColumn.HeaderText = "";
            this.StatusImageColumn.MinimumWidth = 28;
            this.StatusImageColumn.Name = "StatusImageColumn";
            this.StatusImageColumn.ReadOnly = true;
            this.StatusImageColumn.Resizable = DataGridViewTriState.False;
            this.StatusImageColumn.Width = 28;
            // 
            // RunLogColumn
            // 
            this.RunLogColumn.ActiveLinkColor = Color.Blue;
            this.RunLogColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle8.ForeColor = Color.Black;
            dataGridViewCellStyle8.Padding = new Padding(10, 0, 0, 0);
            dataGridViewCellStyle8.SelectionForeColor = Color.Black;
            this.RunLogColumn.DefaultCellStyle = dataGridViewCellStyle8;
            this.RunLogColumn.FillWeight = 15F;
            this.RunLogColumn.HeaderText = "";
            this.RunLogColumn.MinimumWidth = 73;
            this.RunLogColumn.Name = "RunLogColumn";
            this.RunLogColumn.ReadOnly = true;
            this.RunLogColumn.Resizable = DataGridViewTriState.True;
            this.RunLogColumn.Width = 73;
            // 
            // SplitContainerLog
            // 
            this.SplitContainerLog.Dock = DockStyle.Fill;
            this.SplitContainerLog.Location = new Point(0, 0);
            this.SplitContainerLog.Margin = new Padding(4, 4, 4, 4);
            this.SplitContainerLog.Name = "SplitContainerLog";
            this.SplitContainerLog.Orientation = Orientation.Horizontal;
            this.SplitContainerLog.Panel1.Controls.Add(this.PanelJobsGrid);
            this.SplitContainerLog.Panel2.Controls.Add(this.PanelRunLog);
            this.SplitContainerLog.Panel2MinSize = 22;
            this.SplitContainerLog.Size = new Size(767, 330);
            this.SplitContainerLog.SplitterDistance = 179;
            this.SplitContainerLog.TabIndex = 0;
            // 
            // PanelJobsGrid
            // 
            this.PanelJobsGrid.BackColor = SystemColors.AppWorkspace;
            this.PanelJobsGrid.BorderColor = Color.Gray;
            this.PanelJobsGrid.Controls.Add(this.DataGridViewJob);
            this.PanelJobsGrid.Dock = DockStyle.Fill;
            this.PanelJobsGrid.Location = new Point(0, 0);
            this.PanelJobsGrid.Margin = new Padding(4, 4, 4, 4);
            this.PanelJobsGrid.Name = "PanelJobsGrid";
            this.PanelJobsGrid.PaintBottomBorder = true;
            this.PanelJobsGrid.PaintLeftBorder = true;
            this.PanelJobsGrid.PaintRightBorder = true;
            this.PanelJobsGrid.PaintTopBorder = true;
            this.PanelJobsGrid.Size = new Size(767, 179);
            this.PanelJobsGrid.TabIndex = 2;
            // 
            // DataGridViewJob
            // 
            this.DataGridViewJob.AllowUserToAddRows = false;
            this.DataGridViewJob.AllowUserToDeleteRows = false;
            this.DataGridViewJob.AllowUserToResizeColumns = false;
            this.DataGridViewJob.AllowUserToResizeRows = false;
            this.DataGridViewJob.ApplyFocusColors = true;
            this.DataGridViewJob.BackgroundColor = Color.FromArgb(240, 240, 240);
            this.DataGridViewJob.BorderStyle = BorderStyle.None;
            this.DataGridViewJob.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle9.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle9.BackColor = SystemColors.Control;
            dataGridViewCellStyle9.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle9.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle9.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle9.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle9.WrapMode = DataGridViewTriState.False;
            this.DataGridViewJob.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle9;
            this.DataGridViewJob.ColumnHeadersHeight = 22;
            this.DataGridViewJob.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.DataGridViewJob.Columns.AddRange(new DataGridViewColumn[] {
            this.JobScenarioIdColumn,
            this.JobResultScenarioIdColumn,
            this.JobNameColumn,
            this.JobTransformerColumn,
            this.JobProgressColumn,
            this.JobStatusColumn});
            dataGridViewCellStyle10.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle10.BackColor = Color.White;
            dataGridViewCellStyle10.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle10.ForeColor = Color.Black;
            dataGridViewCellStyle10.SelectionBackColor = Color.FromArgb(196, 213, 255);
            dataGridViewCellStyle10.SelectionForeColor = Color.Black;
            dataGridViewCellStyle10.WrapMode = DataGridViewTriState.False;
            this.DataGridViewJob.DefaultCellStyle = dataGridViewCellStyle10;
            this.DataGridViewJob.Dock = DockStyle.Fill;
            this.DataGridViewJob.EditMode = DataGridViewEditMode.EditOnEnter;
            this.DataGridViewJob.GridColor = Color.FromArgb(208, 215, 229);
            this.DataGridViewJob.IsReadOnly = false;
            this.DataGridViewJob.Location = new Point(0, 0);
            this.DataGridViewJob.Margin = new Padding(4, 4, 4, 4);
            this.DataGridViewJob.MultiSelect = false;
            this.DataGridViewJob.Name = "DataGridViewJob";
            this.DataGridViewJob.RowHeadersVisible = false;
            this.DataGridViewJob.RowHeadersWidth = 40;
            dataGridViewCellStyle11.BackColor = Color.White;
            dataGridViewCellStyle11.ForeColor = Color.Black;
            dataGridViewCellStyle11.SelectionBackColor = Color.FromArgb(196, 213, 255);
            dataGridViewCellStyle11.SelectionForeColor = Color.Black;
            this.DataGridViewJob.RowsDefaultCellStyle = dataGridViewCellStyle11;
            this.DataGridViewJob.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.DataGridViewJob.Size = new Size(767, 179);
            this.DataGridViewJob.TabIndex = 1;
            // 
            // JobScenarioIdColumn
            // 
            dataGridViewCellStyle12.ForeColor = Color.Black;
            dataGridViewCellStyle12.Padding = new Padding(5, 0, 0, 0);
            dataGridViewCellStyle12.SelectionForeColor = Color.Black;
            this.JobScenarioIdColumn.DefaultCellStyle = dataGridViewCellStyle12;
            this.JobScenarioIdColumn.HeaderText = "Scenario Id";
            this.JobScenarioIdColumn.MinimumWidth = 90;
            this.JobScenarioIdColumn.Name = "JobScenarioIdColumn";
            this.JobScenarioIdColumn.ReadOnly = true;
            this.JobScenarioIdColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.JobScenarioIdColumn.Width = 90;
            // 
            // JobResultScenarioIdColumn
            // 
            this.JobResultScenarioIdColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle13.ForeColor = Color.Black;
            dataGridViewCellStyle13.Padding = new Padding(5, 0, 0, 0);
            dataGridViewCellStyle13.SelectionForeColor = Color.Black;
            this.JobResultScenarioIdColumn.DefaultCellStyle = dataGridViewCellStyle13;
            this.JobResultScenarioIdColumn.HeaderText = "Result Id";
            this.JobResultScenarioIdColumn.MinimumWidth = 80;
            this.JobResultScenarioIdColumn.Name = "JobResultScenarioIdColumn";
            this.JobResultScenarioIdColumn.ReadOnly = true;
            this.JobResultScenarioIdColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.JobResultScenarioIdColumn.Width = 80;
            // 
            // JobNameColumn
            // 
            dataGridViewCellStyle14.ForeColor = Color.Black;
            dataGridViewCellStyle14.Padding = new Padding(5, 0, 0, 0);
            dataGridViewCellStyle14.SelectionForeColor = Color.Black;
            this.JobNameColumn.DefaultCellStyle = dataGridViewCellStyle14;
            this.JobNameColumn.HeaderText = "Job Id";
            this.JobNameColumn.MinimumWidth = 60;
            this.JobNameColumn.Name = "JobNameColumn";
            this.JobNameColumn.ReadOnly = true;
            this.JobNameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.JobNameColumn.Width = 60;
            // 
            // JobTransformerColumn
            // 
            dataGridViewCellStyle15.ForeColor = Color.Black;
            dataGridViewCellStyle15.SelectionForeColor = Color.Black;
            this.JobTransformerColumn.DefaultCellStyle = dataGridViewCellStyle15;
            this.JobTransformerColumn.HeaderText = "Transformer";
            this.JobTransformerColumn.MinimumWidth = 150;
            this.JobTransformerColumn.Name = "JobTransformerColumn";
            this.JobTransformerColumn.ReadOnly = true;
            this.JobTransformerColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.JobTransformerColumn.Width = 150;
            // 
            // JobProgressColumn
            // 
            dataGridViewCellStyle16.ForeColor = Color.Black;
            dataGridViewCellStyle16.Padding = new Padding(5, 0, 0, 0);
            dataGridViewCellStyle16.SelectionForeColor = Color.Black;
            this.JobProgressColumn.DefaultCellStyle = dataGridViewCellStyle16;
            this.JobProgressColumn.HeaderText = "Progress";
            this.JobProgressColumn.MinimumWidth = 100;
            this.JobProgressColumn.Name = "JobProgressColumn";
            this.JobProgressColumn.ReadOnly = true;
            this.JobProgressColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.JobProgressColumn.Width = 125;
            // 
            // JobStatusColumn
            // 
            this.JobStatusColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle17.ForeColor = Color.Black;
            dataGridViewCellStyle17.Padding = new Padding(5, 0, 0, 0);
            dataGridViewCellStyle17.SelectionForeColor = Color.Black;
            this.JobStatusColumn.DefaultCellStyle = dataGridViewCellStyle17;
            this.JobStatusColumn.HeaderText = "Details";
            this.JobStatusColumn.MinimumWidth = 6;
            this.JobStatusColumn.Name = "JobStatusColumn";
            this.JobStatusColumn.ReadOnly = true;
            this.JobStatusColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // PanelRunLog
            // 
            this.PanelRunLog.BorderColor = Color.Gray;
            this.PanelRunLog.Controls.Add(this.TextBoxRunLog);
            this.PanelRunLog.Dock = DockStyle.Fill;
            this.PanelRunLog.Location = new Point(0, 0);
            this.PanelRunLog.Margin = new Padding(4, 4, 4, 4);
            this.PanelRunLog.Name = "PanelRunLog";
            this.PanelRunLog.PaintBottomBorder = true;
            this.PanelRunLog.PaintLeftBorder = true;
            this.PanelRunLog.PaintRightBorder = true;
            this.PanelRunLog.PaintTopBorder = true;
            this.PanelRunLog.Size = new Size(767, 147);
            this.PanelRunLog.TabIndex = 0;
            // 
            // TextBoxRunLog
            // 
            this.TextBoxRunLog.BackColor = Color.White;
            this.TextBoxRunLog.BorderStyle = BorderStyle.None;
            this.TextBoxRunLog.Dock = DockStyle.Fill;
            this.TextBoxRunLog.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.TextBoxRunLog.HideSelection = false;
            this.TextBoxRunLog.Location = new Point(0, 0);
            this.TextBoxRunLog.Margin = new Padding(4, 4, 4, 4);
            this.TextBoxRunLog.Multiline = true;
            this.TextBoxRunLog.Name = "TextBoxRunLog";
            this.TextBoxRunLog.ReadOnly = true;
            this.TextBoxRunLog.ScrollBars = ScrollBars.Both;
            this.TextBoxRunLog.Size = new Size(767, 147);
            this.TextBoxRunLog.TabIndex = 0;
            this.TextBoxRunLog.WordWrap = false;
            // 
            // PanelResourceMonitor
            // 
            this.PanelResourceMonitor.BackColor = Color.FromArgb(243, 242, 240);
            this.PanelResourceMonitor.Dock = DockStyle.Fill;
            this.PanelResourceMonitor.Location = new Point(0, 0);
            this.PanelResourceMonitor.Margin = new Padding(4, 4, 4, 4);
            this.PanelResourceMonitor.Name = "PanelResourceMonitor";
            this.PanelResourceMonitor.Padding = new Padding(8, 0, 8, 0);
            this.PanelResourceMonitor.Size = new Size(767, 32);
            this.PanelResourceMonitor.TabIndex = 0;
            // 
            // PanelResourceFooter
            // 
            this.PanelResourceFooter.BackColor = SystemColors.Control;
            this.PanelResourceFooter.Controls.Add(this.PanelResourceMonitor);
            this.PanelResourceFooter.Dock = DockStyle.Bottom;
            this.PanelResourceFooter.Location = new Point(0, 433);
            this.PanelResourceFooter.Margin = new Padding(4, 4, 4, 4);
            this.PanelResourceFooter.Name = "PanelResourceFooter";
            this.PanelResourceFooter.Size = new Size(767, 32);
            this.PanelResourceFooter.TabIndex = 2;
            // 
            // ButtonToggleRunLog
            // 
            this.ButtonToggleRunLog.FlatAppearance.BorderSize = 0;
            this.ButtonToggleRunLog.FlatStyle = FlatStyle.Flat;
            this.ButtonToggleRunLog.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ButtonToggleRunLog.Location = new Point(0, 0);
            this.ButtonToggleRunLog.Name = "ButtonToggleRunLog";
            this.ButtonToggleRunLog.Size = new Size(75, 22);
            this.ButtonToggleRunLog.TabIndex = 0;
            this.ButtonToggleRunLog.Text = "▲ Run Log";
            this.ButtonToggleRunLog.UseVisualStyleBackColor = true;
            // 
            // RunMonitor
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.PanelResourceFooter);
            this.Controls.Add(this.SplitContainerMain);
            this.Margin = new Padding(4, 4, 4, 4);
            this.Name = "RunMonitor";
            this.Size = new Size(767, 465);
            this.SplitContainerMain.Panel1.ResumeLayout(false);
            this.SplitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainerMain)).EndInit();
            this.SplitContainerMain.ResumeLayout(false);
            this.PanelTasksGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewPipeline)).EndInit();
            this.SplitContainerLog.Panel1.ResumeLayout(false);
            this.SplitContainerLog.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainerLog)).EndInit();
            this.SplitContainerLog.ResumeLayout(false);
            this.PanelJobsGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridViewJob)).EndInit();
            this.PanelRunLog.ResumeLayout(false);
            this.PanelRunLog.PerformLayout();
            this.PanelResourceFooter.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
