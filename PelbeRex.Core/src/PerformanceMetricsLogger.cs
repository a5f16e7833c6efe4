/*
 * Writes per-job memory and CPU samples to a CSV file without blocking callers. WriteEntry formats
 * a line and queues it, and a background thread appends the queued lines to the file one at a
 * time. Dispose ends adding, waits for the thread to write what is left and then releases the
 * queue. Entries offered after that are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;

namespace PelbeRex.Core
{
    internal class PerformanceMetricsLogger : IDisposable
    {
        private readonly string m_filePath;
        private readonly Thread m_writerThread;
        private readonly BlockingCollection<string> m_queue = new BlockingCollection<string>();
        private readonly int m_intervalMs;
        public int IntervalMs => m_intervalMs;

        public PerformanceMetricsLogger(string filePath, int intervalMs = 5000)
        {
            // A failed delete is ignored because WriteAllText below overwrites the file in any
            // case.
            if (File.Exists(filePath))
            {
                try { File.Delete(filePath); }
                catch (Exception) { }
            }

            m_filePath = filePath;
            m_intervalMs = intervalMs;

            File.WriteAllText(filePath, "Timestamp,JobName,CurrentMemoryMB,AvgMemoryMB,MaxMemoryMB,CurrentCpuPercent" + Environment.NewLine);

            // IsBackground lets the process exit even if Dispose is never called, but any lines
            // still queued at that point are lost.
            m_writerThread = new Thread(WriteLoop) { IsBackground = true, Name = "PerfMetricsWriter" };
            m_writerThread.Start();
        }

        public void WriteEntry(string jobName, long currentMemoryBytes, long avgMemoryBytes, long maxMemoryBytes, double cpuPercent)
        {
            // Bytes become megabytes with two decimals, so 5,242,880 bytes gives 5.00. CPU keeps
            // one decimal, and the timestamp is local time.
            string line = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:F2},{3:F2},{4:F2},{5:F1}",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                EscapeCsvDataField(jobName),
                currentMemoryBytes / (1024.0 * 1024.0),
                avgMemoryBytes / (1024.0 * 1024.0),
                maxMemoryBytes / (1024.0 * 1024.0),
                cpuPercent);

            // TryAdd throws once adding has been completed or the queue is disposed (an
            // ObjectDisposedException is an InvalidOperationException), so late entries after
            // disposal are caught here and dropped.
            try { m_queue.TryAdd(line); }
            catch (InvalidOperationException) { }
        }

        private static string EscapeCsvDataField(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Wraps a name containing a comma, quote or line break in quotes and doubles any inner
            // quotes, so a job named Run, 2 is written quoted as one field.
            if (value.IndexOf(',') >= 0 || value.IndexOf('"') >= 0 ||
                value.IndexOf('\r') >= 0 || value.IndexOf('\n') >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            return value;
        }

        public void Dispose()
        {
            // CompleteAdding must come before Join, because the writer's enumeration ends only
            // after adding is complete and the queue is empty. The queue is disposed only after
            // the writer has stopped reading it.
            m_queue.CompleteAdding();
            m_writerThread.Join();
            m_queue.Dispose();
        }

        private void WriteLoop()
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(m_filePath, append: true))
                {
                    foreach (string line in m_queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            writer.WriteLine(line);
                            // Flushing after each line keeps the file current while jobs run; a
                            // line that fails to write is skipped.
                            writer.Flush();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
                try
                {
                    // If the file cannot be opened, entries are still taken and discarded until
                    // adding completes, so the queue does not keep growing while nothing is
                    // written.
                    foreach (var _ in m_queue.GetConsumingEnumerable()) { }
                }
                catch (Exception) { }
            }
        }
    }
}
