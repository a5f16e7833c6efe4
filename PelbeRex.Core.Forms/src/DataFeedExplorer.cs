/*
 * A user control that shows data feeds as tabs: at most one general page chosen by data scope,
 * followed by one tab per top-level layout item, either a single feed or a group. Initialize must
 * run first because it creates the tab control that every other method reads, and most methods
 * find it again as the first child control. LoadDataFeeds disposes the old pages, rebuilds the
 * general page when asked, hands it the feed collection, adds layout tabs and selects the first
 * tab. Tabs are selected through SelectTabPage, and the selection-changed handler loads the chosen
 * page's view and reports its active feed to the explorer interface.
 */
using System;
using System.Windows.Forms;


namespace PelbeRex.Core.Forms
{
    internal class DataFeedExplorer : UserControl
    {
        /// <summary>
        /// Replaced on each LoadDataFeeds call and used for name lookups by GetDataFeed and
        /// ActivateDataFeed, so it is null until the first load.
        /// </summary>
        private DataFeedCollection m_DataFeeds;
        /// <summary>
        /// Set in Initialize; supplies the layout and data scope, and receives a notice whenever
        /// the active feed changes.
        /// </summary>
        private IDataFeedExplorer m_ExplorerInterface;
        private BaseTabControl m_TabControl;

        /// <summary>
        /// Adds the tab control as the first child, which the later casts of Controls[0] depend on,
        /// and hooks the selection handler before any page exists.
        /// </summary>
        public void Initialize(IDataFeedExplorer expInterface)
        {
            m_ExplorerInterface = expInterface;

            m_TabControl = new BaseTabControl();
            m_TabControl.Dock = DockStyle.Fill;
            m_TabControl.SelectedIndexChanged += new System.EventHandler(this.HandleSelectedTabChanged);

            this.Controls.Add(m_TabControl);
        }

        /// <summary>
        /// With refreshGeneral false, the existing general page and its state survive and only its
        /// feed list is reloaded. Any failure is shown in a message box instead of being thrown, so
        /// the tabs may stay partly built.
        /// </summary>
        public void LoadDataFeeds(Library library, Project project, Scenario scenario, DataFeedCollection dataFeeds, bool refreshGeneral = true)
        {
            m_DataFeeds = dataFeeds;

            // The layout is read once here and passed to LoadLayout after the old pages are
            // cleared.
            Layout layout = m_ExplorerInterface.GetLayout();

            try
            {
                ClearData(refreshGeneral);

                if (refreshGeneral)
                {
                    LoadGeneralControlTabPage(library, project, scenario, dataFeeds);
                }

                // Runs on every load, so a general page kept from an earlier load still receives
                // the new collection.
                this.GetGeneralControl().LoadDataFeeds(m_DataFeeds);

                LoadLayout(layout, scenario);

                // Index 0 is the general page when one exists, because it is either kept by
                // ClearData or added before the layout tabs. With no pages at all this index
                // throws and the catch reports it.
                SelectTabPage(m_TabControl.TabPages[0]);
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox("Could not load data feeds.", ex);
            }
        }

        /// <summary>
        /// Returns null when there is no tab control, no selected tab, or the selected page is none
        /// of the three known types. Multi-feed and general pages each decide their own active
        /// feed.
        /// </summary>
        public DataFeed GetActiveDataFeed()
        {
            if (this.Controls.Count == 0)
            {
                return null;
            }

            TabControl tc = (TabControl)this.Controls[0];

            if (tc.TabPages.Count > 0 && tc.SelectedTab != null)
            {
                MultiDataFeedTabPage multiTab = tc.SelectedTab as MultiDataFeedTabPage;
                if (multiTab != null)
                {
                    return multiTab.GetActiveDataFeed();
                }

                SingleDataFeedTabPage singleTab = tc.SelectedTab as SingleDataFeedTabPage;
                if (singleTab != null)
                {
                    return singleTab.DataFeed;
                }

                GeneralControlTabPage generalTab = tc.SelectedTab as GeneralControlTabPage;
                if (generalTab != null)
                {
                    return generalTab.GetActiveDataFeed();
                }
            }

            return null;
        }

