/*
 * Hosts a file-based visualization view: a criteria tree on the left, a panel area on the right
 * holding either a FileVizControl or a message panel, a toolbar of timestep, iteration, pan/zoom
 * and panel-size inputs, and a status line with the expected panel count. Initialize builds all of
 * this once. After that, CreateImages is the central rebuild path, reached from Apply, Enter in
 * the timesteps box, iteration changes, the Options dialog, result-scenario and package changes,
 * and the terminology monitor. Display choices are read from and written to a VizSettingsHelper
 * keyed by the data sheet name and visualization id. The shared flag m_MuteControlEvents is raised
 * around programmatic writes to the toolbar inputs, and the input handlers check it so those
 * writes are not treated as user edits.
 */
namespace PelbeRex.Core.Forms
{
    using System;
    using PelbeRex.Apex.Forms;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// The class declares no Project, Library or Session members of its own, so these and
    /// Image16x16 come from PelbeRexView or one of its bases. m_FileVizControl, the toolbar
    /// controls and the settings helper stay null until Initialize runs, so nearly every member
    /// here assumes Initialize has already completed.
    /// </summary>
    internal class FileVizControlHost : PelbeRexView
    {
        /// <summary>
        /// These tooltips are created with new ToolTip() and are not added to the components
        /// container. That is why UnplugToolTips has to dispose each of them explicitly from
        /// Dispose.
        /// </summary>
        private readonly ToolTip m_ToolTipPan = new ToolTip();
        private readonly ToolTip m_ToolTipInfo = new ToolTip();
        private readonly ToolTip m_ToolTipZoomIn = new ToolTip();
        private readonly ToolTip m_ToolTipZoomOut = new ToolTip();
        private readonly ToolTip m_ToolTipZoomAll = new ToolTip();
        /// <summary>
        /// Set once by Initialize. It keys the saved settings and the per-visualization highlight
        /// color map file name, and it is passed to FileVizControl and to the options form.
        /// </summary>
        private int m_FileVizId;
        /// <summary>
        /// The value "core_Map" switches the view into map mode. That choice affects the icon, the
        /// layout, the Info button and the visualization type passed to the external data download.
        /// </summary>
        private string m_VariablesDataSheetName;
        private string m_FacetDataSheetName;
        private string m_FacetIdColumnName;
        private FileVizControl m_FileVizControl;
        private Layout m_FileVizLayout;
        /// <summary>
        /// Holds a screen position taken from Cursor.Position when the context menu opens. The Copy
        /// to Clipboard handler uses it later to find the panel under the menu.
        /// </summary>
        private Point m_ContextMenuLocation = Point.Empty;
        private VizSettingsHelper m_SettingsHelper;
        /// <summary>
        /// Stays true until the first OnVisibleChanged call applies the splitter settings, and is
        /// false from then on.
        /// </summary>
        private bool m_AllowResize = true;
        /// <summary>
        /// Set by TextChanged when the timesteps text changes while events are not muted, and
        /// cleared at the end of TextBoxTimesteps_Validated. While it is false, both the Validating
        /// and Validated handlers return at once.
        /// </summary>
        private bool m_MonkeyProofingOff;
        /// <summary>
        /// Created near the end of Initialize, so it can still be null if Initialize throws
        /// earlier. Dispose uses ?. for that reason.
        /// </summary>
        private DataSheetMonitor m_FileVizMonitor;
        /// <summary>
        /// True while a deferred criteria refresh is queued on the main form, so that a burst of
        /// row events results in a single queued call.
        /// </summary>
        private bool m_RefreshViewFromDataSheets;
        /// <summary>
        /// True only for the duration of the CreateImages call made by ButtonApply_Click.
        /// </summary>
        private bool m_MutePerformClickEvents;
        /// <summary>
        /// This is a plain flag, not a counter. Any method that sets it and then clears it in a
        /// finally block also ends the mute for its caller. For example, PlugInToolStrip clears it
        /// partway through Initialize. Code that sets the flag must not rely on it staying set
        /// across such a call.
        /// </summary>
        private bool m_MuteControlEvents;

        private IContainer components;
        internal VisualizationStatusStrip StatusStripMain;
        internal ToolStripStatusLabel LabelTotalPanels;
        internal VisualizationToolstrip ToolStripMain;
        internal SplitContainer SplitContainerMain;
        internal Panel PanelFileVizControl;
        internal FileVizCriteriaControl CriteriaControlMain;
        private ContextMenuStrip ContextMenuMain;
        private ToolStripMenuItem CtxMenuShowScenarioName;
        private ToolStripMenuItem CtxMenuShowScenarioId;
        private ToolStripMenuItem CtxMenuShowIndicatorLabel;
        private ToolStripMenuItem CtxMenuShowTimestepLabel;
        private ToolStripMenuItem CtxMenuShowTimestepPrefix;
        private ToolStripSeparator ToolStripSeparator1;
        private ToolStripMenuItem CtxMenuCopyToClipboard;
        private ToolStripSeparator ToolStripSeparator2;
        private ToolStripMenuItem CtxMenuOptions;
        private ToolStripMenuItem CtxMenuShowTimestamp;
        /// <summary>
        /// PanelTimesteps, PanelIteration, ToolbarOptions, PanelSizeControl, ButtonApply,
        /// ButtonOptions and their hosts are built in code by PlugInToolStrip, not by
        /// InitializeComponent. They stay null until Initialize runs, and EnablePanel, DisablePanel
        /// and ProcessCmdKey dereference them without checks.
        /// </summary>
        private FileVizTimestepsControl PanelTimesteps;
        private ToolStripControlHost ToolStripItemTimesteps;
        private FileVizToolbarIterationControl PanelIteration;
        private ToolStripControlHost ToolStripItemIteration;
        private FileVizToolbarOptionsControl ToolbarOptions;
        private ToolStripControlHost ToolStripItemToolbarOptions;
        private FileVizPanelSizeControl PanelSizeControl;
        private ToolStripControlHost ToolStripItemPanelSize;
        private ToolStripButton ButtonOptions;
        private ToolStripButton ButtonApply;

        /// <summary>
        /// Builds only the designer controls. Initialize must be called before the view is shown,
        /// because the toolbar inputs, the settings helper and m_FileVizControl are all created
        /// there.
        /// </summary>
        public FileVizControlHost()
        {
            InitializeComponent();
        }

        /// <summary>
        /// dataSheetName selects map mode when it equals "core_Map" and also keys the saved
        /// settings. The facet sheet and column names are passed through to FileVizControl and the
        /// options form. Initialize creates m_FileVizControl but does not add it to
        /// PanelFileVizControl. Only CreateImages does that, so the panel area stays empty until
        /// the first rebuild.
        /// </summary>
        public void Initialize(int fileVizId, string dataSheetName, string facetDataSheetName, string facetIdColumnName)
        {
            try
            {
                // Control events are muted for the whole setup, so handlers that fire while the
                // toolstrip and criteria are filled do not save settings or rebuild images. The
                // finally block turns them back on even if setup throws.
                m_MuteControlEvents = true;


                // A single DataStore is opened for all setup steps. It is closed when the using
                // block ends, including on the early return.
                using (DataStore ds = this.Project.Library.CreateDataStore())
                {
                    m_FileVizId = fileVizId;
                    m_VariablesDataSheetName = dataSheetName;
                    m_FacetDataSheetName = facetDataSheetName;
                    m_FacetIdColumnName = facetIdColumnName;

                    // The helper must exist before PlugInToolStrip, because creating the toolbar
                    // reads the saved timesteps, iteration and panel size through it.
                    m_SettingsHelper = new VizSettingsHelper(dataSheetName, fileVizId, this.Project);

                    // The order matters here. SetLayout must run before PlugInFileVizControl,
                    // because the control is built with m_FileVizLayout. The control must exist
                    // before PlugInToolStrip, because the timestep and iteration refreshes query
                    // m_FileVizControl.
                    SetImage();
                    SetLayout(ds);
                    PlugInFileVizControl();
                    PlugInToolStrip(ds);
                    PlugInToolTips();

                    // The criteria control receives this host along with the same id, project and
                    // sheet name, and is then filled from the open store.
                    this.CriteriaControlMain.Initialize(fileVizId, this.Project, m_VariablesDataSheetName, this);
                    this.CriteriaControlMain.RefreshView(ds);

                    // Row-change subscriptions are paired with the unsubscribe call in Dispose.
                    SubscribeToRowChanges();

                    // This runs after PlugInFileVizControl and PlugInToolStrip because it reads
                    // m_FileVizControl and the timesteps text box that they create.
                    ComputeAndDisplayTotalPanels(ds);

                    this.ToolStripMain.BackColor = CoreFormsConstants.COLOR_TOOL_STRIP_BACKGROUND;
                    this.StatusStripMain.BackColor = CoreFormsConstants.COLOR_STATUS_STRIP_BACKGROUND;
                    this.SplitContainerMain.BackColor = CoreFormsConstants.COLOR_APPLICATION_BACKGROUND;

                    // Dispose removes these four handlers, the criteria, results and two package
                    // subscriptions, so adding a handler here needs a matching removal there.
                    this.CriteriaControlMain.CriteriaChanged += this.OnFileVizCriteriaChanged;
                    this.Project.Results.CollectionChanged += new EventHandler<EventArgs>(this.OnResultScenariosChanged);
                    this.Library.PackageAdded += new EventHandler<EventArgs>(this.OnLibraryPackagesChanged);
                    this.Library.PackageRemoved += new EventHandler<EventArgs>(this.OnLibraryPackagesChanged);
                    // RastersSynchronized is subscribed here but never removed in Dispose.
                    // m_FileVizControl lives as long as this host.
                    m_FileVizControl.RastersSynchronized += new EventHandler<EventArgs>(this.OnRastersSynchronized);
                    // The Opening handler refreshes the check marks, visibility and enabled state
                    // of the menu items each time the menu appears.
                    this.ContextMenuMain.Opening += new CancelEventHandler(this.OnContextMenuOpening);
                    this.ContextMenuMain.Renderer = new PelbeRexMenuStripRenderer();

                    // The monitor watches core_Terminology, so a terminology change rebuilds the
                    // images and relabels the timestep controls with the new timestep term.
                    m_FileVizMonitor = new DataSheetMonitor(this.Library, "core_Terminology", this.OnFileVizMonitorChanged);

                    // Applies the current timestep term to the timestep label and to the two
                    // context menu items that include it.
                    SetTimestepLabel(ds);

                    return;
                }
            }
            finally
            {
                m_MuteControlEvents = false;
            }
        }

        private void OnFileVizMonitorChanged(DataSheetMonitorEventArgs e)
        {
            this.CreateVisualizations();
            this.LabelTimesteps_Update();
        }

        /// <summary>
        /// Overload used from the monitor callback. No store is open there, so the label is read
        /// from the library alone.
        /// </summary>
        private void LabelTimesteps_Update()
        {
            string tsLabel = CoreShared.GetTimestepLabel(this.Project.Library);
            LabelTimesteps_Update(tsLabel);
        }

        /// <summary>
        /// Variant used during Initialize. It reuses the store that is already open instead of
        /// relying on the library alone.
        /// </summary>
        private void SetTimestepLabel(DataStore dataStore)
        {
            string tsLabel = CoreShared.GetTimestepLabel(this.Project.Library, dataStore);
            LabelTimesteps_Update(tsLabel);
        }

        /// <summary>
        /// Applies one term in three places. For example, a term of "Year" gives the menu texts
        /// "Show Year Label" and "Show Year Prefix".
        /// </summary>
        private void LabelTimesteps_Update(string tsLabel)
        {
            this.PanelTimesteps.LabelTimesteps.Text = tsLabel;
            this.CtxMenuShowTimestepLabel.Text = $"Show {tsLabel} Label";
            this.CtxMenuShowTimestepPrefix.Text = $"Show {tsLabel} Prefix";
        }

        /// <summary>
        /// Public entry point for a full rebuild. It only forwards to CreateImages, so it has the
        /// same preconditions: Initialize must have run.
        /// </summary>
        public void CreateVisualizations()
        {
            CreateImages();
        }

