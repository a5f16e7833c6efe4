/*
 * Binds two check boxes to a data feed's verbose-logging and run-performance-statistics columns
 * and adds the standard commands. It has no state or handlers of its own.
 */
namespace PelbeRex.Core.Forms
{
    internal partial class VerboseLoggingDataFeedView : DataFeedView
    {
        #region Constructors

        public VerboseLoggingDataFeedView()
        {
            InitializeComponent();
        }

        #endregion

        #region Base overrides

        public override void LoadDataFeed(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);

            this.SetCheckBoxBinding(this.CheckBoxEnableVerboseLogging, "EnableVerboseLogging");
            this.SetCheckBoxBinding(this.CheckBoxIncludeRunPerformanceStatistics, "IncludeRunPerformanceStatistics");
            this.AddStandardCommands();
        }

        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit dispose and only once, because
            // IsDisposed guards against a repeated call.
            if (disposing && !this.IsDisposed)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