        /// <summary>
        /// A layout that names a feed missing from the collection throws here, which aborts
        /// LoadLayout and surfaces through the catch in LoadDataFeeds.
        /// </summary>
        private DataFeed GetDataFeed(string name)
        {
            if (!m_DataFeeds.Contains(name))
            {
                CoreShared.ThrowArgumentException("The data feed referenced in the layout cannot be found: '{0}'", name);
            }

            return m_DataFeeds[name];
        }

        /// <summary>
        /// The tab control is disabled only for the duration of the assignment, and it is left
        /// enabled afterward even if it was disabled before.
        /// </summary>
        private void SelectTabPage(TabPage page)
        {
            m_TabControl.Enabled = false;
            m_TabControl.SelectedTab = page;
            m_TabControl.Enabled = true;
        }

        /// <summary>
        /// Returns true when there is no tab control and false for a name missing from the
        /// collection. Pages are searched in tab order: a multi-feed page is asked to activate the
        /// name itself, and a single page matches on its feed name. General pages are not searched.
        /// The loop runs only while some tab is selected.
        /// </summary>
        public bool ActivateDataFeed(string dataFeedName)
        {
            if (this.Controls.Count == 0)
            {
                return true;
            }

            if (!m_DataFeeds.Contains(dataFeedName))
            {
                return false;
            }

            TabControl tc = (TabControl)this.Controls[0];

            if (tc.TabPages.Count > 0 && tc.SelectedTab != null)
            {
                foreach (TabPage tp in tc.TabPages)
                {
                    MultiDataFeedTabPage multiTab = tp as MultiDataFeedTabPage;
                    if (multiTab != null)
                    {
                        if (multiTab.ActivateDataFeed(dataFeedName))
                        {
                            SelectTabPage(tp);
                            return true;
                        }
                    }

                    SingleDataFeedTabPage singleTab = tp as SingleDataFeedTabPage;

                    if (singleTab != null && singleTab.DataFeed.Name == dataFeedName)
                    {
                        // The view is loaded explicitly before selecting, so it is ready even if
                        // the selection does not change.
                        singleTab.LoadView();
                        SelectTabPage(tp);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike ActivateDataFeed, this does not check the name against the collection. A single
        /// page matches when the path of its layout item in the current layout equals layoutPath. A
        /// general page matches one of four fixed feed names and switches its control's item type.
        /// </summary>
        public bool ActivateDataFeedByLayoutPath(string dataFeedName, string layoutPath)
        {
            if (this.Controls.Count == 0)
            {
                return true;
            }

            TabControl tc = (TabControl)this.Controls[0];

            // Read once and reused for every path comparison in the loop.
            Layout layout = m_ExplorerInterface.GetLayout();

            if (tc.TabPages.Count > 0 && tc.SelectedTab != null)
            {
                foreach (TabPage tp in tc.TabPages)
                {
                    MultiDataFeedTabPage multiTab = tp as MultiDataFeedTabPage;

                    if (multiTab != null)
                    {
                        if (multiTab.ActivateDataFeedByLayoutPath(dataFeedName, layoutPath))
                        {
                            SelectTabPage(tp);
                            return true;
                        }
                    }

                    SingleDataFeedTabPage singleTab = tp as SingleDataFeedTabPage;

                    if (singleTab != null)
                    {
                        string path = CoreFormsShared.GetPathToLayoutItem(layout, singleTab.LayoutItem);
                        if (path == layoutPath)
                        {
                            singleTab.LoadView();
                            SelectTabPage(tp);
                            return true;
                        }
                    }

                    GeneralControlTabPage generalTab = tp as GeneralControlTabPage;

                    if (generalTab != null)
                    {
                        // These branches return without calling SelectTabPage, so the selected tab
                        // stays as it was. With the general page at index 0 and the name
                        // "core_Pipeline", the first iteration returns true before any layout tab
                        // is examined.
                        if (dataFeedName == "core_Pipeline")
                        {
                            generalTab.SetActiveItemType(GeneralControlItemType.PipelineDataFeedView);
                            return true;
                        }
                        if (dataFeedName == "core_StageName")
                        {
                            generalTab.SetActiveItemType(GeneralControlItemType.StageNameDataFeedview);
                            return true;
                        }
                        if (dataFeedName == "core_StageValue")
                        {
                            generalTab.SetActiveItemType(GeneralControlItemType.StageValueDataFeedView);
                            return true;
                        }
                        if (dataFeedName == "core_Transformer")
                        {
                            generalTab.SetActiveItemType(GeneralControlItemType.TransformerDataFeedView);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The type comparison is exact, so a subclass of the general page does not count.
        /// </summary>
        public bool ActiveTabIsGeneralTab()
        {
            return ActiveTabIsSpecificType(typeof(GeneralControlTabPage));
        }

        /// <summary>
        /// If there is no general page, no tab is selected and the ?. makes the item-type call a
        /// no-op.
        /// </summary>
        public void ActivateGeneralTab(GeneralControlItemType itemType)
        {
            ActivateTabByType(typeof(GeneralControlTabPage));

            this.GetGeneralControl()?.SetActiveItemType(itemType);
        }

        public GeneralControl GetGeneralControl()
        {
            // Returns null when no general page exists.
            GeneralControlTabPage page = (GeneralControlTabPage)GetTabPageByType(typeof(GeneralControlTabPage));

            if (page == null)
            {
                return null;
            }

            // Assumes the general page's first child is a GeneralControl; the cast throws
            // otherwise.
            return (GeneralControl)page.Controls[0];
        }

        /// <summary>
        /// Does nothing for a null or empty layout. Pipeline metadata is fetched once for all
        /// items. Each top-level leaf becomes a single-feed tab when it is shown. Each group
        /// becomes a multi-feed tab when any leaf nested in it is shown. Tab text is the feed's
        /// display name unless the layout item sets its own explicitly.
        /// </summary>
        private void LoadLayout(Layout layout, Scenario scenario)
        {
            if (layout != null && layout.Items.Count > 0)
            {
                DataFeedMetaDataCollection dataFeedMetaDataCollection = CoreShared.GetPipelineDataFeedMetaData(scenario);

                foreach (LayoutItem li in layout.Items)
                {
                    if (!li.IsGroup)
                    {
                        // The lookup runs before the visibility check, so even a hidden item must
                        // name an existing feed.
                        DataFeed dataFeed = GetDataFeed(li.Name);

                        if (!CoreFormsShared.ShouldShowDataFeedLayoutItem(li, scenario, dataFeedMetaDataCollection))
                        {
                            continue;
                        }

                        string tabText = dataFeed.DisplayName;
                        if (li.DisplayNameExplicit)
                        {
                            tabText = li.DisplayName;
                        }

                        SingleDataFeedTabPage page = new SingleDataFeedTabPage(tabText, dataFeed, li, m_ExplorerInterface);
                        m_TabControl.TabPages.Add(page);
                    }
                    else
                    {
                        if (!LayoutHasSupportedDataFeeds(li.Items, scenario, dataFeedMetaDataCollection))
                        {
                            continue;
                        }

                        MultiDataFeedTabPage page = new MultiDataFeedTabPage(li, m_DataFeeds, layout, li.Items, m_ExplorerInterface);
                        m_TabControl.TabPages.Add(page);
                    }
                }
            }
        }
        /// <summary>
        /// Searches depth-first and returns true at the first shown leaf. For example, a group
        /// holding a hidden-only group B and a shown leaf C gets false from B, continues, and
        /// returns true at C. An empty collection gives false.
        /// </summary>
        private bool LayoutHasSupportedDataFeeds(LayoutItemCollection layoutItems, Scenario scenario, DataFeedMetaDataCollection dataFeedMetaDataCollection)
        {
            foreach (LayoutItem li in layoutItems)
            {
                if (li.IsGroup)
                {
                    if (LayoutHasSupportedDataFeeds(li.Items, scenario, dataFeedMetaDataCollection))
                    {
                        return true;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    if (CoreFormsShared.ShouldShowDataFeedLayoutItem(li, scenario, dataFeedMetaDataCollection))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Adds one general page for the library, project or scenario scope, and only the scenario
        /// page also receives the feed collection. Any other scope value adds no general page.
        /// </summary>
        private void LoadGeneralControlTabPage(Library library, Project project, Scenario scenario, DataFeedCollection dataFeeds)
        {
            DataScope scope = m_ExplorerInterface.GetDataScope();
                
            if (scope == DataScope.Library)
            {
                GeneralControlTabPage page = new GeneralControlTabPage();
                page.Initialize(library, m_ExplorerInterface);
                m_TabControl.TabPages.Add(page);
            }
            else if (scope == DataScope.Project)
            {
                GeneralControlTabPage page = new GeneralControlTabPage();
                page.Initialize(project, m_ExplorerInterface);
                m_TabControl.TabPages.Add(page);
            }
            else if (scope == DataScope.Scenario)
            {
                GeneralControlTabPage page = new GeneralControlTabPage();
                page.Initialize(scenario, dataFeeds, m_ExplorerInterface);
                m_TabControl.TabPages.Add(page);
            }
        }
        /// <summary>
        /// Returns false when there is no tab control or no selected tab; the type must match
        /// exactly.
        /// </summary>
        private bool ActiveTabIsSpecificType(Type tabType)
        {
            if (this.Controls.Count == 0)
            {
                return false;
            }

            TabControl tc = (TabControl)this.Controls[0];

            return tc.SelectedTab != null && tc.SelectedTab.GetType() == tabType;
        }
        /// <summary>
        /// Selects the first page of exactly the given type. If none exists, the selection is
        /// unchanged.
        /// </summary>
        private void ActivateTabByType(Type tabType)
        {
            if (this.Controls.Count == 0)
            {
                return;
            }

            TabControl tc = (TabControl)this.Controls[0];

            foreach (TabPage tp in tc.TabPages)
            {
                if (tp.GetType() == tabType)
                {
                    SelectTabPage(tp);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns the first page whose runtime type equals tabType exactly, or null.
        /// </summary>
        private TabPage GetTabPageByType(Type tabType)
        {
            if (this.Controls.Count == 0)
            {
                return null;
            }

            TabControl tc = (TabControl)this.Controls[0];

            foreach (TabPage tp in tc.TabPages)
            {
                if (tp.GetType() == tabType)
                {
                    return tp;
                }
            }

            return null;
        }
        /// <summary>
        /// Walks backward because disposing a page removes it from TabPages and shifts later
        /// indices, so a forward walk would skip pages. For pages [General, A, B] with
        /// clearGeneralTab false, i=2 disposes B, i=1 disposes A, and i=0 keeps General.
        /// </summary>
        private void ClearData(bool clearGeneralTab)
        {
            for (int i = (m_TabControl.TabPages.Count - 1); i >= 0; i--)
            {
                TabPage page = m_TabControl.TabPages[i];

                if (page.GetType() == typeof(GeneralControlTabPage) && clearGeneralTab == false)
                {
                    continue;
                }
                else
                {
                    page.Dispose();
                }
            }
        }
        /// <summary>
        /// Multi-feed and single pages load their view before their feed is reported. A general
        /// page reports its active feed without a view load, and an unknown page reports null.
        /// Errors are shown in a message box.
        /// </summary>
        private void HandleSelectedTabChanged(object sender, System.EventArgs e)
        {
            TabControl tc = (TabControl)this.Controls[0];

            try
            {
                MultiDataFeedTabPage tpMulti = tc.SelectedTab as MultiDataFeedTabPage;
                if (tpMulti != null)
                {
                    tpMulti.LoadView();
                    DataFeed df = tpMulti.GetActiveDataFeed();
                    m_ExplorerInterface.DataFeedActivated(df);
                }
                else
                {
                    SingleDataFeedTabPage tp = tc.SelectedTab as SingleDataFeedTabPage;
                    if (tp != null)
                    {
                        tp.LoadView();
                        m_ExplorerInterface.DataFeedActivated(tp.DataFeed);
                    }
                    else
                    {
                        GeneralControlTabPage tpGeneral = tc.SelectedTab as GeneralControlTabPage;
                        if (tpGeneral != null)
                        {
                            DataFeed df = tpGeneral.GetActiveDataFeed();
                            m_ExplorerInterface.DataFeedActivated(df);
                        }
                        else
                        {
                            m_ExplorerInterface.DataFeedActivated(null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(ex);
            }
        }

        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        /// <summary>
        /// Sets up scaling only; Initialize is still needed before the control can load feeds.
        /// </summary>
        public DataFeedExplorer()
        {
            InitializeComponent();
        }
    }
}