        /// <summary>
        /// Save and restore are called in pairs around rebuilds and zooms, so the panel area keeps
        /// its scroll offset. The position is held inside FileVizControl, not here.
        /// </summary>
        public void SaveScrollPosition()
        {
            m_FileVizControl.SaveScrollPosition();
        }

        public void RestoreScrollPosition()
        {
            m_FileVizControl.RestoreScrollPosition();
        }

        public FileVizCriteriaControl VariablesCriteria
        {
            get
            {
                return this.CriteriaControlMain;
            }
        }

        /// <summary>
        /// Returns null before Initialize runs. SetLayout checks for null for that reason, because
        /// it is first called before the control exists.
        /// </summary>
        public FileVizControl FileVizControl
        {
            get
            {
                return m_FileVizControl;
            }
        }

        /// <summary>
        /// The IsDisposed check keeps a second Dispose(true) call from unsubscribing and disposing
        /// again. The removals assume Initialize ran, since they dereference CriteriaControlMain,
        /// Project and Library.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Event handlers on Project and Library are removed so the long-lived objects do not
            // keep this view alive after it is closed.
            if (disposing && !this.IsDisposed)
            {
                UnplugToolTips();
                UnsubscribeToRowChanges();

                this.CriteriaControlMain.CriteriaChanged -= this.OnFileVizCriteriaChanged;
                this.Project.Results.CollectionChanged -= this.OnResultScenariosChanged;
                this.Library.PackageAdded -= this.OnLibraryPackagesChanged;
                this.Library.PackageRemoved -= this.OnLibraryPackagesChanged;

                // ?. lets Dispose complete when Initialize threw before the monitor was created.
                m_FileVizMonitor?.Dispose();

                // components owns ContextMenuMain, because the designer created the menu with this
                // container.
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // This runs once, on the first visibility change only, because SplitContainer sizing
            // is applied after the control has been laid out.
            if (m_AllowResize)
            {
                CoreFormsShared.SetSplitterDistance(this.SplitContainerMain, 20);
                this.SplitContainerMain.BackColor = CoreFormsConstants.COLOR_APPLICATION_BACKGROUND;
                this.SplitContainerMain.SplitterWidth = 4;
                m_AllowResize = false;
            }
        }

        private void SetImage()
        {
            // The sheet name "core_Map" chooses map mode. It also decides the layout, the Info
            // button and the visualization type in CreateImages.
            if (m_VariablesDataSheetName == "core_Map")
            {
                this.Image16x16 = Core.Forms.Properties.Resources.Map16x16;
            }
            else
            {
                this.Image16x16 = Core.Forms.Properties.Resources.Image16x16;
            }
        }

        /// <summary>
        /// Called twice in a host's life cycle. In Initialize the control does not exist yet, so
        /// only the field is set and PlugInFileVizControl later hands it to the constructor. In
        /// CreateImages the freshly read layout is also pushed into the existing control, so layout
        /// changes appear on the next rebuild.
        /// </summary>
        private void SetLayout(DataStore dataStore)
        {
            if (m_VariablesDataSheetName == "core_Map")
            {
                m_FileVizLayout = CoreShared.GetMapVariableLayout(this.Project, dataStore);
            }
            else
            {
                m_FileVizLayout = CoreShared.GetImageVariableLayout(this.Project, dataStore); ;
            }

            if (this.FileVizControl != null)
            {
                this.FileVizControl.FileVizLayout = m_FileVizLayout;
            }
        }

        /// <summary>
        /// Called once from Initialize, after SetLayout. The control receives the host's context
        /// menu, which lets the Opening and Click handlers here act on its panels. Docking is set
        /// now, but the control is only placed into PanelFileVizControl by CreateImages.
        /// </summary>
        private void PlugInFileVizControl()
        {
            m_FileVizControl = new FileVizControl(m_VariablesDataSheetName, m_FacetDataSheetName, m_FacetIdColumnName);
            m_FileVizControl.Initialize(m_FileVizId, this.Project, m_FileVizLayout, this.ContextMenuMain);
            m_FileVizControl.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Needs ToolbarOptions, which PlugInToolStrip creates, so Initialize calls this after
        /// PlugInToolStrip.
        /// </summary>
        private void PlugInToolTips()
        {
            this.m_ToolTipPan.SetToolTip(this.ToolbarOptions.ButtonPan, "Pan");
            this.m_ToolTipInfo.SetToolTip(this.ToolbarOptions.ButtonInfo, "Identify");
            this.m_ToolTipZoomIn.SetToolTip(this.ToolbarOptions.ButtonZoomIn, "Zoom In");
            this.m_ToolTipZoomOut.SetToolTip(this.ToolbarOptions.ButtonZoomOut, "Zoom Out");
            this.m_ToolTipZoomAll.SetToolTip(this.ToolbarOptions.ButtonZoomExtents, "Zoom Full");
        }

        /// <summary>
        /// Called from Dispose. After it runs, the tooltip fields refer to disposed objects and
        /// must not be reused.
        /// </summary>
        private void UnplugToolTips()
        {
            this.m_ToolTipPan.Dispose();
            this.m_ToolTipInfo.Dispose();
            this.m_ToolTipZoomIn.Dispose();
            this.m_ToolTipZoomOut.Dispose();
            this.m_ToolTipZoomAll.Dispose();
        }

        /// <summary>
        /// Handlers are attached to every data sheet of every data feed that passes
        /// ShouldSubscribeToSheet, as those sheets exist when the call is made. A sheet added to a
        /// feed afterwards is not covered until this method runs again.
        /// </summary>
        private void SubscribeToRowChanges()
        {
            // Unsubscribing first keeps a second call from attaching the handlers twice. Removing
            // a delegate that was never added does nothing.
            UnsubscribeToRowChanges();

            foreach (DataSheet dataSheet in this.Project.DataFeeds.SelectMany(df => df.DataSheets))
            {
                if (CoreFormsShared.ShouldSubscribeToSheet(dataSheet))
                {
                    dataSheet.RowsAdded += DataSheetRowsChanged;
                    dataSheet.RowsDeleted += DataSheetRowsChanged;
                    dataSheet.RowsModified += DataSheetRowsChanged;
                }
            }
        }

        /// <summary>
        /// This uses the same ShouldSubscribeToSheet filter as the subscribe side, so exactly the
        /// same sheets are detached.
        /// </summary>
        private void UnsubscribeToRowChanges()
        {
            foreach (DataSheet dataSheet in this.Project.DataFeeds.SelectMany(df => df.DataSheets))
            {
                if (CoreFormsShared.ShouldSubscribeToSheet(dataSheet))
                {
                    dataSheet.RowsAdded -= DataSheetRowsChanged;
                    dataSheet.RowsDeleted -= DataSheetRowsChanged;
                    dataSheet.RowsModified -= DataSheetRowsChanged;
                }
            }
        }

        /// <summary>
        /// The sender and arguments are ignored, so an added, deleted or modified row in any
        /// subscribed sheet leads to the same refresh. The cast assumes the project session is a
        /// WinFormSession.
        /// </summary>
        private void DataSheetRowsChanged(object sender, DataSheetRowEventArgs e)
        {
            // Several row events in a burst queue only one refresh. The flag stays set until
            // DataSheetRowsChangedAsync clears it on the main form's message loop.
            if (m_RefreshViewFromDataSheets == false)
            {
                m_RefreshViewFromDataSheets = true;
                ((WinFormSession)this.Project.Session).MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(DataSheetRowsChangedAsync), null);
            }
        }

        /// <summary>
        /// This refreshes the criteria tree and the legend nodes only. It does not call
        /// CreateImages, so existing panels keep their images until the user applies again or
        /// another rebuild is triggered.
        /// </summary>
        private void DataSheetRowsChangedAsync()
        {
            using (DataStore ds = this.Library.CreateDataStore())
            {
                this.CriteriaControlMain.RefreshView(ds);
            }

            // The legend nodes are refreshed after the criteria tree, followed by
            // PostProcessLegendNodes. RefreshImages uses the same order.
            m_FileVizControl.RefreshLegendNodes(this.CriteriaControlMain.TreeViewCriteria);
            this.CriteriaControlMain.PostProcessLegendNodes();

            // The flag is cleared only after the refresh completes. If RefreshView throws, the
            // flag stays set and later row changes queue no further refresh.
            m_RefreshViewFromDataSheets = false;
        }

        private void OnRastersSynchronized(object sender, EventArgs e)
        {
            // Extent changes caused by the code's own zoom and extent restore in RefreshImages are
            // muted, so only user panning or zooming is saved as the view extent.
            if (m_MuteControlEvents == false)
            {
                // The control's current extent is stored through the settings helper.
                // RefreshImages later reads it back through GetViewExtent and applies it after
                // zooming to full extent.
                SetViewExtent(m_FileVizControl.ViewExtent);
            }
        }

        /// <summary>
        /// A criteria change updates only the panel count and clears the modified flag. Images are
        /// not rebuilt until Apply, Enter or another rebuild trigger.
        /// </summary>
        private void OnFileVizCriteriaChanged(object sender, EventArgs e)
        {
            using (DataStore ds = this.Project.Library.CreateDataStore())
            {
                ComputeAndDisplayTotalPanels(ds);
                this.SaveSettings(); 
            }
        }

        private void OnResultScenariosChanged(object sender, EventArgs e)
        {
            // Result collection changes are marshalled to the main form with BeginInvoke, so the
            // criteria refresh and image rebuild run on the UI thread after the change completes.
            this.Session.MainForm.BeginInvoke(new CoreFormsShared.DelegateNoArgs(UpdateViewFromResultScenarios));
        }

        /// <summary>
        /// Handles both PackageAdded and PackageRemoved. Unlike the result-scenario handler, this
        /// runs synchronously, refreshing the criteria tree and then rebuilding.
        /// </summary>
        private void OnLibraryPackagesChanged(object sender, EventArgs e)
        {
            using (DataStore ds = this.Library.CreateDataStore())
            {
                this.CriteriaControlMain.RefreshView(ds);
            }

            this.CreateImages();
        }

        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            // The cursor position is captured when the menu opens. The copy command later uses
            // this point, not the point where the menu item was clicked.
            m_ContextMenuLocation = Cursor.Position;

            RasterView view = m_FileVizControl.GetRasterViewAtPoint(m_ContextMenuLocation);
            ImageView image = m_FileVizControl.GetImageViewAtPoint(m_ContextMenuLocation);

            // The check marks mirror the control's current state. The click handlers depend on
            // this, because they negate Checked to get the new value.
            this.CtxMenuShowScenarioName.Checked = m_FileVizControl.ShowScenarioName;
            this.CtxMenuShowScenarioId.Checked = m_FileVizControl.ShowScenarioId;
            this.CtxMenuShowIndicatorLabel.Checked = m_FileVizControl.ShowIndicatorLabel;
            this.CtxMenuShowTimestepLabel.Checked = m_FileVizControl.ShowTimestepLabel;
            this.CtxMenuShowTimestepPrefix.Checked = m_FileVizControl.ShowTimestepPrefix;
            this.CtxMenuShowTimestamp.Checked = m_FileVizControl.ShowTimestamp;

            // The timestep options are hidden when the current descriptors have no Timestep
            // column, because SetRedrawFlags has nulled Timesteps.
            this.CtxMenuShowTimestepLabel.Visible = (m_FileVizControl.Timesteps != null);
            this.CtxMenuShowTimestepPrefix.Visible = (m_FileVizControl.Timesteps != null);

            // The display toggles and Options follow the control's Enabled state. Copy to
            // Clipboard depends only on whether a raster or image view lies under the captured
            // point.
            this.CtxMenuShowScenarioName.Enabled = m_FileVizControl.Enabled;
            this.CtxMenuShowScenarioId.Enabled = m_FileVizControl.Enabled;
            this.CtxMenuShowIndicatorLabel.Enabled = m_FileVizControl.Enabled;
            this.CtxMenuShowTimestepLabel.Enabled = m_FileVizControl.Enabled;
            this.CtxMenuShowTimestepPrefix.Enabled = m_FileVizControl.Enabled;
            this.CtxMenuShowTimestamp.Enabled = m_FileVizControl.Enabled;

