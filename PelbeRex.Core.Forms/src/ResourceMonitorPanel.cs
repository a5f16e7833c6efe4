/*
 * Samples CPU, memory and write I/O for the process tree rooted at a given process id on a
 * thread-pool timer, shows the latest figures in a row of labels docked at the top, and keeps
 * running mean and peak totals for a summary. StartSampling resets the delta baselines and starts
 * a timer that fires at once and then every 5 seconds. Each tick calls
 * ProcessTreeScanner.GetTreeMetrics, turns its cumulative counters into rates against the previous
 * tick, and stores a snapshot and accumulators under _lock. The timer never touches the labels:
 * RefreshLabels must be called from the UI thread to copy the snapshot into them, and GetStats
 * reads the accumulators.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class ResourceMonitorPanel : Panel
    {
        #region Structs

        /// <summary>
        /// Summary returned by GetStats; all fields are zero when no sample has been taken since
        /// the last reset. CPU figures use 100 per processor, so on 4 processors they can reach
        /// 400.
        /// </summary>
        public struct ResourceStats
        {
            public double MeanCpu;
            public double MaxCpu;
            public double MeanRamMb;
            public double MaxRamMb;
            public int SampleCount;
        }

        #endregion

        #region Private Fields

        private readonly Label _cpuLabel = new Label();
        private readonly Label _ramLabel = new Label();
        private readonly Label _writeLabel = new Label();
        private readonly Label _sep1 = new Label();
        private readonly Label _sep2 = new Label();
        /// <summary>
        /// A value of -1 means not sampling: SampleCallback returns early and RefreshLabels does
        /// nothing.
        /// </summary>
        private int _rootPid = -1;
        private Button _toggleButton;
        private System.Threading.Timer _timer;

        // Snapshot fields: written by sampling callback, read by RefreshLabels.
        // Protected by _lock.
        private double _snapshotCpuPercent;
        private double _snapshotRamMb;
        private double _snapshotWriteMbPerSec;

        // Accumulators: written by sampling callback, read by GetStats.
        // Protected by _lock.
        private double _sumCpu;
        private double _maxCpu;
        private double _sumRamMb;
        private double _maxRamMb;
        private int _sampleCount;

        // CPU delta tracking (only accessed from sampling callback, no lock needed).
        private TimeSpan _prevKernel = TimeSpan.Zero;
        private long _prevIo = 0;
        /// <summary>
        /// MinValue marks that no tick has run yet, which SampleCallback uses to pick its
        /// first-tick defaults.
        /// </summary>
        private DateTime _prevSampleTime = DateTime.MinValue;

        private readonly object _lock = new object();

        #endregion

        #region Constructors

        public ResourceMonitorPanel()
        {
            Height = 26;
            Dock = DockStyle.Top;
            BackColor = CoreFormsConstants.COLOR_CHILD_WINDOW_BACKGROUND;
            Padding = new Padding(6, 0, 6, 0);

            ConfigureLabel(_cpuLabel, "CPU: —");
            ConfigureLabel(_sep1, "|");
            ConfigureLabel(_ramLabel, "RAM: —");
            ConfigureLabel(_sep2, "|");
            ConfigureLabel(_writeLabel, "Write I/O: —");

            _sep1.ForeColor = Color.Gray;
            _sep2.ForeColor = Color.Gray;

            Controls.Add(_cpuLabel);
            Controls.Add(_sep1);
            Controls.Add(_ramLabel);
            Controls.Add(_sep2);
            Controls.Add(_writeLabel);

            // Label widths change with their text, so each PerformLayout call re-runs OnLayout to
            // shift the following controls.
            Layout += OnLayout;
        }

        /// <summary>
        /// The caller creates the button; Dock is cleared so OnLayout can place it by hand after
        /// the write label. Passing null clears the reference but leaves any earlier button in
        /// Controls.
        /// </summary>
        public void SetToggleButton(Button button)
        {
            _toggleButton = button;
            if (button != null)
            {
                button.Dock = DockStyle.None;
                Controls.Add(button);
                PerformLayout();
            }
        }

        #endregion

        #region Private Methods

        private static void ConfigureLabel(Label label, string text)
        {
            label.Text = text;
            label.AutoSize = true;
            label.Font = new Font("Microsoft Sans Serif", 8.25f);
            label.TextAlign = ContentAlignment.MiddleLeft;
        }

        private void OnLayout(object sender, LayoutEventArgs e)
        {
            // Lay labels out left to right; the toggle button follows them.
            int y = (ClientSize.Height - _cpuLabel.PreferredHeight) / 2;
            // Each label is AutoSize, so its Width already fits its current text; a 10 pixel gap
            // follows every control.
            int x = 8;

            _cpuLabel.Location = new Point(x, y);
            x += _cpuLabel.Width + 10;

            _sep1.Location = new Point(x, y);
            x += _sep1.Width + 10;

            _ramLabel.Location = new Point(x, y);
            x += _ramLabel.Width + 10;

            _sep2.Location = new Point(x, y);
            x += _sep2.Width + 10;

            _writeLabel.Location = new Point(x, y);
            x += _writeLabel.Width + 10;

            if (_toggleButton != null)
            {
                // The button is centred on its own height, which may differ from the label height.
                int btnY = (ClientSize.Height - _toggleButton.Height) / 2;
                _toggleButton.Location = new Point(x, btnY);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stopping first ensures only one timer ever writes the snapshot. With the baselines
        /// reset, the first tick treats the whole cumulative CPU time as its delta.
        /// </summary>
        public void StartSampling(int rootPid)
        {
            StopSampling();
            _rootPid = rootPid;
            _prevKernel = TimeSpan.Zero;
            _prevIo = 0;
            _prevSampleTime = DateTime.MinValue;
            // A due time of 0 makes the first sample run immediately on a thread-pool thread.
            _timer = new System.Threading.Timer(SampleCallback, null, 0, 5000);
        }

        /// <summary>
        /// Clears only the summary accumulators; the snapshot and delta baselines keep their
        /// values.
        /// </summary>
        public void ResetStats()
        {
            lock (_lock)
            {
                _sumCpu = 0;
                _maxCpu = 0;
                _sumRamMb = 0;
                _maxRamMb = 0;
                _sampleCount = 0;
            }
        }

        public ResourceStats GetStats()
        {
            lock (_lock)
            {
                // Without this check the means would divide by zero.
                if (_sampleCount == 0)
                    return new ResourceStats();

                return new ResourceStats
                {
                    MeanCpu = _sumCpu / _sampleCount,
                    MaxCpu = _maxCpu,
                    MeanRamMb = _sumRamMb / _sampleCount,
                    MaxRamMb = _maxRamMb,
                    SampleCount = _sampleCount
                };
            }
        }

        /// <summary>
        /// The snapshot and accumulators are kept, so GetStats still reports the finished run after
        /// sampling stops.
        /// </summary>
        public void StopSampling()
        {
            _timer?.Dispose();
            _timer = null;
            _rootPid = -1;
        }

        public void ResetLabels()
        {
            _cpuLabel.Text = "CPU: —";
            _ramLabel.Text = "RAM: —";
            _writeLabel.Text = "Write I/O: —";
            PerformLayout();
        }

        /// <summary>
        /// The three values are copied inside one lock so they come from the same tick; formatting
        /// happens outside the lock. A write rate of -1 means no rate exists yet and shows a dash.
        /// </summary>
        public void RefreshLabels()
        {
            if (_rootPid < 0)
                return;

            double cpu;
            double ram;
            double write;

            lock (_lock)
            {
                cpu = _snapshotCpuPercent;
                ram = _snapshotRamMb;
                write = _snapshotWriteMbPerSec;
            }

            _cpuLabel.Text = $"CPU: {cpu:F0}%";
            _ramLabel.Text = FormatRam(ram);
            _writeLabel.Text = write >= 0
                ? $"Write I/O: {write:F1} MB/s"
                : "Write I/O: —";

            PerformLayout();
        }

        #endregion


        /// <summary>
        /// Switches units at 1024 MB: 1536 gives "RAM: 1.50 GB", 512.4 gives "RAM: 512 MB".
        /// </summary>
        private static string FormatRam(double mb)
        {
            if (mb >= 1024)
                return $"RAM: {mb / 1024.0:F2} GB";
            return $"RAM: {mb:F0} MB";
        }

        #region Event Handlers

        private void SampleCallback(object state)
        {
            int rootPid;

            try
            {
                // Read once into a local so the check and the scan use the same id even if
                // StopSampling runs meanwhile. Any exception, including one from the scan, is
                // swallowed, so the timer keeps firing and the snapshot keeps its last values.
                rootPid = _rootPid;
                if (rootPid < 0)
                    return;

                ProcessTreeScanner.GetTreeMetrics(rootPid,
                    out long workingSet, out TimeSpan kernelTime, out long ioWrite);

                // UtcNow keeps elapsed times free of daylight-saving jumps.
                DateTime now = DateTime.UtcNow;
                // The first tick assumes the 5000 ms period. Example: a CPU time delta of 2500 ms
                // over 5000 ms on 4 processors gives 2500 / 20000 * 100 = 12.5%. For write I/O,
                // 10,485,760 new bytes over 5000 ms gives 10 MB / 5 s = 2.0 MB/s.
                double elapsedMs = _prevSampleTime == DateTime.MinValue
                    ? 5000.0
                    : (now - _prevSampleTime).TotalMilliseconds;

                // CPU % = (delta kernel ms / (elapsed ms * processorCount)) * 100
                double cpuPercent = elapsedMs > 0
                    ? Math.Max(0, (kernelTime - _prevKernel).TotalMilliseconds) / (elapsedMs * Environment.ProcessorCount) * 100.0
                    : 0.0;

                // Write I/O MB/s
                double writeMbPerSec = elapsedMs > 0 && _prevSampleTime != DateTime.MinValue
                    ? Math.Max(0, ioWrite - _prevIo) / (1024.0 * 1024.0) / (elapsedMs / 1000.0)
                    : -1.0; // -1 = not yet available

                // Update prev baselines
                _prevKernel = kernelTime;
                // These baselines are touched only by this callback, so they need no lock.
                _prevIo = ioWrite;
                _prevSampleTime = now;

                // Write snapshot and accumulators under lock
                lock (_lock)
                {
                    // Capped at 100 per processor, which bounds large first-tick deltas.
                    _snapshotCpuPercent = Math.Min(cpuPercent, 100.0 * Environment.ProcessorCount);
                    // Working set in bytes becomes MB; 2,147,483,648 bytes is 2048 MB.
                    _snapshotRamMb = workingSet / (1024.0 * 1024.0);
                    _snapshotWriteMbPerSec = writeMbPerSec;

                    // Accumulate for run summary stats
                    _sumCpu += _snapshotCpuPercent;
                    // Peaks start at 0 and only ever rise until ResetStats.
                    if (_snapshotCpuPercent > _maxCpu) _maxCpu = _snapshotCpuPercent;
                    _sumRamMb += _snapshotRamMb;
                    if (_snapshotRamMb > _maxRamMb) _maxRamMb = _snapshotRamMb;
                    _sampleCount++;
                }
            }
            catch (Exception)
            {
                // Swallow — best effort
            }
        }

        #endregion

        #region IDisposable Overrides

        /// <summary>
        /// The toggle button is removed before base disposal so that disposing this panel's child
        /// controls does not also dispose the caller's button.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopSampling();
                if (_toggleButton != null && Controls.Contains(_toggleButton))
                    Controls.Remove(_toggleButton);
                _cpuLabel.Dispose();
                _ramLabel.Dispose();
                _writeLabel.Dispose();
                _sep1.Dispose();
                _sep2.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
