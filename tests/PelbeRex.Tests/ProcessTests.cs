/*
 * Checks the process helpers. A `ModelRunLocker(false)` shuts out a second such lock until it is
 * disposed, while a lock made with true is allowed beside it. Outside Windows, a shell with two
 * background sleeps is scanned as a process tree, measured and killed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PelbeRex.Process;
using Xunit;

namespace PelbeRex.Tests
{
    public class ProcessTests
    {
        [Fact]
        public void OnlyOneModelRunUnlessMultipleAllowed()
        {
            // While this lock is held, a second lock made with false throws, but one made with
            // true does not.
            using (new ModelRunLocker(false))
            {
                Assert.Throws<InvalidOperationException>(() => new ModelRunLocker(false));
                new ModelRunLocker(true).Dispose();
            }

            // Disposing the first lock frees the slot for a new exclusive lock.
            new ModelRunLocker(false).Dispose();
        }

        [Fact]
        public void KillProcessTreeKillsChildren()
        {
            // The test needs sh and /proc, so it returns at once on Windows.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return;
            }

            ProcessStartInfo psi = new ProcessStartInfo("sh", "-c \"sleep 60 & sleep 60 & wait\"") { UseShellExecute = false };

            using (System.Diagnostics.Process root = System.Diagnostics.Process.Start(psi))
            {
                // Gives sh time to start both sleeps before the tree is scanned.
                Thread.Sleep(500);
                var tree = ProcessTreeScanner.GetTree(root.Id, true);
                // Three is the sh root plus its two sleep children.
                Assert.Equal(3, tree.Count);

                ProcessTreeScanner.GetTreeMetrics(root.Id, out long memory, out TimeSpan _, out long _);
                Assert.True(memory > 0);

                Management.KillProcessTree(root, true);
                Thread.Sleep(500);

                foreach (int pid in tree)
                {
                    // A pid passes if /proc no longer lists it or its stat shows state Z, meaning
                    // killed but not yet reaped.
                    Assert.False(System.IO.File.Exists(string.Format("/proc/{0}/cmdline", pid)) &&
                        !System.IO.File.ReadAllText(string.Format("/proc/{0}/stat", pid)).Contains(") Z "));
                }
            }
        }
    }
}
