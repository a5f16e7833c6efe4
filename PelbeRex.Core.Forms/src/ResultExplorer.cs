/*
 * Builds the child controls that show a project's export transformer views, following the export
 * transformer layout of the project's library. The public RefreshTransformers stores the metadata
 * and project, then the private rebuild records the selected tab text, disposes the old children
 * and data sheet monitor, and lays out either a single control (one layout item) or a tab control
 * with one page per item. When the layout defines displayNameSource, a DataSheetMonitor is created
 * whose callback runs the whole rebuild again with redraw suppressed. After a rebuild, the
 * previously selected tab is selected again by its text through a posted call.
 */
using System;
using System.Windows.Forms;
using System.Linq;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// A control that allows you to navigate the results of a project.
    /// </summary>
    /// <remarks>
    /// The control lays out the transformers of a project in the given order.
    /// </remarks>
    internal class ResultExplorer : PelbeRexView
    {
        #region Private Fields

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Project whose library supplies the layout; when null, a rebuild leaves the control
        /// empty.
        /// </summary>
        private Project myProject = null;
        /// <summary>
        /// Looked up by layout item name; a name not found here makes the layout methods throw.
        /// </summary>
        private TransformerMetaDataCollection myTransformerMetaData = null;
        /// <summary>
        /// Set only while the current layout defines displayNameSource; it is disposed and cleared
        /// at the start of every rebuild and in Dispose.
        /// </summary>
        private DataSheetMonitor myDataSheetMonitor = null;

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ResultExplorer class.
        /// </summary>
        public ResultExplorer()
        {
            this.InitializeComponent();
            // Zero padding lets the docked child fill the whole client area.
            this.Padding = new Padding(0);
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Refreshes the control.
        /// </summary>
        public void RefreshTransformers(TransformerMetaDataCollection metaData, Project activeProject)
        {
            // Both fields must be set before the rebuild, because it and the monitor callback read
            // them rather than taking parameters.
            myTransformerMetaData = metaData;
            myProject = activeProject;
            this.RefreshTransformers();
        }

        #endregion // Public Methods

        #region Protected Methods

        /// <summary>
        /// Releases the unmanaged resources used by the ResultExplorer control and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (components != null) components.Dispose();
                    // The monitor holds a callback into this instance, so it is released together
                    // with the control.
                    this.DisposeDataSheetMonitor();
                }
            }
            finally
            {
                // Runs in finally so the base control is disposed even if disposing the components
                // or the monitor throws.
                base.Dispose(disposing);
            }
        }

        #endregion // Protected Methods

        #region Private Methods

        /// <summary>
        /// Returns the current tab name selection.
        /// </summary>
        private string GetCurrentTabName()
        {
            // Null means nothing to restore: no children, a single-transformer layout without
            // tabs, or no selected tab.
            if (this.Controls.Count == 0)
            {
                return null;
            }

            // Exact type comparison, so a subclass of ResultExplorerTabControl would not match.
            if (this.Controls[0].GetType() == typeof(ResultExplorerTabControl))
            {
                ResultExplorerTabControl tabControl = (ResultExplorerTabControl)this.Controls[0];
                if (tabControl.SelectedTab == null)
                {
                    return null;
                }

                return tabControl.SelectedTab.Text;
            }

            return null;
        }

        /// <summary>
        /// Changes the current tab name selection.
        /// </summary>
        private void SetCurrentTabName(string tabName)
        {
            // BeginInvoke posts the call to the control's UI thread, so the selection happens
            // after the current code has returned and the new tab control is in place.
            this.BeginInvoke(new SetCurrentTabNameDelegate(this.SetCurrentTabNameCore), new object[] { tabName });
        }

        /// <summary>
        /// Changes the current tab name selection (thread safe).
        /// </summary>
        private void SetCurrentTabNameCore(string tabName)
        {
            if (tabName == null)
            {
                return;
            }

            if (this.Controls.Count == 0)
            {
                return;
            }

            try
            {
                // Redraw stays off while the selection changes; the finally block turns it back on
                // and invalidates, also after the early return on a match.
                CoreFormsShared.DisableWindowRedraw(this.Handle);

                if (this.Controls[0].GetType() == typeof(ResultExplorerTabControl))
                {
                    ResultExplorerTabControl tabControl = (ResultExplorerTabControl)this.Controls[0];

                    foreach (TabPage tabPage in tabControl.TabPages)
                    {
                        // First page with equal text wins; if none matches, for example because
                        // the tab was renamed, the tab control keeps its default selection.
                        if (tabPage.Text == tabName)
                        {
                            tabControl.SelectedTab = tabPage;
                            return;
                        }
                    }
                }
            }
            finally
            {
                CoreFormsShared.EnableWindowRedraw(this.Handle);
                this.Invalidate(true);
            }
        }

        /// <summary>
        /// Removes and disposes all the child controls.
        /// </summary>
        private void RemoveControls()
        {
            foreach (Control control in this.Controls)
            {
                // Each child is disposed before the collection is cleared, so no detached control
                // keeps its resources.
                control.Dispose();
            }

            this.Controls.Clear();
        }

        /// <summary>
        /// Refreshes the transformer controls.
        /// </summary>
        private void RefreshTransformers()
        {
            // Read before the old controls are removed, because it inspects the existing tab
            // control.
            string tabName = this.GetCurrentTabName();

            try
            {
                // The old monitor is released first, so at most one monitor exists at a time.
                this.DisposeDataSheetMonitor();
                this.RemoveControls();

                if (myProject == null)
                {
                    return;
                }

                Layout layout = CoreShared.GetExportTransformerLayout(myProject.Library);
                if (layout == null)
                {
                    return;
                }

                this.InitializeDataSheetMonitor(layout);

                // Exactly one item skips tabs; zero items fall through to LayoutWithTabs and
                // produce an empty tab control.
                if (layout.Items.Count == 1)
                {
                    this.LayoutWithoutTabs(layout);
                    return;
                }

                this.LayoutWithTabs(layout);
            }
            finally
            {
                // Restores the selection only when something was built and a name was recorded; as
                // a finally block it also runs after an early return or a throw.
                if (this.Controls.Count > 0 & tabName != null)
                {
                    this.Enabled = false;
                    this.SetCurrentTabName(tabName);
                    this.Enabled = true;
                }
            }
        }

        private void LayoutWithoutTabs(Layout layout)
        {
            // A group item, or a transformer without a view class, is shown by a
            // MultiTransformerControl over the whole layout; a transformer with a view class gets
            // a SingleTransformerControl.
            LayoutItem item = layout.Items.First();

            if (item.IsGroup)
            {
                this.CreateMultiTransformerControl(layout);
                return;
            }

            if (!myTransformerMetaData.Contains(item.Name))
            {
                CoreShared.ThrowArgumentException("The transformer referenced in the transformer layout was not found: '{0}'.", item.Name);
            }

            TransformerMetaData transformerMetaData = myTransformerMetaData[item.Name];

            if (transformerMetaData.ViewClassName != null)
            {
                SingleTransformerControl c = new SingleTransformerControl();
                c.Dock = DockStyle.Fill;
                // False because this control is not hosted inside a tab page.
                c.LoadTransformerView(transformerMetaData, this.Session, myProject, false);
                this.Controls.Add(c);
                return;
            }

            this.CreateMultiTransformerControl(layout);
        }

        private void LayoutWithTabs(Layout layout)
        {
            ResultExplorerTabControl tabControl = new ResultExplorerTabControl();
            tabControl.Dock = DockStyle.Fill;
            this.Controls.Add(tabControl);

            // Pages follow layout item order: group items become MultiTransformerTabPage, the rest
            // SingleTransformerTabPage.
            foreach (LayoutItem item in layout.Items)
            {
                if (!item.IsGroup)
                {
                    if (!myTransformerMetaData.Contains(item.Name))
                    {
                        CoreShared.ThrowArgumentException("The transformer referenced in the layout was not found: '{0}'.", item.Name);
                    }

                    TransformerMetaData transformerMetaData = myTransformerMetaData[item.Name];

                    // Outside a group a transformer must have its own view class, otherwise the
                    // layout is rejected.
                    if (transformerMetaData.ViewClassName == null)
                    {
                        CoreShared.ThrowArgumentException("A transformer without a view must be part of a group: '{0}'.", item.Name);
                    }

                    tabControl.TabPages.Add(new SingleTransformerTabPage(item, transformerMetaData, this.Session, myProject));
                    continue;
                }

                tabControl.TabPages.Add(new MultiTransformerTabPage(item, myTransformerMetaData, myProject));
            }
        }

        private void CreateMultiTransformerControl(Layout layout)
        {
            MultiTransformerControl multiTransformerControl = new MultiTransformerControl();
            multiTransformerControl.Dock = DockStyle.Fill;
            // All layout items are passed, not only the first.
            multiTransformerControl.LoadTransformerViews(myTransformerMetaData, layout.Items, myProject);
            this.Controls.Add(multiTransformerControl);
        }

        private void InitializeDataSheetMonitor(Layout layout)
        {
            if (layout.Properties.Contains("displayNameSource"))
            {
                // displayNameSource without displayNameColumn is rejected; only the source value
                // is read here.
                if (!layout.Properties.Contains("displayNameColumn"))
                {
                    CoreShared.ThrowArgumentException("The layout '{0}' defines 'displayNameSource' but does not define 'displayNameColumn'.", layout.Name);
                }

                string sourceName = layout.Properties["displayNameSource"].Value;

                myDataSheetMonitor = new DataSheetMonitor(myProject, sourceName, this.DataSheetMonitor_Callback);
            }
        }

        /// <summary>
        /// Each callback rebuilds everything, which also disposes the monitor that raised it and
        /// creates a new one when the layout still asks for it.
        /// </summary>
        private void DataSheetMonitor_Callback(DataSheetMonitorEventArgs args)
        {
            try
            {
                CoreFormsShared.DisableWindowRedraw(this.Handle);
                this.RefreshTransformers();
            }
            finally
            {
                CoreFormsShared.EnableWindowRedraw(this.Handle);
                this.Invalidate(true);
            }
        }

        private void DisposeDataSheetMonitor()
        {
            // The null check and clearing the field make repeated calls harmless.
            if (myDataSheetMonitor != null)
            {
                myDataSheetMonitor.Dispose();
                myDataSheetMonitor = null;
            }
        }

        #endregion // Private Methods

        #region Component Designer Generated Code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ResultExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "ResultExplorer";
            this.Size = new System.Drawing.Size(357, 207);
            this.ResumeLayout(false);
        }

        #endregion // Component Designer Generated Code

        #region Delegates

        /// <summary>
        /// Signature used to post SetCurrentTabNameCore through BeginInvoke.
        /// </summary>
        private delegate void SetCurrentTabNameDelegate(string tabName);

        #endregion // Delegates
    }
}