            this.CtxMenuCopyToClipboard.Enabled = (view != null || image != null);
            this.CtxMenuOptions.Enabled = m_FileVizControl.Enabled;
        }

        private void CtxMenuShowScenarioName_Click(object sender, EventArgs e)
        {
            // Checked still holds the value from before the click, set in OnContextMenuOpening, so
            // negating it gives the new state. The new state is applied to the control and saved
            // to settings.
            m_FileVizControl.ShowScenarioName = !this.CtxMenuShowScenarioName.Checked;
            // The new value is saved through the settings helper. RefreshProperties then redraws
            // the existing panels, which avoids the cost of CreateImages.
            SetShowScenarioName(m_FileVizControl.ShowScenarioName);
            m_FileVizControl.RefreshProperties();
        }

        /// <summary>
        /// Same pattern as the scenario name toggle: negate the pre-click check, apply it to the
        /// control, save it, and redraw the properties.
        /// </summary>
        private void CtxMenuShowScenarioId_Click(object sender, EventArgs e)
        {
            m_FileVizControl.ShowScenarioId = !this.CtxMenuShowScenarioId.Checked;
            SetShowScenarioId(m_FileVizControl.ShowScenarioId);
            m_FileVizControl.RefreshProperties();
        }

        private void CtxMenuShowIndicatorLabel_Click(object sender, EventArgs e)
        {
            m_FileVizControl.ShowIndicatorLabel = !this.CtxMenuShowIndicatorLabel.Checked;
            SetShowIndicatorLabel(m_FileVizControl.ShowIndicatorLabel);
            m_FileVizControl.RefreshProperties();
        }

        /// <summary>
        /// This item is only visible when Timesteps is not null, so this handler runs only while
        /// the current data has timesteps.
        /// </summary>
        private void CtxMenuShowTimestepLabel_Click(object sender, EventArgs e)
        {
            m_FileVizControl.ShowTimestepLabel = !this.CtxMenuShowTimestepLabel.Checked;
            SetShowTimestepLabel(m_FileVizControl.ShowTimestepLabel);
            m_FileVizControl.RefreshProperties();
        }

        private void CtxMenuShowTimestepPrefix_Click(object sender, EventArgs e)
        {
            m_FileVizControl.ShowTimestepPrefix = !this.CtxMenuShowTimestepPrefix.Checked;
            SetShowTimestepPrefix(m_FileVizControl.ShowTimestepPrefix);
            m_FileVizControl.RefreshProperties();
        }

        /// <summary>
        /// Same pattern as the other toggles, applied to the timestamp flag.
        /// </summary>
        private void CtxMenuShowTimestamp_Click(object sender, EventArgs e)
        {
            m_FileVizControl.ShowTimestamp = !this.CtxMenuShowTimestamp.Checked;
            SetShowTimestamp(m_FileVizControl.ShowTimestamp);
            m_FileVizControl.RefreshProperties();
        }

        private void CtxMenuCopyToClipboard_Click(object sender, EventArgs e)
        {
            // The lookups are repeated with the point captured at Opening, so the copy targets the
            // panel that was under the cursor when the menu appeared.
            RasterView view = m_FileVizControl.GetRasterViewAtPoint(m_ContextMenuLocation);
            ImageView image = m_FileVizControl.GetImageViewAtPoint(m_ContextMenuLocation);

            // A raster view takes precedence over an image view when both lie under the captured
            // point.
            if (view != null)
            {
                view.CopyToClipboard();
            }
            else if (image != null)
            {
                image.CopyToClipboard();
            }
        }

        private void CtxMenuOptions_Click(object sender, EventArgs e)
        {
            this.Options();
        }

