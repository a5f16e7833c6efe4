using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The Session Explorer provides the ability to navigate the libraries, projects, scenarios and results within any WinFormSession.
    /// </summary>
    internal class SessionExplorer : PelbeRexView
    {
        #region Private Fields

        private System.ComponentModel.IContainer components = null;
        private Library myLibrary = null;
        private LibraryExplorer myLibraryExplorer = null;
        private ResultExplorer myResultExplorer = null;
        private SplitContainer mySplitContainer = null;
        private bool myIsInitialized = false;

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Session Explorer class.
        /// </summary>
        /// <param name="session">WinFormSession</param>
        public SessionExplorer(WinFormSession session)
        {
            this.InitializeComponent();
            this.InitType(session, null, null, null);
        }

        #endregion // Constructors

        #region Public Properties

        public bool IsInitialized
        {
            get { return myIsInitialized; }
        }

        public LibraryExplorer LibraryExplorer
        {
            get { return myLibraryExplorer; }
        }

        #endregion // Public Properties

        #region Public Methods

        /// <summary>
        /// Sets the current PelbeRex library to associate with the Session Explorer control.
        /// </summary>
        /// <param name="library">Current PelbeRex library to associate with the Session Explorer control</param>
        public void SetLibrary(Library library)
        {
            // Both explorers and the split container are created fresh here; ResetLibrary reuses
            // them, so it has to be preceded by a call to this method.
            myLibraryExplorer = (LibraryExplorer)this.Session.CreatePelbeRexView(typeof(LibraryExplorer), (Library)null, (Project)null, (Scenario)null);
            myResultExplorer = (ResultExplorer)this.Session.CreatePelbeRexView(typeof(ResultExplorer), (Library)null, (Project)null, (Scenario)null);
            mySplitContainer = this.CreateSplitContainer();

            myLibrary = library;
            myLibraryExplorer.SetLibrary(library);
            this.InitLibraryEvents();
            this.RefreshExplorers();

            // The flag is only set after the first refresh has run without throwing out of this
            // method.
            myIsInitialized = true;
        }

        /// <summary>
        /// Resets the Session Explorer for a new library.
        /// </summary>
        /// <param name="library">An instance of the PelbeRex library to associate with the Session Explorer</param>
        public void ResetLibrary(Library library)
        {
            // The handlers are unhooked from the old library first, and InitLibraryEvents hooks
            // them to the new one.
            this.DisposeLibraryEvents();
            myLibrary = library;
            myLibraryExplorer.SetLibrary(library);
            this.InitLibraryEvents();
            this.RefreshExplorers();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the SessionExplorer control and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing & !this.IsDisposed)
            {
                this.DisposeLibraryEvents();
                if (components != null) components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Initializes the current library objects.
        /// </summary>
        private void InitLibraryEvents()
        {
            // Unsubscribing first keeps the handlers from being added twice when the same library
            // is set again.
            this.DisposeLibraryEvents();
            myLibrary.PackageAdded += new EventHandler<EventArgs>(this.Library_PackagesChanged);
            myLibrary.PackageRemoved += new EventHandler<EventArgs>(this.Library_PackagesChanged);
            myLibrary.ActiveProjectSet += new EventHandler<ProjectEventArgs>(this.Library_ActiveProjectSet);
        }

        /// <summary>
        /// Disposes the current library objects.
        /// </summary>
        private void DisposeLibraryEvents()
        {
            if (myLibrary != null)
            {
                // Removing a newly created delegate works because delegate equality compares the
                // target and the method, not the instance.
                myLibrary.PackageAdded -= new EventHandler<EventArgs>(this.Library_PackagesChanged);
                myLibrary.PackageRemoved-= new EventHandler<EventArgs>(this.Library_PackagesChanged);
                myLibrary.ActiveProjectSet -= new EventHandler<ProjectEventArgs>(this.Library_ActiveProjectSet);
            }
        }

        private void RefreshExplorers()
        {
            try
            {
                // Any failure during the refresh is shown in a message box instead of propagating,
                // and the redraw is restored in every case.
                CoreFormsShared.DisableWindowRedraw(this.Handle);

                // The result explorer has to be refreshed first, because DisplayExplorers decides
                // on the layout from how many child controls it holds.
                this.RefreshTransformerExplorer();
                this.DisplayExplorers();
            }
            catch (Exception ex)
            {
                CoreFormsShared.ExceptionMessageBox(ex);
            }
            finally
            {
                CoreFormsShared.EnableWindowRedraw(this.Handle);
                this.Invalidate(true);
            }
        }

        private SplitContainer CreateSplitContainer()
        {
            SplitContainer container = new SplitContainer();
            container.BackColor = CoreFormsConstants.COLOR_APPLICATION_BACKGROUND;
            container.SplitterWidth = 4;
            container.Orientation = Orientation.Horizontal;
            container.Panel1.BackColor = CoreFormsConstants.COLOR_APPLICATION_BACKGROUND;
            container.Panel2.BackColor = CoreFormsConstants.COLOR_APPLICATION_BACKGROUND;
            container.Dock = DockStyle.Fill;
            container.Panel1.Padding = new Padding(1, 1, 1, 3);
            container.Panel2.Padding = new Padding(1, 3, 1, 1);
            container.Panel1.Paint += new PaintEventHandler(this.Panel1_Paint);
            container.Panel2.Paint += new PaintEventHandler(this.Panel2_Paint);
            return container;
        }

        private void Panel1_Paint(object sender, PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(CoreFormsConstants.COLOR_APPLICATION_BACKGROUND))
            {
                e.Graphics.FillRectangle(brush, e.ClipRectangle);
            }

            // The bottom padding of 3 gives top = 2, so the border sits 2 pixels above the panel
            // bottom, which leaves a gap next to the splitter.
            Padding padding = mySplitContainer.Panel1.Padding;
            Rectangle panel = mySplitContainer.Panel1.ClientRectangle;

            using (Pen pen = new Pen(CoreFormsConstants.COLOR_CONTAINER_BORDER))
            {
                // The name top holds the inset from the bottom edge and is not a y coordinate.
                int top = padding.Bottom - 1;
                int left = panel.Left;
                int upperTop = panel.Top;
                int right = panel.Right - 1;
                int bottom = panel.Bottom - 1 - top;
                e.Graphics.DrawLine(pen, left, upperTop, left, bottom);
                e.Graphics.DrawLine(pen, left, bottom, right, bottom);
                e.Graphics.DrawLine(pen, right, bottom, right, upperTop);
            }

            // A white line is drawn over the top edge after the border, so the top of the panel
            // has no border line.
            e.Graphics.DrawLine(Pens.White, panel.Left, panel.Top, panel.Right - 1, panel.Top);
        }

        private void Panel2_Paint(object sender, PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(CoreFormsConstants.COLOR_APPLICATION_BACKGROUND))
            {
                e.Graphics.FillRectangle(brush, e.ClipRectangle);
            }

            Padding padding = mySplitContainer.Panel2.Padding;

            using (Pen pen = new Pen(CoreFormsConstants.COLOR_CONTAINER_BORDER))
            {
                // The top padding of 3 gives an inset of 2; the rectangle is shrunk by 1 so its
                // right and bottom edges stay within the panel.
                int top = padding.Top - 1;
                Rectangle cr = mySplitContainer.Panel2.ClientRectangle;
                Rectangle rect = new Rectangle(cr.Left, cr.Top + top, cr.Width - 1, cr.Height - 1 - top);
                e.Graphics.DrawRectangle(pen, rect);
            }
        }

        #endregion // Private Methods

        #region Event Handlers

        /// <summary>
        /// Called when an active project is set in the library.
        /// </summary>
        /// <param name="sender">
        /// Object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void Library_ActiveProjectSet(object sender, ProjectEventArgs e)
        {
            this.RefreshExplorers();
        }

        /// <summary>
        /// Called when a package is added to or removed from the library.
        /// </summary>
        /// <param name="sender">
        /// Object that raised the event.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void Library_PackagesChanged(object sender, EventArgs e)
        {
            this.RefreshExplorers();
        }

        #endregion // Event Handlers

        #region Component Designer Generated Code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SessionExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "SessionExplorer";
            this.Size = new System.Drawing.Size(257, 365);
            this.ResumeLayout(false);
        }

        #endregion // Component Designer Generated Code

        #region Overrides

        /// <summary>
        /// Check if Keys.Escape was pressed and if so, pass the event the LibraryExplorer.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape is only taken over when focus is inside the library explorer; in every other
            // case the normal key handling runs.
            if (keyData == Keys.Escape && myLibraryExplorer != null && myLibraryExplorer.ContainsFocus)
            {
                // pass the keydown to the LibraryExplorer
                myLibraryExplorer.EscapeKeyPressed();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        #region Transformer Results

        /// <summary>
        /// Displays the library explorer if there is no active project, otherwise displays a split container with both the library explorer and the export transformer explorer in each panel.
        /// </summary>
        /// <remarks>
        /// Currently, we always display the library explorer in panel 1 (left) when displaying the split container.
        /// </remarks>
        private void DisplayExplorers()
        {
            // An active project whose layout produced no controls, for example because there is no
            // export layout, still shows only the library explorer.
            bool showResultExplorer = myResultExplorer.Controls.Count > 0;

            if (myLibrary.ActiveProject == null || !showResultExplorer)
            {
                if (this.Controls.Count == 0)
                {
                    this.Controls.Add(myLibraryExplorer);
                    return;
                }

                // Clear detaches the split container without disposing it, so it can be shown
                // again later.
                if (object.ReferenceEquals(this.Controls[0], mySplitContainer))
                {
                    this.Controls.Clear();
                    this.Controls.Add(myLibraryExplorer);
                    return;
                }

                // the only other possibility is that the library explorer is already displaying, so we do nothing
                return;
            }

            myResultExplorer.Dock = DockStyle.Fill;

            if (this.Controls.Count == 0)
            {
                this.Controls.Add(mySplitContainer);
            }
            else if (object.ReferenceEquals(this.Controls[0], myLibraryExplorer))
            {
                this.Controls.Clear();
                this.Controls.Add(mySplitContainer);
            }

            // The explorers are added to the panels each time; adding a control that is already in
            // a panel leaves only one copy there.
            mySplitContainer.Panel1.Controls.Add(myLibraryExplorer);
            mySplitContainer.Panel2.Controls.Add(myResultExplorer);
        }

        /// <summary>
        /// Refreshes the export transformer explorer.
        /// </summary>
        /// <remarks>
        /// Is safe to call in all conditions; if there is no active project, then the explorer will be empty.
        /// </remarks>
        private void RefreshTransformerExplorer()
        {
            TransformerMetaDataCollection metaData = this.GetTransformerMetaData();
            myResultExplorer.RefreshTransformers(metaData, myLibrary.ActiveProject);
        }

        /// <summary>
        /// Returns the transformer meta-data collection for the active project.
        /// </summary>
        /// <remarks>
        /// Should return an empty collection if the active project is null.
        /// The meta-data is aggregated from all the packages in the library.
        /// </remarks>
        private TransformerMetaDataCollection GetTransformerMetaData()
        {
            TransformerMetaDataCollection collection = new TransformerMetaDataCollection();

            // Without an active project the collection stays empty, and the result explorer then
            // shows nothing.
            if (myLibrary.ActiveProject != null)
            {
                foreach (Package package in myLibrary.Packages)
                {
                    foreach (TransformerMetaData meta in package.TransformerMetaData)
                    {
                        // Metadata from all packages in the library is merged into one collection,
                        // which the layout items look up by name.
                        collection.Add(meta);
                    }
                }
            }

            return collection;
        }

        #endregion // Transformer Results
    }
}
