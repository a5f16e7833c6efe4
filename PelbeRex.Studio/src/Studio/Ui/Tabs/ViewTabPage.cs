/*
 * A tab page that hosts one PelbeRexView filling the page and keeps its title in step with the
 * object held in Tag. Attaching, detaching and renaming all branch on Tag's exact runtime type: a
 * Library, a ProjectExplorerTag's project or a ScenarioExplorerTag's scenario. Any property change
 * on that object resets the title. The tab text shows at most 40 characters while the tooltip
 * keeps the full title.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelbeRex.Core;
using PelbeRex.Core.Forms;

namespace Studio.Ui.Tabs
{
    internal class ViewTabPage : TabPage
    {
        private string title;
        private readonly System.Drawing.Image icon;

        public ViewTabPage(PelbeRexView view, string title, object tag)
        {
            // Tag must be set before AttachHandlers runs and must not be null, because GetType is
            // called on it.
            Tag = tag;

            SetTitle(title);

            view.Dock = DockStyle.Fill;

            view.Padding = GetViewPadding(view);
            BackColor = Color.White;
            icon = view.Image16x16;

            AttachHandlers();

            Controls.Add(view);
        }

        /// <summary>
        /// Types are compared exactly, so subclasses of the three explorer types get zero padding.
        /// </summary>
        private static Padding GetViewPadding(PelbeRexView view)
        {
            if (view.GetType() == typeof(LibraryDataFeedExplorer) ||
                view.GetType() == typeof(ProjectDataFeedExplorer) ||
                view.GetType() == typeof(ScenarioDataFeedExplorer))
            {
                return new Padding(2, 0, 2, 3);
            }
            else
            {
                return new Padding(0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                // Removing the handler stops the tagged object's event from calling into a
                // disposed page.
                DetachHandlers();
            }

            base.Dispose(disposing);
        }

        public string GetTitle() => title;

        public void SetTitle(string value)
        {
            title = value;
            ToolTipText = value;
            Text = TruncateTitle(value);
        }

        public Image GetIcon() => icon;

        private void AttachHandlers()
        {
            // Any other Tag type gets no handler, so that tab's title never updates after
            // construction.
            if (Tag.GetType() == typeof(Library))
            {
                ((Library)Tag).PropertyChanged += OnTagPropertyChanged;
            }
            else if (Tag.GetType() == typeof(ProjectExplorerTag))
            {
                ((LibraryObject)((ProjectExplorerTag)Tag).Project).PropertyChanged += OnTagPropertyChanged;
            }
            else if (Tag.GetType() == typeof(ScenarioExplorerTag))
            {
                ((LibraryObject)((ScenarioExplorerTag)Tag).Scenario).PropertyChanged += OnTagPropertyChanged;
            }
        }

        private void DetachHandlers()
        {
            if (Tag.GetType() == typeof(Library))
            {
                ((Library)Tag).PropertyChanged -= OnTagPropertyChanged;
            }
            else if (Tag.GetType() == typeof(ProjectExplorerTag))
            {
                ((LibraryObject)((ProjectExplorerTag)Tag).Project).PropertyChanged -= OnTagPropertyChanged;
            }
            else if (Tag.GetType() == typeof(ScenarioExplorerTag))
            {
                ((LibraryObject)((ScenarioExplorerTag)Tag).Scenario).PropertyChanged -= OnTagPropertyChanged;
            }
        }

        /// <summary>
        /// The title is reset on every property change, whatever changed. Scenarios use
        /// DisplayName, while libraries and projects use Name.
        /// </summary>
        private void OnTagPropertyChanged(object sender, PropertyChangeEventArgs e)
        {
            if (Tag.GetType() == typeof(Library))
            {
                SetTitle(((Library)Tag).Name);
            }
            else if (Tag.GetType() == typeof(ProjectExplorerTag))
            {
                SetTitle(((LibraryObject)((ProjectExplorerTag)Tag).Project).Name);
            }
            else if (Tag.GetType() == typeof(ScenarioExplorerTag))
            {
                SetTitle(((ScenarioExplorerTag)Tag).Scenario.DisplayName);
            }
        }

        /// <summary>
        /// Titles of up to 40 characters are kept whole. Longer ones become their first 37
        /// characters plus "...", so a 45-character title shows exactly 40. A null value throws.
        /// </summary>
        private static string TruncateTitle(string value)
        {
            if (value.Length <= 40)
            {
                return value;
            }
            else
            {
                return String.Format("{0}...", value.Substring(0, 37));
            }
        }
    }
}
