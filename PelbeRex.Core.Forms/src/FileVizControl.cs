/*
 * Builds and displays a grid of result pictures, one cell per facet combination of scenario,
 * indicator and timestep, with label cells above each picture. RefreshImages drives the work. It
 * reads file records and color maps and fills a 2-D control array in which every facet row takes
 * three label rows and one content row. It then copies that array into the table layout panel in
 * one of three label arrangements and sets margins, sizes, handlers and scenario subscriptions.
 * Raster and image views share one Extent held here; zooming, panning and ViewExtent push it to
 * the views and raise RastersSynchronized. Color maps are read from text files on disk, or
 * generated and recorded in a binary boundary file whose change clears cached bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A control that shows fileviz image data for a layout.
    /// </summary>

    internal class FileVizControl : UserControl
    {
        #region Private Members

        private int m_fileVizId;
        private Project m_project;
        /// <summary>
        /// Set once by the constructor; the facet sheet and id column are passed to
        /// CoreShared.GetFileVizFacetRecords whenever facet records are read.
        /// </summary>
        private readonly string m_dataSheetName;
        private readonly string m_facetDataSheetName;
        private readonly string m_facetIdColumnName;
        private Layout m_layout;
        private FileVizDescriptorCollection m_descriptors;
        /// <summary>
        /// Timesteps requested by the caller; null hides timestep labels in RefreshLabels, and
        /// CreateTimestepList_FileViz turns it into the list used for facets and records.
        /// </summary>
        private List<int> m_timesteps;
        /// <summary>
        /// Iteration passed to record lookup and to each created view or button; null is passed
        /// through unchanged.
        /// </summary>
        private int? m_iteration;
        private bool m_showScenarioName;
        private bool m_showScenarioId;
        private bool m_showIndicatorLabel;
        private bool m_showTimestepLabel;
        private bool m_showTimestepPrefix;
        private bool m_showTimestamp;
        /// <summary>
        /// Wording used in timestep labels and, lowercased, in tooltip messages, so "Timestep"
        /// appears as "timestep" in a tooltip.
        /// </summary>
        private String m_timestepLabel = "Timestep";
        private bool m_nestLabels;
        /// <summary>
        /// Percentage of the 240-pixel base cell width used by GetViewerSize; 100 gives 240 pixels
        /// and 150 gives 360.
        /// </summary>
        private int m_panelSize = 100;
        /// <summary>
        /// The three label fonts are owned by this control: the constructor creates them, the
        /// setters dispose the font being replaced and Dispose releases the ones still held, so a
        /// font handed to a setter must not be disposed by the caller.
        /// </summary>
        private Font m_scenarioFont;
        private Font m_indicatorFont;
        private Font m_timestepFont;
        /// <summary>
        /// Scenarios whose PropertyChanged event is hooked, kept so StopListeningToScenarios can
        /// unhook exactly those before a new subscription or on dispose.
        /// </summary>
        private readonly List<Scenario> m_scenariosBeingListenedTo = new List<Scenario>();
        /// <summary>
        /// Legend colorizers read from legend map files, keyed by variable name; RefreshLegendNodes
        /// prefers these over the drawing colorizers below.
        /// </summary>
        private Dictionary<string, RasterColorizer> m_rasterVariableRasterizerMap = new Dictionary<string, RasterColorizer>();
        /// <summary>
        /// Colorizer used to draw each descriptor's variable, keyed by variable name; variables
        /// without rasters hold a RasterColorizerEmpty.
        /// </summary>
        private Dictionary<string, RasterColorizer> m_rasterVariableColorEasy = new Dictionary<string, RasterColorizer>();
        /// <summary>
        /// The single view extent shared by the raster and image views; it starts at origin 0,0
        /// with zoom 1 and is changed by the zoom methods, panning and ViewExtent.
        /// </summary>
        private Extent m_extent = new Extent(0f, 0f, 1f);
        /// <summary>
        /// Grid built by CreateFileVizControls before placement: four rows per facet row (three
        /// labels, then the content) by one column per facet column. It is null before the first
        /// build and after ClearControls.
        /// </summary>
        private Control[,] m_controlArray;
        private InteractiveMode m_interactiveMode;
        private ContextMenuStrip m_contextMenuStrip = null;
        /// <summary>
        /// Raw AutoScrollPosition captured by SaveScrollPosition; WinForms reports it with negative
        /// coordinates, hence the Math.Abs on restore.
        /// </summary>
        private Point m_scrollPosition = Point.Empty;

        private System.ComponentModel.IContainer components;
        internal ToolTip ToolTipMessage;
        internal FileVizControlPanel PanelVizControl;
        internal FileVizTableLayoutPanel LayoutControl;

        #endregion

        #region Events

        /// <summary>
        /// Raised after the shared extent has been changed and pushed to the views, so listeners
        /// can bring other displays into line.
        /// </summary>
        internal event EventHandler<EventArgs> RastersSynchronized;

        #endregion

        #region Constructors

        public FileVizControl(string dataSheetName, string facetDataSheetName, string facetIdColumnName)
        {
            // Creates the tooltip, the scrolling panel and the table before any field or member
            // that uses them is touched.
            this.InitializeComponent();

            m_dataSheetName = dataSheetName;
            m_facetDataSheetName = facetDataSheetName;
            m_facetIdColumnName = facetIdColumnName;

            // Each label font starts as its own Font object built from the control font, so
            // disposing one in a setter does not dispose the control's own Font.
            m_scenarioFont = new Font(this.Font, FontStyle.Regular);
            m_indicatorFont = new Font(this.Font, FontStyle.Regular);
            m_timestepFont = new Font(this.Font, FontStyle.Regular);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Releases the cell views, the three owned fonts and the scenario subscriptions. The
        /// IsDisposed check keeps a second call from disposing the fonts again, and base.Dispose
        /// runs in finally even if component disposal throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                this.ClearControls();
                m_scenarioFont.Dispose();
                m_indicatorFont.Dispose();
                m_timestepFont.Dispose();
                // Removes the scenario handlers so a later scenario change no longer calls
                // BeginInvoke on this disposed control.
                this.StopListeningToScenarios();
            }
            try
            {
                if (disposing && (this.components != null))
                {
                    this.components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Unhooks PanComplete and disposes the raster and image views now placed in LayoutControl,
        /// then drops the control array so the next refresh builds a new one. It does nothing when
        /// no array exists; labels and buttons stay until SetLayoutControlProperties clears the
        /// table.
        /// </summary>
        private void ClearControls()
        {
            if (m_controlArray == null)
            {
                return;
            }

            foreach (Control c in this.GetControls())
            {
                RasterView rasterView = c as RasterView;

                if (rasterView != null)
                {
                    rasterView.PanComplete -= this.RasterViews_PropertyChanged;
                    rasterView.Dispose();
                    continue;
                }

                ImageView imageView = c as ImageView;

                if (imageView != null)
                {
                    imageView.PanComplete -= this.RasterViews_PropertyChanged;
                    imageView.Dispose();
                }
            }
            m_controlArray = null;
        }

        #endregion

        #region Public Properties

        public Layout FileVizLayout
        {
            set { m_layout = value; }
        }

        public FileVizDescriptorCollection Descriptors
        {
            get { return m_descriptors; }
            set { m_descriptors = value; }
        }

        public List<int> Timesteps
        {
            get { return m_timesteps; }
            set { m_timesteps = value; }
        }

        public int? Iteration
        {
            get { return m_iteration; }
            set { m_iteration = value; }
        }

        /// <summary>
        /// Setting the mode also updates raster views already in the table; views created later
        /// take m_interactiveMode in CreateFileVizControls.
        /// </summary>
        public InteractiveMode InteractiveMode
        {
            get { return m_interactiveMode; }
            set
            {
                m_interactiveMode = value;
                this.SetInteractiveMode(value);
            }
        }

        public bool ShowScenarioName
        {
            get { return m_showScenarioName; }
            set { m_showScenarioName = value; }
        }

        public bool ShowScenarioId
        {
            get { return m_showScenarioId; }
            set { m_showScenarioId = value; }
        }

        public bool ShowIndicatorLabel
        {
            get { return m_showIndicatorLabel; }
            set { m_showIndicatorLabel = value; }
        }

        public bool ShowTimestepLabel
        {
            get { return m_showTimestepLabel; }
            set { m_showTimestepLabel = value; }
        }

        public bool ShowTimestepPrefix
        {
            get { return m_showTimestepPrefix; }
            set { m_showTimestepPrefix = value; }
        }

        public bool ShowTimestamp
        {
            get { return m_showTimestamp; }
            set { m_showTimestamp = value; }
        }

        internal String TimestepLabel
        {
            get { return this.m_timestepLabel; }
            set { this.m_timestepLabel = value; }
        }

        public bool NestLabels
        {
            get { return m_nestLabels; }
            set { m_nestLabels = value; }
        }

        public Font ScenarioFont
        {
            get { return m_scenarioFont; }
            set { m_scenarioFont.Dispose(); m_scenarioFont = value; }
        }

        public Font IndicatorFont
        {
            get { return m_indicatorFont; }
            set { m_indicatorFont.Dispose(); m_indicatorFont = value; }
        }

        public Font TimestepFont
        {
            get { return m_timestepFont; }
            set { m_timestepFont.Dispose(); m_timestepFont = value; }
        }

        /// <summary>
        /// Values outside 20 to 400 are stored as 400, so 10 and 500 both become 400 while 150
        /// stays 150.
        /// </summary>
        public int PanelSize
        {
            get { return m_panelSize; }
            set
            {
                m_panelSize = value;

                if (m_panelSize < 20 || m_panelSize > 400)
                {
                    m_panelSize = 400;
                }

                try
                {
                    LayoutControl.SuspendLayout();
                }
                finally
                {
                    // Order matters: ArrangeControlsOfLayoutControl first resizes the content
                    // cells for the new panel size, and only then can FitImagesToViewerSize derive
                    // the zoom from the new cell width.
                    this.ArrangeControlsOfLayoutControl();
                    this.FitImagesToViewerSize();
                    LayoutControl.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Serializes the shared extent as text of the form ssimextent|X|Y|Zoom, for example
        /// ssimextent|0|0|1.5, formatting and parsing with the current culture; on set, strings
        /// with another first field are ignored.
        /// </summary>
        public string ViewExtent
        {
            get
            {
                return this.GetViewExtentString();
            }
            set
            {
                this.SetViewExtent(value);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the fileviz id, project, layout and context menu used by later refreshes; a
        /// layout carrying a vectorDisplay property produces an error message after the fields have
        /// already been stored.
        /// </summary>
        public void Initialize(int fileVizId, Project project, Layout layout, ContextMenuStrip ctxMenu)
        {
            m_fileVizId = fileVizId;
            m_project = project;
            m_layout = layout;
            m_contextMenuStrip = ctxMenu;

            var props = layout.Properties;

            if (props.Contains("vectorDisplay"))
            {
                CoreFormsShared.ErrorMessageBox("Vector displays are no longer supported.");
                return;
            }
        }

        /// <summary>
        /// Rebuilds the whole grid. Old views are disposed before new ones are made, and the
        /// controls must be in LayoutControl before RefreshLabels and the arrange step can see
        /// them. Handlers and the menu are attached to the controls just placed, and scenario
        /// events are resubscribed last.
        /// </summary>
        public void RefreshImages(DataStore store)
        {
            const string missingColors = "Some raster image variables do not have colors defined.  " +
                "Please review your project data.";

            bool createNoColorsError = false;

            // Local function, so the deferred call can reach the constant message; it is run later
            // through BeginInvoke on the UI thread.
            void ErrorNoColorsAsync()
            {
                CoreFormsShared.ErrorMessageBox(missingColors);
            }

            try
            {
                LayoutControl.SuspendLayout();

                this.ClearControls();
                // Fills m_controlArray and both color maps, and reports through the out flag
                // whether any raster cell lacked colors.
                this.CreateFileVizControls(store, out createNoColorsError);
                this.SetLayoutControlProperties();
                this.RefreshLabels();
                this.ArrangeControlsOfLayoutControl();
                this.AlignContentAndLeftAlignRowLabels();
                this.AttachPanCompleteHandlers();
                this.AttachRightClickHandler();
                this.SubscribeToScenarios();
            }
            finally
            {
                LayoutControl.ResumeLayout();
            }

            // Defer the "No colors" message box until the refresh has completed.

            if (createNoColorsError)
            {
                this.BeginInvoke(new CoreFormsShared.DelegateNoArgs(ErrorNoColorsAsync), null);
            }
        }

        /// <summary>
        /// Re-applies label text, visibility, fonts and margins after display options change,
        /// without rebuilding cells. LockWindowUpdate stops the window from repainting meanwhile,
        /// and passing IntPtr.Zero in finally unlocks it even if a step throws.
        /// </summary>
        public void RefreshProperties()
        {
            try
            {
                LayoutControl.SuspendLayout();
                NativeMethods.LockWindowUpdate(this.Handle);
                this.RefreshLabels();
                this.ArrangeControlsOfLayoutControl();
            }
            finally
            {
                NativeMethods.LockWindowUpdate(IntPtr.Zero);
                LayoutControl.ResumeLayout();
            }
        }

        /// <summary>
        /// Captures AutoScrollPosition and suspends layout.
        /// </summary>

        public void SaveScrollPosition()
        {
            // Layout stays suspended until RestoreScrollPosition resumes it, so the two calls must
            // be made as a pair.
            this.SuspendLayout();
            m_scrollPosition = this.PanelVizControl.AutoScrollPosition;
        }

        /// <summary>
        /// Resumes AutoScrollPosition layout and sets it to captured value.
        /// </summary>

        public void RestoreScrollPosition()
        {
            // AutoScrollPosition is read back negative but must be set with positive offsets, so a
            // captured (-30, -120) is restored as (30, 120).
            PanelVizControl.AutoScrollPosition = new Point(
                Math.Abs(m_scrollPosition.X),
                Math.Abs(m_scrollPosition.Y));
            this.ResumeLayout();
        }

        public void ZoomIn()
        {
            // Multiplies zoom by 1.5 and keeps the origin, so 1 becomes 1.5, then 2.25; ZoomOut
            // divides by the same factor, so the two undo each other.
            m_extent = new Extent(m_extent.X, m_extent.Y, m_extent.Zoom * 1.5f);
            this.SetExtent();

            this.RastersSynchronized?.Invoke(this, new EventArgs());
        }

        public void ZoomOut()
        {
            m_extent = new Extent(m_extent.X, m_extent.Y, m_extent.Zoom / 1.5f);
            this.SetExtent();

            this.RastersSynchronized?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Resets the origin to 0,0 and sets zoom to the ratio of the first view's displayed width
        /// to its image width, so the full image width fits the cell. With no raster or image views
        /// nothing changes and no event is raised.
        /// </summary>
        public void ZoomToMaxExtent()
        {
            List<BitmapView> views = this.GetVisibleBitmapViews();
            if (views.Count == 0) return;

            BitmapView firstView = views[0];
            // Example: a cell 360 pixels wide showing a 1200-pixel-wide image gives zoom 0.3. Only
            // the first view is measured, and raster views come ahead of image views in that list.
            float impliedZoom = firstView.Size.Width / (float)firstView.ImageSize.Width;

            m_extent = new Extent(0, 0, impliedZoom);
            this.SetExtent();

            this.RastersSynchronized?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Uses the same zoom rule as ZoomToMaxExtent but keeps the current X and Y, so a panned
        /// view keeps its position after a panel size change.
        /// </summary>
        private void FitImagesToViewerSize()
        {
            List<BitmapView> views = this.GetVisibleBitmapViews();
            if (views.Count == 0) return;

            BitmapView firstView = views[0];
            float impliedZoom = firstView.Size.Width / (float)firstView.ImageSize.Width;

            m_extent = new Extent(m_extent.X, m_extent.Y, impliedZoom);
            this.SetExtent();
            this.RastersSynchronized?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The point is in screen coordinates and is converted per view with PointToClient. The
        /// first raster view in table order whose client area holds it is returned, or null if none
        /// does.
        /// </summary>
        public RasterView GetRasterViewAtPoint(Point pt)
        {
            foreach (RasterView v in this.GetVisibleRasterViews())
            {
                if (v.ClientRectangle.Contains(v.PointToClient(pt)))
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Same hit test as GetRasterViewAtPoint, over image views only.
        /// </summary>
        public ImageView GetImageViewAtPoint(Point pt)
        {
            foreach (ImageView v in this.GetVisibleImageViews())
            {
                if (v.ClientRectangle.Contains(v.PointToClient(pt)))
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// The four range queries below pass the active result scenarios, the layout and the
        /// descriptors to CoreShared, with null for the remaining arguments.
        /// </summary>
        public int? GetMinIteration(DataStore store)
        {
            var activeResultScenarios = CoreShared.GetActiveResultScenarios(m_project);

            return CoreShared.GetMinIteration(
                activeResultScenarios, m_layout, m_descriptors, null, null, store);
        }

        public int? GetMaxIteration(DataStore store)
        {
            var activeResultScenarios = CoreShared.GetActiveResultScenarios(m_project);

            return CoreShared.GetMaxIteration(
                activeResultScenarios, m_layout, m_descriptors, null, null, store);
        }

        public int? GetMinTimestepAsInteger(DataStore store)
        {
            var activeResultScenarios = CoreShared.GetActiveResultScenarios(m_project);

            return CoreShared.GetMinTimestepAsInteger(
                activeResultScenarios, m_layout, m_descriptors, null, store);
        }

        public int? GetMaxTimestepAsInteger(DataStore store)
        {
            var activeResultScenarios = CoreShared.GetActiveResultScenarios(m_project);

            return CoreShared.GetMaxTimestepAsInteger(
                activeResultScenarios, m_layout, m_descriptors, null, store);
        }

        /// <summary>
        /// Rebuilds the legend children under each variable node of the criteria tree. The
        /// legend-map colorizer wins over the drawing colorizer when both exist. No colorizer, or
        /// an empty one, leaves the node without children and without a check box.
        /// </summary>
        public void RefreshLegendNodes(BaseTreeView criteriaTree)
        {
            List<BaseTreeNode> nodes = new List<BaseTreeNode>();
            criteriaTree.FillNodesOfType(typeof(FileVizCriteriaVariableNode), nodes);

            foreach (FileVizCriteriaVariableNode node in nodes)
            {
                node.Nodes.Clear();
                node.IsCheckBoxEx = false;

                RasterColorizer rasterColorizer;
                if (m_rasterVariableRasterizerMap.ContainsKey(node.VariableName))
                {
                    rasterColorizer = m_rasterVariableRasterizerMap[node.VariableName];
                }
                else if (m_rasterVariableColorEasy.ContainsKey(node.VariableName))
                {
                    rasterColorizer = m_rasterVariableColorEasy[node.VariableName];
                }
                else
                {
                    rasterColorizer = null;
                }

                if (rasterColorizer == null)
                {
                    continue;
                }

                if (rasterColorizer is RasterColorizerEmpty)
                {
                    continue;
                }

                // A keyed colorizer gives one legend node per exact value. The check box is turned
                // on only once a child is added, so a keyed colorizer with no colors leaves it
                // off.
                RasterColorizerKeyed keyedColorizer = rasterColorizer as RasterColorizerKeyed;

                if (keyedColorizer != null)
                {
                    foreach (RasterColorKeyed c in keyedColorizer)
                    {
                        TreeNode n = new FileVizCriteriaLegendNode(c.LegendText, c.Color, Color.Gray, c.IsUserColorMap);
                        node.IsCheckBoxEx = true;
                        node.Nodes.Add(n);
                    }
                    continue;
                }

                // A range colorizer gives one node per range, passing the range's bounds and
                // high-value text to the legend node.
                RasterColorizerRange rangeColorizer = rasterColorizer as RasterColorizerRange;

                if (rangeColorizer != null)
                {
                    foreach (RasterColorRange c in rangeColorizer)
                    {
                        TreeNode n = new FileVizCriteriaLegendNode(
                            c.LegendText, c.MaxValue, c.HighValueString, c.MinValue, c.MaxValue, c.Color, c.IsUserColorMap);
                        node.IsCheckBoxEx = true;
                        node.Nodes.Add(n);
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Pushes the shared extent to every raster and image view currently in the table.
        /// </summary>
        private void SetExtent()
        {
            foreach (BitmapView v in this.GetVisibleBitmapViews())
            {
                v.Extent = m_extent;
            }
        }

        private void StopListeningToScenarios()
        {
            foreach (Scenario s in m_scenariosBeingListenedTo)
            {
                s.PropertyChanged -= this.Scenario_PropertyChanged;
            }

            m_scenariosBeingListenedTo.Clear();
        }

        /// <summary>
        /// Builds the legend colorizers. Only descriptors with a raster record and a legend map
        /// file get an entry. The file is read with the range 0 to 0 and as a project map, so its
        /// first range starts at 0 and a gray tail range is added only when its last value is below
        /// 0.
        /// </summary>
        private Dictionary<string, RasterColorizer> GetRasterVariableRasterizerMap(
            Dictionary<string, FileVizRecord> recordMap)
        {
            var rasterVariableRasterizerMap = new Dictionary<string, RasterColorizer>();

            for (int i = 0; i < m_descriptors.Count; i++)
            {
                FileVizDescriptor d = m_descriptors[i];
                string variableName = d.VariableName;

                if (!VizHasRaster(recordMap, i))
                {
                    continue;
                }

                string contrastMapFilename = Spatial.GetLegendMapFileName(m_project, variableName);

                if (!File.Exists(contrastMapFilename))
                {
                    continue;
                }

                RasterColorizer rz = ColorMapFileOnDiskToRasterRenderer(contrastMapFilename, 0, 0, false);
                // A title override replaces the display name as legend text when it is not null.
                rz.LegendText = d.TitleOverride ?? d.DisplayName;

                // Dictionary.Add throws on a repeated key, so two raster descriptors that have a
                // legend file must not share a variable name.
                rasterVariableRasterizerMap.Add(variableName, rz);
            }

            return rasterVariableRasterizerMap;
        }

        /// <summary>
        /// True when at least one raster record for this descriptor index names a file; image
        /// records and records without a file name do not count.
        /// </summary>
        private static bool VizHasRaster(
            Dictionary<string, FileVizRecord> recordMap, int descriptorIndex)
        {
            foreach (FileVizRecord r in recordMap.Values)
            {
                if (r.FileType != ExternalFileType.Raster)
                {
                    continue;
                }

                if (r.DescriptorIndex != descriptorIndex)
                {
                    continue;
                }

                if (r.FileName == null)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the drawing colorizer for each descriptor. Without a raster it stays
        /// RasterColorizerEmpty. With a raster, the value range across its files is read, then the
        /// project color map is tried, then the fileviz library map. If neither exists, a
        /// five-color default is built and its boundaries are recorded.
        /// </summary>
        private Dictionary<string, RasterColorizer> GetRasterVariableColorMap(
            Dictionary<string, FileVizRecord> recordMap)
        {
            Dictionary<string, RasterColorizer> rasterVariableColorEasy = new Dictionary<string, RasterColorizer>();

            for (int i = 0; i < m_descriptors.Count; i++)
            {
                FileVizDescriptor descriptor = m_descriptors[i];
                string variableName = descriptor.VariableName;
                RasterColorizer r = new RasterColorizerEmpty();

                if (VizHasRaster(recordMap, i))
                {
                    double minValue = 0;
                    double maxValue = 0;
                    GetRasterValueRange(recordMap, i, ref minValue, ref maxValue);
                    bool isLibraryColorMap = false;

                    // Lookup order is the project file first, then the per-fileviz library file. A
                    // library map is flagged so its first range is open below and no gray tail is
                    // added.
                    string colorMapFilename = Spatial.GetColorMapFileName(m_project, variableName);

                    if (!File.Exists(colorMapFilename))
                    {
                        colorMapFilename = Spatial.GetColorMapFileName(m_fileVizId, m_project, variableName);
                        isLibraryColorMap = true;
                    }

                    if (File.Exists(colorMapFilename))
                    {
                        r = ColorMapFileOnDiskToRasterRenderer(colorMapFilename, minValue, maxValue, isLibraryColorMap);
                    }
                    else
                    {
                        // GetDefaultRasterRenderer returns a RasterColorizerRange, so the cast
                        // passed to WriteAutoGenColorMapFile holds.
                        r = GetDefaultRasterRenderer(minValue, maxValue);
                        this.WriteAutoGenColorMapFile(variableName, descriptor.DatasheetName, (RasterColorizerRange)r);
                    }
                }

                r.LegendText = descriptor.TitleOverride ?? descriptor.DisplayName;
                // Each descriptor adds one entry, so descriptor variable names must be distinct or
                // Add throws; CreateFileVizControls relies on an entry existing for each raster
                // cell's variable.
                rasterVariableColorEasy.Add(variableName, r);
            }

            return rasterVariableColorEasy;
        }

        /// <summary>
        /// Parses a color map text file. The first line is skipped and the second must start with
        /// INTERPOLATION:, where EXACT later on that line selects keyed colors and otherwise ranges
        /// are built. Each further line with exactly six comma fields supplies value, red, green,
        /// blue, a fifth field not read here, and legend text. A missing file, an empty file or any
        /// other second line gives RasterColorizerEmpty.
        /// </summary>
        private static RasterColorizer ColorMapFileOnDiskToRasterRenderer(string filename, double minValue, double maxValue, bool isLibraryColorMap)
        {
            if (!File.Exists(filename))
            {
                return new RasterColorizerEmpty();
            }

            StreamReader sr = File.OpenText(filename);
            string nextLine;

            // Skip the first line

            sr.ReadLine();

            // Read the next line

            nextLine = sr.ReadLine();

            if (nextLine == null)
            {
                sr.Close();
                return new RasterColorizerEmpty();
            }

            bool isExact;

            // IndexOf must return 0, so the tag has to open the line; EXACT is then accepted only
            // after that position.
            if (nextLine.IndexOf("INTERPOLATION:", StringComparison.Ordinal) == 0)
            {
                isExact = nextLine.IndexOf("EXACT", StringComparison.Ordinal) > 0;

                // Read the next line
                nextLine = sr.ReadLine();
            }
            else
            {
                sr.Close();
                return new RasterColorizerEmpty();
            }

            // Sorted by value so the ranges below are built in ascending order; the whole line is
            // kept and split again when colors are read.
            SortedDictionary<double, string> c = new SortedDictionary<double, string>();

            // Read the rest of the file w/o closing the stream

            while (nextLine != null)
            {
                string[] values = nextLine.Split(',');

                // GetUpperBound(0) equal to 5 means six fields; lines with more or fewer fields
                // are skipped.
                if (values.GetUpperBound(0) == 5)
                {
                    double paletteValue;

                    // The value is parsed with the invariant culture, as the legend editor writes
                    // it. Rows whose value does not parse are skipped.
                    if (double.TryParse(values[0].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out paletteValue))
                    {
                        // For a repeated value the first line wins and later duplicates are
                        // dropped.
                        if (!c.ContainsKey(paletteValue))
                        {
                            c.Add(paletteValue, nextLine);
                        }
                    }
                }

                nextLine = sr.ReadLine();
            }

            RasterColorizer rc;

            // Keyed
            
            if (isExact)
            {
                // In keyed mode each value becomes an int key through Convert.ToInt32, which
                // rounds half to even, so 2.6 becomes 3 and 2.5 becomes 2.
                rc = new RasterColorizerKeyed();

                foreach (KeyValuePair<double,string> kvp in c)
                {
                    string[] values = kvp.Value.Split(',');
                    // Color fields must be whole numbers from 0 to 255, or int.Parse or
                    // Color.FromArgb throws.
                    int r = int.Parse(values[1], CultureInfo.InvariantCulture);
                    int g = int.Parse(values[2], CultureInfo.InvariantCulture);
                    int b = int.Parse(values[3], CultureInfo.InvariantCulture);
                    Color color = Color.FromArgb(r, g, b);
                    string lt = values[5];

                    RasterColorKeyed rck = new RasterColorKeyed(
                        Convert.ToInt32(kvp.Key), color, values[0], lt, isLibraryColorMap);

                    ((RasterColorizerKeyed)rc).AddColor(Convert.ToInt32(kvp.Key), rck);
                }

                sr.Close();

                return rc;
            }

            // Range

            rc = new RasterColorizerRange();

            // In range mode each sorted value is the top of a range starting at the previous
            // value. With values 10, 20, 30 and minValue 0 the ranges are [0,10], (10,20] and
            // (20,30]. A library map starts its first range at double.MinValue instead.
            for (int i = 0; i < c.Count; i++)
            {
                double fromValue;
                double toValue;

                if (i == 0)
                {
                    fromValue = isLibraryColorMap ? double.MinValue : minValue;
                    toValue = c.Keys.ElementAt(i);
                }
                else
                {
                    fromValue = c.Keys.ElementAt(i - 1);
                    toValue = c.Keys.ElementAt(i);
                }

                string[] values = c.Values.ElementAt(i).Split(',');
                int r = int.Parse(values[1], CultureInfo.InvariantCulture);
                int g = int.Parse(values[2], CultureInfo.InvariantCulture);
                int b = int.Parse(values[3], CultureInfo.InvariantCulture);
                Color color = Color.FromArgb(r, g, b);
                string lt = values[5];

                RasterColorRange rc1 = new RasterColorRange(color, values[0], lt, fromValue, toValue, isLibraryColorMap);

                // Only the first range includes its lower bound, so a boundary value such as 20
                // falls into the lower range (10,20] and not into (20,30].
                if (i == 0)
                {
                    rc1.MinIsInclusive = true;
                }
                else
                {
                    rc1.MinIsInclusive = false;
                }

                rc1.MaxIsInclusive = true;

                ((RasterColorizerRange)rc).AddColor(rc1);
            }

            // For project maps whose highest value lies below the data maximum, a gray range
            // covers the rest. With last value 30 and maxValue 42.5 it spans (30, 42.5] with the
            // texts 31+ and 42.5000.
            if (!isLibraryColorMap && c.Count > 0)
            {
                double lastKeyInRange = c.Keys.Last();

                if (lastKeyInRange < maxValue)
                {
                    string lt = maxValue.ToString("N4", CultureInfo.InvariantCulture);
                    string firstCell = string.Format(CultureInfo.InvariantCulture, "{0}+", Convert.ToInt32(lastKeyInRange) + 1);

                    RasterColorRange rc1 = new RasterColorRange(
                        Color.Gainsboro, lt, firstCell, lastKeyInRange, maxValue, isLibraryColorMap)
                    {
                        MinIsInclusive = false,
                        MaxIsInclusive = true
                    };

                    ((RasterColorizerRange)rc).AddColor(rc1);
                }
            }

            sr.Close();

            return rc;
        }

        /// <summary>
        /// Builds a five-color ramp from blue through aqua, yellow and orange to red across the
        /// data range.
        /// </summary>
        private static RasterColorizer GetDefaultRasterRenderer(double minValue, double maxValue)
        {
            // Range

            RasterColorizerRange rc = new RasterColorizerRange();

            // Given a min and max, 5 colors from blue to red

            Color[] colors = new[] { Color.Blue, Color.Aqua, Color.Yellow, Color.Orange, Color.Red };

            // Bounds are widened to four decimals using decimal arithmetic, so min 0.12345 becomes
            // 0.1234 and max 9.87651 becomes 9.8766, which keeps the data's end values inside the
            // ramp.
            minValue = (double)(Math.Floor((decimal)minValue * 10000) / 10000);
            maxValue = (double)(Math.Ceiling((decimal)maxValue * 10000) / 10000);

            double interval = (maxValue - minValue) / 5;

            // Equal bounds, as when no raster values were found and both are 0, give a single
            // range, gray when the value is 0 and blue otherwise.
            if (interval == 0)
            {
                string lt1 = minValue.ToString("N4", CultureInfo.InvariantCulture);
                string firstCell = string.Format(CultureInfo.InvariantCulture, "{0}", minValue);
                RasterColorRange rc1;

                if (minValue.Equals(0))
                {
                    rc1 = new RasterColorRange(Color.Gainsboro, lt1, firstCell, minValue, maxValue, false);
                }
                else
                {
                    rc1 = new RasterColorRange(colors[0], lt1, lt1, minValue, maxValue, false);
                }

                rc.AddColor(rc1);
            }
            else
            {
                // When the ramp starts at 0, a gray 0-to-0 range comes first and the five ramp
                // ranges all exclude their lower bound, so exact zeros get gray rather than blue.
                // Its texts read 0 when the interval exceeds 1 and 0.0000 otherwise.
                if (minValue.Equals(0))
                {
                    // Hard-code gray for black pixels

                    string minLegendText = "0.0000";

                    if (interval > 1)
                    {
                        minLegendText = "0";
                    }

                    string maxLegendText;

                    if (interval > 1)
                    {
                        maxLegendText = "0";
                    }
                    else
                    {
                        maxLegendText = "0.0000";
                    }

                    var ClosedRangeFor_InterpolationUnavailable = new RasterColorRange(
                        Color.Gainsboro, minLegendText, maxLegendText, 0, 0, false);
                    rc.AddColor(ClosedRangeFor_InterpolationUnavailable);
                }

                // With min 0 and max 10 the interval is 2, giving (0,2] blue, (2,4] aqua, (4,6]
                // yellow, (6,8] orange and (8,10] red, first cells such as >0.0000 - 2.0000, and
                // legend texts 2.0000 to 10.0000. With min 1 and max 11 the first range is [1,3]
                // and has no > prefix.
                for (int i = 0; i < 5; i++)
                {
                    double fromValue = minValue + i * interval;
                    double toValue = fromValue + interval;

                    // The last range ends exactly at maxValue so rounding in repeated addition of
                    // the interval cannot leave the top value outside the ramp.
                    if (i == 4)
                    {
                        toValue = maxValue;
                    }

                    Color color = colors[i];

                    string firstCell = string.Format(CultureInfo.InvariantCulture, "{0:F4} - {1:F4}", fromValue, toValue);

                    if (minValue.Equals(0) || i > 0)
                    {
                        firstCell = ">" + firstCell;
                    }

                    string lt = toValue.ToString("N4", CultureInfo.InvariantCulture);

                    RasterColorRange rc1 = new RasterColorRange(color, lt, firstCell, fromValue, toValue, false);

                    if (minValue.Equals(0) || i > 0)
                    {
                        rc1.MinIsInclusive = false;
                    }
                    else
                    {
                        rc1.MinIsInclusive = true;
                    }

                    rc1.MaxIsInclusive = true;
                    rc.AddColor(rc1);
                }
            }

            return rc;
        }

        /// <summary>
        /// Keeps a binary record of the default ramp's boundaries. If the record exists and differs
        /// from the new boundaries, or cannot be read, the datasheet's cached bitmaps are deleted
        /// before the new record is written, so bitmaps drawn with the old boundaries are removed.
        /// An unchanged record is left alone.
        /// </summary>
        private void WriteAutoGenColorMapFile(string variableName, string datasheetName, RasterColorizerRange rc)
        {
            string autogenMapFilename = Spatial.GetAutoGenColorMapFileName(
                m_fileVizId, m_project, variableName);

            if (File.Exists(autogenMapFilename))
            {
                List<RasterColorRange> newColorRanges = rc.Ranges();
                List<RasterColorRange> existingColorRanges = ReadRasterColorRangeListFromFile(autogenMapFilename);

                if (!RasterColorRangesMatch(existingColorRanges, newColorRanges))
                {
                    CoreFormsShared.DeleteRasterBitmaps(m_project, m_fileVizId, datasheetName);
                    WriteRasterColorRangeListToFile(rc, autogenMapFilename);
                }
            }
            else
            {
                WriteRasterColorRangeListToFile(rc, autogenMapFilename);
            }
        }

        /// <summary>
        /// Compares boundaries and inclusivity position by position; colors and texts are not
        /// compared. A null list, as returned for an unreadable file, counts as a mismatch.
        /// </summary>
        private static bool RasterColorRangesMatch(
            List<RasterColorRange> r1, List<RasterColorRange> r2)
        {
            if (r1 == null || r2 == null)
            {
                return false;
            }

            if (r1.Count != r2.Count)
            {
                return false;
            }

            for (int i = 0; i < r1.Count; i++)
            {
                RasterColorRange  rc1 = r1[i];
                RasterColorRange rc2 = r2[i];

                if (rc1.MinValue != rc2.MinValue)
                {
                    return false;
                }

                if (rc1.MinIsInclusive != rc2.MinIsInclusive)
                {
                    return false;
                }

                if (rc1.MaxValue != rc2.MaxValue)
                {
                    return false;
                }

                if (rc1.MaxIsInclusive != rc2.MaxIsInclusive)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads records of double min, bool min-inclusive, double max and bool max-inclusive until
        /// the stream ends; BinaryWriter stores a bool in one byte, so each record is 18 bytes. Any
        /// exception, including a truncated last record, yields null. Color.White and null texts
        /// fill the rest, since only boundaries are compared.
        /// </summary>
        private static List<RasterColorRange> ReadRasterColorRangeListFromFile(string filename)
        {
            try
            {
                List<RasterColorRange> rangeList = new List<RasterColorRange>();

                using (var fs = new FileStream(filename, FileMode.Open))
                {
                    using (var br = new BinaryReader(fs))
                    {
                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            double minValue = br.ReadDouble();
                            bool minIsInclusive = br.ReadBoolean();
                            double maxValue = br.ReadDouble();
                            bool maxIsInclusive = br.ReadBoolean();

                            RasterColorRange rc = new RasterColorRange(Color.White, null, null, minValue, maxValue, false)
                            {
                                MinIsInclusive = minIsInclusive,
                                MaxIsInclusive = maxIsInclusive
                            };

                            rangeList.Add(rc);
                        }
                    }
                }

                return rangeList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Overwrites the file with one 18-byte record per range, in range order. Write errors are
        /// swallowed, and a failed write shows up on a later refresh as an unreadable or differing
        /// record.
        /// </summary>
        private static void WriteRasterColorRangeListToFile(RasterColorizerRange rc, string filename)
        {
            try
            {
                using (var fs = new FileStream(filename, FileMode.Create))
                {
                    using (var bw = new BinaryWriter(fs))
                    {
                        foreach (RasterColorRange rcr in rc.Ranges())
                        {
                            bw.Write(rcr.MinValue);
                            bw.Write(rcr.MinIsInclusive);
                            bw.Write(rcr.MaxValue);
                            bw.Write(rcr.MaxIsInclusive);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Control array dimensions are (4 * rows) x cols.  Each facet row
        /// uses three label rows followed by one content row.
        /// </summary>

        private void CreateControlArray(List<Facet> facets)
        {
            // Find out how many rows and columns

            int numRows = GetFacetControlArrayRows(facets);
            // Facets with row indices 0 to 2 and column indices 0 to 3 give 3 and 4, so the array
            // is 12 by 4; cells that no facet reaches stay null.
            int numCols = GetFacetControlArrayCols(facets);

            m_controlArray = new Control[numRows * 4, numCols];
        }

        /// <summary>
        /// Returns the highest row index plus one, so sparse indices still get room up to the
        /// largest.
        /// </summary>
        private static int GetFacetControlArrayRows(List<Facet> facets)
        {
            int maxRow = int.MinValue;

            foreach (Facet f in facets)
            {
                if (f.RowIndex > maxRow)
                {
                    maxRow = f.RowIndex;
                }
            }

            return maxRow + 1;
        }

        private static int GetFacetControlArrayCols(List<Facet> facets)
        {
            int maxCol = int.MinValue;

            foreach (Facet f in facets)
            {
                if (f.ColIndex > maxCol)
                {
                    maxCol = f.ColIndex;
                }
            }

            return maxCol + 1;
        }

        /// <summary>
        /// For each facet, picks the cell content from its file record and writes it, with three
        /// labels, into the facet's four-row block of the control array. The color maps are built
        /// first because raster cells need their variable's colorizer.
        /// </summary>
        private void CreateFileVizControls(DataStore store, out bool createNoColorsError)
        {
            createNoColorsError = false;

            // Create control array

            List<int?> timesteps = CoreShared.CreateTimestepList_FileViz(m_timesteps, m_descriptors, m_project);

            ScenarioResultCollection scenarios = CoreShared.GetActiveResultScenarios(m_project);

            List<Facet> facets = new FacetCreator(
                CoreShared.GetFileVizFacetRecords(m_fileVizId, m_project, m_facetDataSheetName, m_facetIdColumnName),
                scenarios, timesteps, Descriptors).CreateFacetList();

            // Records are keyed by CreateFileVizKey from scenario id, descriptor index and
            // timestep; the lookup below needs an entry for each facet's key, or the indexer
            // throws.
            Dictionary<string, FileVizRecord> map = CoreShared.GetFileVizRecords(
                m_fileVizId, m_iteration, timesteps, m_descriptors, scenarios, m_project.Library, store);

            m_rasterVariableColorEasy = this.GetRasterVariableColorMap(map);
            m_rasterVariableRasterizerMap = this.GetRasterVariableRasterizerMap(map);

            this.CreateControlArray(facets);

            foreach (Facet f in facets)
            {
                FileVizDescriptor descriptor = f.GetDescriptor();
                Scenario scenario = f.GetScenario();
                int? timestep = f.GetTimestep();

                int descriptorIndex = CoreShared.GetFileVizDescriptorIndex(m_descriptors, descriptor);
                DataSheet dataSheet = scenario.GetDataSheet(descriptor.DatasheetName);
                string key = CoreShared.CreateFileVizKey(scenario.Id, descriptorIndex, timestep);
                FileVizRecord record = map[key];
                Control content = null;

                if (record.SearchResult == DataSearchResult.OK)
                {
                    if (record.FileType == ExternalFileType.Raster)
                    {
                        RasterColorizer map2 = m_rasterVariableColorEasy[descriptor.VariableName];
                        // A colorizer counts as missing when it is RasterColorizerEmpty or holds
                        // no colors, as with a color map file that has only its header lines.
                        bool colorsAreMissing = map2 is RasterColorizerEmpty || map2.Count() == 0;

                        if ((record.FileType == ExternalFileType.Raster) & colorsAreMissing)
                        {
                            // Such cells become a button with a tooltip, and the out flag makes
                            // RefreshImages show a single deferred message for the whole refresh.
                            content = new FileVizButton(descriptor, scenario, m_iteration, timestep)
                            {
                                Text = "[Colors Missing]"
                            };

                            this.ToolTipMessage.SetToolTip(
                                content,
                                "This raster image variable does not have colors defined. Please review your project data.");

                            createNoColorsError = true;
                        }
                        else
                        {
                            // New raster views start at the shared extent and the current
                            // interactive mode, so they match the views already shown.
                            RasterView rasterView = new RasterView(descriptor, scenario, m_iteration, timestep);
                            rasterView.LoadFrom(record.FileName, dataSheet, m_fileVizId, map2);
                            rasterView.Extent = m_extent;
                            rasterView.InteractiveMode = m_interactiveMode;
                            content = rasterView;
                        }
                    }
                    else if (record.FileType == ExternalFileType.Image)
                    {
                        ImageView imageView = new ImageView(descriptor, scenario, m_iteration, timestep);
                        imageView.LoadFrom(record.FileName);
                        content = imageView;
                    }
                    else
                    {
                        // Records of other file types show only the file name, without its folder.
                        string filename = Path.GetFileName(record.FileName);

                        content = new FileVizButton(descriptor, scenario, m_iteration, timestep)
                        {
                            Text = filename
                        };

                        this.ToolTipMessage.SetToolTip(content, "No renderer for this file type.");
                    }
                }
                else
                {
                    // Failed searches show CoreShared's short error text on the button and a
                    // longer tooltip built with the timestep wording.
                    content = new FileVizButton(descriptor, scenario, m_iteration, timestep);
                    string tooltipMessage = this.GetToolTipMessageFromDataSearchResult(record.SearchResult);
                    content.Text = CoreShared.GetFileVizSearchResultErrorMessage(record.SearchResult);
                    this.ToolTipMessage.SetToolTip(content, tooltipMessage);
                }

                // Content goes in the last row of the facet's block. Row index 0 gives row 3, with
                // labels in rows 0, 1 and 2; row index 2 gives row 11, with labels in rows 8 to
                // 10. Item1 sits on top and Item3 directly above the content.
                int row = (f.RowIndex + 1) * 4 - 1;
                m_controlArray[row, f.ColIndex] = content;
                m_controlArray[row - 1, f.ColIndex] = this.CreateFileVizLabelFromMetaDataItem(f.Item3, f);
                m_controlArray[row - 2, f.ColIndex] = this.CreateFileVizLabelFromMetaDataItem(f.Item2, f);
                m_controlArray[row - 3, f.ColIndex] = this.CreateFileVizLabelFromMetaDataItem(f.Item1, f);
            }
        }

        /// <summary>
        /// Scenario items build a scenario label from the contained Scenario, and timestep items a
        /// timestep label from the facet's own timestep. Anything else builds an indicator label,
        /// which requires the contained object to be a FileVizDescriptor.
        /// </summary>
        private Control CreateFileVizLabelFromMetaDataItem(FacetMetaDataItem item, Facet f)
        {
            if (item.Record.Variable == FacetVariable.Scenario)
            {
                return new FileVizScenarioLabel((Scenario)item.ContainedObject, m_showScenarioId, m_showTimestamp);
            }

            if (item.Record.Variable == FacetVariable.Timestep)
            {
                return new FileVizTimestepLabel(f.GetTimestep(), m_showTimestepPrefix, m_timestepLabel);
            }

            return new FileVizIndicatorLabel((FileVizDescriptor)item.ContainedObject);
        }

        /// <summary>
        /// Counts facet records arranged in the given direction, rereading the records from the
        /// project on each call.
        /// </summary>
        private int GetArrangeInLabelCount(FacetArrangeIn a)
        {
            List<FacetRecord> records = CoreShared.GetFileVizFacetRecords(m_fileVizId, m_project, m_facetDataSheetName, m_facetIdColumnName);
            int labelCount = 0;

            foreach (FacetRecord r in records)
            {
                if (r.ArrangeIn == a)
                {
                    ++labelCount;
                }
            }

            return labelCount;
        }

        /// <summary>
        /// Maps each facet record arranged in the given direction to its label control type, in
        /// record order; variables other than scenario and indicator are taken as timestep. Callers
        /// use First and Last of this list, so record order decides which label type is outer.
        /// </summary>
        private List<Type> GetArrangeInLabelControlTypes(FacetArrangeIn a)
        {
            List<FacetRecord> records = CoreShared.GetFileVizFacetRecords(
                m_fileVizId, m_project, m_facetDataSheetName, m_facetIdColumnName);

            List<Type> outList = new List<Type>();

            foreach (FacetRecord r in records)
            {
                if (r.ArrangeIn == a)
                {
                    if (r.Variable == FacetVariable.Scenario)
                    {
                        outList.Add(typeof(FileVizScenarioLabel));
                    }
                    else if (r.Variable == FacetVariable.Indicator)
                    {
                        outList.Add(typeof(FileVizIndicatorLabel));
                    }
                    else
                    {
                        outList.Add(typeof(FileVizTimestepLabel));
                    }
                }
            }

            return outList;
        }

        /// <summary>
        /// Takes the lowest minimum and highest maximum over this descriptor's raster files for
        /// which Spatial.GetRasterMinMax succeeds, so ranges 2 to 8 and 5 to 12 give 2 to 12. With
        /// no readable raster both become 0, which GetDefaultRasterRenderer turns into a single
        /// range.
        /// </summary>
        private static void GetRasterValueRange(Dictionary<string, FileVizRecord> recordMap,
            int descriptorIndex, ref double minValue, ref double maxValue)
        {
            minValue = double.MaxValue;
            maxValue = double.MinValue;
            bool foundRasters = false;

            foreach (FileVizRecord r in recordMap.Values)
            {
                if (r.FileType != ExternalFileType.Raster)
                {
                    continue;
                }

                if (r.DescriptorIndex != descriptorIndex)
                {
                    continue;
                }

                if (r.FileName == null)
                {
                    continue;
                }

                double rMinValue;
                double rMaxValue;

                if (Spatial.GetRasterMinMax(r.FileName, out rMinValue, out rMaxValue))
                {
                    minValue = Math.Min(minValue, rMinValue);
                    maxValue = Math.Max(maxValue, rMaxValue);
                    foundRasters = true;
                }
            }

            if (!foundRasters)
            {
                minValue = 0.0;
                maxValue = 0.0;
            }
        }

        /// <summary>
        /// Only raster views take the mode; image views, labels and buttons are skipped.
        /// </summary>
        private void SetInteractiveMode(InteractiveMode newMode)
        {
            foreach (Control c in this.LayoutControl.Controls)
            {
                RasterView rasterView = c as RasterView;

                if (rasterView == null)
                {
                    continue;
                }

                rasterView.InteractiveMode = newMode;
            }
        }

        private string GetViewExtentString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}|{1}|{2}|{3}", "ssimextent", m_extent.X, m_extent.Y, m_extent.Zoom);
            return sb.ToString();
        }

        /// <summary>
        /// Parses the string made by GetViewExtentString and applies it to the shared extent and
        /// the views. Null, empty or untagged strings change nothing, and RastersSynchronized is
        /// not raised here.
        /// </summary>
        private void SetViewExtent(string extentString)
        {
            if (string.IsNullOrEmpty(extentString))
            {
                return;
            }

            string[] s = extentString.Split('|');
            if (s.Length == 0)
            {
                return;
            }

            if (s[0] != "ssimextent")
            {
                return;
            }

            m_extent.X = (float)Convert.ToDouble(s[1]);
            m_extent.Y = (float)Convert.ToDouble(s[2]);
            m_extent.Zoom = (float)Convert.ToDouble(s[3]);
            this.SetExtent();
        }

        /// <summary>
        /// Applies label text, visibility and fonts to the labels already placed in LayoutControl.
        /// Visibility combines the matching Show flag with ExplicitlyHidden, so labels hidden by
        /// the nesting step stay hidden whatever the flags say. Timestep labels also stay hidden
        /// when no timesteps were set.
        /// </summary>
        private void RefreshLabels()
        {
            foreach (Control c in this.LayoutControl.Controls)
            {
                FileVizScenarioLabel fileVizScenarioLabel = c as FileVizScenarioLabel;

                if (fileVizScenarioLabel != null)
                {
                    fileVizScenarioLabel.RefreshText(m_showScenarioId, m_showTimestamp);
                    fileVizScenarioLabel.Visible = m_showScenarioName && !fileVizScenarioLabel.ExplicitlyHidden;
                    fileVizScenarioLabel.Font = m_scenarioFont;
                    continue;
                }

                FileVizTimestepLabel fileVizTimestepLabel = c as FileVizTimestepLabel;

                if (fileVizTimestepLabel != null)
                {
                    fileVizTimestepLabel.RefreshText(m_showTimestepPrefix, m_timestepLabel);
                    fileVizTimestepLabel.Visible = m_showTimestepLabel && m_timesteps != null && !fileVizTimestepLabel.ExplicitlyHidden;
                    fileVizTimestepLabel.Font = m_timestepFont;
                    continue;
                }

                FileVizIndicatorLabel fileVizIndicatorLabel = c as FileVizIndicatorLabel;

                if (fileVizIndicatorLabel != null)
                {
                    fileVizIndicatorLabel.Visible = m_showIndicatorLabel && !fileVizIndicatorLabel.ExplicitlyHidden;
                    fileVizIndicatorLabel.Font = m_indicatorFont;
                }
            }
        }

        /// <summary>
        /// Clears the table and fills it from the control array in one of three arrangements. It
        /// nests when NestLabels is on and exactly two facet records are arranged in columns, uses
        /// row labels only when NestLabels is on otherwise, and makes the plain copy when it is
        /// off. Every row and column is then set to AutoSize so cells take their controls' sizes.
        /// </summary>
        private void SetLayoutControlProperties()
        {
            this.LayoutControl.Controls.Clear();
            this.LayoutControl.RowStyles.Clear();
            this.LayoutControl.ColumnStyles.Clear();

            if (m_nestLabels)
            {
                if (this.GetArrangeInLabelCount(FacetArrangeIn.Columns) == 2)
                {
                    this.NestRowLabelAroundColumnLabel();
                }
                else
                {
                    this.LabelRowOnly();
                }
            }
            else
            {
                this.LabelColOnly();
            }

            for (int i = 0; i < this.LayoutControl.RowCount; i++)
            {
                this.LayoutControl.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            for (int j = 0; j < this.LayoutControl.ColumnCount; j++)
            {
                this.LayoutControl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }
        }

        /// <summary>
        /// Of the two column-arranged label types, the first in record order becomes a heading line
        /// across the table and the last becomes a label in column 0 beside each content row.
        /// </summary>
        private void NestRowLabelAroundColumnLabel()
        {
            this.LabelColRow();

            // Determine the type of controls used to display labels for fileviz row/column facets

            var types = this.GetArrangeInLabelControlTypes(FacetArrangeIn.Columns);
            Type colType = types.First();
            Type rowType = types.Last();

            // Hide the labels of the inner type and insert clones of them into col 0

            this.DisableArrangeInRowLabelsAndDisplayArrangeInColLabels(rowType);

            // GetRowLabelIndices gives, per distinct label key, the first row holding it in column
            // 1, so each heading value is cloned once into column 0 at that row.
            var colLabelRowIndices = this.GetRowLabelIndices(colType);

            foreach (var kvp in colLabelRowIndices)
            {
                FileVizLabel origLabel = (FileVizLabel)this.LayoutControl.GetControlAt(1, kvp.Value);
                FileVizLabel rowLabel = (FileVizLabel)origLabel.Clone();
                this.LayoutControl.Controls.Add(rowLabel, 0, kvp.Value);
            }

            // Remove original col labels

            for (int i = 0; i < this.LayoutControl.RowCount; i++)
            {
                for (int j = 1; j < this.LayoutControl.ColumnCount; j++)
                {
                    Control ctl = this.LayoutControl.GetControlAt(j, i);

                    if (ctl.GetType() == colType)
                    {
                        this.LayoutControl.Controls.Remove(ctl);
                    }
                }
            }

            // Let the clones in col 0 span all columns

            for (int i = 0; i < this.LayoutControl.RowCount; i++)
            {
                Control ctl = this.LayoutControl.GetControlAt(0, i);

                if (ctl != null && ctl.GetType() == colType)
                {
                    // Spanning ColumnCount columns stretches the heading over the grid.
                    // IsSingleRow makes ArrangeControlsOfLayoutControl skip the width cap and give
                    // the heading top and bottom margins instead.
                    this.LayoutControl.SetColumnSpan(ctl, this.LayoutControl.ColumnCount);
                    ((FileVizLabel)ctl).IsSingleRow = true;
                    continue;
                }
            }

            this.RemoveRowLabelsExceptFirstOccurrence();
        }

        /// <summary>
        /// Moves the first column-arranged label type into column 0 beside the content. It then
        /// keeps the row-arranged headers once at the top and merges repeated header cells across
        /// columns.
        /// </summary>
        private void LabelRowOnly()
        {
            // Locate col labels in row/col layout

            this.LabelColRow();

            // Collect row label types

            var rowTypes = this.GetArrangeInLabelControlTypes(FacetArrangeIn.Columns);

            // Disable col labels in row/col layout

            Type colType = rowTypes.First();
            this.DisableArrangeInRowLabelsAndDisplayArrangeInColLabels(colType);

            this.RemoveRowLabelsExceptFirstOccurrence();
            this.MergeRepeatedColumnLabels();
        }

        /// <summary>
        /// Copies the control array into the table at the same row and column, one table cell per
        /// array cell.
        /// </summary>
        private void LabelColOnly()
        {
            this.LayoutControl.RowCount = this.m_controlArray.GetLength(0);
            this.LayoutControl.ColumnCount = this.m_controlArray.GetLength(1);

            for (int row = 0; row < LayoutControl.RowCount; row++)
            {
                for (int col = 0; col < LayoutControl.ColumnCount; col++)
                {
                    Control c = m_controlArray[row, col];
                    LayoutControl.Controls.Add(c, col, row);
                }
            }
        }

        /// <summary>
        /// Does the same copy shifted one column right: array column c lands in table column c + 1,
        /// leaving column 0 free for the row labels that the nesting steps insert.
        /// </summary>
        private void LabelColRow()
        {
            this.LayoutControl.RowCount = this.m_controlArray.GetLength(0);
            this.LayoutControl.ColumnCount = this.m_controlArray.GetLength(1) + 1;

            for (int row = 0; row < this.LayoutControl.RowCount; row++)
            {
                for (int col = 1; col < this.LayoutControl.ColumnCount; col++)
                {
                    Control c = this.m_controlArray[row, col - 1];
                    this.LayoutControl.Controls.Add(c, col, row);
                }
            }
        }

        /// <summary>
        /// Sets margins and sizes after placement: 8 pixels left on each cell, 8 right on the last
        /// column, 8 below content when there is more than one facet row, 8 above the first visible
        /// row and at least 2 above content. Labels are width-capped to the cells they span, and
        /// content is sized by GetViewerSize.
        /// </summary>
        private void ArrangeControlsOfLayoutControl()
        {
            var controls = this.GetControls();
            var labels = this.GetLabels();
            var contentControls = this.GetContentControls();
            int firstVisibleRow = this.GetFirstVisibleRow();
            Size viewerSize;

            foreach (Control c1 in controls)
            {
                c1.Margin = new Padding(8, 0, 0, 0);
            }

            for (int row = 0; row < this.LayoutControl.RowCount; row++)
            {
                Control c1 = this.LayoutControl.GetControlAt(this.LayoutControl.ColumnCount - 1, row);

                if (c1 != null)
                {
                    c1.Margin = new Padding(c1.Margin.Left, c1.Margin.Top, 8, c1.Margin.Bottom);
                }
            }

            // More than four table rows means at least two facet blocks, so content gets a bottom
            // gap that separates the blocks.
            if (this.LayoutControl.RowCount > 4)
            {
                foreach (Control c1 in contentControls)
                {
                    c1.Margin = new Padding(c1.Margin.Left, c1.Margin.Top, c1.Margin.Right, 8);
                }
            }

            for (int col = 0; col < this.LayoutControl.ColumnCount; col++)
            {
                Control c1 = this.LayoutControl.GetControlAt(col, firstVisibleRow);

                if (c1 != null)
                {
                    c1.Margin = new Padding(c1.Margin.Left, 8, c1.Margin.Right, c1.Margin.Bottom);
                }
            }

            // Content not already given the 8-pixel top margin gets 2, so it does not touch the
            // label above it.
            foreach (Control c1 in contentControls)
            {
                if (c1.Margin.Top == 0)
                {
                    c1.Margin = new Padding(c1.Margin.Left, 2, c1.Margin.Right, c1.Margin.Bottom);
                }
            }

            viewerSize = this.GetViewerSize();

            foreach (FileVizLabel label in labels)
            {
                if (label.IsSingleRow)
                {
                    continue;
                }

                int span = this.LayoutControl.GetColumnSpan(label);
                // A label spanning 3 columns with a 240-pixel viewer may grow to 720 pixels wide;
                // a span of 0 is treated as one column.
                int maxWidth = span == 0 ? viewerSize.Width : viewerSize.Width * span;
                label.MaximumSize = new Size(maxWidth, int.MaxValue);
            }

            foreach (FileVizLabel label in labels)
            {
                if (!label.IsSingleRow)
                {
                    continue;
                }

                int topMargin = label.Margin.Top;

                if (topMargin == 0)
                {
                    topMargin = 8;
                }

                label.Margin = new Padding(label.Margin.Left, topMargin, label.Margin.Right, 8);
            }

            foreach (Control c1 in contentControls)
            {
                c1.Size = viewerSize;
            }
        }

        /// <summary>
        /// Centers each label from GetLabels. In nested mode it then left-aligns labels whose type
        /// is one of the column-arranged types, so row labels in column 0 line up with their
        /// content.
        /// </summary>
        private void AlignContentAndLeftAlignRowLabels()
        {
            foreach (Control c in this.GetLabels())
            {
                ((FileVizLabel)c).AlignCenter = true;
            }

            if (m_nestLabels)
            {
                // Left-align the labels of the row facet types and center all others

                var rowTypes = this.GetArrangeInLabelControlTypes(FacetArrangeIn.Columns);

                foreach (FileVizLabel c in this.GetLabels())
                {
                    if (IsLabelOfType(c, rowTypes))
                    {
                        c.AlignLeft = true;
                    }
                    else
                    {
                        c.AlignCenter = true;
                    }
                }
            }
        }

        private static bool IsLabelOfType(FileVizLabel label, List<Type> types)
        {
            foreach (Type t in types)
            {
                if (label.GetType() == t)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses IsSubclassOf, so a control whose type is exactly FileVizLabel is not included; only
        /// its derived label types are.
        /// </summary>
        private List<Control> GetLabels()
        {
            var controls = this.GetControls();

            return controls.Where(control =>
                control.GetType().IsSubclassOf(typeof(FileVizLabel))).ToList();
        }

        /// <summary>
        /// Copies the table's controls into a new list because ClearControls disposes views while
        /// looping, which would otherwise change the collection being enumerated.
        /// </summary>
        private List<Control> GetControls()
        {
            List<Control> c = new List<Control>();

            foreach (Control c1 in this.LayoutControl.Controls)
            {
                c.Add(c1);
            }

            return c;
        }

        /// <summary>
        /// Collects raster views in table order; the Visible property is not checked.
        /// </summary>
        private List<RasterView> GetVisibleRasterViews()
        {
            var views = new List<RasterView>();

            foreach (Control control in this.LayoutControl.Controls)
            {
                RasterView rasterView = control as RasterView;
                if (rasterView != null)
                {
                    views.Add(rasterView);
                }
            }

            return views;
        }

        private List<ImageView> GetVisibleImageViews()
        {
            var views = new List<ImageView>();

            foreach (Control control in this.LayoutControl.Controls)
            {
                ImageView imageView = control as ImageView;
                if (imageView != null)
                {
                    views.Add(imageView);
                }
            }

            return views;
        }

        private List<FileVizButton> GetMissingContentViews()
        {
            var buttons = new List<FileVizButton>();

            foreach (Control control in this.LayoutControl.Controls)
            {
                FileVizButton fileVizButton = control as FileVizButton;
                if (fileVizButton != null)
                {
                    buttons.Add(fileVizButton);
                }
            }

            return buttons;
        }

        /// <summary>
        /// Raster views come first, then image views, which is why zoom fitting measures a raster
        /// view when one exists.
        /// </summary>
        private List<BitmapView> GetVisibleBitmapViews()
        {
            List<BitmapView> views = new List<BitmapView>();

            foreach (RasterView rasterView in this.GetVisibleRasterViews())
            {
                views.Add(rasterView);
            }

            foreach (ImageView imageView in this.GetVisibleImageViews())
            {
                views.Add(imageView);
            }

            return views;
        }

        /// <summary>
        /// Content cells are raster views, image views and the buttons shown where content is
        /// missing or has no renderer.
        /// </summary>
        private List<Control> GetContentControls()
        {
            var controls = new List<Control>();

            foreach (RasterView v in this.GetVisibleRasterViews())
            {
                controls.Add(v);
            }

            foreach (ImageView v in this.GetVisibleImageViews())
            {
                controls.Add(v);
            }

            foreach (FileVizButton b in this.GetMissingContentViews())
            {
                controls.Add(b);
            }

            return controls;
        }

        /// <summary>
        /// Returns the first row holding a visible control, or 0 when none is visible; the arrange
        /// step uses it to put the top margin on the topmost shown row when label rows above it are
        /// hidden.
        /// </summary>
        private int GetFirstVisibleRow()
        {
            for (int i = 0; i < LayoutControl.RowCount; i++)
            {
                for (int j = 0; j < LayoutControl.ColumnCount; j++)
                {
                    var c = LayoutControl.GetControlAt(j, i);

                    if (c != null && c.Visible)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }

        // "Image" is actually an element in the control array that
        // contents an image, raster view, file viz button, etc.

        private int GetContentWidth()
        {
            // Returns the widest image among raster and image views; buttons do not count, and 240
            // is returned when there are no views.
            int imageWidth = int.MinValue;
            var cList = GetContentControls();

            foreach (Control c in cList)
            {
                RasterView rv = c as RasterView;

                if (rv != null)
                {
                    if (rv.ImageSize.Width > imageWidth)
                    {
                        imageWidth = rv.ImageSize.Width;
                    }
                    continue;
                }

                ImageView iv = c as ImageView;

                if (iv != null)
                {
                    if (iv.ImageSize.Width > imageWidth)
                    {
                        imageWidth = iv.ImageSize.Width;
                    }
                }
            }

            if (imageWidth == int.MinValue)
            {
                imageWidth = 240;
            }

            return imageWidth;
        }

        /// <summary>
        /// Returns the tallest image, measured the same way and with the same 240 default; together
        /// with GetContentWidth it sets the cell aspect ratio.
        /// </summary>
        private int GetContentHeight()
        {
            int imageHeight = int.MinValue;
            var cList = GetContentControls();

            foreach (Control c in cList)
            {
                RasterView rv = c as RasterView;

                if (rv != null)
                {
                    if (rv.ImageSize.Height > imageHeight)
                    {
                        imageHeight = rv.ImageSize.Height;
                    }
                    continue;
                }

                ImageView iv = c as ImageView;

                if (iv != null)
                {
                    if (iv.ImageSize.Height > imageHeight)
                    {
                        imageHeight = iv.ImageSize.Height;
                    }
                }
            }

            if (imageHeight == int.MinValue)
            {
                imageHeight = 240;
            }

            return imageHeight;
        }

        /// <summary>
        /// Hides the labels of the given type and inserts clones of them
        /// into col 0, to the left of the content they belong to.
        /// </summary>

        private void DisableArrangeInRowLabelsAndDisplayArrangeInColLabels(Type rcType)
        {
            // Hide original labels

            foreach (Control c in this.LayoutControl.Controls)
            {
                if (c.GetType() != rcType)
                {
                    continue;
                }

                ((FileVizLabel)c).ExplicitlyHidden = true;
            }

            // Insert clones of labels of type rcType into col 0

            for (int i = 0; i < this.LayoutControl.RowCount; i++)
            {
                // A row whose column-1 control is not a label is a content row. Walking up from it
                // finds the nearest label of the given type in column 1 and clones it into column
                // 0 of the content row, so content in row 7 with the matching label in row 5 gets
                // that label's clone at row 7. Only column 1 is read, so the first facet column
                // decides each row's label.
                Control rLabel = LayoutControl.GetControlAt(1, i);

                if (!rLabel.GetType().IsSubclassOf(typeof(FileVizLabel)))
                {
                    for (int j = i; j >= 0; j--)
                    {
                        rLabel = this.LayoutControl.GetControlAt(1, j);

                        if (rLabel.GetType() == rcType)
                        {
                            FileVizLabel label = (FileVizLabel)((FileVizLabel)rLabel).Clone();
                            this.LayoutControl.Controls.Add(label, 0, i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each row label type, removes the labels of that type except
        /// those in the first row that holds one.
        /// </summary>

        private void RemoveRowLabelsExceptFirstOccurrence()
        {
            // For each row-arranged label type, labels in the first row whose column-1 cell has
            // that type are kept. That type's labels in other rows, from column 1 onward, are
            // removed, and column 0 is untouched. A type never found gives row -1, so all its
            // labels in those columns are removed.
            var outerTypes = this.GetArrangeInLabelControlTypes(FacetArrangeIn.Rows);

            foreach (Type outerType in outerTypes)
            {
                int row = this.GetRowAssociatedWithOuterLabel(outerType);

                for (int i = 0; i < this.LayoutControl.RowCount; i++)
                {
                    for (int j = 1; j < this.LayoutControl.ColumnCount; j++)
                    {
                        Control c = this.LayoutControl.GetControlAt(j, i);

                        if (i != row && c != null && c.GetType() == outerType)
                        {
                            this.LayoutControl.Controls.Remove(c);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges runs of repeated column labels into single labels that
        /// span the run, for the row label type with the longer runs.
        /// </summary>

        private void MergeRepeatedColumnLabels()
        {
            // Run lengths are measured from column 1 of each header row, and the type whose equal
            // labels repeat over more columns is merged. Scenarios A, A, B, B over timesteps 1, 2,
            // 1, 2 give runs of 2 and 1, so the scenario labels at columns 1 and 3 span two
            // columns and those at 2 and 4 are removed. Equal runs leave both rows as they are.
            var rowTypes = this.GetArrangeInLabelControlTypes(FacetArrangeIn.Rows);
            Type firstType = rowTypes.First();
            Type lastType = rowTypes.Last();
            int firstRow = this.GetRowAssociatedWithOuterLabel(firstType);
            int lastRow = this.GetRowAssociatedWithOuterLabel(lastType);
            int firstRunLength = this.GetLabelRunLength(firstRow);
            int lastRunLength = this.GetLabelRunLength(lastRow);

            if (firstRunLength == lastRunLength)
            {
                return;
            }

            if (firstRunLength > lastRunLength)
            {
                Dictionary<string, int> firstIndices = this.GetColLabelIndices(firstType);
                this.SpanColumnLabels(firstIndices.Values.ToList(), firstRunLength, 0);
                return;
            }

            Dictionary<string, int> lastIndices = this.GetColLabelIndices(lastType);
            this.SpanColumnLabels(lastIndices.Values.ToList(), lastRunLength, 1);
        }

        /// <summary>
        /// Counts consecutive cells from column 1 whose label key equals the first one, stopping at
        /// an empty cell or a different key; keys A, A, B give 2.
        /// </summary>
        private int GetLabelRunLength(int row)
        {
            int col = 1;
            int count = 0;
            string key = ((FileVizLabel)this.LayoutControl.GetControlAt(col, row)).GetKey();

            while (true)
            {
                Control c = this.LayoutControl.GetControlAt(col, row);

                if (c == null || ((FileVizLabel)c).GetKey() != key)
                {
                    break;
                }

                col++;
                count++;
            }

            return count;
        }

        /// <summary>
        /// For each start column, the first label takes the span and the next span - 1 labels in
        /// that row are removed.
        /// </summary>
        private void SpanColumnLabels(List<int> startCols, int span, int row)
        {
            foreach (int startCol in startCols)
            {
                for (int i = 0; i < span; i++)
                {
                    int col = startCol + i;
                    FileVizLabel label = (FileVizLabel)this.LayoutControl.GetControlAt(col, row);

                    if (col == startCol)
                    {
                        this.LayoutControl.SetColumnSpan(label, span);
                    }
                    else
                    {
                        this.LayoutControl.Controls.Remove(label);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first table row whose column-1 cell has the given type, or -1 when there is
        /// none.
        /// </summary>
        private int GetRowAssociatedWithOuterLabel(Type outerType)
        {
            for (int i = 0; i < this.LayoutControl.RowCount; i++)
            {
                Control c = this.LayoutControl.GetControlAt(1, i);

                if (c != null && c.GetType() == outerType)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns, per distinct label key, the first row in column 1 holding a label of the type;
        /// later rows with the same key are ignored.
        /// </summary>
        private Dictionary<string, int> GetRowLabelIndices(Type type)
        {
            var indices = new Dictionary<string, int>();

            for (int i = 0; i < this.LayoutControl.RowCount; i++)
            {
                Control labelControl = this.LayoutControl.GetControlAt(1, i);

                if (labelControl.GetType() == type)
                {
                    string key = ((FileVizLabel)labelControl).GetKey();

                    if (!indices.ContainsKey(key))
                    {
                        indices.Add(key, i);
                    }
                }
            }

            return indices;
        }

        // Dictionary key: label key; value: column index

        private Dictionary<string, int> GetColLabelIndices(Type type)
        {
            // Scans table row 0 from column 1, keeping the first column found for each key.
            var indices = new Dictionary<string, int>();

            for (int i = 1; i < this.LayoutControl.ColumnCount; i++)
            {
                Control labelControl = this.LayoutControl.GetControlAt(i, 0);

                if (labelControl.GetType() == type)
                {
                    string key = ((FileVizLabel)labelControl).GetKey();

                    if (!indices.ContainsKey(key))
                    {
                        indices.Add(key, i);
                    }
                }
            }

            return indices;
        }

        /// <summary>
        /// Refreshes labels only, for scenario changes; the same suspend and window lock as
        /// RefreshProperties keep the grid from repainting until the labels are done.
        /// </summary>
        private void RefreshLabelsWithoutRedraw()
        {
            try
            {
                LayoutControl.SuspendLayout();
                NativeMethods.LockWindowUpdate(this.Handle);
                this.RefreshLabels();
            }
            finally
            {
                NativeMethods.LockWindowUpdate(IntPtr.Zero);
                LayoutControl.ResumeLayout();
            }
        }

        private void SubscribeToScenarios()
        {
            // Unsubscribing first keeps a repeated refresh from hooking the same scenario twice,
            // which would refresh labels twice per change.
            this.StopListeningToScenarios();

            var activeResultScenarios = CoreShared.GetActiveResultScenarios(m_project);

            foreach (Scenario s in activeResultScenarios)
            {
                s.PropertyChanged += this.Scenario_PropertyChanged;
                m_scenariosBeingListenedTo.Add(s);
            }
        }

        /// <summary>
        /// Pan handlers are attached after placement; ClearControls removes them again before the
        /// views are disposed.
        /// </summary>
        private void AttachPanCompleteHandlers()
        {
            foreach (Control c in this.LayoutControl.Controls)
            {
                RasterView rasterView = c as RasterView;

                if (rasterView != null)
                {
                    rasterView.PanComplete += this.RasterViews_PropertyChanged;
                    continue;
                }

                ImageView imageView = c as ImageView;

                if (imageView != null)
                {
                    imageView.PanComplete += this.RasterViews_PropertyChanged;
                }
            }
        }

        private void AttachRightClickHandler()
        {
            // The same menu is set on the scrolling panel, the table and each cell control, so a
            // right-click anywhere in the grid opens it.
            this.PanelVizControl.ContextMenuStrip = m_contextMenuStrip;
            this.LayoutControl.ContextMenuStrip = m_contextMenuStrip;

            foreach (Control c in this.LayoutControl.Controls)
            {
                c.ContextMenuStrip = m_contextMenuStrip;
            }
        }

        private void Scenario_PropertyChanged(object sender, PropertyChangeEventArgs e)
        {
            // BeginInvoke queues the label refresh on the control's UI thread and returns at once,
            // so labels refresh after the current message has been handled.
            this.BeginInvoke(new CoreFormsShared.DelegateNoArgs(this.RefreshLabelsWithoutRedraw), null);
        }

        /// <summary>
        /// When a view finishes a pan, its extent becomes the shared one and is pushed to the other
        /// views, so each cell shows the same area.
        /// </summary>
        private void RasterViews_PropertyChanged(object sender, ExtentEventArgs e)
        {
            m_extent = e.Extent;
            this.SetExtent();
            this.RastersSynchronized?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Width is 240 pixels scaled by PanelSize percent, and height keeps the largest image's
        /// aspect ratio. PanelSize 150 with a largest image of 800 by 600 gives 360 by 270. With no
        /// images both sizes default to 240, giving a square.
        /// </summary>
        private Size GetViewerSize()
        {
            Size imageSize;
            imageSize = new Size();
            int maxWidth = GetContentWidth();
            int maxHeight = GetContentHeight();
            imageSize.Width = (int)(240.0 * m_panelSize / 100.0);
            imageSize.Height = (int)((double)imageSize.Width * maxHeight / maxWidth);
            return imageSize;
        }

        /// <summary>
        /// Maps each search result to a tooltip using the lowercased timestep wording; results
        /// other than the five tested fall through to the message asking for both an iteration and
        /// a timestep.
        /// </summary>
        private string GetToolTipMessageFromDataSearchResult(DataSearchResult result)
        {
            if (result == DataSearchResult.NoData)
            {
                return string.Format("No data found for this variable, iteration, and {0}. Please review your output options.", m_timestepLabel.ToLower());
            }

            if (result == DataSearchResult.FileMissing)
            {
                return "The raster or image file for this variable was not found.";
            }

            if (result == DataSearchResult.NoDataPossible)
            {
                return string.Format("No data is possible for this image variable, iteration, and {0}.", m_timestepLabel.ToLower());
            }

            if (result == DataSearchResult.IterationRequired)
            {
                return "This image variable requires an iteration.";
            }

            if (result == DataSearchResult.TimestepRequired)
            {
                return string.Format("This image variable requires a {0}.", m_timestepLabel.ToLower());
            }

            return string.Format("This image variable requires an iteration and a {0}.", m_timestepLabel.ToLower());
        }

        /// <summary>
        /// Sets up the scrolling panel docked to fill the control, with the auto-sizing table
        /// inside it, so a grid larger than the control gets scroll bars; AutomaticDelay 0 shows
        /// tooltips at once. The row and column styles set here are replaced by
        /// SetLayoutControlProperties.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ToolTipMessage = new ToolTip(this.components);
            this.PanelVizControl = new FileVizControlPanel();
            this.LayoutControl = new FileVizTableLayoutPanel();
            this.PanelVizControl.SuspendLayout();
            this.SuspendLayout();
            //
            // ToolTipMessage
            //
            this.ToolTipMessage.AutomaticDelay = 0;
            //
            // PanelVizControl
            //
            this.PanelVizControl.AutoScroll = true;
            this.PanelVizControl.Controls.Add(this.LayoutControl);
            this.PanelVizControl.Dock = DockStyle.Fill;
            this.PanelVizControl.Location = new Point(0, 0);
            this.PanelVizControl.Margin = new Padding(3, 2, 3, 2);
            this.PanelVizControl.Name = "PanelVizControl";
            this.PanelVizControl.Size = new Size(485, 391);
            this.PanelVizControl.TabIndex = 1;
            //
            // LayoutControl
            //
            this.LayoutControl.AutoSize = true;
            this.LayoutControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.LayoutControl.ColumnCount = 1;
            this.LayoutControl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.LayoutControl.Location = new Point(0, 0);
            this.LayoutControl.Margin = new Padding(3, 2, 3, 2);
            this.LayoutControl.Name = "TableLayoutPanelMain";
            this.LayoutControl.RowCount = 1;
            this.LayoutControl.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.LayoutControl.Size = new Size(0, 0);
            this.LayoutControl.TabIndex = 0;
            //
            // FileVizControl
            //
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.PanelVizControl);
            this.Margin = new Padding(4);
            this.Name = "VizControl";
            this.Size = new Size(485, 391);
            this.PanelVizControl.ResumeLayout(false);
            this.PanelVizControl.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
