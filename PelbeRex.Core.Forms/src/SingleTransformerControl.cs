/*
 * Hosts the view of one transformer. LoadTransformerView creates the transformer from the
 * project's library by metadata name, configures it, has the session create its view, docks and
 * adds that view, then calls PostConfigure with the isTabPage flag. Dispose releases both the
 * transformer and the view.
 */
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class SingleTransformerControl : UserControl
    {
        #region Private Fields

        private System.ComponentModel.IContainer components = null;

        private Transformer myTransformer = null;
        private TransformerView myTransformerView = null;

        #endregion // Private Fields

        #region Constructors

        public SingleTransformerControl()
        {
            this.InitializeComponent();
        }

        #endregion // Constructors

        #region Public Methods

        public void LoadTransformerView(TransformerMetaData meta, WinFormSession session, Project project, bool isTabPage)
        {
            myTransformer = null;
            myTransformerView = null;

            myTransformer = project.Library.CreateTransformer(meta.Name, project);
            // Configure runs before the session creates the view for the transformer.
            myTransformer.Configure();

            myTransformerView = session.CreateTransformerView(myTransformer);
            myTransformerView.Dock = DockStyle.Fill;
            this.Controls.Add(myTransformerView);
            
            // Called after the view is added to Controls, so it is already parented when
            // post-configured.
            myTransformerView.PostConfigure(isTabPage);
        }

        #endregion // Public Methods

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing & !this.IsDisposed)
            {
                myTransformer.Dispose();
                myTransformerView.Dispose();
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion // Protected Methods

        #region Component Designer Generated Code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }

        #endregion // Component Designer Generated Code
    }
}
