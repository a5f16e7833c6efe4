/*
 * Shows a settings panel that binds one text box to the data feed's MaxThreadsForMerge value,
 * labelled as the thread count for merging tiles, and adds the standard commands.
 */
using PelbeRex.Core;
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal partial class SpatialMultiprocessingOptionDataFeedView: DataFeedView
    {
        public SpatialMultiprocessingOptionDataFeedView(): base()
        {
            this.InitializeComponent();
        }

        
        // Initializes the DataFeedView
        public override void LoadDataFeed(DataFeed dataFeed)
        {
            base.LoadDataFeed(dataFeed);
            this.SetTextBoxBinding(this.TextBoxNumThreads, "MaxThreadsForMerge");
            this.AddStandardCommands();
        }

        // IDisposable
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check keeps a repeated Dispose call from disposing the designer
            // components a second time.
            if (disposing && !this.IsDisposed)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
