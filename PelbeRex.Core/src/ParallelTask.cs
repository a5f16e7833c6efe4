/*
 * Tracks one external process run for a file. Its standard output is parsed for status, start,
 * step and end lines that drive progress, and its standard error lines are joined into one string.
 * When a PerformanceMetricsLogger is supplied, a timer samples the memory and CPU of the process
 * tree at the logger's interval and writes one entry per sample. The Process property must be set
 * before StartPerformanceMonitoring, which reads its Id. StopPerformanceMonitoring blocks until
 * any running sample has finished.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace PelbeRex.Core
{
    internal class ParallelTask
    {
        // ------------------------------------------------------------
        // Private members
        // ------------------------------------------------------------
        private readonly string m_fileName;
        private readonly string m_shortName;
        private System.Diagnostics.Process m_process;
        private string m_standardError;
        private bool m_hasProgress;
        /// <summary>
        /// Set from the ssim-task-start line; step handling keeps CurrentStep at or below it.
        /// </summary>
        private int m_totalSteps;
        private int m_currentStep;
        private string m_statusMessage;
        private TaskStatus m_status;
        private readonly int m_verboseLevel;
        private readonly Scenario m_resultScenario;
        private PerformanceMetricsLogger m_perfLogger;
        private Timer m_perfTimer;
        /// <summary>
        /// The sum of all sampled memory readings, divided by m_sampleCount to get the average.
        /// </summary>
        private long m_totalMemory;
        private int m_sampleCount;
        private long m_peakMemory;
        private TimeSpan m_lastCpuDuration;
        /// <summary>
        /// The time of the previous sample, used as the start of each CPU interval.
        /// </summary>
        private DateTime m_lastSampleTime;
        private int m_perfSampling; // 1 while a Sample callback is running
        /// <summary>
        /// Marked volatile so the timer thread sees the stop request set by
        /// StopPerformanceMonitoring.
        /// </summary>
        private volatile bool m_perfStopped;

        // ------------------------------------------------------------
        // Public Properties
        // ------------------------------------------------------------
        public string FileName => m_fileName;
        public string ShortName => m_shortName;
        public System.Diagnostics.Process Process
        {
            get => m_process;
            set => m_process = value;
        }
        public string StandardError
        {
            get => m_standardError;
            private set => m_standardError = value;
        }
        public bool HasProgress
        {
            get => m_hasProgress;
            set => m_hasProgress = value;
        }
        public int TotalSteps
        {
            get => m_totalSteps;
            set => m_totalSteps = value;
        }
        public int CurrentStep
        {
            get => m_currentStep;
            set => m_currentStep = value;
        }
        public string StatusMessage
        {
            get => m_statusMessage;
            set => m_statusMessage = value;
        }
        public TaskStatus Status
        {
            get => m_status;
            set => m_status = value;
        }

        // ------------------------------------------------------------
        // Public Methods
        // ------------------------------------------------------------
        public ParallelTask(string fileName, int verboseLevel, Scenario resultScenario = null)
        {
            m_fileName = fileName;
            // The file name without folder or extension, used to label log entries and status
            // messages.
            m_shortName = Path.GetFileNameWithoutExtension(fileName);
            m_verboseLevel = verboseLevel;
            m_resultScenario = resultScenario;
        }

        public void StartPerformanceMonitoring(PerformanceMetricsLogger logger)
        {
            m_perfLogger = logger;
            m_perfStopped = false;
            m_lastSampleTime = DateTime.UtcNow;
            try
            {
                // Reads a CPU baseline so the first sample measures only the CPU used during its
                // own interval. If the read fails, the baseline is zero and the first sample
                // counts all CPU time reported for the tree.
                ProcessTreeScanner.GetTreeMetrics(m_process.Id, out long _, out TimeSpan totalCpu);
                m_lastCpuDuration = totalCpu;
            }
            catch (Exception)
            {
                m_lastCpuDuration = TimeSpan.Zero;
            }

            // The first callback comes after one interval and then repeats every interval;
            // callbacks run on thread pool threads.
            m_perfTimer = new Timer(this.Sample, null, logger.IntervalMs, logger.IntervalMs);
        }

        public void StopPerformanceMonitoring()
        {
            // Set the stop flag first so that a callback that is already queued
            // returns without sampling, then dispose the timer.
            m_perfStopped = true;
            m_perfTimer?.Dispose();
            m_perfTimer = null;

            // Wait for any Sample callback that is already executing to finish.
            SpinWait wait = new SpinWait();
            // CompareExchange with 0 and 0 reads a fresh value without changing it. The loop ends
            // once Sample's finally block has reset the flag.
            while (Interlocked.CompareExchange(ref m_perfSampling, 0, 0) != 0)
            {
                wait.SpinOnce();
            }
        }

        private void Sample(object state)
        {
            // Only one callback may run at a time.
            if (Interlocked.CompareExchange(ref m_perfSampling, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // Sampling also stops once the process has exited, so a finished job writes no
                // further entries.
                if (m_perfStopped || m_process == null || m_process.HasExited)
                {
                    return;
                }

                ProcessTreeScanner.GetTreeMetrics(m_process.Id, out long memoryBytes, out TimeSpan totalCpu);

                m_totalMemory += memoryBytes;
                m_sampleCount++;

                if (memoryBytes > m_peakMemory)
                {
                    m_peakMemory = memoryBytes;
                }

                DateTime now = DateTime.UtcNow;
                double wallMs = (now - m_lastSampleTime).TotalMilliseconds;
                // CPU percent is the CPU time used by the tree in the interval, divided by wall
                // time times the processor count. For example, 10,000 ms of CPU over 5,000 ms on 4
                // processors gives 10000 / 20000 times 100 = 50. A drop in total CPU is clamped to
                // 0 rather than giving a negative value.
                double cpuPercent = wallMs > 0
                    ? (Math.Max(0, (totalCpu - m_lastCpuDuration).TotalMilliseconds) / (wallMs * Environment.ProcessorCount)) * 100.0
                    : 0.0;
                m_lastCpuDuration = totalCpu;
                m_lastSampleTime = now;

                // m_sampleCount is at least 1 here because it was incremented above.
                long avgMemory = m_totalMemory / m_sampleCount;
                m_perfLogger.WriteEntry(m_shortName, memoryBytes, avgMemory, m_peakMemory, cpuPercent);
            }
            catch (Exception)
            {
                // Swallow any exception so the timer thread cannot crash the process.
            }
            finally
            {
                Interlocked.Exchange(ref m_perfSampling, 0);
            }
        }

        public void StandardErrorAsyncHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (string.IsNullOrWhiteSpace(outLine.Data))
            {
                return;
            }

            // Line breaks inside the data are removed, so only the NewLine added below separates
            // lines.
            string outData = outLine.Data.Replace("\r", "").Replace("\n", "");
            if (StandardError == null)
            {
                StandardError = outData;
            }
            else
            {
                StandardError += Environment.NewLine + outData;
            }
        }

        public void StandardOutAsyncHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Data is null when the stream closes, and the IsNullOrWhiteSpace check below covers
            // that case.
            string outData = outLine.Data;

            // If the output is empty, return!
            
            if (string.IsNullOrWhiteSpace(outData))
            {
                return;
            }

            // Prefix checks are ordinal, and the value after each prefix is parsed by CoreShared
            // helpers.
            if (outData.StartsWith("ssim-task-status=", StringComparison.Ordinal))
            {
                StatusMessage = CoreShared.GetSSIMStatus(outData);
            }
            else if (outData.StartsWith("ssim-task-start=", StringComparison.Ordinal))
            {
                HasProgress = true;
                TotalSteps = CoreShared.GetSSIMStatusInt(outData);
            }
            else if (outData.StartsWith("ssim-task-end=", StringComparison.Ordinal))
            {
                // An end line sets progress to full, regardless of how many steps arrived.
                CurrentStep = TotalSteps;
                StatusMessage = "Simulation Complete";
            }
            else if (outData.StartsWith("ssim-task-step=", StringComparison.Ordinal))
            {
                int steps = CoreShared.GetSSIMStatusInt(outData);

                // Steps are clamped: with TotalSteps 10 and CurrentStep 8, a step of 5 leaves
                // CurrentStep at 10, not 13.
                if (CurrentStep + steps > TotalSteps)
                {
                    CurrentStep = TotalSteps;
                }
                else
                {
                    CurrentStep += steps;
                }

                // This is written only when the verbose level is at least 1 and a result scenario
                // was given; CurrentStep 3 of 8 reports 37.5% complete.
                if (m_verboseLevel >= 1)
                {
                    // Record a progress status message.
                    m_resultScenario?.RecordStatus(StatusType.Status,
                        string.Format("{0}: {1}% complete.", m_shortName,
                            Math.Round(((double)CurrentStep / TotalSteps) * 100, 2, MidpointRounding.AwayFromZero)));
                }
            }
        }
    }
}