        /// <summary>
        /// The form's check boxes are filled from the saved settings, while its fonts come from the
        /// live control. The final argument tells the form whether the current data has timesteps.
        /// </summary>
        private void Options()
        {
            FileVizOptionsForm form = new FileVizOptionsForm();
            form.Initialize(m_FileVizId,
                            this.Project,
                            m_FacetDataSheetName,
                            m_FacetIdColumnName,
                            m_SettingsHelper.GetShowScenarioName(),
                            m_SettingsHelper.GetShowScenarioId(),
                            m_SettingsHelper.GetShowIndicatorLabel(),
                            m_SettingsHelper.GetShowTimestepLabel(),
                            m_SettingsHelper.GetShowTimestepPrefix(),
                            m_SettingsHelper.GetShowTimestamp(),
                            m_SettingsHelper.GetNestLabels(),
                            m_FileVizControl.Font,
                            m_FileVizControl.ScenarioFont,
                            m_FileVizControl.IndicatorFont,
                            m_FileVizControl.TimestepFont,
                            (m_FileVizControl.Timesteps != null));

            // The old NestLabels value is kept so that a full rebuild happens only when nesting or
            // faceting actually changed. Other option changes only refresh the properties of the
            // existing panels.
            bool origNestLabels = m_FileVizControl.NestLabels;

            // Only OK applies anything. Cancelling leaves both the control and the saved settings
            // unchanged.
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // Each value is applied to the control and then saved. Fonts are saved as strings
                // through StringFromFont, under the same keys the Get*Font methods read.
                m_FileVizControl.ShowScenarioName = form.ShowScenarioName;
                m_FileVizControl.ShowScenarioId = form.ShowScenarioId;
                m_FileVizControl.ShowIndicatorLabel = form.ShowIndicatorLabel;
                m_FileVizControl.ShowTimestepLabel = form.ShowTimestepLabel;
                m_FileVizControl.ShowTimestepPrefix = form.ShowTimestepPrefix;
                m_FileVizControl.ShowTimestamp = form.ShowTimestamp;
                m_FileVizControl.NestLabels = form.NestLabels;

                m_FileVizControl.ScenarioFont = form.ScenarioFont;
                m_FileVizControl.IndicatorFont = form.IndicatorFont;
                m_FileVizControl.TimestepFont = form.TimestepFont;

                SetShowScenarioName(form.ShowScenarioName);
                SetShowScenarioId(form.ShowScenarioId);
                SetShowIndicatorLabel(form.ShowIndicatorLabel);
                SetShowTimestepLabel(form.ShowTimestepLabel);
                SetShowTimestepPrefix(form.ShowTimestepPrefix);
                SetShowTimestamp(form.ShowTimestamp);
                SetNestLabels(form.NestLabels);

                SetScenarioFont(form.ScenarioFont);
                SetIndicatorFont(form.IndicatorFont);
                SetTimestepFont(form.TimestepFont);

                bool nestLabelsChanged = (origNestLabels != m_FileVizControl.NestLabels);
                if (form.FacetingChanged || nestLabelsChanged)
                {
                    // A full rebuild can be slow, so it runs with the wait cursor. CreateImages
                    // also shows its own.
                    using (new HourGlass())
                    {
                        this.CreateImages();
                    }
                }
                else
                {
                    // RefreshProperties is skipped when no panels exist, for example while only a
                    // message panel is shown.
                    if (m_FileVizControl.LayoutControl.Controls.Count > 0)
                    {
                        m_FileVizControl.RefreshProperties();
                    }
                }
            }
        }

        /// <param name="text"></param>
        /// <param name="image"></param>
        private void CreateMessagePanel(string text, Image image)
        {
            VisualizationMessageControl messageControl = new VisualizationMessageControl();
            messageControl.Initialize(text, image);
            messageControl.Dock = DockStyle.Fill;
            this.PanelFileVizControl.Controls.Add(messageControl);
        }

        /// <summary>
        /// LockWindowUpdate suppresses drawing during the rebuild. Passing IntPtr.Zero releases the
        /// lock, and the finally block in CreateImages always does this.
        /// </summary>
        private void LockWindowUpdate()
        {
            NativeMethods.LockWindowUpdate(this.Handle);
        }

        private static void UnlockWindowUpdate()
        {
            NativeMethods.LockWindowUpdate(IntPtr.Zero);
        }

        /// <summary>
        /// The rebuild pipeline: read descriptors from the criteria, download any external data,
        /// lock drawing, reload the layout, then either show a message panel or re-add
        /// m_FileVizControl and repopulate it. Any exception is turned into an error panel. The
        /// same FileVizControl instance is reused across rebuilds. Only its settings and contents
        /// change.
        /// </summary>
        private void CreateImages()
        {
            List<DescriptorBase> descriptors = new List<DescriptorBase>();

            // Each descriptor is cast to FileVizDescriptor and copied into a List<DescriptorBase>,
            // which is the shape the download call takes.
            foreach (FileVizDescriptor descriptor in CriteriaControlMain.GetDescriptors())
            {
                descriptors.Add(descriptor);
            }

            bool isMapViz = (m_VariablesDataSheetName == "core_Map");

            // External reference data is downloaded before the window is locked and before the
            // hourglass is shown, so any UI it raises can still paint.
            CoreFormsShared.DownloadExternalReferenceData(descriptors,
                                                          null,
                                                          this.Project,
                                                          (isMapViz == true ? VisualizationType.Map : VisualizationType.Image));
            // From here until the finally block, the host's window is locked against redrawing,
            // whatever path the code takes.
            this.LockWindowUpdate();
            try
            {
                using (new HourGlass())
                {
                    try
                    {
                        // The rebuild opens its own store, separate from any store used by the
                        // handlers that triggered it.
                        using (DataStore ds = this.Project.Library.CreateDataStore())
                        {
                            SetLayout(ds);

                            // Clearing the panel removes either the previous FileVizControl or a
                            // message panel. Every branch below adds exactly one replacement.
                            PanelFileVizControl.Controls.Clear();

                            // With no active result scenarios, the whole view is disabled,
                            // including the criteria, and a message is shown instead.
                            if (CoreShared.GetActiveResultScenarios(this.Project).Count == 0)
                            {
                                // This branch uses a warning icon and disables the view. The
                                // no-descriptor branch below uses an arrow icon and keeps it
                                // enabled.
                                this.CreateMessagePanel("Cannot create a visualization because no applicable result scenarios are selected.\r\n\r\nPlease review the selected scenarios in the Results toolbar.", Core.Forms.Properties.Resources.Warning24x24);
                                this.DisablePanel();
                                return;
                            }

                            // With no descriptors selected, the controls stay enabled so the user
                            // can pick variables and press Apply.
                            m_FileVizControl.Descriptors = CriteriaControlMain.GetDescriptors();
                            if (m_FileVizControl.Descriptors.Count == 0)
                            {
                                this.CreateMessagePanel("Please select at least one variable from the criteria and then press the Apply button.", Core.Forms.Properties.Resources.ArrowBack32x32);
                                EnablePanel(ds);
                                return;
                            }

                            // Timesteps and Iteration are computed first. SetRedrawFlags may then
                            // null them when none of the selected sheets has the column, and
                            // EnablePanel uses the nulls to disable the matching toolbar controls.
                            m_FileVizControl.Timesteps = CreateTimestepList(ds);
                            m_FileVizControl.Iteration = CreateIterationValue(ds);
                            SetRedrawFlags();

                            m_FileVizControl.TimestepLabel = CoreShared.GetTimestepLabel(this.Library);
                            // The same control instance is placed back into the cleared panel, so
                            // anything it holds across rebuilds, such as fonts and the scroll
                            // position, carries over.
                            PanelFileVizControl.Controls.Add(m_FileVizControl);
                            // The count is recomputed only after the descriptors and timesteps
                            // above have been set on the control.
                            ComputeAndDisplayTotalPanels(ds);

                            using (new HourGlass())
                            {
                                // RefreshImages runs first. EnablePanel reads Timesteps and
                                // Iteration as set above to enable the inputs, and
                                // RefreshToolstrip then resets the timesteps text and iteration
                                // bounds from the data under a mute.
                                this.RefreshImages(ds);
                                EnablePanel(ds);
                                RefreshToolstrip(ds);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is shown in the view instead of being rethrown, so
                        // callers such as event handlers never see rebuild failures.
                        string errMsg = "The following error occurred while creating the visualizations:" + Environment.NewLine + Environment.NewLine + ex.Message;
                        this.PanelFileVizControl.Controls.Clear();
                        this.CreateMessagePanel(errMsg, Core.Forms.Properties.Resources.Error32x32);
                        // Clearing the tree leaves the criteria empty until a later RefreshView
                        // refills it, for example after a data sheet, scenario or package change.
                        this.CriteriaControlMain.TreeViewCriteria.Nodes.Clear();
                        this.DisablePanel();
                        return;
                    }
                }
            }
            finally
            {
                UnlockWindowUpdate();
            }
        }

        private void SetRedrawFlags()
        {
            // Only the first active scenario is checked for columns. The caller has already
            // returned when the collection is empty, so First() does not throw there.
            Scenario scenario = CoreShared.GetActiveResultScenarios(this.Project).First();

            if (!AreAnyColumnsPresent(scenario, "Iteration"))
            {
                m_FileVizControl.Iteration = null;
            }

            if (!AreAnyColumnsPresent(scenario, "Timestep"))
            {
                m_FileVizControl.Timesteps = null;
            }
        }

        /// <summary>
        /// Returns true at the first descriptor whose sheet in the given scenario has the column,
        /// and false when no descriptors match or there are none. For example, if one of two
        /// selected sheets has a Timestep column, timesteps are kept for both.
        /// </summary>
        private bool AreAnyColumnsPresent(Scenario scenario, string columnName)
        {
            foreach (FileVizDescriptor descriptor in m_FileVizControl.Descriptors)
            {
                DataSheet dataSheet = scenario.GetDataSheet(descriptor.DatasheetName);

                if (dataSheet.Columns.Contains(columnName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each rebuild reapplies every display setting from storage, so the saved settings decide
        /// how the rebuilt panels look. Values the control held before are used only as font
        /// fallbacks.
        /// </summary>
        private void RefreshImages(DataStore dataStore)
        {
            // The color map hashes are snapshotted before CreateColorMaps runs, so
            // MaybeDeleteAllColorMaps can see which map files were removed, rewritten or newly
            // created.
            Dictionary<string, ColorMapDescriptor> colorMaps = new Dictionary<string, ColorMapDescriptor>();
            FillColorMaps(colorMaps);
            CreateColorMaps(this.Project, dataStore);
            MaybeDeleteAllColorMaps(colorMaps);

            // Flags and fonts are pushed to the control before its RefreshImages call, so the new
            // panels are built with them.
            m_FileVizControl.ShowScenarioName = GetShowScenarioName();
            m_FileVizControl.ShowScenarioId = GetShowScenarioId();
            m_FileVizControl.ShowIndicatorLabel = GetShowIndicatorLabel();
            m_FileVizControl.ShowTimestepLabel = GetShowTimestepLabel();
            m_FileVizControl.ShowTimestepPrefix = GetShowTimestepPrefix();
            m_FileVizControl.ShowTimestamp = GetShowTimestamp();
            m_FileVizControl.NestLabels = GetNestLabels();
            m_FileVizControl.ScenarioFont = GetScenarioFont();
            m_FileVizControl.IndicatorFont = GetIndicatorFont();
            m_FileVizControl.TimestepFont = GetTimestepFont();

            m_FileVizControl.TimestepLabel = CoreShared.GetTimestepLabel(this.Library);
            // Panels are built here, before the panel size, full-extent zoom and saved extent
            // below are applied to them.
            m_FileVizControl.RefreshImages(dataStore);

            // Restoring the panel size, zooming to full extent and then applying the saved extent
            // all go through control events. These are muted so the intermediate extents are not
            // saved.
            m_MuteControlEvents = true;
            m_FileVizControl.PanelSize = GetPanelSize();
            m_FileVizControl.ZoomToMaxExtent();
            m_FileVizControl.ViewExtent = GetViewExtent();
            m_MuteControlEvents = false;

            m_FileVizControl.RefreshLegendNodes(CriteriaControlMain.TreeViewCriteria);
            CriteriaControlMain.PostProcessLegendNodes();
        }

        /// <summary>
        /// The result-scenario check is made again here, so this method can be called from any
        /// path. The Info button also requires map mode.
        /// </summary>
        private void EnablePanel(DataStore dataStore)
        {
            bool resultScenariosSelected = CoreShared.GetActiveResultScenarios(this.Project).Count > 0;
            bool timestepsControlEnabled = (m_FileVizControl.Timesteps != null);
            bool iterationControlEnabled = (m_FileVizControl.Iteration != null);
            bool showInfoButton = (m_VariablesDataSheetName == "core_Map");

            // Disabling the split container disables both the criteria panel and the panel area.
            // The criteria control is also disabled directly.
            this.SplitContainerMain.Enabled = resultScenariosSelected;
            this.CriteriaControlMain.Enabled = resultScenariosSelected;

            // Timestep and iteration inputs need both active scenarios and a non-null value. The
            // Info button is enabled in map mode only.
            this.PanelTimesteps.Enabled = resultScenariosSelected && timestepsControlEnabled;
            this.PanelTimesteps.LabelTimesteps.Enabled = resultScenariosSelected && timestepsControlEnabled;
            this.PanelTimesteps.TextBoxTimeSteps.Enabled = resultScenariosSelected && timestepsControlEnabled;
            this.PanelIteration.LabelIterations.Enabled = resultScenariosSelected && iterationControlEnabled;
            this.PanelIteration.NumericUpDownIteration.Enabled = resultScenariosSelected && iterationControlEnabled;
            this.PanelIteration.Enabled = resultScenariosSelected && iterationControlEnabled;

            this.ToolbarOptions.Enabled = resultScenariosSelected;
            this.ToolbarOptions.ButtonPan.Enabled = resultScenariosSelected;
            this.ToolbarOptions.ButtonInfo.Enabled = resultScenariosSelected && showInfoButton;
            this.ToolbarOptions.ButtonZoomIn.Enabled = resultScenariosSelected;
            this.ToolbarOptions.ButtonZoomOut.Enabled = resultScenariosSelected;
            this.ToolbarOptions.ButtonZoomExtents.Enabled = resultScenariosSelected;
            this.ToolbarOptions.Enabled = resultScenariosSelected;

            this.PanelSizeControl.LabelPanelSize.Enabled = resultScenariosSelected;
            this.PanelSizeControl.ComboBoxPercentage.Enabled = resultScenariosSelected;
            this.PanelSizeControl.Enabled = resultScenariosSelected;

            this.ButtonApply.Enabled = resultScenariosSelected;
            this.ButtonOptions.Enabled = resultScenariosSelected;
        }

        /// <summary>
        /// This is the all-off counterpart of EnablePanel. It is used when there are no active
        /// result scenarios and after a rebuild error.
        /// </summary>
        private void DisablePanel()
        {
            this.SplitContainerMain.Enabled = false;
            this.CriteriaControlMain.Enabled = false;

            this.PanelTimesteps.Enabled = false;
            this.PanelTimesteps.LabelTimesteps.Enabled = false;
            this.PanelTimesteps.TextBoxTimeSteps.Enabled = false;

            this.PanelIteration.Enabled = false;
            this.PanelIteration.LabelIterations.Enabled = false;
            this.PanelIteration.NumericUpDownIteration.Enabled = false;

            this.ToolbarOptions.Enabled = false;
            this.ToolbarOptions.ButtonPan.Enabled = false;
            this.ToolbarOptions.ButtonInfo.Enabled = false;
            this.ToolbarOptions.ButtonZoomIn.Enabled = false;
            this.ToolbarOptions.ButtonZoomOut.Enabled = false;
            this.ToolbarOptions.ButtonZoomExtents.Enabled = false;
            this.ToolbarOptions.Enabled = false;

            this.PanelSizeControl.LabelPanelSize.Enabled = false;
            this.PanelSizeControl.ComboBoxPercentage.Enabled = false;
            this.PanelSizeControl.Enabled = false;

            this.ButtonApply.Enabled = false;
            this.ButtonOptions.Enabled = false;
        }

        private void ComputeAndDisplayTotalPanels(DataStore dataStore)
        {
            ScenarioResultCollection scenarios = CoreShared.GetActiveResultScenarios(this.Project);

            // With no active scenarios the count shows zero without touching descriptors or
            // timesteps.
            if (scenarios.Count == 0)
            {
                this.LabelTotalPanels.Text = "0 panels will be created based on your choices";
                return;
            }

            int totalTimestepCount;
            // The panel count is descriptors × timestep panels × scenarios, or descriptors ×
            // scenarios when there are no timesteps. For example, 2 variables, 3 timesteps and 2
            // scenarios give 12. The wording says "Up to" because some combinations may produce no
            // panel.
            int? maxTimestep = m_FileVizControl.GetMaxTimestepAsInteger(dataStore);
            FileVizDescriptorCollection descriptors = CriteriaControlMain.GetDescriptors();

            if (maxTimestep != null)
            {
                List<int> timestepList = new List<int>();

                // The count uses the text currently in the timesteps box, not the saved value, so
                // it reflects edits that have not been applied yet.
                CoreShared.GetTimestepsListAsInteger_ColChart(this.PanelTimesteps.TextBoxTimeSteps.Text.Trim(), maxTimestep.Value, timestepList);

                // One entry per timestep panel to be created, derived from the parsed timesteps
                // and the selected descriptors. The descriptor and scenario counts then multiply
                // it.
                List<int?> rasterPanelList = CoreShared.CreateTimestepList_FileViz(timestepList,
                                                                                   descriptors,
                                                                                   this.Project);

                totalTimestepCount = descriptors.Count * rasterPanelList.Count * scenarios.Count;
            }
            else
            {
                totalTimestepCount = descriptors.Count * scenarios.Count;
            }

            // Only a total of exactly one uses the singular wording. With active scenarios but no
            // descriptors, the label reads "Up to 0 panels".
            if (totalTimestepCount == 1)
            {
                this.LabelTotalPanels.Text = "1 panel will be created based on your choices";
            }
            else
            {
                this.LabelTotalPanels.Text = $"Up to {totalTimestepCount} panels will be created based on your choices";
            }
        }

        private void FillColorMaps(Dictionary<string, ColorMapDescriptor> colorMaps)
        {
            // Without an input folder there are no color map files to track, so the snapshot stays
            // empty.
            if (this.Library.GetFolderName(LibraryFolderType.Data, this.Project, false) == null)
            {
                return;
            }

            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            // Only variable nodes with a ColorMapSource have map files. For each one, up to three
            // files are recorded: the shared color map, this visualization's highlight map (named
            // using m_FileVizId) and the legend map. Each entry maps the file path to its SHA1
            // hash and the node's data sheet.
            this.CriteriaControlMain.TreeViewCriteria.FillNodesOfType(typeof(FileVizCriteriaVariableNode), nodes);

            foreach (FileVizCriteriaVariableNode node in nodes)
            {
                if (node.ColorMapSource != null)
                {
                    string filename = Spatial.GetColorMapFileName(this.Project, node.VariableName);
                    string highlightFilename = Spatial.GetColorMapFileName(m_FileVizId, this.Project, node.VariableName);
                    string legendMapFilename = Spatial.GetLegendMapFileName(this.Project, node.VariableName);

                    if (File.Exists(filename))
                    {
                        // Dictionary.Add throws if two nodes resolve to the same file name,
                        // because the path is the key.
                        colorMaps.Add(filename, new ColorMapDescriptor(CoreShared.CreateFileSHA1Hash(filename), node.DataSheetName));
                    }

                    if (File.Exists(highlightFilename))
                    {
                        colorMaps.Add(highlightFilename, new ColorMapDescriptor(CoreShared.CreateFileSHA1Hash(highlightFilename), node.DataSheetName));
                    }

                    if (File.Exists(legendMapFilename))
                    {
                        colorMaps.Add(legendMapFilename, new ColorMapDescriptor(CoreShared.CreateFileSHA1Hash(legendMapFilename), node.DataSheetName));
                    }
                }
            }
        }

        /// <summary>
        /// Despite its name, newColorMaps holds the snapshot FillColorMaps took before
        /// CreateColorMaps ran. A data sheet's cached bitmaps are deleted if any of its map files
        /// disappeared, changed content or newly appeared. For example, if a sheet's color map was
        /// hashed as H1 before and now hashes as H2, the second loop marks that sheet.
        /// </summary>
        private void MaybeDeleteAllColorMaps(Dictionary<string, ColorMapDescriptor> newColorMaps)
        {
            // Used as a set of data sheet names. The values are always true, and each name is
            // deleted once at most.
            Dictionary<string, bool> datasheetNames = new Dictionary<string, bool>();

            if (this.Library.GetFolderName(LibraryFolderType.Data, this.Project, false) == null)
            {
                return;
            }

            // A data sheet is marked for bitmap deletion when a map file it had before is now
            // missing.
            foreach (KeyValuePair<string, ColorMapDescriptor> kvp in newColorMaps)
            {
                if (File.Exists(kvp.Key) == false)
                {
                    if (datasheetNames.ContainsKey(kvp.Value.DatasheetName) == false)
                    {
                        datasheetNames.Add(kvp.Value.DatasheetName, true);
                    }
                }
            }

            // A data sheet is also marked when a map file still exists but its SHA1 hash changed.
            foreach (KeyValuePair<string, ColorMapDescriptor> kvp in newColorMaps)
            {
                if (File.Exists(kvp.Key))
                {
                    if (datasheetNames.ContainsKey(kvp.Value.DatasheetName) == false)
                    {
                        string hash = CoreShared.CreateFileSHA1Hash(kvp.Key);
                        if (hash != kvp.Value.FileHash)
                        {
                            datasheetNames.Add(kvp.Value.DatasheetName, true);
                        }
                    }
                }
            }

            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            this.CriteriaControlMain.TreeViewCriteria.FillNodesOfType(typeof(FileVizCriteriaVariableNode), nodes);

            // A data sheet is also marked when a map file exists now that was not in the snapshot,
            // meaning it was newly created.
            foreach (FileVizCriteriaVariableNode node in nodes)
            {
                if (node.ColorMapSource != null)
                {
                    // Sheets that are already marked are skipped, which avoids more file checks
                    // for them.
                    if (datasheetNames.ContainsKey(node.DataSheetName) == false)
                    {
                        string filename = Spatial.GetColorMapFileName(this.Project, node.VariableName);
                        string highlightFilename = Spatial.GetColorMapFileName(m_FileVizId, this.Project, node.VariableName);
                        string legendMapFilename = Spatial.GetLegendMapFileName(this.Project, node.VariableName);

                        bool deletePng = false;

                        if (File.Exists(filename))
                        {
                            if (newColorMaps.ContainsKey(filename) == false)
                            {
                                deletePng = true;
                            }
                        }

                        if (File.Exists(highlightFilename))
                        {
                            if (newColorMaps.ContainsKey(highlightFilename) == false)
                            {
                                deletePng = true;
                            }
                        }

                        if (File.Exists(legendMapFilename))
                        {
                            if (newColorMaps.ContainsKey(legendMapFilename) == false)
                            {
                                deletePng = true;
                            }
                        }

                        if (deletePng)
                        {
                            datasheetNames.Add(node.DataSheetName, true);
                        }
                    }
                }
            }

            foreach (string datasheetName in datasheetNames.Keys)
            {
                // Cached raster bitmaps are deleted per marked data sheet, so the next render uses
                // the current color maps.
                CoreFormsShared.DeleteRasterBitmaps(this.Project, null, datasheetName);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool processEvent = false;
            bool reversedTab = false;

            // Only plain Tab and Shift+Tab are handled. Every other key, and Tab when focus is in
            // none of the listed places, goes to the base implementation.
            if (keyData == Keys.Tab)
            {
                processEvent = true;
            }

            if (keyData == (Keys.Shift | Keys.Tab))
            {
                processEvent = true;
                reversedTab = true;
            }

            if (processEvent)
            {
                // Tab is swallowed while the focused control fails validation, so focus cannot
                // leave an invalid timesteps entry.
                if (this.Validate() == false)
                {
                    return true;
                }

                // This gives a fixed cycle: criteria tree, timesteps, iteration, the toolbar
                // buttons from Info through Zoom Full, panel size, Options, Apply, and back to the
                // tree. Shift+Tab walks the cycle in reverse.
                if (this.ActiveControl == PanelTimesteps)
                {
                    if (reversedTab)
                    {
                        this.ActiveControl = this.CriteriaControlMain;
                        this.CriteriaControlMain.TreeViewCriteria.Focus();
                    }
                    else
                    {
                        this.ActiveControl = PanelIteration;
                        this.PanelIteration.NumericUpDownIteration.Focus();
                    }

                    return true;
                }

                if (this.ActiveControl == PanelIteration)
                {
                    if (reversedTab)
                    {
                        this.ActiveControl = this.PanelTimesteps;
                        this.PanelTimesteps.TextBoxTimeSteps.Focus();
                    }
                    else
                    {
                        this.ActiveControl = ToolbarOptions;
                        this.ToolbarOptions.ButtonInfo.Focus();
                    }

                    return true;
                }

                if (this.ActiveControl == ToolbarOptions)
                {
                    if (reversedTab)
                    {
                        // In reverse, the toolbar buttons run Zoom Full, Zoom In, Zoom Out, Pan,
                        // Info, and then leave to the iteration box. If none of the buttons has
                        // focus, the key is still consumed and focus stays where it is.
                        if (this.ToolbarOptions.ButtonInfo.Focused)
                        {
                            this.ActiveControl = PanelIteration;
                            this.PanelIteration.NumericUpDownIteration.Focus();
                        }
                        else if (this.ToolbarOptions.ButtonPan.Focused)
                        {
                            this.ToolbarOptions.ButtonInfo.Focus();
                        }
                        else if (this.ToolbarOptions.ButtonZoomOut.Focused)
                        {
                            this.ToolbarOptions.ButtonPan.Focus();
                        }
                        else if (this.ToolbarOptions.ButtonZoomIn.Focused)
                        {
                            this.ToolbarOptions.ButtonZoomOut.Focus();
                        }
                        else if (this.ToolbarOptions.ButtonZoomExtents.Focused)
                        {
                            this.ToolbarOptions.ButtonZoomIn.Focus();
                        }
                    }
                    else
                    {
                        if (this.ToolbarOptions.ButtonInfo.Focused)
                        {
                            this.ToolbarOptions.ButtonPan.Focus();
                        }
                        else if (this.ToolbarOptions.ButtonPan.Focused)
                        {
                            this.ToolbarOptions.ButtonZoomOut.Focus();
                        }
                        else if (this.ToolbarOptions.ButtonZoomOut.Focused)
                        {
                            this.ToolbarOptions.ButtonZoomIn.Focus();
                        }
                        else if (this.ToolbarOptions.ButtonZoomIn.Focused)
                        {
                            this.ToolbarOptions.ButtonZoomExtents.Focus();
                        }
                        else if (this.ToolbarOptions.ButtonZoomExtents.Focused)
                        {
                            this.ActiveControl = PanelSizeControl;
                            PanelSizeControl.ComboBoxPercentage.Focus();
                        }
                    }

                    return true;
                }

                if (this.ActiveControl == PanelSizeControl)
                {
                    if (reversedTab)
                    {
                        this.ActiveControl = ToolbarOptions;
                        this.ToolbarOptions.ButtonZoomExtents.Focus();
                    }
                    else
                    {
                        // Toolstrip buttons are not focusable controls, so the strip itself takes
                        // focus and the button is marked with Select.
                        this.ToolStripMain.Focus();
                        this.ButtonOptions.Select();
                    }

                    return true;
                }

                // ToolStrip buttons are not controls, so their position in the cycle is found
                // through Selected rather than ActiveControl.
                if (this.ButtonOptions.Selected)
                {
                    if (reversedTab)
                    {
                        this.ActiveControl = PanelSizeControl;
                        PanelSizeControl.ComboBoxPercentage.Focus();
                    }
                    else
                    {
                        this.ToolStripMain.Focus();
                        this.ButtonApply.Select();
                    }

                    return true;
                }

                if (this.ButtonApply.Selected)
                {
                    if (reversedTab)
                    {
                        this.ActiveControl = this.ToolStripMain;
                        this.ButtonOptions.Select();
                    }
                    else
                    {
                        // Moving to the criteria tree makes SplitContainerMain the active control.
                        // That is the case the next check recognizes to continue the cycle.
                        this.ActiveControl = this.SplitContainerMain;
                        this.CriteriaControlMain.TreeViewCriteria.Focus();
                    }

                    return true;
                }

                if (this.ActiveControl == SplitContainerMain)
                {
                    if (reversedTab)
                    {
                        this.ToolStripMain.Focus();
                        this.ButtonApply.Select();
                    }
                    else
                    {
                        this.ActiveControl = PanelTimesteps;
                        this.PanelTimesteps.TextBoxTimeSteps.Focus();
                    }

                    return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Every package in the library is asked for color maps, not only those that supply the
        /// current variables. The files it writes are what MaybeDeleteAllColorMaps compares against
        /// the earlier snapshot.
        /// </summary>
        private static void CreateColorMaps(Project project, DataStore dataStore)
        {
            // Color maps are produced by each package that has a map variable layout. Packages
            // without a layout, or for which no provider can be created, are skipped.
            foreach (Package package in project.Library.Packages)
            {
                if (package.MapVariableLayout != null)
                {
                    MapProvider provider = CoreShared.CreateMapProvider(package.MapVariableLayout);
                    if (provider != null)
                    {
                        provider.CreateColorMaps(dataStore, project);
                    }
                }
            }
        }

        /// <summary>
        /// Designer layout for the fixed controls only. The toolbar items are added later by
        /// PlugInToolStrip. DebuggerStepThrough makes the debugger step over this method.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new Container();
            this.StatusStripMain = new VisualizationStatusStrip();
            this.LabelTotalPanels = new ToolStripStatusLabel();
            this.ToolStripMain = new VisualizationToolstrip();
            this.SplitContainerMain = new SplitContainer();
            this.CriteriaControlMain = new FileVizCriteriaControl();
            this.PanelFileVizControl = new Panel();
            this.ContextMenuMain = new ContextMenuStrip(this.components);
            this.CtxMenuShowScenarioName = new ToolStripMenuItem();
            this.CtxMenuShowScenarioId = new ToolStripMenuItem();
            this.CtxMenuShowIndicatorLabel = new ToolStripMenuItem();
            this.CtxMenuShowTimestepLabel = new ToolStripMenuItem();
            this.CtxMenuShowTimestepPrefix = new ToolStripMenuItem();
            this.CtxMenuShowTimestamp = new ToolStripMenuItem();
            this.ToolStripSeparator1 = new ToolStripSeparator();
            this.CtxMenuCopyToClipboard = new ToolStripMenuItem();
            this.ToolStripSeparator2 = new ToolStripSeparator();
            this.CtxMenuOptions = new ToolStripMenuItem();
            this.StatusStripMain.SuspendLayout();
            ((ISupportInitialize)this.SplitContainerMain).BeginInit();
            this.SplitContainerMain.Panel1.SuspendLayout();
            this.SplitContainerMain.Panel2.SuspendLayout();
            this.SplitContainerMain.SuspendLayout();
            this.ContextMenuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // StatusStripMain
            // 
            this.StatusStripMain.ImageScalingSize = new Size(20, 20);
            this.StatusStripMain.Items.AddRange(new ToolStripItem[] { this.LabelTotalPanels });
            this.StatusStripMain.Location = new Point(0, 521);
            this.StatusStripMain.Name = "StatusStripMain";
            this.StatusStripMain.Padding = new Padding(1, 0, 19, 0);
            this.StatusStripMain.RenderMode = ToolStripRenderMode.Professional;
            this.StatusStripMain.Size = new Size(914, 26);
            this.StatusStripMain.TabIndex = 7;
            this.StatusStripMain.Text = "StatusStripMain";
            // 
            // LabelTotalPanels
            // 
            this.LabelTotalPanels.Name = "LabelTotalPanels";
            this.LabelTotalPanels.Size = new Size(82, 20);
            this.LabelTotalPanels.Text = "Total Maps";
            // 
            // ToolStripMain
            // 
            this.ToolStripMain.GripStyle = ToolStripGripStyle.Hidden;
            this.ToolStripMain.ImageScalingSize = new Size(20, 20);
            this.ToolStripMain.Location = new Point(0, 0);
            this.ToolStripMain.Name = "ToolStripMain";
            this.ToolStripMain.Padding = new Padding(0, 5, 0, 4);
            this.ToolStripMain.RenderMode = ToolStripRenderMode.Professional;
            this.ToolStripMain.Size = new Size(1193, 25);
            this.ToolStripMain.TabIndex = 9;
            this.ToolStripMain.TabStop = true;
            this.ToolStripMain.Text = "ToolStrip1";
            // 
            // SplitContainerMain
            // 
            this.SplitContainerMain.Dock = DockStyle.Fill;
            this.SplitContainerMain.Location = new Point(0, 25);
            this.SplitContainerMain.Margin = new Padding(4);
            this.SplitContainerMain.Name = "SplitContainerMain";
            this.SplitContainerMain.Panel1.Controls.Add(this.CriteriaControlMain);
            this.SplitContainerMain.Panel2.BackColor = Color.White;
            this.SplitContainerMain.Panel2.Controls.Add(this.PanelFileVizControl);
            this.SplitContainerMain.Panel2.Controls.Add(this.StatusStripMain);
            this.SplitContainerMain.Size = new Size(1193, 547);
            this.SplitContainerMain.SplitterDistance = 275;
            this.SplitContainerMain.TabIndex = 10;
            // 
            // CriteriaControlMain
            // 
            this.CriteriaControlMain.BackColor = Color.White;
            this.CriteriaControlMain.Dock = DockStyle.Fill;
            this.CriteriaControlMain.Location = new Point(0, 0);
            this.CriteriaControlMain.Margin = new Padding(5);
            this.CriteriaControlMain.Name = "CriteriaControlMain";
            this.CriteriaControlMain.Size = new Size(275, 547);
            this.CriteriaControlMain.TabIndex = 0;
            // 
            // PanelFileVizControl
            // 
            this.PanelFileVizControl.Dock = DockStyle.Fill;
            this.PanelFileVizControl.Location = new Point(0, 0);
            this.PanelFileVizControl.Margin = new Padding(4);
            this.PanelFileVizControl.Name = "PanelVizControl";
            this.PanelFileVizControl.Size = new Size(914, 521);
            this.PanelFileVizControl.TabIndex = 0;
            // 
            // ContextMenuMain
            // 
            this.ContextMenuMain.ImageScalingSize = new Size(20, 20);
            this.ContextMenuMain.Items.AddRange(new ToolStripItem[] {
                this.CtxMenuShowScenarioName,
                this.CtxMenuShowScenarioId,
                this.CtxMenuShowIndicatorLabel,
                this.CtxMenuShowTimestepLabel,
                this.CtxMenuShowTimestepPrefix,
                this.CtxMenuShowTimestamp,
                this.ToolStripSeparator1,
                this.CtxMenuCopyToClipboard,
                this.ToolStripSeparator2,
                this.CtxMenuOptions});
            this.ContextMenuMain.Name = "CtxMenuMain";
            this.ContextMenuMain.Size = new Size(221, 236);
            // 
            // CtxMenuShowScenarioName
            // 
            this.CtxMenuShowScenarioName.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuShowScenarioName.Name = "CtxMenuShowScenarioName";
            this.CtxMenuShowScenarioName.Size = new Size(220, 24);
            this.CtxMenuShowScenarioName.Text = "Show Scenario Name";
            this.CtxMenuShowScenarioName.Click += new EventHandler(this.CtxMenuShowScenarioName_Click);
            // 
            // CtxMenuShowScenarioId
            // 
            this.CtxMenuShowScenarioId.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuShowScenarioId.Name = "CtxMenuShowScenarioId";
            this.CtxMenuShowScenarioId.Size = new Size(220, 24);
            this.CtxMenuShowScenarioId.Text = "Show Scenario Id";
            this.CtxMenuShowScenarioId.Click += new EventHandler(this.CtxMenuShowScenarioId_Click);
            // 
            // CtxMenuShowIndicatorLabel
            // 
            this.CtxMenuShowIndicatorLabel.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuShowIndicatorLabel.Name = "CtxMenuShowIndicatorLabel";
            this.CtxMenuShowIndicatorLabel.Size = new Size(220, 24);
            this.CtxMenuShowIndicatorLabel.Text = "Show Indicator Label";
            this.CtxMenuShowIndicatorLabel.Click += new EventHandler(this.CtxMenuShowIndicatorLabel_Click);
            // 
            // CtxMenuShowTimestepLabel
            // 
            this.CtxMenuShowTimestepLabel.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuShowTimestepLabel.Name = "CtxMenuShowTimestepLabel";
            this.CtxMenuShowTimestepLabel.Size = new Size(220, 24);
            this.CtxMenuShowTimestepLabel.Text = "Show Timestep Label";
            this.CtxMenuShowTimestepLabel.Click += new EventHandler(this.CtxMenuShowTimestepLabel_Click);
            // 
            // CtxMenuShowTimestepPrefix
            // 
            this.CtxMenuShowTimestepPrefix.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuShowTimestepPrefix.Name = "CtxMenuShowTimestepPrefix";
            this.CtxMenuShowTimestepPrefix.Size = new Size(220, 24);
            this.CtxMenuShowTimestepPrefix.Text = "Show Timestep Prefix";
            this.CtxMenuShowTimestepPrefix.Click += new EventHandler(this.CtxMenuShowTimestepPrefix_Click);
            // 
            // CtxMenuShowTimestamp
            // 
            this.CtxMenuShowTimestamp.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuShowTimestamp.Name = "CtxMenuShowTimestamp";
            this.CtxMenuShowTimestamp.Size = new Size(220, 24);
            this.CtxMenuShowTimestamp.Text = "Show Timestamp";
            this.CtxMenuShowTimestamp.Click += new EventHandler(this.CtxMenuShowTimestamp_Click);
            // 
            // ToolStripSeparator1
            // 
            this.ToolStripSeparator1.Name = "toolStripSeparator1";
            this.ToolStripSeparator1.Size = new Size(217, 6);
            // 
            // CtxMenuCopyToClipboard
            // 
            this.CtxMenuCopyToClipboard.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuCopyToClipboard.Name = "CtxMenuCopyToClip";
            this.CtxMenuCopyToClipboard.Size = new Size(220, 24);
            this.CtxMenuCopyToClipboard.Text = "Copy to Clipboard";
            this.CtxMenuCopyToClipboard.Click += new EventHandler(this.CtxMenuCopyToClipboard_Click);
            // 
            // ToolStripSeparator2
            // 
            this.ToolStripSeparator2.Name = "toolStripSeparator2";
            this.ToolStripSeparator2.Size = new Size(217, 6);
            // 
            // CtxMenuOptions
            // 
            this.CtxMenuOptions.ImageScaling = ToolStripItemImageScaling.None;
            this.CtxMenuOptions.Name = "CtxMenuOptions";
            this.CtxMenuOptions.Size = new Size(220, 24);
            this.CtxMenuOptions.Text = "Options";
            this.CtxMenuOptions.Click += new EventHandler(this.CtxMenuOptions_Click);
            // 
            // FileVizControlHost
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.SplitContainerMain);
            this.Controls.Add(this.ToolStripMain);
            this.Margin = new Padding(4);
            this.Name = "FileVizControlHost";
            this.Size = new Size(1193, 572);
            this.StatusStripMain.ResumeLayout(false);
            this.StatusStripMain.PerformLayout();
            this.SplitContainerMain.Panel1.ResumeLayout(false);
            this.SplitContainerMain.Panel2.ResumeLayout(false);
            this.SplitContainerMain.Panel2.PerformLayout();
            ((ISupportInitialize)this.SplitContainerMain).EndInit();
            this.SplitContainerMain.ResumeLayout(false);
            this.ContextMenuMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Thin wrappers over m_SettingsHelper, so they all need Initialize to have created it. The
        /// string keys used by the font accessors must match between each getter and setter.
        /// </summary>
        private string GetString(string valueName)
        {
            return m_SettingsHelper.GetString(valueName);
        }

        private void SetString(string valueName, string value)
        {
            m_SettingsHelper.SetString(valueName, value);
        }

        private string GetTimesteps()
        {
            return m_SettingsHelper.GetTimesteps();
        }

        private void SetTimesteps(string value)
        {
            m_SettingsHelper.SetTimesteps(value);
        }

        /// <summary>
        /// May return null. CreateIterationValue and RefreshIteration both treat null as having no
        /// usable saved iteration.
        /// </summary>
        private int? GetIteration()
        {
            return m_SettingsHelper.GetIteration();
        }

        private void SetIteration(int value)
        {
            m_SettingsHelper.SetIteration(value);
        }

        private bool GetShowScenarioName()
        {
            return m_SettingsHelper.GetShowScenarioName();
        }

        private void SetShowScenarioName(bool value)
        {
            m_SettingsHelper.SetShowScenarioName(value);
        }

        private bool GetShowScenarioId()
        {
            return m_SettingsHelper.GetShowScenarioId();
        }

        private void SetShowScenarioId(bool value)
        {
            m_SettingsHelper.SetShowScenarioId(value);
        }

        private bool GetShowIndicatorLabel()
        {
            return m_SettingsHelper.GetShowIndicatorLabel();
        }

        private void SetShowIndicatorLabel(bool value)
        {
            m_SettingsHelper.SetShowIndicatorLabel(value);
        }

        private bool GetShowTimestepLabel()
        {
            return m_SettingsHelper.GetShowTimestepLabel();
        }

        private void SetShowTimestepLabel(bool value)
        {
            m_SettingsHelper.SetShowTimestepLabel(value);
        }

        private bool GetShowTimestepPrefix()
        {
            return m_SettingsHelper.GetShowTimestepPrefix();
        }

        private void SetShowTimestepPrefix(bool value)
        {
            m_SettingsHelper.SetShowTimestepPrefix(value);
        }

        private bool GetShowTimestamp()
        {
            return m_SettingsHelper.GetShowTimestamp();
        }

        private void SetShowTimestamp(bool value)
        {
            m_SettingsHelper.SetShowTimestamp(value);
        }

        private bool GetNestLabels()
        {
            return m_SettingsHelper.GetNestLabels();
        }

        private void SetNestLabels(bool value)
        {
            m_SettingsHelper.SetNestLabels(value);
        }

        private Font GetScenarioFont()
        {
            string s = GetString("ScenarioNameFont");
            // When the stored font string is missing or unreadable, the control's current font is
            // passed as the fallback.
            return CoreFormsShared.FontFromString(s, m_FileVizControl.ScenarioFont);
        }

        /// <summary>
        /// The key written here, "ScenarioNameFont", must stay the same as the one GetScenarioFont
        /// reads, or saved fonts are lost.
        /// </summary>
        private void SetScenarioFont(Font font)
        {
            string s = CoreFormsShared.StringFromFont(font);
            SetString("ScenarioNameFont", s);
        }

        private Font GetIndicatorFont()
        {
            string s = GetString("IndicatorLabelFont");
            return CoreFormsShared.FontFromString(s, m_FileVizControl.IndicatorFont);
        }

        private void SetIndicatorFont(Font font)
        {
            string s = CoreFormsShared.StringFromFont(font);
            SetString("IndicatorLabelFont", s);
        }

        private Font GetTimestepFont()
        {
            string s = GetString("TimestepFont");
            return CoreFormsShared.FontFromString(s, m_FileVizControl.TimestepFont);
        }

        private void SetTimestepFont(Font font)
        {
            string s = CoreFormsShared.StringFromFont(font);
            SetString("TimestepFont", s);
        }

        /// <summary>
        /// Read both when the toolbar is built and on every rebuild. UpdatePanelSize stores only
        /// values from 20 to 400.
        /// </summary>
        private int GetPanelSize()
        {
            return m_SettingsHelper.GetPanelSize();
        }

        private void SetPanelSize(int value)
        {
            m_SettingsHelper.SetPanelSize(value);
        }

        /// <summary>
        /// The extent is stored as an opaque string, produced and consumed by
        /// FileVizControl.ViewExtent.
        /// </summary>
        private string GetViewExtent()
        {
            return m_SettingsHelper.GetViewExtent();
        }

        private void SetViewExtent(string value)
        {
            m_SettingsHelper.SetViewExtent(value);
        }

        /// <summary>
        /// This only clears the modified flag on the settings helper.
        /// </summary>
        private void SaveSettings()
        {
            m_SettingsHelper.SetModified(false);
        }

        /// <summary>
        /// Called once from Initialize, after m_FileVizControl exists, because CreateTimesteps and
        /// CreateIteration query it for timestep and iteration bounds. Each Create/PlugIn step
        /// builds a control and its ToolStripControlHost before AddRange places them.
        /// </summary>
        private void PlugInToolStrip(DataStore dataStore)
        {
            try
            {
                m_MuteControlEvents = true;
                this.ToolStripMain.SuspendLayout();
                CreateTimesteps(dataStore);
                CreateIteration(dataStore);
                PlugInToolbarOptions();
                PlugInPanelSize();
                PlugInButtonApply();
                PlugInButtonOptions();

                // The order here sets the toolbar order. ButtonApply and ButtonOptions are
                // right-aligned, so they sit at the far end.
                this.ToolStripMain.Items.AddRange(new ToolStripItem[]
                {
                    ToolStripItemTimesteps,
                    new ToolStripSeparator(),
                    ToolStripItemIteration,
                    new ToolStripSeparator(),
                    ToolStripItemToolbarOptions,
                    new ToolStripSeparator(),
                    ToolStripItemPanelSize,
                    ButtonApply,
                    ButtonOptions
                });

                // The renderer is set after the items are added, while layout is still suspended.
                this.ToolStripMain.Renderer = new PelbeRexToolStripRender();
            }
            finally
            {
                this.ToolStripMain.ResumeLayout();
                m_MuteControlEvents = false;
            }
        }

        /// <summary>
        /// Called after each successful rebuild. Muting keeps the text reset from setting
        /// m_MonkeyProofingOff and keeps the iteration bound changes from triggering another
        /// rebuild.
        /// </summary>
        private void RefreshToolstrip(DataStore dataStore)
        {
            try
            {
                m_MuteControlEvents = true;
                RefreshTimesteps(dataStore);
                RefreshIteration(dataStore);
            }
            finally
            {
                m_MuteControlEvents = false;
            }
        }

        /// <summary>
        /// The handlers are attached only after RefreshTimesteps has written the initial text, so
        /// that setup write raises none of them.
        /// </summary>
        private void CreateTimesteps(DataStore dataStore)
        {
            this.PanelTimesteps = new FileVizTimestepsControl();
            this.PanelTimesteps.MinimumSize = new Size(158, 23);
            this.PanelTimesteps.TextBoxTimeSteps.Text = GetTimesteps();

            this.ToolStripItemTimesteps = new ToolStripControlHost(this.PanelTimesteps);
            this.ToolStripItemTimesteps.Margin = new Padding(6, 0, 8, 0);

            RefreshTimesteps(dataStore);

            this.PanelTimesteps.TextBoxTimeSteps.Validated += TextBoxTimesteps_Validated;
            this.PanelTimesteps.TextBoxTimeSteps.Validating += TextBoxTimesteps_Validating;
            this.PanelTimesteps.TextBoxTimeSteps.TextChanged += TextBoxTimesteps_TextChanged;
            this.PanelTimesteps.TextBoxTimeSteps.KeyPress += TextBoxTimesteps_KeyPress;
        }

        /// <summary>
        /// The saved value is restored, not the text in the box, so an edit that was never
        /// validated is dropped on refresh.
        /// </summary>
        private void RefreshTimesteps(DataStore dataStore)
        {
            string origText = GetTimesteps();

            TextBox textBox = this.PanelTimesteps.TextBoxTimeSteps;

            ScenarioResultCollection results = CoreShared.GetActiveResultScenarios(this.Project);

            // The text is cleared first so that, with no active scenarios, the box stays empty and
            // no cue banner is set.
            textBox.Text = null;

            if (results.Count == 0)
            {
                return;
            }
            
            string cueBanner = this.CreateTimestepsCueBanner(dataStore);
            // The cue banner shows the maximum timestep as a hint while the box is empty. An empty
            // saved value leaves the box blank so the banner can be seen.
            NativeMethods.SetCueBanner(textBox.Handle, 0x1501, IntPtr.Zero, cueBanner);

            if (origText != null)
            {
                textBox.Text = origText;
            }
        }

        /// <summary>
        /// "F0" formats the integer with no decimals, for example 25 becomes "25". Null is returned
        /// when the data has no timesteps, and the cue banner then gets null.
        /// </summary>
        private string CreateTimestepsCueBanner(DataStore dataStore)
        {
            int? maxTimestep = m_FileVizControl.GetMaxTimestepAsInteger(dataStore);
            return (maxTimestep == null ? null : maxTimestep.Value.ToString("F0"));
        }

        private void TextBoxTimesteps_Validating(object sender, CancelEventArgs e)
        {
            if (m_MuteControlEvents)
            {
                return;
            }

            // Checking only happens after the user has typed, because m_MonkeyProofingOff is set
            // by TextChanged. Programmatic text changes and untouched text are not validated.
            if (m_MonkeyProofingOff == false)
            {
                return;
            }

            // Blank text is accepted and means the default timestep selection.
            if (String.IsNullOrWhiteSpace(this.PanelTimesteps.TextBoxTimeSteps.Text))
            {
                return;
            }

            TextBoxTimesteps_Error(e);
        }

        /// <summary>
        /// The text is parsed against the maximum timestep. On failure, the allowed range is
        /// reported through CoreFormsShared and validation is cancelled.
        /// </summary>
        private void TextBoxTimesteps_Error(CancelEventArgs e)
        {
            using (DataStore ds = this.Project.Library.CreateDataStore())
            {
                List<int> timestepList = new List<int>();

                int? minTimestep = m_FileVizControl.GetMinTimestepAsInteger(ds);
                int? maxTimestep = m_FileVizControl.GetMaxTimestepAsInteger(ds);

                // This assumes timesteps exist. The box is disabled when Timesteps is null, which
                // is what keeps maxTimestep from being null on this path.
                if (CoreShared.GetTimestepsListAsInteger_ColChart(this.PanelTimesteps.TextBoxTimeSteps.Text.Trim(), maxTimestep.Value, timestepList) == false)
                {
                    CoreFormsShared.TimestepErrorMessageAsInteger_Multi(minTimestep.Value, maxTimestep.Value);
                    // Cancelling keeps focus in the box until the text parses.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Runs only after a user edit that passed Validating. The text is rewritten under a mute
        /// so the rewrite does not count as another edit.
        /// </summary>
        private void TextBoxTimesteps_Validated(object sender, EventArgs e)
        {
            if (m_MuteControlEvents)
            {
                return;
            }

            if (m_MonkeyProofingOff == false)
            {
                return;
            }

            string displayTimestep = null;

            try
            {
                m_MuteControlEvents = true;

                string s = this.PanelTimesteps.TextBoxTimeSteps.Text.Trim();
                if (!String.IsNullOrWhiteSpace(s))
                {
                    // The typed text is normalized before it is shown and saved, so the stored
                    // value is always in the formatted form, or null when blank.
                    displayTimestep = CoreShared.FormatTimestepsFreeFormAsInteger(s);
                }
                
                this.PanelTimesteps.TextBoxTimeSteps.Text = displayTimestep;
                SetTimesteps(displayTimestep);
            }
            finally
            {
                m_MuteControlEvents = false;
                // The edit flag is cleared so that the next validation is skipped until the user
                // types again.
                m_MonkeyProofingOff = false;
            }

            // The count is refreshed from the newly saved text. The images are not rebuilt here.
            using (DataStore ds = this.Project.Library.CreateDataStore())
            {
                ComputeAndDisplayTotalPanels(ds);
            }
        }

        /// <summary>
        /// Programmatic writes happen with events muted, so only user typing or pasting reaches the
        /// assignment below.
        /// </summary>
        private void TextBoxTimesteps_TextChanged(object sender, EventArgs e)
        {
            if (m_MuteControlEvents)
            {
                return;
            }

            m_MonkeyProofingOff = true;
        }

        /// <summary>
        /// Both keys are marked handled, so neither Enter nor Escape is passed on to the text box
        /// as input.
        /// </summary>
        private void TextBoxTimesteps_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (m_MuteControlEvents)
            {
                return;
            }

            if (e.KeyChar == (char)Keys.Enter)
            {
                // Enter rebuilds the images only when the timesteps pass validation, and the key
                // is consumed so it does not beep or reach the box.
                if (this.PanelTimesteps.Validate())
                {
                    this.CreateImages();
                }

                e.Handled = true;
            }
            else if (e.KeyChar == (char)Keys.Escape)
            {
                // Escape reverts the last edit and then clears the undo buffer, so a second Escape
                // does not reapply it.
                this.PanelTimesteps.TextBoxTimeSteps.Undo();
                this.PanelTimesteps.TextBoxTimeSteps.ClearUndo();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Parses the saved timesteps text, not the box contents, against the maximum timestep. The
        /// resulting list becomes FileVizControl.Timesteps.
        /// </summary>
        private List<int> CreateTimestepList(DataStore dataStore)
        {
            List<int> timesteps = new List<int>();
            string text = GetTimesteps();

            int? minTimestep = m_FileVizControl.GetMinTimestepAsInteger(dataStore);
            int? maxTimestep = m_FileVizControl.GetMaxTimestepAsInteger(dataStore);

            // A null list tells the caller that the data has no timesteps. SetRedrawFlags and
            // EnablePanel then treat the timestep controls as unused.
            if (minTimestep == null || maxTimestep == null)
            {
                return null;
            }

            // Both branches pass the same value, since text is null only in the first branch.
            if (text == null)
            {
                CoreShared.GetTimestepsListAsInteger_ColChart(null, maxTimestep.Value, timesteps);
            }
            else
            {
                CoreShared.GetTimestepsListAsInteger_ColChart(text, maxTimestep.Value, timesteps);
            }

            return timesteps;
        }

        /// <summary>
        /// As with the timesteps box, the handlers are attached only after RefreshIteration has set
        /// the bounds, so setup changes do not trigger a rebuild.
        /// </summary>
        private void CreateIteration(DataStore dataStore)
        {
            this.PanelIteration = new FileVizToolbarIterationControl();
            this.PanelIteration.MinimumSize = new Size(107, 23);

            this.ToolStripItemIteration = new ToolStripControlHost(this.PanelIteration);
            this.ToolStripItemIteration.Margin = new Padding(8, 0, 8, 0);

            RefreshIteration(dataStore);

            this.PanelIteration.NumericUpDownIteration.ValueChanged += NumericUpDownIteration_ValueChanged;
            this.PanelIteration.NumericUpDownIteration.KeyPress += NumericUpDownIteration_KeyPress;
        }

        private int? CreateIterationValue(DataStore dataStore)
        {
            int? min = m_FileVizControl.GetMinIteration(dataStore);
            int? max = m_FileVizControl.GetMaxIteration(dataStore);

            if (min != null && max != null)
            {
                int? iteration = GetIteration();

                // The saved iteration is used only when it lies within min..max. Otherwise the
                // minimum is used. For example, a saved 12 with range 1..10 gives 1.
                if (iteration != null && (iteration.Value >= min.Value && iteration.Value <= max.Value))
                {
                    return iteration.Value;
                }
            }

            // When the saved value cannot be used but a minimum exists, the minimum is returned.
            // Null is returned only when there is no minimum iteration.
            if (min != null)
            {
                return min.Value;
            }

            return null;
        }

        private void RefreshIteration(DataStore dataStore)
        {
            NumericUpDown control = this.PanelIteration.NumericUpDownIteration;

            int minIteration = 1;
            int maxIteration = 1;

            // The control is reset to a 1..1 range before the real bounds are read. Minimum, Value
            // and Maximum are set in an order that keeps Value within range at each step, since
            // NumericUpDown throws when Value falls outside Minimum..Maximum.
            control.Minimum = minIteration;
            control.Value = minIteration;
            control.Maximum = maxIteration;
            // Clearing the text leaves the box blank when the data has no iteration range. The
            // control's value is still 1.
            control.Text = null;

            int? min = m_FileVizControl.GetMinIteration(dataStore);
            int? max = m_FileVizControl.GetMaxIteration(dataStore);

            if (min != null && max != null)
            {
                minIteration = min.Value;
                maxIteration = max.Value;

                // Maximum is raised and Value moved to it before Minimum is set, so a new Minimum
                // above the old 1 never sits above Value or Maximum. For example, with iterations
                // 5..10 the order runs Max=10, Value=10, Min=5, Value=5.
                control.Maximum = maxIteration;
                control.Value = maxIteration;

                control.Minimum = minIteration;
                control.Value = minIteration;

                int? iteration = GetIteration();

                // A stored iteration is restored only when it lies inside the current range.
                // Otherwise the control stays at the minimum, and the stored setting is left
                // unchanged.
                if (iteration != null && (iteration.Value >= minIteration && iteration.Value <= maxIteration))
                {
                    control.Value = iteration.Value;
                }

                // The text is set to the value explicitly, so the box shows the number even after
                // Text was cleared above.
                control.Text = Convert.ToString(control.Value);
            }
        }

        private void NumericUpDownIteration_ValueChanged(object sender, EventArgs e)
        {
            if (m_MuteControlEvents)
            {
                return;
            }

            //Workaround for .NET quirk where after the apply button is
            //clicked, a second iteration value change event is fired.
            if (m_MutePerformClickEvents)
            {
                return;
            }

            //Workaround for .NET quirk where the control is disabled
            //but still raises its ValueChanged event.
            if (this.PanelIteration.NumericUpDownIteration.Enabled == false)
            {
                return;
            }

            // The value is saved before the rebuild because CreateImages reads the iteration back
            // through CreateIterationValue.
            SetIteration(Convert.ToInt32(this.PanelIteration.NumericUpDownIteration.Value));

            using (new HourGlass())
            {
                try
                {
                    // The scroll position is restored in a finally block, so it is put back even
                    // if the rebuild throws.
                    this.SaveScrollPosition();
                    this.CreateImages();
                }
                finally
                {
                    this.RestoreScrollPosition();
                }
            }
        }

        private void NumericUpDownIteration_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                // The Enter key is replaced with another character and marked handled, so Enter
                // never reaches the NumericUpDown as typed input.
                e.KeyChar = (char)50;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pan starts as the active tool, and Pan and Info are kept mutually exclusive by their
        /// click handlers. This method does not set the control's InteractiveMode.
        /// </summary>
        private void PlugInToolbarOptions()
        {
            this.ToolbarOptions = new FileVizToolbarOptionsControl();
            this.ToolbarOptions.MinimumSize = new Size(125, 23);

            this.ToolStripItemToolbarOptions = new ToolStripControlHost(this.ToolbarOptions);
            this.ToolStripItemToolbarOptions.Margin = new Padding(8, 0, 8, 0);

            this.ToolbarOptions.ButtonPan.Click += ButtonPan_Click;
            this.ToolbarOptions.ButtonInfo.Click += ButtonInfo_Click;
            this.ToolbarOptions.ButtonZoomIn.Click += ButtonZoomIn_Click;
            this.ToolbarOptions.ButtonZoomOut.Click += ButtonZoomOut_Click;
            this.ToolbarOptions.ButtonZoomExtents.Click += ButtonZoomExtents_Click;

            this.ToolbarOptions.ButtonPan.IsActive = true;
            this.ToolbarOptions.ButtonInfo.IsActive = false;
        }

        /// <summary>
        /// Unlike the zoom buttons, Pan and Info always move focus to the panels, whether they were
        /// clicked or triggered from the keyboard.
        /// </summary>
        private void ButtonPan_Click(object sender, EventArgs e)
        {
            this.ToolbarOptions.ButtonPan.IsActive = true;
            this.ToolbarOptions.ButtonInfo.IsActive = false;
            this.FileVizControl.InteractiveMode = InteractiveMode.Pan;
            this.FileVizControl.Focus();
        }

        private void ButtonInfo_Click(object sender, EventArgs e)
        {
            this.ToolbarOptions.ButtonPan.IsActive = false;
            this.ToolbarOptions.ButtonInfo.IsActive = true;
            this.FileVizControl.InteractiveMode = InteractiveMode.Info;
            this.FileVizControl.Focus();
        }

        /// <summary>
        /// The extent change is not muted, so any RastersSynchronized event it raises saves the new
        /// extent as the view extent.
        /// </summary>
        private void ButtonZoomOut_Click(object sender, EventArgs e)
        {
            try
            {
                this.SaveScrollPosition();
                this.FileVizControl.ZoomOut();

                // Focus moves to the panels only for mouse clicks. A keyboard press leaves focus
                // on the button, so the Tab cycle in ProcessCmdKey keeps working.
                if (this.ToolbarOptions.ButtonZoomOut.WasKeyEvent == false)
                {
                    this.FileVizControl.Focus();
                }
            }
            finally
            {
                RestoreScrollPosition();
            }
        }

        private void ButtonZoomIn_Click(object sender, EventArgs e)
        {
            try
            {
                this.SaveScrollPosition();
                this.FileVizControl.ZoomIn();

                if (this.ToolbarOptions.ButtonZoomIn.WasKeyEvent == false)
                {
                    this.FileVizControl.Focus();
                }
            }
            finally
            {
                RestoreScrollPosition();
            }
        }

        private void ButtonZoomExtents_Click(object sender, EventArgs e)
        {
            try
            {
                this.SaveScrollPosition();
                this.FileVizControl.ZoomToMaxExtent();

                if (this.ToolbarOptions.ButtonZoomExtents.WasKeyEvent == false)
                {
                    this.FileVizControl.Focus();
                }
            }
            finally
            {
                RestoreScrollPosition();
            }
        }

        /// <summary>
        /// Handlers are attached after the initial text is written. RefreshPanelSize mutes events
        /// anyway, so that write does not reach UpdatePanelSize.
        /// </summary>
        private void PlugInPanelSize()
        {
            this.PanelSizeControl = new FileVizPanelSizeControl();
            this.PanelSizeControl.MinimumSize = new Size(170, 23);

            this.ToolStripItemPanelSize = new ToolStripControlHost(this.PanelSizeControl);
            this.ToolStripItemPanelSize.Margin = new Padding(8, 0, 0, 0);

            // These entries are presets only. Any typed percentage from 20 to 400 is accepted by
            // UpdatePanelSize.
            this.PanelSizeControl.ComboBoxPercentage.Items.Add("20 %");
            this.PanelSizeControl.ComboBoxPercentage.Items.Add("50 %");
            this.PanelSizeControl.ComboBoxPercentage.Items.Add("70 %");
            this.PanelSizeControl.ComboBoxPercentage.Items.Add("100 %");
            this.PanelSizeControl.ComboBoxPercentage.Items.Add("150 %");
            this.PanelSizeControl.ComboBoxPercentage.Items.Add("200 %");
            this.PanelSizeControl.ComboBoxPercentage.Items.Add("400 %");

            RefreshPanelSize(GetPanelSize());

            this.PanelSizeControl.ComboBoxPercentage.KeyDown += PanelSizeControl_KeyDown;
            this.PanelSizeControl.ComboBoxPercentage.SelectedIndexChanged += PanelSizeControl_IndexChanged;
            this.PanelSizeControl.ComboBoxPercentage.Validated += PanelSizeControl_Validated;
        }

        private void PanelSizeControl_Validated(object sender, EventArgs e)
        {
            // When the combo box loses focus with an unsaved edit, the edit is applied. Otherwise
            // the displayed text goes back to the saved size.
            if (this.PanelSizeControl.HasChanges)
            {
                this.UpdatePanelSize();
            }
            else
            {
                RefreshPanelSize(GetPanelSize());
            }
        }

        /// <summary>
        /// Choosing a preset from the list applies it at once, without Enter or leaving the box.
        /// </summary>
        private void PanelSizeControl_IndexChanged(object sender, EventArgs e)
        {
            this.UpdatePanelSize();
        }

        /// <summary>
        /// SuppressKeyPress also stops the matching KeyPress event, so Enter is not passed on to
        /// the combo box as input.
        /// </summary>
        private void PanelSizeControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.UpdatePanelSize();
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Two examples: "150%" is saved, shown as "150 %" and applied. "500" or "abc" leave the
        /// setting unchanged, and the text returns to the control's current size. HasChanges is
        /// cleared in every case that passes the mute check.
        /// </summary>
        private void UpdatePanelSize()
        {
            if (m_MuteControlEvents)
            {
                return;
            }

            int panelSizeValue;
            // Trailing '%' characters and spaces are removed before parsing, so "70 %", "70%" and
            // "70" all give 70.
            string panelSizePercentageText = this.PanelSizeControl.ComboBoxPercentage.Text.TrimEnd(new char[] { '%' }).Trim();

            if (Int32.TryParse(panelSizePercentageText, out panelSizeValue) == false)
            {
                //Restore the original text.
                RefreshPanelSize(m_FileVizControl.PanelSize);
            }
            else if (panelSizeValue < 20 || panelSizeValue > 400)
            {
                //Restore the original text.
                RefreshPanelSize(m_FileVizControl.PanelSize);
            }
            else
            {
                // A valid size is saved, redisplayed in the "N %" form and applied to the control.
                SetPanelSize(panelSizeValue);
                RefreshPanelSize(panelSizeValue);
                // The new size is applied to the existing panels directly, without a CreateImages
                // rebuild.
                m_FileVizControl.PanelSize = panelSizeValue;
            }

            this.PanelSizeControl.HasChanges = false;
        }

        /// <param name="panelSizeValue"></param>
        private void RefreshPanelSize(int panelSizeValue)
        {
            // Writing the text would raise the combo box's own events. Muting them keeps this
            // write from re-entering UpdatePanelSize.
            m_MuteControlEvents = true;
            this.PanelSizeControl.ComboBoxPercentage.Text = $"{panelSizeValue} %";
            m_MuteControlEvents = false;
        }

        /// <summary>
        /// Right alignment places Apply at the far end of the strip. The right margin leaves a gap
        /// next to the Options button.
        /// </summary>
        private void PlugInButtonApply()
        {
            this.ButtonApply = new ToolStripButton("Apply");
            this.ButtonApply.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.ButtonApply.Alignment = ToolStripItemAlignment.Right;
            this.ButtonApply.Margin = new Padding(0, 0, 6, 0);
            this.ButtonApply.Click += ButtonApply_Click;
        }

        private void PlugInButtonOptions()
        {
            this.ButtonOptions = new ToolStripButton("Options");
            this.ButtonOptions.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.ButtonOptions.Alignment = ToolStripItemAlignment.Right;
            this.ButtonOptions.Margin = new Padding(0, 0, 8, 0);
            this.ButtonOptions.Click += ButtonOptions_Click;
        }

        private void ButtonApply_Click(object sender, EventArgs e)
        {
            // Apply does nothing while any control, such as the timesteps box, fails validation.
            if (this.Validate() == false)
            {
                return;
            }
            // The flag stays true only during this CreateImages call, so
            // NumericUpDownIteration_ValueChanged ignores the value change that the rebuild
            // triggers.
            m_MutePerformClickEvents = true;
            this.CreateImages();
            m_MutePerformClickEvents = false;
        }

        /// <summary>
        /// Like Apply, this does nothing while a control fails validation, so an invalid timesteps
        /// entry blocks the dialog.
        /// </summary>
        private void ButtonOptions_Click(object sender, EventArgs e)
        {
            if (this.Validate() == false)
            {
                return;
            }

            this.Options();
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke. The criteria tree is refreshed before the
        /// rebuild, so CreateImages reads descriptors that match the current result scenarios.
        /// </summary>
        private void UpdateViewFromResultScenarios()
        {
            using (DataStore ds = this.Library.CreateDataStore())
            {
                this.CriteriaControlMain.RefreshView(ds);
            }

            this.CreateImages();
        }
    }
}
